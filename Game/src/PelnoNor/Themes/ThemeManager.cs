/*
 * Holds named color themes, each mapping target group names to colors, as a singleton loaded from
 * the Resources asset named ThemeManager. The first access while playing also creates a persistent
 * ThemeManagerEvents object, whose Awake selects the default theme. Later switches, by name or by
 * cycling, set currentTheme and raise ThemeChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PelnoNor.Themes
{
  public class ThemeManager : MonoBehaviour
  {
    internal static bool applicationIsQuitting = false;

    [Serializable]
    public sealed class ThemeEntry
    {
      public string targetGroup;
      public Color color = Color.black;
    }

    [Serializable]
    public sealed class Theme
    {
      public string name;
      public List<ThemeEntry> entries = new List<ThemeEntry>();

      [NonSerialized]
      private Dictionary<string, ThemeEntry> entryDict;

      public ThemeEntry GetEntry( string targetGroup )
      {
        // Builds the lookup lazily on the first call and never rebuilds it, so entries added
        // afterwards aren't found, and duplicate target groups make Add throw.
        if( entryDict == null )
        {
          entryDict = new Dictionary<string, ThemeEntry>();

          foreach( var entry in entries )
            entryDict.Add( entry.targetGroup, entry );
        }

        ThemeEntry value;
        entryDict.TryGetValue( targetGroup, out value );

        return value;
      }
    }

    public delegate void ThemeChangedEventHandler( Theme newTheme );

    public event ThemeChangedEventHandler ThemeChanged;

    private static ThemeManager _current;

    public static ThemeManager current
    {
      get
      {
        if( _current == null )
        {
          _current = Resources.Load<ThemeManager>( "ThemeManager" );

          // Skipped outside play mode and during quit, so editor access or access while shutting
          // down doesn't spawn a new events object.
          if( Application.isPlaying && !applicationIsQuitting )
          {
            if( FindObjectOfType<ThemeManagerEvents>() == null )
            {
              var events = new GameObject( "ThemeManagerEvents", typeof( ThemeManagerEvents ) );
              DontDestroyOnLoad( events );
            }
          }
        }

        return _current;
      }
    }

    public string defaultThemeName;

    public string[] targetGroups = new string[0];
    public List<Theme> themes = new List<Theme>();
    public Theme currentTheme { get; private set; }

    private Theme _defaultTheme;

    public void InitializeForPlaying()
    {
      _defaultTheme = themes.FirstOrDefault( t => t.name == defaultThemeName );
      // Falls back to the first theme when no name matches; with an empty list this indexing
      // throws.
      if( _defaultTheme == null ) _defaultTheme = themes[0];

      SetCurrentTheme( _defaultTheme );
    }

    public void SetCurrentTheme( string themeName )
    {
      var theme = themes.FirstOrDefault( t => t.name == themeName );

      if( theme != null ) SetCurrentTheme( theme ); else Debug.LogWarning( "Theme not found : " + themeName );
    }

    public void UseNextTheme()
    {
      // A current theme that isn't in the list gives IndexOf -1, so cycling starts at index 0; the
      // last theme also wraps to 0.
      var nextIndex = themes.IndexOf( currentTheme ) + 1;
      if( nextIndex >= themes.Count ) nextIndex = 0;

      SetCurrentTheme( themes[nextIndex] );
    }

    private void SetCurrentTheme( Theme theme )
    {
      currentTheme = theme;

      if( ThemeChanged != null )
        ThemeChanged( theme );
    }
  }
}
