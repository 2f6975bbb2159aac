/*
 * Creates a 100 by 100 grid of unit cells at the world origin and hands it to the heat map. Each
 * left click adds 5 to the clicked cell and redraws the mesh.
 */
using UnityEngine;
using CodeMonkey;
using CodeMonkey.Utils;

public class GridTesting : MonoBehaviour
{
    [SerializeField] private HeatMapVisual heatMapVisual;
    Grid grid;
    // Start is called before the first frame update
    void Start()
    {
        this.grid = new Grid(100, 100, 1f, Vector3.zero);
        this.heatMapVisual.SetGrid(grid);
    }

    // Update is called once per frame
    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {           
            Vector3 mousePosition = UtilsClass.GetMouseWorldPosition();
            Debug.Log(mousePosition.ToString());
            int value = grid.GetValue(mousePosition);
            // Because SetValue clamps at 100, a cell stops rising after 20 clicks. Clicks outside
            // the grid read 0 and write nothing.
            grid.SetValue(mousePosition, value + 5);
            heatMapVisual.UpdateHeatMapVisual();
        }
    }
}
