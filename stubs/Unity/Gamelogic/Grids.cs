// Stand-in for Gamelogic Grids (Gamelogic.Grids): rectangular grids of cells and the map from grid points to positions used by the level browser.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gamelogic.Grids
{
    public struct RectPoint : IEquatable<RectPoint>
    {
        public static readonly RectPoint Zero = new RectPoint(0, 0);

        public readonly int X, Y;

        public RectPoint(int x, int y)
        {
            X = x;
            Y = y;
        }

        public bool Equals(RectPoint other) => X == other.X && Y == other.Y;
        public override bool Equals(object obj) => obj is RectPoint p && Equals(p);
        public override int GetHashCode() => HashCode.Combine(X, Y);
    }

    /// <summary>A set of grid points (what a map is aligned to).</summary>
    public interface IGridSpace<TPoint> : IEnumerable<TPoint>
    {
    }

    /// <summary>A width x height grid; enumerates its points row by row (y = 0 first), x rising within a row.</summary>
    public class RectGrid<TCell> : IGridSpace<RectPoint>
    {
        private readonly TCell[,] _cells;

        public RectGrid(int width, int height)
        {
            _cells = new TCell[width, height];
        }

        public static RectGrid<TCell> Rectangle(int width, int height)
        {
            return new RectGrid<TCell>(width, height);
        }

        public TCell this[RectPoint point]
        {
            get { return _cells[point.X, point.Y]; }
            set { _cells[point.X, point.Y] = value; }
        }

        public IEnumerator<RectPoint> GetEnumerator()
        {
            for (int y = 0; y < _cells.GetLength(1); y++)
                for (int x = 0; x < _cells.GetLength(0); x++)
                    yield return new RectPoint(x, y);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Integer rectangle of a shape's storage (only passed along here).</summary>
    public struct IntRect
    {
    }

    public class ShapeStorageInfo<TPoint>
    {
        internal readonly IntRect storageRect;
        internal readonly Func<TPoint, bool> contains;

        public ShapeStorageInfo(IntRect storageRect, Func<TPoint, bool> contains)
        {
            this.storageRect = storageRect;
            this.contains = contains;
        }
    }

    public class RectShapeInfo<TCell>
    {
        private readonly ShapeStorageInfo<RectPoint> _info;

        public RectShapeInfo(ShapeStorageInfo<RectPoint> info)
        {
            _info = info;
        }

        /// <summary>The same shape moved by offset.</summary>
        public RectShapeInfo<TCell> Translate(RectPoint offset)
        {
            return new RectShapeInfo<TCell>(new ShapeStorageInfo<RectPoint>(_info.storageRect,
                p => _info.contains(new RectPoint(p.X - offset.X, p.Y - offset.Y))));
        }
    }

    /// <summary>Grid point to 2D position.</summary>
    public interface IMap<TPoint>
    {
        Vector2 this[TPoint point] { get; }
        IMap<TPoint> Scale(Vector2 factor);
        IMap<TPoint> TranslateX(float offsetX);
        WindowedMap<TPoint> WithWindow(Rect window);
        IMap3D<TPoint> To3DXY();
    }

    /// <summary>Grid point to 3D position.</summary>
    public interface IMap3D<TPoint>
    {
        Vector3 this[TPoint point] { get; }
    }

    public abstract class AbstractMap<TPoint> : IMap<TPoint>
    {
        public abstract Vector2 this[TPoint point] { get; }

        /// <summary>Points go to the middle of their cells (a map's own points are the cells' lower left corners).</summary>
        public IMap<TPoint> AnchorCellMiddleCenter()
        {
            var half = CellDimensions * 0.5f;
            return new FuncMap<TPoint>(p => this[p] + half, CellDimensions);
        }

        public IMap<TPoint> Scale(Vector2 factor)
        {
            return new FuncMap<TPoint>(p => this[p].HadamardMul(factor), CellDimensions.HadamardMul(factor));
        }

        public IMap<TPoint> TranslateX(float offsetX)
        {
            return new FuncMap<TPoint>(p => this[p] + new Vector2(offsetX, 0), CellDimensions);
        }

        public WindowedMap<TPoint> WithWindow(Rect window)
        {
            return new WindowedMap<TPoint>(this, window);
        }

        public IMap3D<TPoint> To3DXY()
        {
            return new Map3D(this);
        }

        internal abstract Vector2 CellDimensions { get; }

        private sealed class Map3D : IMap3D<TPoint>
        {
            private readonly IMap<TPoint> _map;
            internal Map3D(IMap<TPoint> map) { _map = map; }
            public Vector3 this[TPoint point] => new Vector3(_map[point].x, _map[point].y, 0);
        }
    }

    internal sealed class FuncMap<TPoint> : AbstractMap<TPoint>
    {
        private readonly Func<TPoint, Vector2> _map;
        private readonly Vector2 _cellDimensions;

        internal FuncMap(Func<TPoint, Vector2> map, Vector2 cellDimensions)
        {
            _map = map;
            _cellDimensions = cellDimensions;
        }

        public override Vector2 this[TPoint point] => _map(point);
        internal override Vector2 CellDimensions => _cellDimensions;
    }

    /// <summary>A map with a window (a rectangle of the world) that a grid can be aligned in.</summary>
    public class WindowedMap<TPoint>
    {
        private readonly AbstractMap<TPoint> _map;
        private readonly Rect _window;

        internal WindowedMap(AbstractMap<TPoint> map, Rect window)
        {
            _map = map;
            _window = window;
        }

        /// <summary>Moves the map so the middle of the grid's cells is the middle of the window.</summary>
        public IMap<TPoint> AlignMiddleCenter(IGridSpace<TPoint> grid)
        {
            var points = grid.Select(p => _map[p]).ToList();
            var gridMiddle = points.Count == 0 ? Vector2.zero : new Vector2(
                (points.Min(v => v.x) + points.Max(v => v.x)) / 2, (points.Min(v => v.y) + points.Max(v => v.y)) / 2);
            var windowMiddle = new Vector2(_window.x + _window.width / 2, _window.y + _window.height / 2);
            var offset = windowMiddle - gridMiddle;
            return new FuncMap<TPoint>(p => _map[p] + offset, _map.CellDimensions);
        }
    }

    /// <summary>Point (x, y) at (x * width, y * height) of the cell dimensions.</summary>
    public class RectMap : AbstractMap<RectPoint>
    {
        private readonly Vector2 _cellDimensions;

        public RectMap(Vector2 cellDimensions)
        {
            _cellDimensions = cellDimensions;
        }

        public override Vector2 this[RectPoint point] => new Vector2(point.X * _cellDimensions.x, point.Y * _cellDimensions.y);
        internal override Vector2 CellDimensions => _cellDimensions;
    }

    public static class VectorExtensions
    {
        /// <summary>Component-wise product.</summary>
        public static Vector2 HadamardMul(this Vector2 thisVector, Vector2 otherVector)
        {
            return new Vector2(thisVector.x * otherVector.x, thisVector.y * otherVector.y);
        }
    }

    /// <summary>A UI cell of a grid; Dimensions is its size on the canvas (the RectTransform's sizeDelta).</summary>
    public class UIImageCell : MonoBehaviour
    {
        public Vector2 Dimensions
        {
            get { return transform is RectTransform rect ? rect.sizeDelta : Vector2.zero; }
        }
    }
}
