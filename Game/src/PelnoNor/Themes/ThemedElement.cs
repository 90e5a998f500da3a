/*
 * Colors one component on its GameObject from the current theme. On Start it subscribes to
 * ThemeChanged, finds the first supported component, and sets that component's color property
 * through reflection to the entry for its target group. A theme change or a new target group
 * reapplies the color.
 */
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace PelnoNor.Themes
{
  public class ThemedElement : MonoBehaviour
  {
    [Serializable]
    public sealed class TargetGroupProperty
    {
      public string value;
    }

    public TargetGroupProperty targetGroup;
    private ThemeManager.Theme _currentTheme;
    private bool _eventBound;
    private PropertyInfo _colorProperty;
    private Component _themedComponent;

    public bool useColorAlpha = true;

    public ThemeManager.ThemeEntry currentEntry { get; private set; }

    private void Start()
    {
      if( ThemeManager.current != null )
      {
        ThemeManager.current.ThemeChanged += UpdateTheme;
        _eventBound = true;

        UpdateTheme( ThemeManager.current.currentTheme );
      }
    }

    private void OnDestroy()
    {
      if( _eventBound ) ThemeManager.current.ThemeChanged -= UpdateTheme;
    }

    public void SetTargetGroup( TargetGroupProperty newGroup )
    {
      targetGroup = newGroup;
      UpdateTheme();
    }

    private void UpdateTheme( ThemeManager.Theme newTheme )
    {
      // Ignores null and the theme already applied, so repeated events don't reapply the same
      // colors.
      if( newTheme == null || newTheme == _currentTheme )
        return;

      _currentTheme = newTheme;
      UpdateTheme();
    }

    private bool FindThemedComponent()
    {
      // Cached after the first success. The checks run in the order Graphic, SpriteRenderer,
      // TextMesh, Camera, and the first one present wins.
      if( _themedComponent != null ) return true;

      var graphic = this.GetComponent<Graphic>();
      if( graphic != null ) return SetComponent( graphic, "color" );

      var spriteRenderer = this.GetComponent<SpriteRenderer>();
      if( spriteRenderer != null ) return SetComponent( spriteRenderer, "color" );

      var textMesh = this.GetComponent<TextMesh>();
      if( textMesh != null ) return SetComponent( textMesh, "color" );

      var camera = this.GetComponent<Camera>();
      if( camera != null ) return SetComponent( camera, "backgroundColor" );

      Debug.LogWarning( "ThemedElement: No supported component found" );
      return false;
    }

    private bool SetComponent( Component component, string propertyName )
    {
      // Looks up a public property by name, such as Camera's backgroundColor; on failure the cache
      // is cleared so the next update searches again.
      _colorProperty = component.GetType().GetProperty( propertyName );
      if( _colorProperty != null )
      {
        _themedComponent = component;
        return true;
      }

      _themedComponent = null;
      Debug.LogError( "Can't find property \"" + propertyName + "\" on component " + component.GetType() );
      return false;
    }

    protected virtual void UpdateTheme()
    {
      if( _currentTheme == null ) return;
      if( !FindThemedComponent() ) return;

      var entry = _currentTheme.GetEntry( targetGroup.value );
      // A target group that the theme doesn't contain is an error, not a skip.
      if( entry == null ) throw new Exception( "Unknown target group : " + targetGroup.value );

      currentEntry = entry;

      var newColor = entry.color;
      // Keeps the component's current alpha and takes only RGB from the theme, so a theme color of
      // (1,0,0,1) over alpha 0.5 gives (1,0,0,0.5).
      if( !useColorAlpha )
        newColor.a = ( (Color)_colorProperty.GetValue( _themedComponent, null ) ).a;

      _colorProperty.SetValue( _themedComponent, newColor, null );
    }
  }
}
