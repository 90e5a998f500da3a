/*
 * Fills one row of the pack list. It decides from the player's star total and the all-access flag
 * whether the pack is locked, then shows either the stars still needed or the solved progress as
 * text and a pie fill. It also tints the title, background and pie from the pack colour.
 * SetClickAction keeps only the latest click handler on the row's Button, so rows reused from a
 * pool do not pile up listeners.
 */
using static GarleVia.Libraries.Flow3D.LevelPacks;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class PackListItem : MonoBehaviour
{
    public float titleBrightness = 1;
    public bool showMaxStars = true;

    public float pieBackgroundBrightness;
    public float pieForegroundBrightness;

    public float lockedColorSaturation;
    public float lockedColorCircleBrightness;

    public Text textTitle;
    public Text textDescription;
    public Text textStars;
    public Text textPercent;
    public Image imageBackground;
    public Image imagePieBackground;
    public Image imagePieProgress;
    public Image imageStar;
    public Image imageLock;

    private Button _button;
    private UnityAction _buttonListener;

    private void Awake()
    {
        _button = GetComponent<Button>();
    }

    public void SetClickAction(UnityAction action)
    {
        // Removes just the handler this component added earlier, so other listeners on the button
        // stay.
        if (_buttonListener != null)
            _button.onClick.RemoveListener(_buttonListener);

        _button.onClick.AddListener(action);
        _buttonListener = action;
    }

    public void UpdateContent(int totalStars, Entry pack)
    {
        // A pack is locked only when the player has fewer stars than it needs and holds no
        // all-access pass; a locked row's button is disabled.
        bool locked = totalStars < pack.StarsToUnlock && !PurchaseManager.current.hasAllAccessPass;
        imageStar.gameObject.SetActive(!locked);
        imageLock.gameObject.SetActive(locked);
        // Rich text is on only while locked, so the colour tag around the missing star count
        // renders, while a pack description is shown literally.
        textDescription.supportRichText = locked;
        _button.interactable = !locked;

        Color titleColor = pack.Color.BrightnessMul(titleBrightness);
        Color bgColor = titleColor;
        Color circleColor = pack.Color.BrightnessMul(pieBackgroundBrightness);
        Color circleFillColor = pack.Color.BrightnessMul(pieForegroundBrightness);

        if (locked)
        {
            textDescription.text = string.Format(I2.Loc.ScriptLocalization.Format.Get_Stars_To_Unlock, "<color=#FFF>" + (pack.StarsToUnlock - totalStars) + "</color>");
            textStars.text = string.Empty;
            textPercent.text = string.Empty;
            imagePieProgress.fillAmount = 0;

            bgColor = titleColor.SaturationMul(lockedColorSaturation);
            circleColor = circleColor.SaturationMul(lockedColorSaturation).BrightnessMul(lockedColorCircleBrightness);
            circleFillColor = circleFillColor.SaturationMul(lockedColorSaturation).BrightnessMul(lockedColorCircleBrightness);
        }
        else
        {
            int solved = PlayerProgressManager.current.GetLevelSolvedCount(pack.Sku);
            int stars = PlayerProgressManager.current.GetStarsCount(pack.Sku);

            // E.g. 7 of 20 levels solved gives 0.35, shown as "35 %" with the pie 35% filled; at
            // 100 or more the text is just "100".
            float progress = (float)solved / pack.LevelCount;
            int percent = Mathf.RoundToInt(progress * 100);

            textTitle.color = pack.Color;
            textDescription.text = pack.Description;
            textStars.text = stars + (showMaxStars ? " / " + pack.LevelCount * App.StarsPerLevel : string.Empty);
            textPercent.text = percent >= 100 ? "100" : percent + " %";
            imagePieProgress.fillAmount = percent / 100f;
        }

        textTitle.text = pack.Title;
        textTitle.color = titleColor;
        imageBackground.color = bgColor;
        imagePieBackground.color = circleColor;
        imagePieProgress.color = circleFillColor;
    }
}
