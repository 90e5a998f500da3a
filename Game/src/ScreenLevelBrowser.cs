/*
 * Shows the levels of one pack as a paged grid of pooled cells inside a ScrollRectPager.
 * DisplayPack loads the pack and its progress, frees all pages and calls UpdateContent, which
 * sizes the pager and runs UpdateDisplayedPages; that method also runs on the pager's
 * DisplayedPagesChanged event, fills the displayed pages and frees the others. Page objects are
 * recycled, with a pageIndex of -1 marking a free page, and a screen size change frees every page
 * so cell positions are recomputed.
 */
using System.Collections.Generic;
using System.Linq;
using GarleVia.Libraries.Flow3D;
using PelnoNor.ScreenSystem;
using PelnoNor.Utils;
using I2.Loc;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
using Gamelogic.Grids;

/// <summary>
/// UI component displaying a grid with level cells.
/// Supports pagination to allow a potentially large number of cells to be displayed.
/// </summary>
public class ScreenLevelBrowser : TweenGUIScreen
{
	// #### INNER CLASSES ####

	/// <summary>
	/// Screen parameter.
	/// </summary>
	public sealed class Parameter
	{
		public readonly string PackSku;
		public readonly int ScrollToLevel;

		public Parameter (string packSku, int scrollToLevel)
		{
			PackSku = packSku;
			ScrollToLevel = scrollToLevel;
		}
	}


	/// <summary>
	/// Represents a screen page, comprised of a fixed number of cells.
	/// </summary>
	private sealed class Page
	{
		private RectGrid<GameObject> _grid;
		private RectPoint[] _cellPositions;
		private ScreenLevelBrowser _screen;

		private IMap3D<RectPoint> _gridMap;
		public int pageIndex = -1;
		private int _mapForIndex = -1;


		/// <summary>
		/// Builds a gridWidth × gridHeight grid (30 cells with the defaults 5×6), takes one pooled
		/// object per cell and records the grid's enumeration order in _cellPositions, so index i
		/// always names the same grid point.
		/// </summary>
		public Page (ScreenLevelBrowser screen)
		{
			_screen = screen;
			_grid = RectGrid<GameObject>.Rectangle(_screen.gridWidth, _screen.gridHeight);
			itemsCount = _grid.Count();
			_cellPositions = new RectPoint[itemsCount];

			int index = 0;
			foreach (var p in _grid)
			{
				_grid[p] = _screen.cellPool.nextPooledObject;
				_cellPositions[index++] = p;
			}
		}


		public int itemsCount { get; private set; }


		public void Reset ()
		{
			// A free page is left untouched; otherwise its cells are hidden and the map is
			// dropped, so the next GetCellPosition rebuilds it.
			if (pageIndex < 0) return;

			pageIndex = -1;
			foreach (var p in _grid)
			{
				var obj = _grid[p];
				if (obj != null) _grid[p].SetActive(false);
			}

			_gridMap = null;
		}


		public Vector3 GetCellPosition (int index)
		{
			var cellDimensions = _screen._cellDimensions;
			var pageSize = _screen._pager.pageSize;

			// The map is rebuilt when missing or when the page now holds another index. TranslateX
			// centers the row of pages on the origin: with 3 pages, page 0 shifts by (0 - 1) ×
			// pageSize.x and page 2 by +pageSize.x. The y scale of -1 makes grid rows run
			// downwards.
			if (_gridMap == null || _mapForIndex != pageIndex)
			{
				_gridMap =
					new RectMap(cellDimensions.HadamardMul(_screen.cellSpacing))
					.AnchorCellMiddleCenter()
					.WithWindow(new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height))
					.AlignMiddleCenter(_grid)
					.TranslateX((pageIndex - (_screen._pager.pageCount - 1) / 2f) * pageSize.x)
					.Scale(new Vector2(1f, -1f))
					.To3DXY();

				_mapForIndex = pageIndex;
			}

			return _gridMap[_cellPositions[index]];
		}


