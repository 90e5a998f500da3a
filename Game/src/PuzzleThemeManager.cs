/*
 * Exposes the active puzzle theme. The index lives in DataManager's puzzleThemeIndex, currentTheme
 * maps it onto the themes array, and any change to that stored value is relayed as ThemeChanged.
 * Awake publishes the instance as current and Start subscribes, so DataManager.current must exist
 * by then.
 */
using System;
using UnityEngine;

/// <summary>
/// Manager that stores and returns the current puzzle theme.
/// </summary>
public class PuzzleThemeManager : MonoBehaviour
{
    /// <summary>
    /// The current <see cref="PuzzleThemeManager"/> instance.
    /// Do not call before a <see cref="PuzzleThemeManager"/> has become active.
    /// </summary>
    public static PuzzleThemeManager current;

    /// <summary>
    /// The configured puzzle themes.
    /// </summary>
    public Theme[] themes;

    /// <summary>
    /// Event that is triggered when a puzzle theme has been changed externally.
    /// </summary>
    public event Action ThemeChanged;

    /// <summary>
    /// Gets the current <see cref="Theme"/>.
    /// </summary>
    /// <value>The current <see cref="Theme"/>.</value>
    public Theme currentTheme
    {
        get
        {
            var index = currentThemeIndex;
            // An out-of-range stored index falls back to the first theme: index 7 with four themes
            // returns themes[0]. An empty array still throws.
            return index >= 0 && index < themes.Length ? themes[index] : themes[0];
        }
    }

    /// <summary>
    /// Gets or sets the index of the current theme in the <see cref="themes"/> array.
    /// </summary>
    /// <value>The index of the current theme in the <see cref="themes"/> array.</value>
    private int currentThemeIndex
    {
        get { return DataManager.current.puzzleThemeIndex.Value; }
        set { DataManager.current.puzzleThemeIndex.Value = value; }
    }

    private void Awake()
    {
        current = this;
    }

    private void Start()
    {
        // Fires for every change of the stored index, including those made by UseNextTheme.
        DataManager.current.puzzleThemeIndex.ValueChanged += () =>
        {
            if (ThemeChanged != null)
                ThemeChanged();
        };
    }

    /// <summary>
    /// Causes the next theme in the <see cref="themes"/> array
    /// to become the new <see cref="currentTheme"/>.
    /// </summary>
    public void UseNextTheme()
    {
        // Wraps around, so index 3 of four themes becomes 0.
        currentThemeIndex = (currentThemeIndex + 1) % themes.Length;
    }

    /// <summary>
    /// Container class for a puzzle theme. Each puzzle theme describes
    /// the colors to use for each connection.
    /// </summary>
    [Serializable]
    public sealed class Theme
    {
        public string Name;

        public Color[] PathColors;
    }
}
