/*
 * Shows or hides the game cube and makes the camera manager match. Awake publishes the instance
 * through the static current, and Start begins with the cube hidden.
 */
using Assets.Scripts.Game;
using UnityEngine;

public class BaseCubeController : MonoBehaviour
{
    public static BaseCubeController current;
    public GameCube gameCube;

    protected virtual void Awake()
    {
        current = this;
    }

    protected virtual void Start()
    {
        ShowCube(false);
    }

    public void ShowCube(bool show)
    {
        if (!show)
        {
            gameCube.selectionCircle.gameObject.SetActive(false);
        }

        gameCube.gameObject.SetActive(show);
        CameraManager.current.ShowGame(show);
    }
}
