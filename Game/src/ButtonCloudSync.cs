/*
 * Drives a cloud-sync toggle button's graphics from two flags. isOn picks the background color and
 * the on or off icon, while isLoading hides both icons and shows the loading one. Each setter
 * redraws only when its value really changes, and Awake draws whatever state is held at that
 * point.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonCloudSync : MonoBehaviour
{
    public Image imageOn, imageOff, imageLoading;

    public Image toggleBackground;

    public Color toggleColorOn;
    public Color toggleColorOff;

    private bool _isOn, _isLoading;

    public bool isOn
    {
        get
        {
            return _isOn;
        }
        set
        {
            // Skipping unchanged values avoids redundant color and SetActive updates.
            if (_isOn == value)
            {
                return;
            }
            _isOn = value;
            UpdateToggleGraphics();
        }
    }

    public bool isLoading
    {
        get
        {
            return _isLoading;
        }
        set
        {
            if (_isLoading == value)
            {
                return;
            }
            _isLoading = value;
            UpdateToggleGraphics();
        }
    }

    void Awake()
    {
        UpdateToggleGraphics();
    }

    void UpdateToggleGraphics()
    {
        toggleBackground.color = _isOn ? toggleColorOn : toggleColorOff;
        imageOn.gameObject.SetActive(!_isLoading && _isOn);
        imageOff.gameObject.SetActive(!_isLoading && !_isOn);
        imageLoading.gameObject.SetActive(_isLoading);
    }
}
