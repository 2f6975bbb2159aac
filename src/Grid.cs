/*
 * Stores a width by height grid of ints kept between 0 and 100, with square cells placed from a
 * world origin, and converts between world positions and cell indices. GetXY floors the offset
 * from the origin divided by cellSize. For cells outside the grid, reads return 0 and writes are
 * ignored. Values written are clamped to the range.
 */
using UnityEngine;

public class Grid
{
    private int width;
    private int height;
    private float cellSize;
    private int[,] gridArray;
    private Vector3 origin;

    public Grid(int width, int height, float cellSize, Vector3 origin)
    {
        this.width = width;
        this.height = height;
        this.cellSize = cellSize;
        this.origin = origin;

        gridArray = new int[width, height];

        for (int i = 0; i < gridArray.GetLength(0); i++)
        {
            for(int j = 0; j < gridArray.GetLength(1); j++)
            {
                // Logs every cell index once, e.g. 10,000 lines for a 100 by 100 grid.
                Debug.Log(i +"," + j);
            }
        }
    }

    public Vector3 GetWorldPosition(int x, int y)
    {
        // Returns the lower-left corner of the cell, e.g. (3, 4, 0) for cell (3, 4) with cellSize
        // 1 and origin zero.
        return (new Vector3(x, y) * this.cellSize) + this.origin;
    }

    public int GetWidth()
    {
        return this.width;
    }
    public int GetHeight()
    {
        return this.height;
    }
    public float GetCellSize()
    {
        return this.cellSize;
    }

    public int GetValue(Vector3 position)
    {
        (int x, int y) = GetXY(position);
        return GetValue(x, y);
    }

    public int GetValue(int x, int y)
    {
        if (x >= 0 && x < this.width && y >= 0 && y < this.height)
        {
            return this.gridArray[x, y];
        }
        return 0;
    }

    public void SetValue(int x, int y, int value)
    {
        if (x >= 0 && x < this.width && y >= 0 && y < this.height)
        {
            // Clamping means 105 is stored as 100 and -3 as 0.
            this.gridArray[x, y] = Mathf.Clamp(value, 0, 100);
        }
    }

    public void SetValue(Vector3 position, int value)
    {
        (int x, int y) = this.GetXY(position);
        this.SetValue(x, y, value);
    }

    public (int x, int y) GetXY(Vector3 worldPosition)
    {
        // Flooring maps negative offsets to negative indices, e.g. x -0.5 gives -1 rather than 0,
        // which the range checks then reject.
        return (Mathf.FloorToInt((worldPosition - origin).x / this.cellSize), Mathf.FloorToInt((worldPosition - origin).y / this.cellSize));
    }
}
