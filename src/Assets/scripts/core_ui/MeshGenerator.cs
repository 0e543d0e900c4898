using UnityEngine;

/** @brief builds meshes for panels that stretch without distorting their borders */
public static class MeshGenerator
{
    /**
     * @brief a panel of width x height in 3x3 quads: the corners keep the border sizes (left, right, top, bottom),
     * the edges and the middle stretch; outer and inner are the texture rectangles of the whole and of the middle
     */
    public static Mesh generate3x3(float width, float height, float left, float right, float top, float bottom, Rect outer, Rect inner)
    {
        float[] xs = { -width / 2, -width / 2 + left, width / 2 - right, width / 2 };
        float[] ys = { -height / 2, -height / 2 + bottom, height / 2 - top, height / 2 };
        float[] us = { outer.xMin, inner.xMin, inner.xMax, outer.xMax };
        float[] vs = { outer.yMin, inner.yMin, inner.yMax, outer.yMax };

        var vertices = new Vector3[16];
        var uv = new Vector2[16];
        for (int y = 0; y < 4; y++)
        {
            for (int x = 0; x < 4; x++)
            {
                vertices[y * 4 + x] = new Vector3(xs[x], ys[y], 0);
                uv[y * 4 + x] = new Vector2(us[x], vs[y]);
            }
        }
        var triangles = new int[9 * 6];
        int t = 0;
        for (int y = 0; y < 3; y++)
        {
            for (int x = 0; x < 3; x++)
            {
                int i = y * 4 + x;
                triangles[t++] = i;
                triangles[t++] = i + 4;
                triangles[t++] = i + 1;
                triangles[t++] = i + 1;
                triangles[t++] = i + 4;
                triangles[t++] = i + 5;
            }
        }
        var mesh = new Mesh();
        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
        return mesh;
    }
}
