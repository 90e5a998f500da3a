/*
 * Builds and drives the on-screen view of a CubePuzzle. ShowPuzzle creates one CubeTile per puzzle
 * cell on one to six faces, places and scales the cube to fit the camera, and configures the
 * rotation and input controllers. Input events flow through PerformSelect, PerformMove and
 * PerformUnselect into the puzzle's Select, MoveTo and Deselect, and RefreshCube redraws every
 * tile from puzzle state after each change. A short time-stamped history of touched tiles lets
 * TryAutocorrectLastMove and TryAutocorrectEndingDot rewrite the selected path after quick,
 * imprecise drags. ShowPuzzle must run before any input or RefreshCube, since both read _puzzle
 * and _tileGrid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game;
using GarleVia.Libraries.Flow3D;
using GarleVia.Utils.Extensions;
using PelnoNor.ScreenSystem;
using PelnoNor.UnityComponents;
using TMPro;
using UnityEngine;

public class GameCube : MonoBehaviour
{
    /// <summary>
    /// Raised at the end of every PerformUnselect, after the puzzle has been deselected and
    /// redrawn.
    /// </summary>
    public event Action MovePlayed;

    private const string CharLabels = "ABCDEFGHJKLMNOPQRSTUVWXYZ";

    [Header("Configuration")] public bool displayLabels;
    public bool useSelectionCircleIfRotationEnabled;
    public bool useLongClickIfRotationEnabled;
    public bool selectFromEndingsOnlyIfRotationEnabled;
    public bool reduceFpsWhenIdle;
    public bool showPaths = true;
    public bool allowMoveOverPipes;
    public int selectionCircleDip = 100;
    public int selectionCircleDipIfRotationEnabled = 100;
    public bool useSelectionCircle = true;
    public bool increaseEdgeCollidersSize = true;
    public bool lockRevealedHints = true;
    public bool allowEndingDotAutoCorrection = true;
    public float endingDotAutoCorrectionMaxTime = 0.2f;
    public float pathAutoCorrectionMaxTime = 0.3f;
    /// <summary>
    /// Copied into the puzzle's MaxPathfindingPathLength before each MoveTo; the second value
    /// applies when rotation is enabled.
    /// </summary>
    public int maxPathfindingPathLength = 5;
    public int maxPathfindingPathLengthWithRotation = 2;
    /// <summary>
    /// Degrees the multi-face cube is tilted around the world left axis in ShowPuzzle.
    /// </summary>
    public int rotationAngle = 30;
    /// <summary>
    /// Per-cell size caps in dip, converted to pixels with screen dpi / 160 when the cube is
    /// scaled.
    /// </summary>
    public int maxDipPerSizeUnit = 200;
    public int maxDipPerSizeUnit6Sides = 250;
    public float scaleMultiplier6Sides = 1;
    /// <summary>
    /// Percent of margin per side; ShowPuzzle doubles it, so 5 leaves 90% of the width or height.
    /// </summary>
    public Vector2 cameraMarginPercent = new Vector2(5, 5);
    public Color emptyColor;
    public float baseSoundPitch = 1f;
    public float pitchIncrease = 0.1f;

    [Header("Objects")] public SelectionCircle selectionCircle;
    public Transform tilePrefab;
    public Transform labelPrefab;
    public Transform baseTileParent;
    public CubeRotationController rotationController;
    public CubeInputController inputController;
    public AudioClip selectionSound;
    public float pitchIncreaseIfNotConnected;

    /// <summary>
    /// _allTiles is the flat list used for iteration; _tileGrid is indexed by face and then the
    /// puzzle's two in-face coordinates, in the same order they were passed to GetTile when the
    /// tiles were built.
    /// </summary>
    private List<CubeTile> _allTiles;
    private CubeTile[][][] _tileGrid;
    private readonly List<Transform> _labelTransforms = new List<Transform>();
    /// <summary>
    /// Holds at most the four most recently touched tiles with their times; it is cleared on
    /// release, when the path shrinks and after any autocorrection.
    /// </summary>
    private readonly LinkedList<HistoryEntry> _historyEntries = new LinkedList<HistoryEntry>();

    private Quaternion _baseRotation;
    private CubePuzzle _puzzle;
    private AudioSource _audioSource;
    /// <summary>
    /// Lets PerformMove ignore repeated events while the pointer stays on the same tile.
    /// </summary>
    private CubeTile _lastSelectedTile;
    /// <summary>
    /// Counts successful MoveTo calls in the current drag; the selection sound plays only if it is
    /// above zero.
    /// </summary>
    private int _validTouches;
    /// <summary>
    /// Connections made on the current puzzle that are not yet added to the stored total.
    /// </summary>
    private int _dotsConnected;
    /// <summary>
    /// Set while a long click is in progress; a color of 0 means none.
    /// </summary>
    private int _longClickColor;
    private CubeTile _longClickTile;

    public float faceWorldWidth { get; private set; }

    private static Color[] pathColors { get { return PuzzleThemeManager.current.currentTheme.PathColors; } }
    private static Camera gameCamera { get { return CameraManager.current.gameCamera; } }

    public CubePuzzle displayedPuzzle { get { return _puzzle; } }
    /// <summary>
    /// More than three faces is treated as a rotatable cube; one to three faces give a fixed view.
    /// </summary>
    private bool rotationEnabled { get { return _puzzle != null && _puzzle.Faces > 3; } }

    #region MonoBehaviour

    private void Awake()
    {
        useGUILayout = false;

        _baseRotation = transform.localRotation;
        _audioSource = GetComponent<AudioSource>();

        gameObject.SetActive(false);

        inputController.PerformSelect += PerformSelect;
        inputController.PerformMove += PerformMove;
        inputController.PerformUnselect += PerformUnselect;

        // A long click resolves the tile under the pointer and the color it would select, so the
        // selection circle can show that color before selection starts; PerformSelect later reuses
        // _longClickTile instead of raycasting again.
        inputController.LongClickStarted += mousePos =>
        {
            var tileTransform = GetTileTransformAtScreenPosition(mousePos);
            _longClickTile = tileTransform != null ? tileTransform.GetComponent<CubeTile>() : null;
            // A miss leaves the color at 0, which DisplaySelectionCircle treats as no color.
            _longClickColor = tileTransform != null ? _puzzle.FindColorToSelect_Playing(_longClickTile.puzzleTile) : 0;
            UpdateFPS();
        };
        inputController.LongClickPending += (mousePos, progress) => { DisplaySelectionCircle(mousePos, progress); };
        // The cancellation flag is ignored; the long-click state is always cleared and the circle
        // hidden.
        inputController.LongClickCancelled += isCancelled =>
        {
            _longClickColor = 0;
            _longClickTile = null;
            selectionCircle.gameObject.SetActive(false);
            UpdateFPS();
        };
    }

    private void Start()
    {
        selectionCircle.gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        UpdateFPS();
    }

    /// <summary>
    /// Caps the frame rate at 30 only while the game screen is steady and there is no input. Every
    /// other case, including an inactive cube, keeps the app's full rate, so OnDisable restores it.
    /// </summary>
    public void UpdateFPS()
    {
        if (!reduceFpsWhenIdle || ScreenManager.current == null || App.current == null) return;

        var screenGame = ScreenManager.current.displayedScreen as ScreenGame;

        bool isActive = !gameObject.activeInHierarchy
                        || inputController.hasActiveInput
                        || screenGame == null
                        || screenGame.isAppearing
                        || screenGame.isDisappearing;

        Application.targetFrameRate = isActive ? App.current.frameRate : 30;
    }

    #endregion

    /// <summary>
    /// Each tile's content is cleared before its object is destroyed; _allTiles set to null marks
    /// that no cube is built, which also makes the first call a no-op.
    /// </summary>
    private void DestroyCubeObjects()
    {
        if (_allTiles == null) return;

        foreach (var tile in _allTiles)
        {
            tile.ClearContent();
            Destroy(tile.gameObject);
        }

        foreach (var labelTransform in _labelTransforms)
        {
            Destroy(labelTransform.gameObject);
        }
        _labelTransforms.Clear();
        _allTiles = null;
    }

    #region Public API

    /// <summary>
    /// Moves the per-puzzle connection count into the stored total and resets it, so counts from
    /// the previous puzzle are kept before ShowPuzzle replaces it.
    /// </summary>
    private void AddDotsConnectedToTotal()
    {
        if (_dotsConnected > 0)
        {
            DataManager.current.dotsConnected.Value += _dotsConnected;
            _dotsConnected = 0;
        }
    }

    public void ShowPuzzle(CubePuzzle puzzle)
    {
        AddDotsConnectedToTotal();
        _puzzle = puzzle;
        _puzzle.AllowMoveOverPipes = allowMoveOverPipes;

        DestroyCubeObjects();

        // Scale and rotation are reset so tile positions are laid out in the local space of an
        // unrotated, unscaled cube.
        transform.localScale = Vector3.one;
        transform.localRotation = _baseRotation;

        var gridSize = _puzzle.Size;
        _allTiles = new List<CubeTile>();
        _tileGrid = new CubeTile[_puzzle.Faces][][];
        for (var f = 0; f < _puzzle.Faces; f++)
        {
            _tileGrid[f] = new CubeTile[gridSize][];
            for (var y = 0; y < gridSize; y++)
            {
                _tileGrid[f][y] = new CubeTile[gridSize];
            }
        }

        for (var f = 0; f < _puzzle.Faces; f++)
        {
            for (var y = 0; y < gridSize; y++)
            {
                for (var x = 0; x < gridSize; x++)
                {
                    GarleVia.Libraries.Flow3D.Tile puzzleTile = _puzzle.GetTile(f, y, x);

                    // Centers the grid on the origin. For example, with size 5 the offset is 2.5,
                    // and face 2 cells run from x = -2 at y = 0 to x = 2 at y = 4.
                    var offset = gridSize / 2f;
                    Vector3 pos;
                    Quaternion rot;

                    if (_puzzle.Faces == 1)
                    {
                        pos = new Vector3(-offset + y + 0.5f, offset - x);
                        rot = Quaternion.identity;
                    }
                    else
                    {
                        // Each face lies on one side plane at plus or minus offset (face 0 at x =
                        // -offset, 1 at y = +offset, 2 at z = -offset, 3 at y = -offset, 4 at x =
                        // +offset, 5 at z = +offset), and its tiles get the matching rotation.
                        switch (f)
                        {
                            case 0:
                                pos = new Vector3(-offset, y + 0.5f - offset, gridSize - x - 0.5f - offset);
                                rot = Quaternion.Euler(0, 90, 90);
                                break;

                            case 1:
                                pos = new Vector3(y + 0.5f - offset, offset, gridSize - x - 0.5f - offset);
                                rot = Quaternion.Euler(90, 0, 0);
                                break;

                            case 2:
                                pos = new Vector3(y + 0.5f - offset, gridSize - x - 0.5f - offset, -offset);
                                rot = Quaternion.Euler(0, 0, 0);
                                break;

                            case 3:
                                pos = new Vector3(y + 0.5f - offset, -offset, x + 0.5f - offset);
                                rot = Quaternion.Euler(-90, 0, 0);
                                break;

                            case 4:
                                pos = new Vector3(offset, gridSize - x - 0.5f - offset, y + 0.5f - offset);
                                rot = Quaternion.Euler(0, -90, 0);
                                break;

                            case 5:
                                pos = new Vector3(gridSize - y - 0.5f - offset, gridSize - x - 0.5f - offset, offset);
                                rot = Quaternion.Euler(180, 0, 180);
                                break;

                            default:
                                throw new Exception("Can't create cube: Too many faces (" + _puzzle.Faces + ")");
                        }
                    }

                    var tileTransform = Instantiate(tilePrefab);
                    var tile = tileTransform.GetComponent<CubeTile>();

                    // Parenting to baseTileParent is what GetTileTransformAtScreenPosition checks
                    // to recognize a tile hit.
                    tileTransform.parent = baseTileParent;
                    tileTransform.localPosition = pos;
                    tileTransform.localRotation = rot;

                    tile.Initialize(puzzleTile);
                    _tileGrid[f][y][x] = tile;
                    _allTiles.Add(tile);

                    if (displayLabels && puzzleTile.Type == TileType.Dot)
                    {
                        var labelTransform = Instantiate(labelPrefab);
                        var labelText = labelTransform.GetComponent<TextMeshPro>();

                        var color = pathColors[puzzleTile.DotColor - 1];
                        // Light path colors get black text. For example, yellow (1, 1, 0) sums to
                        // 2, above 1.5.
                        if (color.r + color.g + color.b > 1.5f)
                        {
                            labelText.color = Color.black;
                        }
                        labelText.text = string.Empty + CharLabels[puzzleTile.DotColor - 1];

                        labelTransform.transform.SetParent(tileTransform.transform, false);
                        labelTransform.transform.localPosition = labelPrefab.transform.localPosition;
                        // Labels on face 0 get an extra -90 degree turn around z; all other faces
                        // keep the tile's orientation.
                        labelTransform.transform.localRotation = f == 0 ? Quaternion.Euler(0, 0, -90) : Quaternion.identity;
                        labelTransform.transform.localScale = Vector3.one;
                        _labelTransforms.Add(labelTransform);
                    }
                }
            }
        }

        RefreshCube();

        _puzzle.CanSelectPathsFromEndingOnly = rotationEnabled && selectFromEndingsOnlyIfRotationEnabled;

        if (_puzzle.Faces == 1)
        {
            transform.localRotation = Quaternion.identity;
        }
        else
        {
            // RotateAround also moves the transform, so the position is saved and restored to
            // change only the orientation.
            Vector3 pos = transform.position;
            transform.localRotation = Quaternion.Euler(0, 315, 0);
            transform.RotateAround(new Vector3(0.5f, 0.5f, 0.5f), Vector3.left, rotationAngle);
            transform.position = pos;
        }
        baseTileParent.transform.localRotation = Quaternion.identity;

        // Fits the cube to the screen. The pixel width is capped by the dip limit times the grid
        // size, then turned into world units through the camera's orthographic height and viewport
        // height. Each limit is divided by the grid size times a fixed factor, and the smaller
        // scale wins. For example, an orthographic size of 5 with 5% margins gives maxWorldHeight
        // 9, and for size 5 that gives 9 / 7.85 ≈ 1.15.
        var maxDip = (rotationEnabled ? maxDipPerSizeUnit6Sides : maxDipPerSizeUnit) * (App.current.screenDpi / 160f);
        var maxWidth = Math.Min(Screen.width, maxDip * gridSize);
        var maxOrtho = gameCamera.orthographicSize * 2;
        var maxWorldWidth = maxOrtho * maxWidth / (Screen.height * gameCamera.rect.height) * (1 - cameraMarginPercent.x / 100f * 2);
        var maxWorldHeight = maxOrtho * (1 - cameraMarginPercent.y / 100f * 2);
        var scaleFromWidth = maxWorldWidth / (gridSize * 1.4f);
        var scaleFromHeight = maxWorldHeight / (gridSize * 1.57f);
        var scale = Math.Min(scaleFromWidth, scaleFromHeight);
        if (rotationEnabled) scale *= scaleMultiplier6Sides;
        transform.localScale = new Vector3(scale, scale, scale);

        // World width of one face after scaling.
        faceWorldWidth = scale * puzzle.Size;

        inputController.selectAfterLongClickOnly = rotationEnabled && useLongClickIfRotationEnabled;

        rotationController.enabled = rotationEnabled;
        rotationController.isSlowdown = false;
        rotationController.gameCube = this;
        rotationController.gameCamera = gameCamera;
        // Called after the cube's rotation and scale are final and the controller's references are
        // set.
        rotationController.UpdateMeasurements();
        var quadFixedDipSize = selectionCircle.GetComponent<QuadFixedDipSize>();
        var selectionCircleDip = rotationEnabled ? selectionCircleDipIfRotationEnabled : this.selectionCircleDip;
        quadFixedDipSize.dipWidth = selectionCircleDip;
        quadFixedDipSize.dipHeight = selectionCircleDip;
        quadFixedDipSize.UpdateSize();

        GC.Collect();
    }

    #endregion

    #region Playing

    /// <summary>
    /// Clearing _lastSelectedTile ensures the first touch is never skipped as a duplicate.
    /// </summary>
    private void PerformSelect(Vector2 position)
    {
        _lastSelectedTile = null;
        if (_longClickTile != null)
        {
            PerformMove(_longClickTile, true);
            _longClickTile = null;
        }
        else
        {
            PerformMove(position, true);
        }
        UpdateFPS();
    }

    /// <summary>
    /// The circle follows the pointer even when the drag is over no tile.
    /// </summary>
    private void PerformMove(Vector2 position)
    {
        DisplaySelectionCircle(position);
        PerformMove(position, false);
    }

    private void PerformMove(Vector2 position, bool isFirst)
    {
        var tileTransform = GetTileTransformAtScreenPosition(position);
        if (tileTransform != null)
        {
            PerformMove(tileTransform.GetComponent<CubeTile>(), isFirst);
        }
    }

    /// <summary>
    /// With isFirst, a new selection starts, and a successful Select records history, enlarges
    /// colliders and slows rotation. Otherwise the path is extended with MoveTo.
    /// </summary>
    private void PerformMove(CubeTile selectedTile, bool isFirst = false)
    {
        if (_lastSelectedTile == selectedTile) return;
        _lastSelectedTile = selectedTile;

        if (isFirst)
        {
            _validTouches = 0;
            if (_puzzle.Select(selectedTile.puzzleTile))
            {
                AddHistoryEntry(selectedTile.puzzleTile);
                ExtendColliders(true);
                rotationController.isSlowdown = true;
            }
        }
        else
        {
            _puzzle.MaxPathfindingPathLength = rotationEnabled ? maxPathfindingPathLengthWithRotation : maxPathfindingPathLength;
            // Length before the move, so the number of tiles MoveTo added can be computed.
            var prevSelectedPathLength = _puzzle.SelectedPath != null ? _puzzle.SelectedPath.Length : 0;
            if (_puzzle.MoveTo(selectedTile.puzzleTile, true))
            {
                ++_validTouches;
                var selectedPath = _puzzle.SelectedPath;
                var currentSelectedPathLength = selectedPath.Length;
                var pathLengthDiff = currentSelectedPathLength - prevSelectedPathLength;
                // A shorter path means the drag went back; history is reset to just the new last
                // tile.
                if (pathLengthDiff < 0)
                {
                    _historyEntries.Clear();
                    AddHistoryEntry(selectedPath[currentSelectedPathLength - 1]);
                }
                else
                {
                    // Each added tile is recorded in path order, and autocorrection is tried with
                    // the count of tiles added after it. For example, with 3 added tiles the
                    // offsets are 2, 1, 0. The loop stops once a correction is applied, since
                    // history has been cleared.
                    for (var i = 0; i < pathLengthDiff; i++)
                    {
                        AddHistoryEntry(selectedPath[currentSelectedPathLength - pathLengthDiff + i]);
                        if (TryAutocorrectLastMove(pathLengthDiff - 1 - i))
                            break;
                    }
                }
            }
            else if (allowEndingDotAutoCorrection)
            {
                var selectedPath = _puzzle.SelectedPath;

                if (selectedPath == null || selectedPath.Length == 0) return;

                var tile = selectedPath.LastTile;
                if (tile.Type != TileType.None) return;

                // It's an empty tile in a path. Check if we touched next to a path ending dot.
                var endingDotTile =
                    tile.Neighbors.FirstOrDefault(n => n.Type == TileType.Dot && n.DotColor == selectedPath.Color && n.ColorCount == 0);
                if (endingDotTile != null && selectedTile.puzzleTile.IsAdjacentTo(endingDotTile))
                {
                    // _lastSelectedTile is already the touched tile, so this nested call on the
                    // dot tile passes the duplicate check.
                    PerformMove(GetTile(endingDotTile.Point));
                }
            }
        }
        RefreshCube();
    }

    private void PerformUnselect(Vector2 position)
    {
        // Runs first, while history and the selection still exist.
        TryAutocorrectEndingDot();

        ExtendColliders(false);
        rotationController.isSlowdown = false;
        if (_validTouches > 0)
        {
            var selectedPath = _puzzle.SelectedPath;
            // A drag counts as a connection when the selected path ends on a Dot.
            var connected = selectedPath != null && selectedPath.Length > 0 && selectedPath[selectedPath.Length - 1].Type == TileType.Dot;
            if (connected) _dotsConnected++;
            // Pitch rises with filled paths. For example, base 1, 3 filled paths and increase 0.1
            // give 1.3, plus pitchIncreaseIfNotConnected when the drag ended unconnected.
            _audioSource.pitch = baseSoundPitch + _puzzle.FilledPaths * pitchIncrease + (connected ? 0 : pitchIncreaseIfNotConnected);
            _audioSource.PlayOneShot(selectionSound);
            _validTouches = 0;
        }

        _historyEntries.Clear();

        selectionCircle.gameObject.SetActive(false);
        _puzzle.Deselect();
        _lastSelectedTile = null;
        RefreshCube();
        if (MovePlayed != null) MovePlayed();
        
        UpdateFPS();
    }

    /// <summary>
    /// Applies only when the option is set and rotation is off; colliders grow on select and are
    /// reset on release.
    /// </summary>
    private void ExtendColliders(bool extend)
    {
        if (increaseEdgeCollidersSize && !rotationEnabled && _allTiles != null)
        {
            foreach (var tile in _allTiles)
            {
                if (extend) tile.UpdateColliderSize();
                else tile.ResetColliderSize();
            }
        }
    }

    /// <summary>
    /// Keeps only the four newest entries by dropping the oldest.
    /// </summary>
    private void AddHistoryEntry(GarleVia.Libraries.Flow3D.Tile tile)
    {
        _historyEntries.AddLast(new HistoryEntry(Time.time, tile));
        if (_historyEntries.Count > 4)
        {
            _historyEntries.RemoveFirst();
        }
    }

    /// <summary>
    /// Rewrites the selected path when recent history shows a detour, at offsetFromEnd tiles from
    /// the end, and clears history when it does. No correction is made if any considered entry is a
    /// bridge, or if fewer than three entries exist.
    /// </summary>
    private bool TryAutocorrectLastMove(int offsetFromEnd)
    {
        if (_historyEntries.Count < 3) return false;
        // Don't fix bridges
        var entries = new[]
        {
            _historyEntries.First.Value,
            _historyEntries.First.Next.Value,
            _historyEntries.First.Next.Next.Value,
            _historyEntries.Count >= 4 ? _historyEntries.First.Next.Next.Next.Value : null,
        };
        foreach (var entry in entries)
        {
            if (entry != null && entry.SelectedTile.IsBridge) return false;
        }

        // Then try to find closed zig-zag.
        // Since there should be no other forks, zig-zag can only be entered from 1 tile.
        // This in turn means that only 1st same point out of 4 could be the entering one.

        if ((_historyEntries.Count == 4) && ((Time.time - entries[1].Time) < pathAutoCorrectionMaxTime))
        {
            var res = entries[0].SelectedTile;
            var up = entries[1].SelectedTile;
            var down = entries[2].SelectedTile;
            var last = entries[3].SelectedTile;
            if (res != up && res != down && res != last && up != down && up != last && down != last && res.IsAdjacentTo(last))
            {
                // Perform auto-correction
                _puzzle.SelectedPath.ClearTilesFromEnd(offsetFromEnd, 3);
                _puzzle.SelectedPath.InsertTileFromEnd(offsetFromEnd, last);
                _historyEntries.Clear();
                return true;
            }
        }

        // No sense in walking back if the last move is so far back in time.
        var historyOffset = entries[3] == null ? 0 : 1;
        // If those three touches are on three different faces within the time limit, two tiles are
        // cleared and the third entry's tile is inserted.
        if ((_historyEntries.Count >= 3) && ((Time.time - entries[historyOffset].Time) < pathAutoCorrectionMaxTime))
        {
            var res = entries[historyOffset + 0].SelectedTile.Point.Face;
            var up = entries[historyOffset + 1].SelectedTile.Point.Face;
            var down = entries[historyOffset + 2].SelectedTile.Point.Face;
            if (res != up && res != down && up != down)
            {
                // Perform auto-correction
                _puzzle.SelectedPath.ClearTilesFromEnd(offsetFromEnd, 2);
                _puzzle.SelectedPath.InsertTileFromEnd(offsetFromEnd, entries[historyOffset + 2].SelectedTile);
                _historyEntries.Clear();
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// On release within endingDotAutoCorrectionMaxTime of the last touch, the path is extended to
    /// the same-colored dot with ColorCount 0 next to its last tile, but only if that last tile is
    /// the last touched one.
    /// </summary>
    private void TryAutocorrectEndingDot()
    {
        if (!allowEndingDotAutoCorrection || _historyEntries.Count == 0) return;
        
        var lastHistoryEntry = _historyEntries.Last.Value;
        if (Time.time - lastHistoryEntry.Time >= endingDotAutoCorrectionMaxTime)
        {
            return;
        }
        var lastHistoryTile = lastHistoryEntry.SelectedTile;

        var selectedPath = _puzzle.SelectedPath;
        if (selectedPath == null || selectedPath.LastTile != lastHistoryTile) return;

        var endingDotTile =
            lastHistoryTile.Neighbors.FirstOrDefault(n => n.Type == TileType.Dot && n.DotColor == selectedPath.Color && n.ColorCount == 0);
        if (endingDotTile != null)
        {
            PerformMove(GetTile(endingDotTile.Point));
        }
    }

    #endregion

    #region Selection circle

    /// <summary>
    /// progress is 1 during drags; a long click in progress passes a partial fill.
    /// </summary>
    private void DisplaySelectionCircle(Vector2 screenPosition, float progress = 1)
    {
        // The circle is hidden when disabled or when rotation is on without
        // useSelectionCircleIfRotationEnabled.
        if (!useSelectionCircle || _puzzle == null || rotationEnabled && !useSelectionCircleIfRotationEnabled)
        {
            selectionCircle.gameObject.SetActive(false);
            return;
        }

        // The long-click color takes precedence over the selected path's color; with neither, the
        // circle is left as it was.
        var curColor = _longClickColor > 0 ? _longClickColor : _puzzle.SelectedColor;
        if (curColor > 0)
        {
            var color = pathColors[curColor - 1];
            var worldPos = gameCamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 0));
            selectionCircle.gameObject.SetActive(true);
            selectionCircle.transform.position = new Vector3(worldPos.x, worldPos.y, -9);
            selectionCircle.transform.rotation = Quaternion.identity;
            selectionCircle.SetFillAmountAndUpdate(progress, color);
        }
    }

    #endregion

    #region Cube Rendering 

    /// <summary>
    /// Three passes: every tile gets its base state, then every path adds its pipes, then every
    /// tile updates its display. It must run after ShowPuzzle, since it reads _puzzle and
    /// _tileGrid.
    /// </summary>
    public void RefreshCube()
    {
        foreach (var t in _puzzle.AllTiles)
        {
            var type = t.Type == TileType.Block ? CubePipeMesh.Type.Block : (t.Type == TileType.Dot ? CubePipeMesh.Type.Dot : CubePipeMesh.Type.Empty);
            var color = t.Type == TileType.Dot ? pathColors[t.DotColor - 1] : (t.Type == TileType.Block ? Color.white : emptyColor);
            GetTile(t.Point).SetBaseState(type, color);
        }

        // Make sure selected path (if any) is above everything else
        var selectedPath = _puzzle.SelectedPath;

        foreach (var path in _puzzle.Paths)
        {
            var len = path.Length;
            for (var i = 0; i < len; i++)
            {
                var tile = path[i];
                // A non-selected path stops drawing at its first non-bridge tile that the selected
                // path also contains, so the rest of that path is not drawn. For example, a red
                // path crossed by the selected blue path stops at the crossing.
                if (selectedPath != null && !tile.IsBridge && selectedPath.Color != path.Color && selectedPath.Contains(tile)) break;

                var fromDir = i > 0 ? tile.GetDirectionTo(path[i - 1]) : Direction.None;
                var toDir = i < len - 1 ? tile.GetDirectionTo(path[i + 1]) : Direction.None;
                var tileType = GetTileType(tile, fromDir, toDir);
                var tileColor = pathColors[path.Color - 1];
                if (showPaths || tile.Type == TileType.Dot)
                {
                    // Marks pipes whose next tile is on another face.
                    var renderToCubeCorner = showPaths
                                             && i < len - 1
                                             && path[i + 1].Point.Face != tile.Point.Face;
                    GetTile(tile.Point).AddPipe(tileType, tileColor, fromDir, toDir, renderToCubeCorner);
                }
            }
        }

        foreach (var tile in _allTiles)
        {
            tile.UpdateDisplay();
        }
    }

    /// <summary>
    /// Blocks stay blocks, and with paths hidden only dots and empty cells are drawn. Dots with a
    /// neighbor on the path become ConnectedDot, path ends become LineEnd, and other tiles are a
    /// Line when their two directions are opposite and a Corner otherwise.
    /// </summary>
    private CubePipeMesh.Type GetTileType(GarleVia.Libraries.Flow3D.Tile tile, Direction fromDir, Direction toDir)
    {
        if (tile.Type == TileType.Block) return CubePipeMesh.Type.Block;

        if (!showPaths) return tile.Type == TileType.Dot ? CubePipeMesh.Type.Dot : CubePipeMesh.Type.Empty;

        if (tile.Type == TileType.Dot)
        {
            return fromDir == Direction.None && toDir == Direction.None ? CubePipeMesh.Type.Dot : CubePipeMesh.Type.ConnectedDot;
        }

        // Tile is from a path
        if (fromDir == Direction.None || toDir == Direction.None) return CubePipeMesh.Type.LineEnd;

        return fromDir.IsOpposite(toDir) ? CubePipeMesh.Type.Line : CubePipeMesh.Type.Corner;
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Only hits whose parent is baseTileParent count as tiles; any other hit or a miss returns
    /// null.
    /// </summary>
    private Transform GetTileTransformAtScreenPosition(Vector3 position)
    {
        var ray = gameCamera.ScreenPointToRay(position);
        RaycastHit hitInfo;
        if (Physics.Raycast(ray, out hitInfo) && hitInfo.transform.parent == baseTileParent.transform)
        {
            return hitInfo.transform;
        }
        return null;
    }

    private CubeTile GetTile(int face, int x, int y)
    {
        return _tileGrid[face][x][y];
    }

    /// <summary>
    /// Index order matches how ShowPuzzle filled _tileGrid.
    /// </summary>
    private CubeTile GetTile(CubePoint pt)
    {
        return _tileGrid[pt.Face][pt.X][pt.Y];
    }

    #endregion

    /// <summary>
    /// A touched tile and the Time.time at which it was recorded.
    /// </summary>
    private sealed class HistoryEntry
    {
        public readonly float Time;
        public readonly GarleVia.Libraries.Flow3D.Tile SelectedTile;

        public HistoryEntry(float time, GarleVia.Libraries.Flow3D.Tile selectedTile)
        {
            Time = time;
            SelectedTile = selectedTile;
        }
    }
}
