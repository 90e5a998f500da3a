/*
 * Starts the theme manager on Awake and marks quitting so no new events object is spawned.
 */
using UnityEngine;

namespace PelnoNor.Themes
{
  public class ThemeManagerEvents : MonoBehaviour
  {
    private void Awake()
    {
      ThemeManager.current.InitializeForPlaying();
    }

    private void OnApplicationQuit()
    {
      ThemeManager.applicationIsQuitting = true;
    }
  }
}
