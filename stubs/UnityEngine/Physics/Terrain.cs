// Stand-in for UnityEngine (terrain module): TerrainData heightmaps, Terrain.SampleHeight, and TerrainCollider whose surface is the heightmap.
using System;

namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        // Heights as fractions of size.y, indexed [z, x] like Set/GetHeights.
        float[,] heights = new float[513, 513];

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

        // Rounded to a power of two plus one within 33..4097; the heights are cleared.
        public int heightmapResolution
        {
            get => heights.GetLength(0);
            set { int r = (1 << (int)MathF.Round(MathF.Log2(Math.Clamp(value, 33, 4097) - 1))) + 1; heights = new float[r, r]; }
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++)
                for (int x = 0; x < heights.GetLength(1); x++)
                    this.heights[yBase + y, xBase + x] = Math.Clamp(heights[y, x], 0f, 1f);
        }

        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            var result = new float[height, width];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                    result[y, x] = heights[yBase + y, xBase + x];
            return result;
        }

        // x and y are 0..1 across the terrain (x along X, y along Z); bilinear, in world units above the terrain.
        public float GetInterpolatedHeight(float x, float y)
        {
            int last = heightmapResolution - 1;
            float fx = Math.Clamp(x, 0f, 1f) * last, fy = Math.Clamp(y, 0f, 1f) * last;
            int ix = Math.Min((int)fx, last - 1), iy = Math.Min((int)fy, last - 1);
            float tx = fx - ix, ty = fy - iy;
            float h0 = heights[iy, ix] + (heights[iy, ix + 1] - heights[iy, ix]) * tx;
            float h1 = heights[iy + 1, ix] + (heights[iy + 1, ix + 1] - heights[iy + 1, ix]) * tx;
            return (h0 + (h1 - h0) * ty) * size.y;
        }
    }

    public class Terrain : Behaviour
    {
        public TerrainData terrainData { get; set; }

        // Height of the surface under a world position, measured from the terrain's own y.
        public float SampleHeight(Vector3 worldPosition)
        {
            Vector3 o = transform.position, s = terrainData.size;
            return terrainData.GetInterpolatedHeight((worldPosition.x - o.x) / s.x, (worldPosition.z - o.z) / s.z);
        }
    }

    public class TerrainCollider : Collider
    {
        public TerrainData terrainData { get; set; }

        TerrainData Data => terrainData != null ? terrainData : GetComponent<Terrain>().terrainData;

        public override Bounds bounds { get { Vector3 s = Data.size; return new Bounds(transform.position + s / 2f, s); } }

        // World y of the surface at (x, z); false outside the terrain.
        bool Surface(float x, float z, out float y)
        {
            TerrainData data = Data;
            Vector3 o = transform.position, s = data.size;
            float u = (x - o.x) / s.x, v = (z - o.z) / s.z;
            y = o.y + data.GetInterpolatedHeight(u, v);
            return u >= 0f && u <= 1f && v >= 0f && v <= 1f;
        }

        // How far a box's bottom sits below the surface under its centre; pushed out upwards.
        internal float Depth(Bounds b, out Vector3 normal)
        {
            normal = Vector3.up;
            return Surface(b.center.x, b.center.z, out float y) ? y - b.min.y : float.NegativeInfinity;
        }

        public override Vector3 ClosestPoint(Vector3 position)
        {
            Vector3 p = bounds.ClosestPoint(position);
            if (Surface(p.x, p.z, out float y) && p.y > y) p.y = y;
            return p;
        }

        // Marches the ray over the heightmap half a cell at a time, then bisects the step where it goes below the surface.
        internal override bool Cast(Vector3 o, Vector3 d, float max, out float t, out Vector3 n)
        {
            t = 0f; n = Vector3.up;
            Vector3 s = Data.size, lo = transform.position;
            float t1 = max;
            if (!Slab(o, d, lo, lo + s, ref t, ref t1, out _, out _)) return false;
            float cell = MathF.Min(s.x, s.z) / (Data.heightmapResolution - 1) / 2f, horizontal = MathF.Sqrt(d.x * d.x + d.z * d.z);
            float step = horizontal > 1e-6f ? cell / horizontal : t1 - t;
            if (Above(o, d, t) <= 0f) return false;
            for (float ta = t; ta < t1;)
            {
                float tb = MathF.Min(ta + step, t1);
                if (Above(o, d, tb) <= 0f)
                {
                    for (int k = 0; k < 24; k++) { float m = (ta + tb) / 2f; if (Above(o, d, m) > 0f) ta = m; else tb = m; }
                    t = tb;
                    Vector3 p = o + d * t;
                    Surface(p.x - cell, p.z, out float left); Surface(p.x + cell, p.z, out float right);
                    Surface(p.x, p.z - cell, out float back); Surface(p.x, p.z + cell, out float front);
                    n = new Vector3(left - right, 2f * cell, back - front).normalized;
                    return true;
                }
                ta = tb;
            }
            return false;
        }

        float Above(Vector3 o, Vector3 d, float t)
        {
            Vector3 p = o + d * t;
            Surface(p.x, p.z, out float y);
            return p.y - y;
        }
    }
}
