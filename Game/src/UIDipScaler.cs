using GarleVia.Libraries.Utils;
using I2.Loc;
using UnityEngine;

/// <summary>
/// Scales the canvas so that the reference container is displayed at a maximum size
/// expressed in dips, while keeping minimal margins to the screen edges.
/// </summary>
public class UIDipScaler : MonoBehaviour {
    
	public RectTransform referenceContainer;
	public Vector2 minMarginsDip = new Vector2(10, 10);
	public Vector2 maxDipSize = new Vector2(200, 999);
	void Update ()
	{
		Canvas canvas = GetComponent<Canvas>();
		
		Vector2 referenceSize = referenceContainer.sizeDelta;
		// 160 dpi is the Android baseline, so on a 320 dpi screen one dip is 2 pixels.
		float dipRatio = (App.current.screenDpi / 160f);
		Vector2 maxSize = maxDipSize * dipRatio;
		
		Vector2 fitSize = new Vector2(Screen.width - minMarginsDip.x * dipRatio * 2, Screen.height - minMarginsDip.y * dipRatio * 2);
		
		// Apply minimal limit to fit size
		if (maxSize.x > fitSize.x)
			maxSize.x = fitSize.x;
		if (maxSize.y > fitSize.y)
			maxSize.y = fitSize.y;
		
		// For example, a 400 px target width with a 200-unit reference container gives a scale
		// factor of 2; the height limits it where the container would not fit.
		canvas.scaleFactor = Mathf.Min(maxSize.x / referenceSize.x, maxSize.y / referenceSize.y);
	}
}
