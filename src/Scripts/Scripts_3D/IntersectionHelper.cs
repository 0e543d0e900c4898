using UnityEngine;

public static class IntersectionHelper
{

    public static bool isIntervalIntersecting(float a0, float a1, float b0, float b1)
    {
        return (b0 <= a1 && a0 <= b1);
    }

    public static bool isPointInInterval(float p, float left, float right)
    {
        return left <= p && p <= right;
    }

    public static bool isPointInAABBRectangle(Vector3 point, Vector3 aabbLeftTop, Vector3 aabbRightBottom)
    {
        return isPointInInterval(point.x, aabbLeftTop.x, aabbRightBottom.x) &&
            isPointInInterval(point.y, aabbLeftTop.y, aabbRightBottom.y) &&
            isPointInInterval(point.z, aabbLeftTop.z, aabbRightBottom.z);
    }

    public static float[] vector3ToFloatArray(Vector3 v)
    {
        float[] res = new float[3];
        res[0] = v[0];
        res[1] = v[1];
        res[2] = v[2];
        return res;
    }

    // from opentissue / vector_math.h
    //
    // Compute the Ray Triangle Intersection.
    public static bool intersect_triangle(Vector3 orig, Vector3 dir, Vector3 v0, Vector3 v1, Vector3 v2)
    {
        return intersect_triangle(vector3ToFloatArray(orig), vector3ToFloatArray(dir), vector3ToFloatArray(v0), vector3ToFloatArray(v1), vector3ToFloatArray(v2));
    }

    // from opentissue / vector_math.h
    //
    // * Compute the Ray Triangle Intersection.
    // *
    // * @param orig    Ray origin
    // * @param dir     Ray direction
    // * @param vert0   Triangle vertex 0
    // * @param vert1   Triangle vertex 1
    // * @param vert2   Triangle vertex 2
    // * @return        True if an intersection exists otherwise false.
    //
    public static bool intersect_triangle(float[] orig, float[] dir, float[] vert0, float[] vert1, float[] vert2)
    {
        float t = 0.0f, u = 0.0f, v = 0.0f;
        return intersect_triangle(orig, dir, vert0, vert1, vert2, ref t, ref u, ref v);
    }

    // from opentissue / vector_math.h
    // Compute the Ray/Triangle Intersection.
    //
    // * @param orig    Ray origin
    // * @param dir     Ray direction
    // * @param vert0   Triangle vertex 0
    // * @param vert1   Triangle vertex 1
    // * @param vert2   Triangle vertex 2
    // * @param t       Distance to plane in World space.
    // * @param u       Triangle u coordinate
    // * @param v       Triangle v coordinate
    // * @return        True if an intersection exists otherwise false.
    //
    public static bool intersect_triangle(float[] orig, float[] dir, float[] vert0, float[] vert1, float[] vert2,
                      ref float t, ref float u, ref float v)
    {
        float[] edge1 = new float[3];
        float[] edge2 = new float[3];
        float[] qvec = new float[3];
        float[] tvec = new float[3];
        float[] pvec = new float[3];

        for (int i = 0; i < 3; i++)
        {
            edge1[i] = vert1[i] - vert0[i];
            edge2[i] = vert2[i] - vert0[i];
            tvec[i] = orig[i] - vert0[i];
        }

        pvec[0] = dir[1] * edge2[2] - dir[2] * edge2[1];
        pvec[1] = dir[2] * edge2[0] - dir[0] * edge2[2];
        pvec[2] = dir[0] * edge2[1] - dir[1] * edge2[0];

        float det = edge1[0] * pvec[0] + edge1[1] * pvec[1] + edge1[2] * pvec[2];

        if (det > -1e-6f && det < 1e-6f)
        {
            return false;
        }

        float inv_det = 1.0f / det;
        u = (tvec[0] * pvec[0] + tvec[1] * pvec[1] + tvec[2] * pvec[2]) * inv_det;
        if (u < 0.0 || u > 1.0)
        {
            return false;
        }

        qvec[0] = tvec[1] * edge1[2] - tvec[2] * edge1[1];
        qvec[1] = tvec[2] * edge1[0] - tvec[0] * edge1[2];
        qvec[2] = tvec[0] * edge1[1] - tvec[1] * edge1[0];

        v = (dir[0] * qvec[0] + dir[1] * qvec[1] + dir[2] * qvec[2]) * inv_det;
        if (v < 0.0 || u + v > 1.0)
        {
            return false;
        }

        t = (edge2[0] * qvec[0] + edge2[1] * qvec[1] + edge2[2] * qvec[2]) * inv_det;
        return true;
    }
}
