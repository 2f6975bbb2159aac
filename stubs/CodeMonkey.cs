// Stand-in for the CodeMonkey utilities the scripts call (CodeMonkey.Utils.UtilsClass, MeshUtils):
// written from their callers here, not the package's code.
using System;
using UnityEngine;

namespace CodeMonkey.Utils
{
    public static class UtilsClass
    {
        /// <summary>The mouse taken through Camera.main, at z 0.</summary>
        public static Vector3 GetMouseWorldPosition()
        {
            Vector3 position = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            position.z = 0;
            return position;
        }
    }
}

public static class MeshUtils
{
    /// <summary>Room for quadCount quads: four vertices and uvs, and six triangle indices, each.</summary>
    public static void CreateEmptyMeshArrays(int quadCount, out Vector3[] vertices, out Vector2[] uvs, out int[] triangles)
    {
        vertices = new Vector3[4 * quadCount];
        uvs = new Vector2[4 * quadCount];
        triangles = new int[6 * quadCount];
    }

    /// <summary>Quad index centred on pos, baseSize wide, turned rot degrees, uv00 and uv11 on its
    /// corners, as two triangles.</summary>
    public static void AddToMeshArrays(Vector3[] vertices, Vector2[] uvs, int[] triangles, int index, Vector3 pos, float rot, Vector3 baseSize, Vector2 uv00, Vector2 uv11)
    {
        double angle = rot * Math.PI / 180, cos = Math.Cos(angle), sin = Math.Sin(angle);
        int[] cornerX = { -1, -1, 1, 1 }, cornerY = { -1, 1, 1, -1 };
        for (int k = 0; k < 4; k++)
        {
            double x = cornerX[k] * baseSize.x / 2, y = cornerY[k] * baseSize.y / 2;
            vertices[4 * index + k] = pos + new Vector3((float)(x * cos - y * sin), (float)(x * sin + y * cos));
            uvs[4 * index + k] = new Vector2(cornerX[k] < 0 ? uv00.x : uv11.x, cornerY[k] < 0 ? uv00.y : uv11.y);
        }
        int first = 4 * index;
        new[] { first, first + 1, first + 2, first, first + 2, first + 3 }.CopyTo(triangles, 6 * index);
    }
}
