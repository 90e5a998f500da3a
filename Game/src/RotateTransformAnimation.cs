/*
 * Spins its transform about the Z axis at degreesPerSecond, independent of frame rate.
 */
using UnityEngine;

public class RotateTransformAnimation : MonoBehaviour
{
    public float degreesPerSecond;

    private void Update()
    {
        transform.Rotate(0, 0, Time.deltaTime * degreesPerSecond);
    }
}
