/*
 * Serializable shape of remote settings: a flat list of entries, each pairing one string key with
 * one string value.
 */
using System;
using System.Collections.Generic;
using PelnoNor.Utils;
using UnityEngine;

namespace PelnoNor.BrareLinServer
{
    [Serializable]
    public class LRRemoteSettingsData
    {
        [Serializable]
        public class SettingsEntry
        {
            public string k; // key
            public string v; // value
        }

        public List<SettingsEntry> settings;
    }
}
