using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Linq;

/// <summary>
/// Action of a <see cref="ScrollRect"/> that handles swipe and paging.
/// 
/// The viewport must be set to show a limited portion of the content.
/// The page number is determinated by the position of the content
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class ScrollRectPager : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler 
{
	public float autoSwipeDetectionTimeInterval = 0.5f;
	public float autoSwipeAboveDelta = 60;
	/// <summary>
	/// When the canvas is wider than height * ratio, the page width is capped to that value.
	/// </summary>
	public float maxPageWidthRatio = 1; // in reference screen height project on screen by canvas

	public event Action PageChanged;
	public event Action DisplayedPagesChanged;
	
	private RectTransform _rectTransform;
	private Canvas _canvas;
	private Vector2 _lerpTarget;
	private Vector2[] _pagePositions;
	private bool _animate;
	private int _lastPage;

	private LinkedList<DragEventPosition> _dragPositions;
	private struct DragEventPosition
	{
		public readonly Vector2 position;
		public readonly float time;

		public DragEventPosition(Vector2 position, float time)
		{
			this.position = position;
			this.time = time;
		}
	}


	
	private int _lastFirstPage;
	private int _lastLastPage;


	public ScrollRect scrollRect { get; private set; }

	/// <summary>
	/// Total number of pages in content
	/// </summary>
	public int pageCount { get; private set; }

	/// <summary>
	/// Maximum number of pages that can be on screen. This can be dynamic if screen width
	/// changes (such as when testing with the Unity Editor)
	/// </summary>
	public int maxSimultaneousPagesDisplayed { get; private set; }

	/// <summary>
	/// Size of a single page
	/// </summary>
	public Vector2 pageSize { get; private set; }
	
	/// <summary>
	/// Container of the pages. Is the <see cref="ScrollRect.content" />.
	/// </summary>
	public RectTransform container
	{
		get { return scrollRect.content; }
	}

	/// <summary>
	/// Container size
	/// </summary>
	public float pagerWidth
	{
		get { return _rectTransform.rect.width; }
	}

	/// <summary>
	/// Current page based on the screen.
	/// </summary>
	public int currentPage
	{
		// The small epsilon stops float error such as 0.99999 from truncating down a page.
		get { return (int) (scrollRect.horizontalNormalizedPosition * (pageCount-1) + 1e-4f); }
	}

	/// <summary>
	/// First of the pages that are visible
	/// </summary>
	public int firstDisplayedPage
	{
		get
		{
			// The container moves left as pages advance, so the visible edges are found by
			// offsetting anchoredPosition by half the pager width.
			float xMinPosition = container.anchoredPosition.x + pagerWidth / 2;
			return GetPageAtPosition(xMinPosition, false);
		}
	}

	/// <summary>
	/// Last of the pages that are visible
	/// </summary>
	public int lastDisplayedPage
	{
		get
		{
			float xMaxPosition = container.anchoredPosition.x - pagerWidth / 2;
			return GetPageAtPosition(xMaxPosition, true);
		}
	}

	private int GetPageAtPosition(float xPosition, bool extendLeft)
	{
		for (int i = 0; i < _pagePositions.Length; i++)
		{
			float xPagePosition = _pagePositions[i].x + pageSize.x / 2 * (extendLeft ? 1 : -1);

			if (Math.Abs(xPosition - xPagePosition) < 0.01f
				|| xPosition > xPagePosition)
			{
				int page = i - (extendLeft ? 1 : 0);
				// Clamped so an edge position left of page 0 still returns 0.
				return Mathf.Max(0, page);
			}
		}
			
		// If no page matches, the last page is returned.
		return _pagePositions.Length - 1;
	}
	
	/// <summary>
	/// Find the <see cref="ScrollRect"/> component and the container.
	/// </summary>
	void Awake()
	{
		_rectTransform = (RectTransform) transform;
		_canvas = GetComponentInParent<Canvas>();
		
		scrollRect = GetComponent<ScrollRect>();
		
		
		// Inertia is disabled because OnEndDrag always snaps to a page with its own animation.
		scrollRect.inertia = false;
	}

	void Start()
	{
		// Start re-runs layout using the current pageCount, which is 0 unless Initialize was
		// already called.
		Initialize(pageCount);
	}

	/// <summary>
	/// When lerping, update position until done.
	/// </summary>
	void Update()
	{
		if (_animate)
		{
			// Exponential ease with a factor of 10 per second. It stops exactly on the target once
			// within 0.05 units.
			container.anchoredPosition = Vector2.Lerp(container.anchoredPosition, _lerpTarget, Time.deltaTime * 10);
			if (Vector2.Distance(container.anchoredPosition, _lerpTarget) < 0.05f)
			{
				_animate = false;
				container.anchoredPosition = _lerpTarget;
				
				UpdateDisplayedPage();
			}
		}

		// Visible-range changes are checked every frame, including during drags and lerps.
		int firstPage = firstDisplayedPage;
		int lastPage = lastDisplayedPage;
		if (firstPage != _lastFirstPage || lastPage != _lastLastPage)
		{
			_lastFirstPage = firstPage;
			_lastLastPage = lastPage;
			
			if (DisplayedPagesChanged != null)
				DisplayedPagesChanged();
		}
	}

	/// <summary>
	/// compute the page size based on the ratio and apply if needed.
	/// </summary>
	private void ComputePageSize()
	{
		RectTransform canvasRectTransform = (RectTransform)_canvas.transform;
		Vector2 referenceResolution = canvasRectTransform.sizeDelta;
		float referenceWidth = referenceResolution.x;
		if (referenceResolution.x / referenceResolution.y > maxPageWidthRatio)
			referenceWidth = referenceResolution.y * maxPageWidthRatio;

		// Get maximum simultaneous level items displayed for infinite scroll 
		maxSimultaneousPagesDisplayed = (1+Mathf.Max(1, Mathf.CeilToInt(referenceResolution.x / referenceWidth)));

		pageSize = new Vector2(referenceWidth, _rectTransform.rect.height);
	}

	#region Public Methods
	public void Initialize(int newPageCount)
	{
		if (container == null) return;
		int shownPage = currentPage;

		// Compute and apply page size
		ComputePageSize();

		
		// This is done to ensure that the position that will be actually applied by Unity will be these values.
		// Otherwise the new anchoredPosition.x can be slightly different than the one that was asked for.
		// The culprit is RectTransform.rect, to be precise : rect.xMax. (see https://docs.unity3d.com/ScriptReference/RectTransform-rect.html)
		pageCount = newPageCount;
		// The width must be applied before reading container.rect, so the positions below use the
		// final size.
		container.sizeDelta = new Vector2(pageSize.x * pageCount, pageSize.y);
		_pagePositions = new Vector2[pageCount];
		
		float right = container.rect.xMax;
		float width = container.rect.width;
		for (int i = 0; i < pageCount; i++)
		{
			// Page i is placed i/pageCount of the width from the right edge, at its centre. A
			// single page sits at right minus half a page.
			float pcStart = pageCount > 1 ? (float) i / pageCount : 0;
			float pos = right - (pcStart * width) - (pageSize.x / 2);
			
			_pagePositions[i] = new Vector2(pos, 0);
		}
		
		
		// Resize to fit screen
		float missingWidth = (_rectTransform.rect.width) - pageSize.x;
		container.sizeDelta = new Vector2(container.sizeDelta.x + missingWidth, container.sizeDelta.y);

		scrollRect.horizontalNormalizedPosition = 0;
		// A re-layout keeps the page shown; a new pack is put on its first page by the browser.
		if (pageCount > 0) ScrollToPage(shownPage, false);
	}
	#endregion

	/// <summary>
	/// Scroll to a specific page
	/// </summary>
	/// <param name="page">Page to go to</param>
	/// <param name="animated">Should user smoothly go to it</param>
	public void ScrollToPage(int page, bool animated)
	{
		// Clamped to 0..pageCount-1. With pageCount 0 there is no page to go to.
		if (pageCount == 0)
			return;
		if (page < 0)
			page = 0;
		if (page >= pageCount)
			page = pageCount - 1;

		if (animated)
		{
			_animate = true;
			_lerpTarget = _pagePositions[page];
		}
		else
		{
			_animate = false;
			container.anchoredPosition = _pagePositions[page];
			
			UpdateDisplayedPage();
		}
	}

	/// <summary>
	/// Diseable lerping, we will mannualy scroll
	/// </summary>
	public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData)
	{
		_animate = false;
		
		_dragPositions = new LinkedList<DragEventPosition>();
	}

	/// <summary>
	/// Updates the displayed page and records the drag positions used to detect a swipe
	/// </summary>
	public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData)
	{
		UpdateDisplayedPage();

		CleanupDragPositions();
		// Unscaled time is used so swipe detection still works while the game is paused or slowed.
		_dragPositions.AddLast(new DragEventPosition(eventData.position, Time.unscaledTime));
	}
	
	/// <summary>
	/// When we let go, go to the closest page
	/// </summary>
	public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData)
	{
		CleanupDragPositions();

		bool doAutomaticSnap = true;
		if (_dragPositions.Count > 0)
		{
			// Check if drag delta is enough to do an automatic swipe
			DragEventPosition firstDragPos = _dragPositions.First.Value;
			Vector2 delta = eventData.position - firstDragPos.position;
			
			// The delta is measured from the oldest sample within the detection window, so only a
			// recent fast move counts as a swipe. A rightward swipe lands on currentPage, which is
			// truncated and so already the page behind. A leftward swipe goes to the next one.
			if (delta.x > autoSwipeAboveDelta)
			{
				ScrollToPage(currentPage, true);
				doAutomaticSnap = false;
			}
			else if (delta.x < -autoSwipeAboveDelta)
			{
				ScrollToPage(currentPage + 1, true);
				doAutomaticSnap = false;
			}
		}

		if (doAutomaticSnap)
		{
			// No automatic swipe, the user must keep the item at the same position
			ScrollToPage((int) Math.Round(scrollRect.horizontalNormalizedPosition * (pageCount - 1)), true);
		}
	}

	private void CleanupDragPositions()
	{
		// Samples older than autoSwipeDetectionTimeInterval are dropped, and the list stays
		// time-ordered.
		while (_dragPositions.Count > 0
			&& Time.unscaledTime - _dragPositions.First.Value.time > autoSwipeDetectionTimeInterval)
		{
			_dragPositions.RemoveFirst();
		}
	}

	/// <summary>
	/// Find out which of the pages is the closets of our position
	/// </summary>
	/// <returns>Page closest to the <paramref name="start">given point.</paramref></returns>
	private Vector2 GetClosestPage(Vector2 start)
	{
		Vector2 closest = Vector2.zero;
		float distance = float.PositiveInfinity;
		
		foreach (Vector2 position in _pagePositions)
		{
			if (Vector2.Distance(start, position) < distance)
			{
				distance = Vector2.Distance(start, position);
				closest = position;
			}
		}
		
		return closest;
	}

	private void UpdateDisplayedPage()
	{
		// The page is derived from the scroll position, and PageChanged fires only when it differs
		// from the last reported page.
		int page = this.currentPage;
		if (_lastPage == page)
			return;
		
		_lastPage = page;
		if (PageChanged != null)
			PageChanged();
    }
}
