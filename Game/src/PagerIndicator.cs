/*
 * Draws one background dot per page of a ScrollRectPager, plus a single moving dot that follows
 * the scroll's horizontal normalized position. Update rebuilds the background dots whenever the
 * pager's page count changes, keeping the moving dot, and repositions the moving dot every frame.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PagerIndicator : MonoBehaviour
{
    public ScrollRectPager scrollRectPager;
    public RectTransform dotPrefab;
    public Color movingDotColor = Color.white;
    public Color backgroundDotsColor = Color.gray;
    public int dotsSpacing = 5;

    private RectTransform _movingDot;
    private List<RectTransform> _pageDots;
    private int _pageCount = -1;

    private void Start()
    {
        _pageDots = new List<RectTransform>();
        RecreateDots();
    }

    private void Update()
    {
        if (scrollRectPager.pageCount != _pageCount)
            RecreateDots();

        float position = scrollRectPager.scrollRect.horizontalNormalizedPosition;
        _movingDot.transform.localPosition = PositionToScreenPoint(position);
    }

    private void RecreateDots()
    {
        foreach (RectTransform dot in _pageDots)
            Destroy(dot.gameObject);

        _pageDots.Clear();

        _pageCount = scrollRectPager.pageCount;

        // Created before the dot loop because PositionToScreenPoint reads its width.
        if (_movingDot == null)
        {
            _movingDot = Instantiate(dotPrefab);
            _movingDot.SetParent(transform, false);
            _movingDot.GetComponent<Image>().color = movingDotColor;
        }

        for (int i = 0; i < _pageCount; i++)
        {
            // Background dot i sits where the moving dot is at position i/(n-1), so with 3 pages
            // the dots sit at 0, 0.5 and 1.
            Vector3 pos = PositionToScreenPoint(_pageCount > 1 ? i / (float)(_pageCount - 1) : 0);
            RectTransform clone = Instantiate(dotPrefab, pos, Quaternion.identity);
            clone.SetParent(transform, false);
            clone.GetComponent<Image>().color = backgroundDotsColor;
            _pageDots.Add(clone);
        }

        // Moved last so it draws over the background dots.
        _movingDot.SetAsLastSibling();
    }

    private Vector3 PositionToScreenPoint(float position)
    {
        // Maps 0..1 to a row around the centre, e.g. 3 pages spans -1 to 1 dot pitches, 2 pages
        // -0.5 to 0.5.
        return _pageCount > 1 ? new Vector3((_movingDot.sizeDelta.x + dotsSpacing) * (-(_pageCount - 1) / 2f + position * (_pageCount - 1)), 0, 0) : Vector3.zero;
    }
}
