/*
 * Runs a looping background animation of several pipes growing in one shared grid. Start creates
 * pipesCount AnimatedPipe children and centres the grid. StartAnimating schedules AddNextPipes
 * every updateInterval seconds and Stop cancels it, and each tick advances every pipe by one cell.
 * A run ends when no pipe could move or the segment count reaches maxObjectCount. The next tick
 * then starts a new run with a new grid marker, reset pools and fresh, distinct start cells.
 */
using GarleVia.Libraries.Utils;
using PelnoNor.Utils;
using System.Collections.Generic;
using UnityEngine;
using Vector3_Int32 = GarleVia.Libraries.Utils.Vector3_Int32;
using Random = UnityEngine.Random;

public class AnimatedPipes : MonoBehaviour
{
    #region Object Pools

    [Header("Object Pools")]
    public IndexedObjectPool pipesPool;
    public IndexedObjectPool cornersPool;

    #endregion

    #region Objects

    [Header("Objects")]
    public Transform animatedPipePrefab;

    // ReSharper disable FieldCanBeMadeReadOnly.Local
    private List<AnimatedPipe> _pipes;
    // ReSharper restore FieldCanBeMadeReadOnly.Local

    #endregion

    #region Configuration

    [Header("Configuration")]
    public float updateInterval = 0.3f;
    public int pipesCount = 3;
    public int gridWidth = 10;
    public int gridHeight = 10;
    public int gridDepth = 16;
    public int maxObjectCount = 150;

    #endregion

    #region Private fields

    // ReSharper disable FieldCanBeMadeReadOnly.Local
    private byte[,,] _pipeMap;
    // ReSharper restore FieldCanBeMadeReadOnly.Local

    private bool _isRunning;
    /// <summary>
    /// Marker for cells occupied in the current run; it is a byte, so it wraps as handled in
    /// AddNextPipes.
    /// </summary>
    private byte _validMapValue;
    /// <summary>
    /// Guards against a second InvokeRepeating, which would run AddNextPipes twice per interval.
    /// </summary>
    private bool _started;
    private int _objectCount;

    #endregion

    private void Start()
    {
        _pipeMap = new byte[gridWidth, gridHeight, gridDepth];
        _pipes = new List<AnimatedPipe>();
        for (var i = 0; i < pipesCount; i++)
        {
            var t = Instantiate(animatedPipePrefab);
            var pipe = t.GetComponent<AnimatedPipe>();
            t.parent = transform;
            t.localScale = Vector3.one;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            _pipes.Add(pipe);
        }
        // Shifts the grid by half its width and height in world units; e.g. gridWidth 10 at scale
        // 1 moves x to -5, while z keeps its set value.
        transform.position = new Vector3(-gridWidth / 2f * transform.localScale.x, -gridHeight / 2f * transform.localScale.y, transform.position.z);
    }

    public void Stop()
    {
        if (!_started)
        {
            return;
        }
        // Stop leaves _isRunning set, so a later StartAnimating resumes the current run instead of
        // starting a new one.
        CancelInvoke("AddNextPipes");
        _started = false;
    }

    public void StartAnimating()
    {
        if (_started)
        {
            return;
        }
        InvokeRepeating("AddNextPipes", 0.0f, updateInterval);
        _started = true;
    }

    private void AddNextPipes()
    {
        if (!_isRunning)
        {
            _objectCount = 0;
            // A new marker value empties the grid logically. Because it is a byte it wraps after
            // 255 runs; on the wrap the grid is cleared and 0, the value of a clear cell, skipped.
            if (++_validMapValue == 0)
            {
                System.Array.Clear(_pipeMap, 0, _pipeMap.Length);
                _validMapValue = 1;
            }
            // SetIndex(0, true) is applied to both pools before the new run takes segments from
            // them.
            pipesPool.SetIndex(0, true);
            cornersPool.SetIndex(0, true);
            var usedStartPos = new List<Vector3_Int32>();
            foreach (var pipe in _pipes)
            {
                Vector3_Int32 startingPoint;
                // Draws again while the cell is already taken by an earlier pipe of this run, so
                // pipesCount must not exceed the number of grid cells.
                do
                {
                    startingPoint = new Vector3_Int32(Random.Range(0, gridWidth), Random.Range(0, gridHeight), Random.Range(0, gridDepth));
                } while (usedStartPos.Contains(startingPoint));
                usedStartPos.Add(startingPoint);
                pipe.Initialize(_pipeMap, _validMapValue, startingPoint, pipesPool, cornersPool);
            }
            _isRunning = true;
        }
        var numAdded = 0;
        foreach (var pipe in _pipes)
        {
            if (!pipe.AddNextPipe())
            {
                continue;
            }
            // Counts every successful step, including each pipe's first step, which places no
            // segment.
            _objectCount++;
            numAdded++;
            if (_objectCount >= maxObjectCount)
            {
                break;
            }
        }
        // E.g. three pipes that always move, with maxObjectCount 150, end the run after 50 ticks.
        if (numAdded == 0 || _objectCount >= maxObjectCount)
        {
            _isRunning = false;
        }
    }
}
