/*
 * Grows one pipe through a shared 3D occupancy grid, one cell per call. Initialize binds the grid,
 * the current run's marker value, a start cell and two object pools. Each AddNextPipe then picks a
 * free neighbouring cell, preferring the current direction unless a random turn is drawn, and
 * marks that cell. It then places a straight or corner segment from a pool at the cell the head
 * just left. A segment's shape and rotation depend on both the incoming and the outgoing
 * direction, so placement trails the pipe head by one cell.
 */
using GarleVia.Libraries.Flow3D;
using GarleVia.Libraries.Utils;
using PelnoNor.Utils;
using System.Linq;
using UnityEngine;
using Vector3_Int32 = GarleVia.Libraries.Utils.Vector3_Int32;
using Random = UnityEngine.Random;

public class AnimatedPipe : MonoBehaviour
{
    public Material pipeMaterial;

    // ReSharper disable FieldCanBeMadeReadOnly.Local
    private byte[,,] _pipeMap;

    /// <summary>
    /// Cells equal to this marker are occupied in the current run; any other value, including
    /// markers from earlier runs, counts as free.
    /// </summary>
    private byte _validMapValue;

    private Vector3_Int32 _currentPosition;
    /// <summary>
    /// Cell where the next segment is drawn; it equals the head's cell until the following step
    /// reveals the outgoing direction.
    /// </summary>
    private Vector3_Int32 _lastPosition;
    private Direction _currentDirection;
    private Direction _lastDirection;
    /// <summary>
    /// Per-instance try order over the six directions, shuffled on every step.
    /// </summary>
    private Direction[] _directions;

    private Material _material;

    private ObjectPool _pipesPool;
    private ObjectPool _cornersPool;
    // ReSharper restore FieldCanBeMadeReadOnly.Local

    #region Private Classes

    private sealed class Direction
    {
        /// <summary>
        /// Six unit steps, one per axis and sign; the instances are shared, and AddNextPipe
        /// compares them by Increment.
        /// </summary>
        public static readonly Direction[] Directions = new[]
        {
            new Direction(-1, 0, 0),
            new Direction(1, 0, 0),
            new Direction(0, -1, 0),
            new Direction(0, 1, 0),
            new Direction(0, 0, -1),
            new Direction(0, 0, 1),
        };

        public readonly Vector3_Int32 Increment;

        Direction(int x, int y, int z)
        {
            Increment = new Vector3_Int32(x, y, z);
        }

        public static Direction GetRandomDirection()
        {
            // The int overload of Random.Range excludes its maximum, so the index runs from 0 to
            // 5.
            return Directions[Random.Range(0, 6)];
        }
    }

    #endregion

    #region Configuration

    /// <summary>
    /// Chance per step that the straight-ahead direction is not forced to the front; at 0.3 about
    /// three steps in ten keep the shuffled order, which may still happen to start with the current
    /// direction.
    /// </summary>
    public float turnProbability = 0.3f;

    public float minAlpha = 0.1f;
    public float maxAlpha = 0.2f;

    #endregion

    private void Awake()
    {
        // A material copy per pipe, so the colour set in Initialize changes neither pipeMaterial
        // nor the other pipes.
        _material = new Material(pipeMaterial);
    }

    public void Initialize(byte[,,] pipeMap, byte validMapValue, Vector3_Int32 startingPoint, ObjectPool pipesPool, ObjectPool cornersPool)
    {
        _pipesPool = pipesPool;
        _cornersPool = cornersPool;
        _validMapValue = validMapValue;
        _pipeMap = pipeMap;
        // Random hue, saturation from 0.4 to 1, full brightness and alpha between minAlpha and
        // maxAlpha.
        _material.color = new HSBColor(Random.value, Random.Range(0.4f, 1.0f), 1f, Random.Range(minAlpha, maxAlpha)).ToColor();
        _currentPosition = startingPoint;
        _currentDirection = Direction.GetRandomDirection();
        // Shuffle works in place, so without the copy every pipe would reorder the static
        // Directions table.
        _directions = Direction.Directions.ToArray(); // copy the array
        // Null marks the first step, which moves the head without placing a segment.
        _lastDirection = null;
    }

