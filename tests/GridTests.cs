/*
 * Checks Grid on 3 by 2 cells, each 2 units wide from (10, 10): values clamp to 0..100, reads
 * outside give 0, writes outside are dropped.
 */
using UnityEngine;
using Xunit;

public class GridTests
{
    [Fact]
    public void ValuesClampReadsOutsideGiveZeroWritesOutsideAreIgnoredPositionsFloor()
    {
        var grid = new Grid(3, 2, 2f, new Vector3(10, 10));

        grid.SetValue(0, 0, 150);
        grid.SetValue(1, 0, -5);
        grid.SetValue(3, 0, 50);
        // (13.9 − 10)/2 = 1.95 and (12.1 − 10)/2 = 1.05 floor to cell (1, 1); 9.9 gives −0.05,
        // flooring to −1.
        grid.SetValue(new Vector3(13.9f, 12.1f), 40);

        Assert.Equal(100, grid.GetValue(0, 0));
        Assert.Equal(0, grid.GetValue(1, 0));
        Assert.Equal(0, grid.GetValue(3, 0));
        Assert.Equal(0, grid.GetValue(-1, 0));
        Assert.Equal(40, grid.GetValue(1, 1));
        Assert.Equal((-1, 0), grid.GetXY(new Vector3(9.9f, 11)));
    }
}
