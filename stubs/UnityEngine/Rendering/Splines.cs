// Stand-in for Unity Splines (UnityEngine.Splines): a spline of straight segments through its knots; evaluation and nearest point.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    public struct BezierKnot
    {
        public float3 Position;
        public BezierKnot(float3 position) { Position = position; }
    }

    [Serializable]
    public class Spline
    {
        List<BezierKnot> knots = new List<BezierKnot>();

        public int Count => knots.Count;
        public void Add(BezierKnot knot) => knots.Add(knot);

        internal int SegmentCount => Math.Max(knots.Count - 1, 0);
        internal Vector3 Point(int i) => knots[i].Position;

        internal float Length()
        {
            float length = 0f;
            for (int i = 0; i < SegmentCount; i++) length += Vector3.Distance(Point(i), Point(i + 1));
            return length;
        }
    }

    public class SplineContainer : MonoBehaviour
    {
        Spline spline = new Spline();
        public Spline Spline => spline;

        // t (0..1, by length) along the spline, in world space.
        public float3 EvaluatePosition(float t) => transform.TransformPoint(Spline.EvaluatePosition(t));
    }

    public static class SplineUtility
    {
        // t (0..1) is the fraction of the spline's length; the result is in the spline's own space.
        public static float3 EvaluatePosition(this Spline spline, float t)
        {
            if (spline.Count == 0) return Vector3.zero;
            float d = Mathf.Clamp01(t) * spline.Length();
            for (int i = 0; i < spline.SegmentCount; i++)
            {
                Vector3 a = spline.Point(i), b = spline.Point(i + 1);
                float segment = Vector3.Distance(a, b);
                if (d <= segment) return segment > 0f ? a + (b - a) * (d / segment) : a;
                d -= segment;
            }
            return spline.Point(spline.SegmentCount);
        }

        // Nearest point on the segments to point; t is its fraction of the length; returns the distance to it.
        public static float GetNearestPoint(Spline spline, float3 point, out float3 nearest, out float t)
        {
            Vector3 p = point;
            Vector3 best = spline.Count > 0 ? spline.Point(0) : Vector3.zero;
            float bestDistance = Vector3.Distance(p, best), bestAlong = 0f, along = 0f;
            for (int i = 0; i < spline.SegmentCount; i++)
            {
                Vector3 a = spline.Point(i), ab = spline.Point(i + 1) - a;
                float segment = ab.magnitude;
                float u = segment > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / (segment * segment)) : 0f;
                Vector3 q = a + ab * u;
                float distance = Vector3.Distance(p, q);
                if (distance < bestDistance) { bestDistance = distance; best = q; bestAlong = along + segment * u; }
                along += segment;
            }
            nearest = best;
            t = along > 0f ? bestAlong / along : 0f;
            return bestDistance;
        }
    }
}
