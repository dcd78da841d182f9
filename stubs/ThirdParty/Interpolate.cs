// Stand-in for the Unify-wiki "Interpolate" script: only NewCatmullRom, which computes a uniform Catmull-Rom curve
// through the given points, `slices` steps per segment, ending on the last point (or back on the first when looping).
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Interpolate
{
    public static IEnumerable<Vector3> NewCatmullRom(Vector3[] points, int slices, bool loop)
    {
        int n = points.Length;
        if (n < 2)
        {
            foreach (Vector3 p in points) yield return p;
            yield break;
        }
        int segments = loop ? n : n - 1;
        for (int i = 0; i < segments; i++)
        {
            Vector3 p0 = At(points, i - 1, loop), p1 = points[i], p2 = At(points, i + 1, loop), p3 = At(points, i + 2, loop);
            for (int j = 0; j < slices; j++) yield return CatmullRom(p0, p1, p2, p3, (float)j / slices);
        }
        yield return loop ? points[0] : points[n - 1];
    }

    static Vector3 At(Vector3[] p, int i, bool loop)
    {
        return loop ? p[((i % p.Length) + p.Length) % p.Length] : p[Math.Max(0, Math.Min(p.Length - 1, i))];
    }

    static Vector3 CatmullRom(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        float t2 = t * t, t3 = t2 * t;
        return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
    }
}
