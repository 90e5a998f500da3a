/*
 * Holds the camera singleton and toggles the background pipes: ShowGame(false) starts them and
 * ShowGame(true) stops them. It relies on App.current, which App.Awake sets before any Start runs.
 */
using UnityEngine;

public class CameraManager : MonoBehaviour
{
    public static CameraManager current;

    public Camera gameCamera;

    public Camera mainCamera { get; private set; }

    private void Awake()
    {
        current = this;

        mainCamera = GetComponent<Camera>();
    }

    private void Start()
    {
        ShowGame(false);    // start displaying background
    }

    public void ShowGame(bool show)
    {
        if (App.current.animatedPipes == null)
        {
            return;
        }

        if (!show)
        {
            App.current.animatedPipes.StartAnimating();
        }
        else
        {
            App.current.animatedPipes.Stop();
        }
    }
}
