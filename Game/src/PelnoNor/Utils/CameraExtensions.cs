using UnityEngine;

namespace PelnoNor.Utils
{
    public static class CameraExtensions
    {
        /// <summary>
        /// Width and height, in world units, of what an orthographic camera shows.
        /// </summary>
        public static Vector2 GetOrthographicCameraWorldSize(this Camera camera)
        {
            float height = camera.orthographicSize * 2f;
            float aspect = Screen.width * camera.rect.width / (Screen.height * camera.rect.height);
            return new Vector2(height * aspect, height);
        }
    }
}
