using PelnoNor.Utils;
using UnityEngine;

namespace PelnoNor.UnityComponents
{
  /// <summary>
  /// Scales its quad (1 x 1 world units) to cover dipWidth x dipHeight density-independent pixels
  /// on the screen of the game camera, whatever the scale of its parents.
  /// </summary>
  public class QuadFixedDipSize : MonoBehaviour
  {
    public float dipWidth = 100;
    public float dipHeight = 100;

    public void UpdateSize()
    {
      var camera = CameraManager.current.gameCamera;
      float worldPerDip = camera.orthographicSize * 2f / ( Screen.height * camera.rect.height ) * ScreenUtils.ScreenDpi / 160f;

      float parentScaleX = 1f, parentScaleY = 1f;
      for( var parent = transform.parent; parent != null; parent = parent.parent )
      {
        parentScaleX *= parent.localScale.x;
        parentScaleY *= parent.localScale.y;
      }

      transform.localScale = new Vector3( dipWidth * worldPerDip / parentScaleX, dipHeight * worldPerDip / parentScaleY, 1f );
    }
  }
}