    public bool AddNextPipe()
    {
        _directions.Shuffle();
        var currentTurnProbability = Random.Range(0.0f, 1.0f);
        var wantsToTurn = currentTurnProbability < turnProbability;
        if (!wantsToTurn)
        {
            // Switch on slot 0 and the current direction's slot brings the straight-ahead step to
            // the front of the try order.
            _directions.Switch(0, System.Array.IndexOf(_directions, _currentDirection));
        }
        foreach (var dir in _directions)
        {
            var pos = _currentPosition + dir.Increment;
            // A neighbour is usable only if it lies inside the grid and does not hold this run's
            // marker.
            if (!IsInBounds(pos) || _pipeMap[pos.x, pos.y, pos.z] == _validMapValue)
            {
                continue;
            }
            if (_lastDirection != null)
            {
                // E.g. a move of +X followed by +Y gives a corner, while +X followed by +X gives a
                // straight piece.
                var isCorner = _lastDirection.Increment != dir.Increment;
                var pool = isCorner ? _cornersPool : _pipesPool;
                var t = pool.nextPooledObject.transform;
                t.parent = transform;
                // Setting parent keeps the world transform, so the scale is reset from the prefab
                // afterwards.
                t.localScale = pool.prefab.transform.localScale;
                // Grid cells map one to one onto local units of this transform.
                t.localPosition = (Vector3)_lastPosition;
                t.localRotation = isCorner ? GetCornerRotation(_lastDirection, dir) : GetRotation(_lastDirection);
                t.GetComponent<MeshRenderer>().sharedMaterial = _material;
                t.gameObject.SetActive(true);
            }
            _currentDirection = dir;
            _currentPosition = pos;
            _lastPosition = pos;
            _lastDirection = dir;
            // The grid array is shared by all pipes of the run, so marking the cell here keeps
            // every pipe out of it.
            _pipeMap[pos.x, pos.y, pos.z] = _validMapValue;
            return true;
        }
        // All six neighbours are blocked or outside the grid, so the pipe cannot grow.
        return false;
    }

    private bool IsInBounds(Vector3_Int32 pos)
    {
        return pos.x >= 0 && pos.y >= 0 && pos.z >= 0 && pos.x < _pipeMap.GetLength(0) && pos.y < _pipeMap.GetLength(1) && pos.z < _pipeMap.GetLength(2);
    }

    private Vector3 GetPosition(Vector3_Int32 pos, Direction direction)
    {
        // Not called anywhere.
        return new Vector3(pos.x * 2, pos.y * 2, pos.z * 2);
    }

    /// <summary>
    /// Only the axis counts, not its sign: Euler(0, 0, 90) turns the local Y axis onto X, Euler(90,
    /// 0, 0) turns it onto Z, and Y moves keep identity.
    /// </summary>
    private static Quaternion GetRotation(Direction direction)
    {
        var inc = direction.Increment;
        if (inc.x != 0)
        {
            return Quaternion.Euler(0, 0, 90);
        }
        if (inc.z != 0)
        {
            return Quaternion.Euler(90, 0, 0);
        }
        return Quaternion.identity;
    }

    /// <summary>
    /// Branches on the incoming axis and sign, then on the outgoing ones; e.g. from -X to +Y gives
    /// Euler(0, 90, 180) and from -X to -Z gives Euler(0, 90, 90). No Direction has a zero
    /// Increment, so the final identity is not reached from AddNextPipe.
    /// </summary>
    private Quaternion GetCornerRotation(Direction fromDir, Direction toDir)
    {
        var from = fromDir.Increment;
        var to = toDir.Increment;
        if (from.x < 0)
        {
            return to.y != 0 ? Quaternion.Euler(0, 90, to.y > 0 ? 180 : 0) : Quaternion.Euler(0, 90, to.z > 0 ? 270 : 90);
        }
        if (from.x > 0)
        {
            return to.y != 0 ? Quaternion.Euler(0, 270, to.y > 0 ? 180 : 0) : Quaternion.Euler(0, 270, to.z > 0 ? 90 : 270);
        }
        if (from.y < 0)
        {
            return to.x != 0 ? Quaternion.Euler(0, to.x > 0 ? 90 : 270, 180) : Quaternion.Euler(0, to.z > 0 ? 0 : 180, 180);
        }
        if (from.y > 0)
        {
            return to.x != 0 ? Quaternion.Euler(0, to.x > 0 ? 90 : 270, 0) : Quaternion.Euler(0, to.z > 0 ? 0 : 180, 0);
        }
        if (from.z < 0)
        {
            return to.x != 0 ? Quaternion.Euler(0, 0, to.x > 0 ? 90 : 270) : Quaternion.Euler(0, 0, to.y > 0 ? 180 : 0);
        }
        if (from.z > 0)
        {
            return to.x != 0 ? Quaternion.Euler(0, 180, to.x > 0 ? 270 : 90) : Quaternion.Euler(0, 180, to.y > 0 ? 180 : 0);
        }
        return Quaternion.identity;
    }
}
