/*
 * Shows a rolling frame-rate average. Update records each frame's rate in a 30-slot ring buffer,
 * and every updateInterval seconds it writes the buffer's average to the Text on the same object.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows an FPS counter.
/// </summary>
public class FPSCounter : MonoBehaviour
{
    /// <summary>
    /// The UGUI text component we use to display the value.
    /// </summary>
    private Text _text;

    /// <summary>
    /// History of 30 frames.
    /// </summary>
    private int[] _fpsValues;

    /// <summary>
    /// Current index in the history.
    /// </summary>
    private int _valuesIndex;

    /// <summary>
    /// Determines whether this counter should hide itself on release builds
    /// (default: <c>true</c>)
    /// </summary>
    public bool hideOnReleaseBuild = true;

    /// <summary>
    /// The interval in seconds for updating the average value (default: <c>0.5</c>)
    /// </summary>
    public float updateInterval = 0.5f;

    /// <summary>
    /// Used internally to save the time when to update the text.
    /// </summary>
    private float _nextUpdateIn;

    private void Start()
    {
        _text = GetComponent<Text>();
        _fpsValues = new int[30];
        _nextUpdateIn = updateInterval;
    }

    private void Update()
    {
        // This is the instant rate from the last frame's duration; for example, a 0.02 s frame
        // gives 50.
        var fps = (int) Mathf.Round(1/Time.deltaTime);
        _fpsValues[_valuesIndex++] = fps;
        // Wraps to slot 0 after slot 29, so the oldest entry is overwritten.
        if (_valuesIndex >= _fpsValues.Length) { _valuesIndex = 0; }

        _nextUpdateIn -= Time.deltaTime;
        if (_nextUpdateIn <= 0)
        {
            // Integer division truncates: a sum of 1795 gives 59.
            var average = _fpsValues.Sum()/_fpsValues.Length;
            _text.text = "FPS : " + average;

            _nextUpdateIn = updateInterval;
        }
    }
}
