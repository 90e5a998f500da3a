/*
 * Holds the prefabs, colors and factors for cube pipe meshes, one object pool per mesh type, and a
 * cache of tinted pipe materials, all reachable through the static instance. Awake sets instance
 * and builds the pools, so it must run before GetCubePipeMeshPool or GetOrCreatePipeMaterial is
 * used.
 */
using System.Collections.Generic;
using GarleVia.Utils.Extensions;
using PelnoNor.Utils;
using UnityEngine;

public class GameCubeConfig : MonoBehaviour
{
    /// <summary>
    /// Set in Awake; the most recently awakened config wins.
    /// </summary>
    public static GameCubeConfig instance;

    public Material basePipeMaterial;
    public CubePipeMesh dotPrefab;
    public CubePipeMesh dotConnectedPrefab;
    public CubePipeMesh linePrefab;
    public CubePipeMesh lineCornerPrefab;
    public CubePipeMesh lineEndPrefab;
    public CubePipeMesh blockPrefab;
    public CubePipeMesh fillerPrefab;
    public CubePipeMesh bridgePrefab;
    public Color baseTileColor;
    public Color bridgeColor;
    public float colliderExpansionFactor = 0.6f;
    public float colorPipeMultiplier = 1f;
    public float colorTileMultiplier = 0.33f;

    private Dictionary<Color, Material> _pipeMaterials;

    public UnmanagedObjectPool poolLine { get; private set; }
    public UnmanagedObjectPool poolLineCorner { get; private set; }
    public UnmanagedObjectPool poolLineEnd { get; private set; }
    public UnmanagedObjectPool poolDot { get; private set; }
    public UnmanagedObjectPool poolDotConnected { get; private set; }
    public UnmanagedObjectPool poolBlock { get; private set; }
    public UnmanagedObjectPool poolFillerCorner { get; private set; }
    public UnmanagedObjectPool poolBridge { get; private set; }

    private void Awake()
    {
        instance = this;

        _pipeMaterials = new Dictionary<Color, Material>();
        // Arguments are initial size and growth step; for example, lines start with 30 and grow by
        // 10.
        poolLine = CreatePool(linePrefab, 30, 10);
        poolLineCorner = CreatePool(lineCornerPrefab, 10, 4);
        poolLineEnd = CreatePool(lineEndPrefab, 2, 1);
        poolDot = CreatePool(dotPrefab, 14, 1);
        poolDotConnected = CreatePool(dotConnectedPrefab, 14, 1);
        poolBlock = CreatePool(blockPrefab, 4, 1);
        poolFillerCorner = CreatePool(fillerPrefab, 10, 1);
        poolBridge = CreatePool(bridgePrefab, 0, 1);
    }

    /// <summary>
    /// Empty and other unlisted types throw; the filler pool is reachable only through its
    /// property.
    /// </summary>
    public UnmanagedObjectPool GetCubePipeMeshPool(CubePipeMesh.Type type)
    {
        switch (type)
        {
            case CubePipeMesh.Type.Dot: return poolDot;
            case CubePipeMesh.Type.ConnectedDot: return poolDotConnected;
            case CubePipeMesh.Type.Line: return poolLine;
            case CubePipeMesh.Type.BridgeLine: return poolBridge;
            case CubePipeMesh.Type.LineEnd: return poolLineEnd;
            case CubePipeMesh.Type.Corner: return poolLineCorner;
            case CubePipeMesh.Type.Block: return poolBlock;
            default: throw new System.Exception("Unexpected tile type: " + type);
        }
    }

    /// <summary>
    /// Adds a new pool component to this GameObject on every call and initializes it at once.
    /// </summary>
    private UnmanagedObjectPool CreatePool(Component prefab, int initialSize, int increment = 1)
    {
        var pool = gameObject.AddComponent<UnmanagedObjectPool>();
        pool.prefab = prefab.gameObject;
        pool.initialSize = initialSize;
        pool.increment = increment;
        pool.EnsureInitialized();
        return pool;
    }

    /// <summary>
    /// Colors are scaled by colorPipeMultiplier, and alpha becomes 1, before the cache lookup, so
    /// colors that differ only in alpha share one material. Each distinct scaled color creates its
    /// material once and keeps it.
    /// </summary>
    public Material GetOrCreatePipeMaterial(Color c)
    {
        c = new Color(c.r * colorPipeMultiplier, c.g * colorPipeMultiplier, c.b * colorPipeMultiplier);
        var material = _pipeMaterials.GetOrDefault(c, null);
        if (material == null)
        {
            material = new Material(basePipeMaterial)
            {color = c};
            _pipeMaterials[c] = material;
        }
        return material;
    }
}
