/*
 * Draws a Grid as one quad per cell. Each cell's value divided by 100 becomes the u texture
 * coordinate, so the material's texture picks the colour by value. Awake must create the mesh
 * before SetGrid or UpdateHeatMapVisual runs, and the mesh is rebuilt whenever UpdateHeatMapVisual
 * is called.
 */
using UnityEngine;

public class HeatMapVisual : MonoBehaviour
{
    private Grid grid;
    private Mesh mesh;
    void Awake()
    {
        mesh = new Mesh();
        GetComponent<MeshFilter>().mesh = mesh;
    }

    public void SetGrid(Grid grid)
    {
        this.grid = grid;
        UpdateHeatMapVisual();
    }

    public void UpdateHeatMapVisual()
    {
        MeshUtils.CreateEmptyMeshArrays(grid.GetWidth() * grid.GetHeight(), out Vector3[] vertices, out Vector2[] uv, out int[] triangles);

        for (int x = 0; x < grid.GetWidth(); x++)
        {
            for (int y = 0; y < grid.GetHeight(); y++)
            {
                // Uses the same x-major layout as the grid, so cell (x, y) gets quad slot x*height
                // + y.
                int index = x * grid.GetHeight() + y;
                Vector3 quadSize = new Vector3(1, 1) * grid.GetCellSize();

                float gridValueNormalized = grid.GetValue(x, y) / 100f;
                Vector2 gridValueUV = new Vector2(gridValueNormalized, 0f);
                // Adding half a cell centres the quad on the cell. Both UV corners are the same,
                // so the whole quad shows a single colour.
                MeshUtils.AddToMeshArrays(vertices, uv, triangles, index, grid.GetWorldPosition(x, y) + quadSize * 0.5f, 0f, quadSize, gridValueUV, gridValueUV);
            }
        }

        mesh.vertices = vertices;
        mesh.uv = uv;
        mesh.triangles = triangles;
    }
}
