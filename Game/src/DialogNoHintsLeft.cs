/*
 * Uses DialogScreen's behavior unchanged and adds nothing of its own.
 */
using PelnoNor.ScreenSystem;
using UnityEngine;
using UnityEngine.UI;

public class DialogNoHintsLeft : DialogScreen
{
}
