/*
 * Renders one level-browser cell. UpdateContent writes the level number, picks the star sprite by
 * the level's star count, and tints the image by its solved state.
 */
using Gamelogic.Grids;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Component representing a single level cell in the level browser.
/// </summary>
public class LevelBrowserCell : UIImageCell
{
    /// <summary>
    /// The text component for the level number.
    /// </summary>
    public Text textLevelNumber;

    /// <summary>
    /// The image component.
    /// </summary>
    private Image _image;

    /// <summary>
    /// Default color.
    /// </summary>
    public Color colorDefault = Color.black;

    /// <summary>
    /// Color for when the level was solved (but not with a perfect result).
    /// </summary>
    public Color colorSolved = Color.white;

    /// <summary>
    /// Color for when the level was solved with the perfect result.
    /// </summary>
    public Color colorPerfect = Color.white;

    /// <summary>
    /// Sprites for the stars.
    /// </summary>
    public Sprite[] spriteStars = new Sprite[4];

    private void Awake()
    {
        _image = GetComponent<Image>();
    }

    /// <summary>
    /// Updates the content of this level cell based on a <see cref="LevelStatus"/> object.
    /// </summary>
    public void UpdateContent(int levelNumber, LevelStatus status)
    {
        textLevelNumber.text = string.Empty + levelNumber;
        // Stars indexes the sprite array directly, so it must lie between 0 and spriteStars.Length
        // - 1 (0 to 3 with the default four sprites).
        _image.sprite = spriteStars[status.Stars];
        _image.color = GetImageColor(status);
    }

    private Color GetImageColor(LevelStatus status)
    {
        // Unsolved levels always use colorDefault, whatever IsPerfect says; solved ones get
        // colorPerfect or colorSolved.
        if (!status.IsSolved) return colorDefault;
        return status.IsPerfect ? colorPerfect : colorSolved;
    }
}
