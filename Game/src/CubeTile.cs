/*
 * Drives one tile's visuals on the cube. It holds the pooled pipe meshes drawn on the tile, tints
 * the tile quad by blending their colors, and widens its box collider along edges that have no
 * neighbouring tile. Initialize must run before the collider or pipe methods, because they read
 * puzzleTile. SetBaseState clears the tile and lays down the puzzle's starting content, AddPipe
 * then puts pipes on top, and UpdateDisplay recomputes the tint from the pipes present. Pipe
 * objects are taken from GameCubeConfig pools and given back through RemovePipe.
 */
using UnityEngine;
using System.Collections.Generic;
using PelnoNor.Utils;
using GarleVia.Libraries.Flow3D;
using Stopwatch = System.Diagnostics.Stopwatch;

public class CubeTile : MonoBehaviour
{
    #region Constants

    /// <summary>
    /// Slots in _pipeMeshes and _bridgesUsed for a bridge tile's horizontal and vertical pipe.
    /// </summary>
    const int BridgeIndex_LeftRight = 0;
    const int BridgeIndex_TopBottom = 1;

    #endregion

    #region Fields

    private BoxCollider _boxCollider;
    /// <summary>
    /// Captured in Awake so ResetColliderSize can undo any expansion.
    /// </summary>
    private Vector3 _baseColliderSize, _baseColliderCenter;
    private List<CubePipeMesh> _pipeMeshes;
    private Mesh _mesh;
    /// <summary>
    /// Set while the single pipe from SetBaseState is present, so the next AddPipe replaces that
    /// pipe instead of stacking on it.
    /// </summary>
    private bool _hasBaseState;
    private Color _currentVertexColor;
    /// <summary>
    /// Allocated only on bridge tiles; entry n says whether slot n has been drawn, and null means
    /// every pipe counts when blending.
    /// </summary>
    private bool[] _bridgesUsed;

    #endregion

    #region Properties

    /// <summary>
    /// The cube tile object attached to this GameObject
    /// </summary>
    public Tile puzzleTile { get; private set; }
    /// <summary>
    /// The tile's cube point position.
    /// </summary>
    public CubePoint point { get; private set; }

    #endregion

    #region Methods

    private void Awake()
    {
        _boxCollider = GetComponent<BoxCollider>();
        _baseColliderSize = _boxCollider.size;
        _baseColliderCenter = _boxCollider.center;

        _pipeMeshes = new List<CubePipeMesh>(1);

        _mesh = GetComponent<MeshFilter>().mesh;
    }

    public void Initialize(Tile tile)
    {
        this.puzzleTile = tile;
        this.point = tile.Point;
    }

    /// <summary>
    /// Restore the collider's original size and center.
    /// </summary>
    public void ResetColliderSize()
    {
        _boxCollider.center = _baseColliderCenter;
        _boxCollider.size = _baseColliderSize;
    }

    /// <summary>
    /// Update the collider's size only on side that doesn't have neighbors. This works to optimize mouse detection when tiles are small.
    /// </summary>
    /// <seealso cref="GameCubeConfig.colliderExpansionFactor"/>
    public void UpdateColliderSize()
    {
        // Only one side per axis is grown: if the left neighbour is missing the right side is not
        // checked, and the same holds for up and down. Each call adds again, so ResetColliderSize
        // must come first to avoid growing twice.
        if (this.puzzleTile.GetNeighbor(Direction.Left) == null)
        {
            IncreaseColliderSize(new Vector3(-0.5f, 0f, 0f), new Vector3(1f, 0f, 0f));
        }
        else if (this.puzzleTile.GetNeighbor(Direction.Right) == null)
        {
            IncreaseColliderSize(new Vector3(0.5f, 0f, 0f), new Vector3(1f, 0f, 0f));
        }

        if (this.puzzleTile.GetNeighbor(Direction.Up) == null)
        {
            IncreaseColliderSize(new Vector3(0f, 0.5f, 0f), new Vector3(0f, 1f, 0f));
        }
        else if (this.puzzleTile.GetNeighbor(Direction.Down) == null)
        {
            IncreaseColliderSize(new Vector3(0f, -0.5f, 0f), new Vector3(0f, 1f, 0f));
        }
    }

    private void IncreaseColliderSize(Vector3 center, Vector3 size)
    {
        float factor = GameCubeConfig.instance.colliderExpansionFactor;
        // Shifting the center by half the size growth moves only one face. With factor 0.2 on the
        // left, center x moves -0.1 and size x grows 0.2, so the left face moves out 0.2 and the
        // right face stays put.
        _boxCollider.center += center * factor;
        _boxCollider.size += size * factor;
    }

