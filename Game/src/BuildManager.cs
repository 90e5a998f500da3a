/*
 * On Awake, destroys the objects in removedInReleaseBuild when Debug.isDebugBuild is false, and
 * the objects in removedOutsideOfEditor on every run.
 */
using UnityEngine;

public class BuildManager : MonoBehaviour
{
    public GameObject[] removedInReleaseBuild;

    public GameObject[] removedOutsideOfEditor;

    public GameObject[] removedInWinRT;

    public GameObject[] removedInAmazonBuild;

    private void Awake()
    {
        if (!Debug.isDebugBuild)
        {
            foreach (var obj in removedInReleaseBuild)
            {
                Destroy(obj);
            }
        }
        foreach (var obj in removedOutsideOfEditor)
        {
            Destroy(obj);
        }
    }

    private void Start()
    {

    }

}
