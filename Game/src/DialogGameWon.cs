/*
 * Shows the win dialog. OnAppearing casts its argument to Parameter, sets a perfect or solved
 * title, prints the moves against the perfect count, and replays a star animation built as one
 * tween flow. The buttons reload the level or move on through DialogScreen's
 * interstitial-and-dismiss helper.
 */
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class DialogGameWon : DialogScreen
{
    public Text textTitle;

    public Text textMoves;

    public Color wrongMoveColor = new Color(1f, 0.2f, 0.2f);

    public Image[] imageStars = new Image[3];
    public float animStarsInterval = 0.3f;
    public float animStarsDuration = 0.7f;
    public float animStarScale = 1.8f, animStarScaleLast = 2.2f;
    public float animStarScaleDelay = 0.1f;
    public float animStarScaleDuration = 0.5f;
    public float animStarScaleAlpha = 0.5f;
    private AbstractGoTween _tweenStars;

    public Button buttonNextLevel;

    private bool _isLastLevel;

    protected override void OnAppearing(object objParam)
    {
        var parameter = (Parameter)objParam;
        // Perfect means at most PerfectMoves. For example, 12 moves against 10 prints the 12 in
        // wrongMoveColor as "12 / 10", while 9 against 10 prints "9 / 10" uncolored.
        var isPerfect = parameter.Moves <= parameter.PerfectMoves;
        var colorized = isPerfect ? string.Empty + parameter.Moves :
            string.Format("<color=#{0}>{1}</color>", wrongMoveColor.HexValue(), parameter.Moves);

        _isLastLevel = parameter.IsLastLevel;
        textTitle.text = isPerfect ? ScriptLocalization.Script.Puzzle_Perfect : ScriptLocalization.Script.Puzzle_Solved;
        textMoves.text = string.Format(colorized + " / " + parameter.PerfectMoves);

        // Destroying the previous flow keeps a reopened dialog from running two star animations at
        // once.
        if (_tweenStars != null)
            _tweenStars.destroy();
        var flow = new GoTweenFlow();
        // Expects exactly three stars, each with the star image as child 0 and a burst image as
        // child 1; all start at zero scale, so unwon stars stay hidden.
        for (var i = 0; i < 3; ++i)
        {
            var child = imageStars[i].transform.GetChild(0);
            var starAnim = imageStars[i].transform.GetChild(1);
            var isWon = i < parameter.Stars;
            child.localScale = Vector3.zero;
            starAnim.localScale = Vector3.zero;
            if (isWon)
            {
                // Won stars start staggered: with the default interval of 0.3 they appear at 0.3,
                // 0.6 and 0.9 seconds.
                var time = 0.3f + i * animStarsInterval;
                var image = child.GetComponent<Image>();
                var animImage = starAnim.GetComponent<Image>();
                animImage.color = image.color.Alpha(animStarScaleAlpha);
                flow.insert(time, new GoTween(child, animStarsDuration, new GoTweenConfig().
                    setEaseType(GoEaseType.ElasticOut).scale(1)));
                // The burst jumps to full size when it starts, grows to animStarScale
                // (animStarScaleLast for the third star) and fades from animStarScaleAlpha to
                // transparent.
                flow.insert(time + animStarScaleDelay, new GoTween(starAnim, animStarScaleDuration,
                    new GoTweenConfig().
                        onInit(_ => starAnim.localScale = Vector3.one).
                        scale(i == 2 ? animStarScaleLast : animStarScale)));
                flow.insert(time + animStarScaleDelay, new GoTween(animImage, animStarScaleDuration, new GoTweenConfig().
                    colorProp("color", animImage.color.Alpha(0))));
            }
        }
        flow.play();
        _tweenStars = flow;
    }

    public void RestartPuzzle()
    {
        ScreenManager.current.NavigateBack();
        GameController.current.ReloadLevel();
    }

    public void GotoNextPuzzle()
    {
        DismissAndShowInterstitialIfReady(() =>
        {
            // DismissAndShowInterstitialIfReady has already navigated back once, so on the last
            // level this second call also leaves the screen under the dialog.
            if (_isLastLevel) ScreenManager.current.NavigateBack();
            else GameController.current.GotoNextLevel();
        });
    }

    public sealed class Parameter
    {
        public readonly int Moves;
        public readonly int PerfectMoves;
        public readonly int Stars;

        public readonly bool IsLastLevel;

        public Parameter(int moves, int perfectMoves, int stars, bool isLastLevel)
        {
            Moves = moves;
            PerfectMoves = perfectMoves;
            Stars = stars;
            IsLastLevel = isLastLevel;
        }
    }
}