    /// <summary>
    /// Called when a puzzle is displayed.
    /// </summary>
    public void SetBaseState(CubePipeMesh.Type type, Color color)
    {
        ClearContent();

        if (this.puzzleTile.IsBridge)
        {
            // allow adding pipes at the same time on both vertical and horizontal orientations
            _bridgesUsed = new bool[2];

            _pipeMeshes.Add(CreatePipe(CubePipeMesh.Type.BridgeLine, GameCubeConfig.instance.bridgeColor, Direction.Left, Direction.Right, false));
            _pipeMeshes.Add(CreatePipe(CubePipeMesh.Type.BridgeLine, GameCubeConfig.instance.bridgeColor, Direction.Up, Direction.Down, false));
        }
        else if (type != CubePipeMesh.Type.Empty)
        {
            // Added before _hasBaseState is set, so AddPipe does not clear the tile it is filling.
            AddPipe(type, color, Direction.N, Direction.N, false);
            _hasBaseState = true;
        }
    }

    public void AddPipe(CubePipeMesh.Type type, Color color, Direction fromDir, Direction toDir, bool useFillerPipe)
    {
        if (this.puzzleTile.IsBridge)
        {
            // A pipe touching left or right goes into the horizontal slot; any other pair,
            // including up and down, goes into the vertical slot. This depends on SetBaseState
            // having already filled both slots.
            int n = (fromDir == Direction.Left || fromDir == Direction.Right || toDir == Direction.Left || toDir == Direction.Right) ? BridgeIndex_LeftRight : BridgeIndex_TopBottom;
            RemovePipe(_pipeMeshes[n]);
            _pipeMeshes[n] = CreatePipe(CubePipeMesh.Type.BridgeLine, color, fromDir, toDir, useFillerPipe);
            _bridgesUsed[n] = true;
            return;
        }

        // Without a base state, pipes on a non-bridge tile accumulate in the list.
        if (_hasBaseState)
        {
            ClearContent();
        }

        _pipeMeshes.Add(CreatePipe(type, color, fromDir, toDir, useFillerPipe));
    }

    private CubePipeMesh CreatePipe(CubePipeMesh.Type type, Color color, Direction fromDir, Direction toDir, bool useFillerPipe)
    {
        UnmanagedObjectPool pool = GameCubeConfig.instance.GetCubePipeMeshPool(type);
        var pipeMesh = pool.nextPooledObject.GetComponent<CubePipeMesh>();
        pipeMesh.transform.parent = this.transform;
        pipeMesh.transform.localPosition = Vector3.zero;
        // Gives a reused pool object the prefab's rotation and scale under this tile rather than
        // whatever it had before.
        pipeMesh.transform.localRotation = pool.prefab.transform.localRotation;
        pipeMesh.transform.localScale = pool.prefab.transform.localScale;
        pipeMesh.Initialize(type, color, fromDir, toDir, useFillerPipe);

        pipeMesh.gameObject.SetActive(true);
        return pipeMesh;
    }

    /// <summary>
    /// Called when clearing parent's result (clear(), new puzzle...)
    /// </summary>
    public void ClearContent()
    {
        if (_pipeMeshes.Count == 0)
        {
            return;
        }

        foreach (var pipeMesh in _pipeMeshes)
        {
            RemovePipe(pipeMesh);
        }
        _pipeMeshes.Clear();

        _hasBaseState = false;
        _bridgesUsed = null;
    }

    private void RemovePipe(CubePipeMesh pipeMesh)
    {
        var pool = GameCubeConfig.instance.GetCubePipeMeshPool(pipeMesh.type);

        // transform's children doesn't have any culling layer, so it doesn't matter if we put the parent onto the Culled layer.
        pool.DisableObject(pipeMesh.gameObject, true);
        pipeMesh.Cleanup();
    }

    /// <summary>
    /// Refresh the tile display using <see cref="CubePipeMesh"/>'s data.
    /// </summary>
    public void UpdateDisplay()
    {
        var blendedColor = this.pipesBlendedColor;
        // With no contributing pipe, or a Block pipe first, the tile falls back to the configured
        // base color.
        Color color = (blendedColor.HasValue ? blendedColor.Value * GameCubeConfig.instance.colorTileMultiplier : GameCubeConfig.instance.baseTileColor);
        SetVertexColors(color);
    }

    /// <summary>
    /// Setup the vertex colors on 4 quad corner vertices using the color as base color.
    /// </summary>
    private void SetVertexColors(Color color)
    {
        // Skips rebuilding the mesh color array when the color has not changed since the last
        // call.
        if (_currentVertexColor != color)
        {
            _mesh.colors = new Color[] { color, color, color, color, };
            _currentVertexColor = color;
        }
    }

    private Color? pipesBlendedColor
    {
        get
        {
            if (_pipeMeshes.Count == 0)
            {
                return null;
            }
            else if (this._pipeMeshes[0].type == CubePipeMesh.Type.Block)
            {
                return null;
            }

            Color? blendedColor = null;
            for (int n = 0; n < this._pipeMeshes.Count; n++)
            {
                // On a bridge, an unused slot still holds its placeholder pipe and is left out; if
                // neither slot is used the result is null.
                if (_bridgesUsed == null || _bridgesUsed[n])
                {
                    // Each further pipe is blended into the running color at factor .5, so the
                    // order of _pipeMeshes affects the result.
                    blendedColor = (blendedColor.HasValue ? ColorUtils.GetColorBlend(blendedColor.Value, this._pipeMeshes[n].color, .5f) : this._pipeMeshes[n].color);
                }
            }

            return blendedColor;
        }
    }

    #endregion
}
