/*
 * Keeps a rolling list of the most recent Unity log messages, reachable through the last awakened
 * instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PelnoNor.Utils
{
	public class UnityLogsObserver : MonoBehaviour
	{
		public static UnityLogsObserver current { get; private set; }
		
		public LinkedList<string> lastEntries { get; private set; }
		public int maxEntries = 30;
		
		void Awake()
		{
			current = this;
			
			lastEntries = new LinkedList<string>();
		}
		
		void OnEnable()
		{
			Application.logMessageReceived += HandleLog;
		}

		void OnDisable()
		{
			Application.logMessageReceived -= HandleLog;
		}
		
		private void HandleLog(string logString, string stackTrace, LogType type)
		{
			lastEntries.AddLast(logString);
			// Drops the oldest message once the count passes maxEntries; stack traces and log
			// types are not stored.
			if (lastEntries.Count > maxEntries)
			{
				lastEntries.RemoveFirst();
			}
		}
	}
}