		public GameObject this[int index] { get { return _grid[_cellPositions[index]]; } }
	}
	// #### END OF INNER CLASSES ####

	public IndexedObjectPool cellPool;
	public Text textTotalStars;

	private readonly List<Page> _pages = new List<Page>();

	private IList<LevelStatus> _packProgress;
	private GarleVia.Libraries.Flow3D.LevelPacks.Entry _pack;
	private int _levelsPerPage;
	private int _scrollToLevel;
	private bool _firstUpdate;
	private Vector2 _cellDimensions;
	private ScrollRectPager _pager;

	public int gridWidth = 5;
	public int gridHeight = 6;

	public int horizontalMargin = 10;
	public int verticalMargin = 10;

	public Vector2 cellSpacing = new Vector2(1f, 1f);

	// --------------------------------------------------------
	private RectTransform parentTransform 
	{ 
		get { return (RectTransform)transform.parent; } 
	}


	public bool __CompilerHints()
	{
		var __compilerHints = new RectGrid<LevelBrowserCell>(1, 1);
		var __compilerHints2 = new ShapeStorageInfo<RectPoint>(default(IntRect), p => true);
		var __compilerHints3 = new RectShapeInfo<LevelBrowserCell>(__compilerHints2);
		return __compilerHints[__compilerHints.First()] == null || __compilerHints3.Translate(RectPoint.Zero) != null;
	}
	 

	protected override void Awake()
	{
		base.Awake();

		_pager = GetComponentInChildren<ScrollRectPager>();
		_pager.DisplayedPagesChanged += OnDisplayedPagesChanged;

		// Cell size from the pool's prefab, multiplied component-wise by cellSpacing to get the
		// grid step, e.g. 100×120 with spacing (1.1, 1) gives 110×120.
		_cellDimensions = cellPool.prefab.GetComponent<LevelBrowserCell>().Dimensions;
	}


	protected override void Start()
	{
		base.Start();

		// Does nothing until a pack has been set, since UpdateContent returns while _pack is null.
		UpdateContent();
	}


	protected override void OnAppearing(object objParam)
	{
		var param = (Parameter)objParam;
		// A negative ScrollToLevel asks for the pack's last opened level instead.
		int scrollToLevel = param.ScrollToLevel >= 0 ? 
			param.ScrollToLevel : 
			DataManager.current.GetLastOpenedLevel(param.PackSku);

		DisplayPack(param.PackSku, scrollToLevel);

		// set screen title
		App.current.screenTitle = _pack.Title;

		ScreenSizeObserver.current.SizeChanged += OnScreenSizeChanged;
	}


	protected override void OnDisappearing()
	{
		ScreenSizeObserver.current.SizeChanged -= OnScreenSizeChanged;
	}


	public void DisplayPack(string sku, int scrollToLevel)
	{
		// The total-stars text is shown only for the daily puzzle pack, whose puzzles are reloaded
		// if the day changed before the pack and its progress are read.
		bool isDailyPack = (sku == DailyPuzzlesManager.current.skuDailyPuzzlePack);
		textTotalStars.gameObject.SetActive(isDailyPack);
		if (isDailyPack)
		{
			DailyPuzzlesManager.current.ReloadDailyPuzzlesIfNewDay();
		}

		// set properties
		_pack = GarleVia.Libraries.Flow3D.LevelPacks.GetBySku(sku);
		_packProgress = PlayerProgressManager.current.GetPackProgress(_pack.Sku);
		_scrollToLevel = scrollToLevel;

		// update content
		_firstUpdate = true;
		_levelsPerPage = gridWidth * gridHeight;

		// UpdatePageContent skips any index a page already holds, so without this reset cells of
		// the previous pack would stay.
		foreach (var page in _pages)
		{
			page.Reset();
		}

		UpdateContent();

		// update total stars text
		if (isDailyPack)
		{
			// Adds the stored daily total to the stars in this pack's progress.
			textTotalStars.text = "<color=#BBB>" + ScriptLocalization.External.Total_Stars + ":</color> " + (DataManager.current.dailyTotalStars.Value + _packProgress.Sum(s => s.Stars));
		}
	}


	private void UpdateContent()
	{
		if (_pack == null) return;
		// Rounds up so a partial last page counts, e.g. 61 levels at 30 per page give 3 pages.
		int pageCount = Mathf.CeilToInt((float)_pack.LevelCount / _levelsPerPage);
		_pager.Initialize(pageCount);

		if (_firstUpdate)
		{
			_firstUpdate = false;
			_pager.ScrollToPage(0, animated: false);
		}

		UpdateDisplayedPages();
	}


	private void UpdateDisplayedPages()
	{
		// The handler is detached while this runs so a DisplayedPagesChanged raised by the pager
		// calls below cannot re-enter it.
		_pager.DisplayedPagesChanged -= OnDisplayedPagesChanged;

		// initialize displayed pages
		InitializePages(_pager.maxSimultaneousPagesDisplayed);

		// jump to specified level
		if (_scrollToLevel >= 0)
		{
			// Integer division gives the level's page, e.g. level 45 at 30 per page is page 1; the
			// request is then cleared so later updates don't jump again.
			_pager.ScrollToPage(_scrollToLevel / _levelsPerPage, animated: false);

			// no need to jump to level anymore
			_scrollToLevel = -1;
		}

		int currentlyTransitioningPage = _pager.currentPage;

		int first = _pager.firstDisplayedPage;
		int last = _pager.lastDisplayedPage;
		// With one displayed page its right neighbour is filled too; past the last page it gets
		// only hidden cells.
		if (first == last) last = first + 1;

		// unset outdated pages
		foreach (var page in _pages)
		{
			// Pages outside the displayed range are freed, except the pager's current page.
			if (page.pageIndex != currentlyTransitioningPage)
			{
				if (page.pageIndex < first || page.pageIndex > last)
					page.Reset();
			}
		}

		// update displayed pages
		for (int i = first; i <= last; i++)
		{
			UpdatePageContent(i);
		}

		_pager.DisplayedPagesChanged += OnDisplayedPagesChanged;
	}


	private void UpdatePageContent(int pageIndex)
	{
		if (_pages.Any(p => p.pageIndex == pageIndex)) return;

		int firstLevel = pageIndex * _levelsPerPage;

		Page page = _pages.FirstOrDefault(p => p.pageIndex < 0);
		// With no free page, the list is grown to maxSimultaneousPagesDisplayed + 1 pages.
		if (page == null)
		{
			Debug.LogWarning("SLB> Additional page created - shouldn't be necessary");
			InitializePages(_pager.maxSimultaneousPagesDisplayed + 1);
			page = _pages.First(p => p.pageIndex < 0);
		}

		page.pageIndex = pageIndex;

		// from left to right, top to bottom
		for (int i = 0; i < page.itemsCount; i++)
		{
			int level = firstLevel + i;
			var progress = level < _packProgress.Count ? _packProgress[level] : null;
			if (progress == null) progress = LevelStatus.None;

			var cell = page[i];

			// Cells past the pack's last level are hidden, so the last page may be partly empty.
			bool isEnabled = (level < _pack.LevelCount);

			cell.SetActive(isEnabled);

			if (isEnabled)
			{
				var lbc = cell.GetComponent<LevelBrowserCell>();
				// Passes the one-based level number, e.g. index 31 shows 32.
				lbc.UpdateContent(firstLevel + i + 1, progress);

				cell.transform.localPosition = page.GetCellPosition(i);

				// Pooled cells move between pages and packs, so old listeners go first; each
				// iteration has its own level local, while _pack is read at click time.
				cell.GetComponent<Button>().onClick.RemoveAllListeners();
				// no closure issues because of callback invocation timing
				cell.GetComponent<Button>().onClick.AddListener(() => 
				{
					ScreenManager.current.GoToScreen<ScreenGame>(new ScreenGame.Parameter(_pack.Sku, level, 0, 0));
				});
			}
		}
	}


	private void InitializePages(int pageCount)
	{
		for (int p = _pages.Count; p < pageCount; p++)
		{
			_pages.Add(new Page(this));
		}
	}


	private void OnScreenSizeChanged()
	{
		// Freeing each page drops its map, so refreshed cells take positions from the new
		// Screen.width and Screen.height.
		foreach (var page in _pages) page.Reset();
		UpdateContent();
	}


	private void OnDisplayedPagesChanged()
	{
		UpdateDisplayedPages();
	}
}
