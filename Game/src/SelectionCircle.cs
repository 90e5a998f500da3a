/*
 * Builds a mesh that shows a pie-shaped fill of a square texture around its center. UpdateMesh
 * treats the square as four quadrants and works out how much of each is covered from fillAmount,
 * origin and direction. It trims each quadrant's positions and UVs with RadialCut and rebuilds the
 * mesh from the quads that remain. SetFillAmountAndUpdate also tints the material, lerping alpha
 * with the fill.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Component allowing a percentual fill of a radial path from a configurable origin.
/// </summary>
public class SelectionCircle : MonoBehaviour
{
    /// <summary>
    /// Possible values for fill origins.
    /// </summary>
    public enum FillOrigin
    {
        /// <summary>The circle will be filled from the bottom.</summary>
        Bottom,

        /// <summary>The circle will be filled from the right.</summary>
        Right,

        /// <summary>The circle will be filled from the top.</summary>
        Top,

        /// <summary>The circle will be filled from the left.</summary>
        Left,
    }

    private Mesh _mesh;

    private Material _material;

    /// <summary>
    /// The origin for the fill.
    /// </summary>
    public FillOrigin fillOrigin;

    /// <summary>
    /// The percentual fill amount in the range 0.0f - 1.0f.
    /// </summary>
    [Range(0, 1)]
    public float fillAmount;

    /// <summary>
    /// Specify if the fill should be clockwise.
    /// </summary>
    public bool fillClockwise;

    [Range(0, 1)]
    public float startAlpha;

    [Range(0, 1)]
    public float targetAlpha;

    private void Awake()
    {
        _mesh = GetComponent<MeshFilter>().mesh;
        _material = GetComponent<Renderer>().material;
        UpdateMesh();
    }

    /// <summary>
    /// Sets the fill amount and updates the circle's mesh.
    /// </summary>
    /// <param name="newValue">The new fill amount.</param>
    public void SetFillAmountAndUpdate(float newValue, Color color)
    {
        var oldValue = fillAmount;
        fillAmount = newValue;

        // The color is applied on every call; startAlpha 0.2, targetAlpha 1 and fill 0.5 give
        // alpha 0.6.
        _material.color = new Color(color.r, color.g, color.b,
            Mathf.Lerp(startAlpha, targetAlpha, fillAmount));

        // The mesh is rebuilt only when the fill has moved by at least 0.0001.
        if (Mathf.Abs(newValue - oldValue) < 0.0001f)
            return;

        UpdateMesh();
    }

    public void UpdateMesh()
    {
        // Clear buffers
        _vertices.Clear();
        _uvs.Clear();
        _tris.Clear();

        // Quadrant i is 0 bottom-left, 1 top-left, 2 top-right or 3 bottom-right; its vertices go
        // 0=(x0,y0), 1=(x0,y1), 2=(x1,y1), 3=(x1,y0).
        for (var i = 0; i < 4; i++)
        {
            float x0, x1;
            if (i < 2)
            {
                x0 = 0.0f;
                x1 = 0.5f;
            }
            else
            {
                x0 = 0.5f;
                x1 = 1.0f;
            }
            float y0, y1;
            if (i == 0 || i == 3)
            {
                y0 = 0.0f;
                y1 = 0.5f;
            }
            else
            {
                y0 = 0.5f;
                y1 = 1.0f;
            }

            // Positions are shifted by -0.5 so the mesh is centered on the object, while UVs keep
            // the 0 to 1 range.
            _xy[0].x = x0 - 0.5f;
            _xy[1].x = x0 - 0.5f;
            _xy[2].x = x1 - 0.5f;
            _xy[3].x = x1 - 0.5f;
            _xy[0].y = y0 - 0.5f;
            _xy[1].y = y1 - 0.5f;
            _xy[2].y = y1 - 0.5f;
            _xy[3].y = y0 - 0.5f;

            _uv[0].x = x0;
            _uv[1].x = x0;
            _uv[2].x = x1;
            _uv[3].x = x1;
            _uv[0].y = y0;
            _uv[1].y = y1;
            _uv[2].y = y1;
            _uv[3].y = y0;

            // Each quadrant takes a quarter of fillAmount in turn. Clockwise from Bottom with
            // fillAmount 0.6 gives 2.4, 1.4, 0.4 and -0.6 for quadrants 0 to 3, clamped to full,
            // full, 0.4 and empty. Counterclockwise reverses the order.
            var fill = fillClockwise
                ? fillAmount * 4f - (i + (int)fillOrigin) % 4
                : fillAmount * 4f - (3 - (i + (int)fillOrigin) % 4);

            // Corner (i + 2) % 4 of quadrant i is always the circle center (0.5, 0.5), which the
            // cut pivots around; quads cut to nothing are skipped.
            if (RadialCut(_xy, _uv, Mathf.Clamp01(fill), fillClockwise, (i + 2) % 4))
            {
                AddQuad(_xy, _uv);
            }
        }

        _mesh.Clear();
        _mesh.SetVertices(_vertices);
        _mesh.SetUVs(0, _uvs);
        _mesh.SetTriangles(_tris, 0);
    }

    private readonly List<Vector3> _vertices = new List<Vector3>();

    private readonly List<Vector2> _uvs = new List<Vector2>();

    private readonly List<int> _tris = new List<int>();

    /// <summary>
    /// This scratch quad is reused for every quadrant. Because Vector3 is a struct, AddQuad stores
    /// copies, so later quadrants don't alter quads already added.
    /// </summary>
    private readonly Vector3[] _xy = new Vector3[4];
    private readonly Vector3[] _uv = new Vector3[4];

    private void AddQuad(Vector3[] quadPositions, Vector3[] quadUVs)
    {
        var startIndex = _vertices.Count;

        for (var i = 0; i < 4; ++i)
        {
            _vertices.Add(quadPositions[i]);
            _uvs.Add(quadUVs[i]);
        }

        // Each quad gets two triangles, 0-1-2 and 2-3-0, offset by startIndex; the second quad
        // added uses 4, 5, 6 and 6, 7, 4.
        _tris.Add(startIndex);
        _tris.Add(startIndex + 1);
        _tris.Add(startIndex + 2);

        _tris.Add(startIndex + 2);
        _tris.Add(startIndex + 3);
        _tris.Add(startIndex);
    }

    private static bool RadialCut(Vector3[] xy, Vector3[] uv, float fill, bool invert, int corner)
    {
        // A near-empty quadrant is dropped; a near-full one needs no cut unless the direction ends
        // up inverted.
        if (fill < 0.001f)
        {
            return false;
        }

        // Odd pivot corners flip the direction before the full-fill shortcut is tested.
        if ((corner & 1) == 1) invert = !invert;
        if (!invert && fill > 0.999f)
        {
            return true;
        }

        // The fill becomes an angle of up to 90 degrees, so 0.5 gives 45 degrees. Positions and
        // UVs get the same cut, which keeps the texture aligned.
        var angle = Mathf.Clamp01(fill);
        if (invert) angle = 1f - angle;
        angle *= Mathf.PI / 2f;

        var cos = Mathf.Cos(angle);
        var sin = Mathf.Sin(angle);

        RadialCut(xy, cos, sin, invert, corner);
        RadialCut(uv, cos, sin, invert, corner);
        return true;
    }

    private static void RadialCut(Vector3[] xy, float cos, float sin, bool invert, int corner)
    {
        var i0 = corner;
        var i1 = (corner + 1) % 4;
        var i2 = (corner + 2) % 4;
        var i3 = (corner + 3) % 4;

        // The larger of cos and sin is scaled to 1 so the cut line ends on the quad's edge.
        // Vertices then slide along the edges by lerping between the pivot and the opposite
        // corner, and at exactly 45 degrees both values become 1.
        if ((corner & 1) == 1)
        {
            if (sin > cos)
            {
                cos /= sin;
                sin = 1f;

                if (invert)
                {
                    xy[i1].x = Mathf.Lerp(xy[i0].x, xy[i2].x, cos);
                    xy[i2].x = xy[i1].x;
                }
            }
            else if (cos > sin)
            {
                sin /= cos;
                cos = 1f;

                if (!invert)
                {
                    xy[i2].y = Mathf.Lerp(xy[i0].y, xy[i2].y, sin);
                    xy[i3].y = xy[i2].y;
                }
            }
            else
            {
                cos = 1f;
                sin = 1f;
            }

            if (!invert) xy[i3].x = Mathf.Lerp(xy[i0].x, xy[i2].x, cos);
            else xy[i1].y = Mathf.Lerp(xy[i0].y, xy[i2].y, sin);
        }
        else
        {
            if (cos > sin)
            {
                sin /= cos;
                cos = 1f;

                if (!invert)
                {
                    xy[i1].y = Mathf.Lerp(xy[i0].y, xy[i2].y, sin);
                    xy[i2].y = xy[i1].y;
                }
            }
            else if (sin > cos)
            {
                cos /= sin;
                sin = 1f;

                if (invert)
                {
                    xy[i2].x = Mathf.Lerp(xy[i0].x, xy[i2].x, cos);
                    xy[i3].x = xy[i2].x;
                }
            }
            else
            {
                cos = 1f;
                sin = 1f;
            }

            if (invert) xy[i3].y = Mathf.Lerp(xy[i0].y, xy[i2].y, sin);
            else xy[i1].x = Mathf.Lerp(xy[i0].x, xy[i2].x, cos);
        }
    }
}
