/*
 * Sets up one pipe piece on the cube board: its kind, its color material and its orientation from
 * the entry and exit directions, plus an optional pooled filler corner. Initialize first releases
 * any filler left from a previous setup. It then stores the type and color, assigns a color
 * material from GameCubeConfig and turns the mesh through RotatePipe. RotatePipe reduces the
 * direction pair to a single direction. GetDirectionRotation maps that direction to an Euler turn
 * whose axis depends on the piece type. Cleanup, which Initialize also calls, hands the filler
 * back to its pool.
 */
using System;
using GarleVia.Libraries.Flow3D;
using PelnoNor.Utils;
using UnityEngine;

public class CubePipeMesh : MonoBehaviour
{
    #region Properties and Fields

    private Transform _fillerPipe;
    /// <summary>
    /// Cached in Awake; Initialize depends on it already being set.
    /// </summary>
    private MeshRenderer _meshRenderer;

    public Type type { get; private set; }
    public Color color { get; private set; }

    #endregion

    private void Awake()
    {
        _meshRenderer = GetComponent<MeshRenderer>();
    }

    public void Initialize(Type type, Color color, Direction fromDir, Direction toDir, bool useFillerPipe)
    {
        Cleanup();
        this.type = type;
        this.color = color;
        // Block pieces keep their current material and orientation.
        if (type != Type.Block)
        {
            // Assigned as sharedMaterial, so no per-renderer material copy is made.
            _meshRenderer.sharedMaterial = GameCubeConfig.instance.GetOrCreatePipeMaterial(color);
            RotatePipe(fromDir, toDir);
        }
        if (useFillerPipe)
        {
            _fillerPipe = GameCubeConfig.instance.poolFillerCorner.nextPooledObject.transform;
            // The filler is parented to this piece's parent, not to the piece, so the piece's
            // rotation does not turn it. It sits half of toDir out, in the parent's local space.
            _fillerPipe.parent = transform.parent;
            _fillerPipe.localScale = Vector3.one;
            _fillerPipe.localPosition = toDir.AsVector3()/2f;
            _fillerPipe.localRotation = GetFillerPipeRotation(toDir);
            _fillerPipe.GetComponent<MeshRenderer>().sharedMaterial = GameCubeConfig.instance.GetOrCreatePipeMaterial(color);
            _fillerPipe.gameObject.SetActive(true);
        }
    }

    private void RotatePipe(Direction fromDir, Direction toDir)
    {
        if (type == Type.Dot)
        {
            // A dot with one link points toward that link; with no link or two links it keeps its
            // base orientation.
            if (fromDir == Direction.NONE && toDir != Direction.NONE)
            {
                ApplyRotation(toDir);
            }
            else if (fromDir != Direction.NONE && toDir == Direction.NONE)
            {
                ApplyRotation(fromDir);
            }
        }
        else if (type != Type.Block)
        {
            // For a line end, the single open side gives the direction.
            if (toDir == Direction.NONE)
            {
                toDir = fromDir;
            }
            else if (!fromDir.IsOpposite(toDir))
            {
                // A corner is keyed by one direction. These four pairs use fromDir instead, so
                // NORTH to WEST turns as NORTH. Every other corner pair, and every straight pair,
                // keeps toDir.
                if (fromDir == Direction.NORTH && toDir == Direction.WEST)
                {
                    toDir = Direction.NORTH;
                }
                else if (fromDir == Direction.EAST && toDir == Direction.NORTH)
                {
                    toDir = Direction.EAST;
                }
                else if (fromDir == Direction.SOUTH && toDir == Direction.EAST)
                {
                    toDir = Direction.SOUTH;
                }
                else if (fromDir == Direction.WEST && toDir == Direction.SOUTH)
                {
                    toDir = Direction.WEST;
                }
            }
            ApplyRotation(toDir);
        }
    }

    /// <summary>
    /// Rotate turns relative to the current local orientation, so the result assumes the piece
    /// starts unrotated.
    /// </summary>
    private void ApplyRotation(Direction direction)
    {
        // rotate!
        transform.Rotate(GetDirectionRotation(direction));
    }

    /// <summary>
    /// Gives a fixed filler-corner orientation for each side; NONE or any other value is logged and
    /// yields identity.
    /// </summary>
    private static Quaternion GetFillerPipeRotation(Direction directionTo)
    {
        switch (directionTo)
        {
            case Direction.SOUTH: return Quaternion.Euler(0, 180f, 90f);
            case Direction.EAST: return Quaternion.Euler(0, 180f, 180f);
            case Direction.NORTH: return Quaternion.Euler(0, 90f, 90f);
            case Direction.WEST: return Quaternion.Euler(0, 180f, 0);
        }
        Debug.LogException(new Exception("Unexpected filler pipe rotation: " + directionTo));
        return Quaternion.identity;
    }

    /// <summary>
    /// NORTH and unlisted types return zero, so the mesh's base orientation faces north. End pieces
    /// turn about Y, lines about Z and corners about X, in 90-degree steps.
    /// </summary>
    private Vector3 GetDirectionRotation(Direction direction)
    {
        switch (type)
        {
            case Type.ConnectedDot:
            case Type.LineEnd:
                switch (direction)
                {
                    case Direction.EAST: return new Vector3(0, 90f, 0);
                    case Direction.SOUTH: return new Vector3(0, 180f, 0);
                    case Direction.WEST: return new Vector3(0, 270f, 0);
                }
                break;
            case Type.Line:
            case Type.BridgeLine:
                switch (direction)
                {
                    case Direction.EAST: return new Vector3(0, 0, 90f);
                    case Direction.SOUTH: return new Vector3(0, 0, 180f);
                    case Direction.WEST: return new Vector3(0, 0, 270f);
                }
                break;
            case Type.Corner:
                switch (direction)
                {
                    case Direction.EAST: return new Vector3(270f, 0, 0);
                    case Direction.SOUTH: return new Vector3(180f, 0, 0);
                    case Direction.WEST: return new Vector3(90f, 0, 0);
                }
                break;
        }
        return Vector3.zero;
    }

    public void Cleanup()
    {
        // Hidden and released to the pool; dropping the reference makes a second call do nothing.
        if (_fillerPipe != null)
        {
            GameCubeConfig.instance.poolFillerCorner.DisableObject(_fillerPipe.gameObject, hide: true);
            _fillerPipe = null;
        }
    }

    #region Nested type: Type

    /// <summary>
    /// Empty and Unknown also take the non-block path in RotatePipe, but they get a zero turn.
    /// </summary>
    public enum Type
    {
        Unknown,
        Empty,
        Dot,
        ConnectedDot,
        Line,
        LineEnd,
        Corner,
        BridgeLine,
        Block
    }

    #endregion
}
