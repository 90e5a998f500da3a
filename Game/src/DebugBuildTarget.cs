using PelnoNor.Utils;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script that displays the targeted store build on a label.
/// </summary>
public class DebugBuildTarget : MonoBehaviour {
	void Start()
	{
        Text textLabel = GetComponent<Text>();

        // The label is fixed text and does not depend on the actual build target.
        textLabel.text = "Google Play Build";


    }
}
