/*
 * Checks the fluid solver's steps on small hand-built grids, the saved velocity packing and the
 * obstacle map of a loaded BasicScene. OpenFluid walls each grid like the scene: column 0, row 0
 * and the top row stay 0, the rest open. Each test sets velocities by hand, runs one step and
 * reads faces by index.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;

/// <summary>The rules the jobs rest on: the solver, the saved velocity grid and the obstacle map.</summary>
public class RuleTests
{
    /// <summary>Open but for the left, bottom and top borders, as the scene maps it.</summary>
    static FluidSimulation OpenFluid(int numX, int numY)
    {
        var fluid = new FluidSimulation(100, numX, numY, 0.01);
        for (int i = 1; i < fluid.numX; i++)
            for (int j = 1; j < fluid.numY - 1; j++)
                fluid.solids[i, j] = 1;
        return fluid;
    }

    [Fact]
    public void IntegrateZeroesSolidFacesScalesPartlyOpenOnesAndSetsWindSources()
    {
        var fluid = OpenFluid(4, 4);
        for (int i = 0; i < fluid.numX; i++)
            for (int j = 0; j < fluid.numY; j++)
                fluid.vx[i, j] = fluid.vy[i, j] = 1;
        fluid.solids[2, 2] = 0;
        fluid.solids[3, 3] = 0.5;
        fluid.windEfector[1, 4] = 0.003;
        fluid.solids[fluid.numX - 1, 1] = 0;

        fluid.Integrate(1 / 60.0, 0);

        // A solid cell zeroes both of its faces and the face it shares with its right neighbour.
        Assert.Equal((0.0, 0.0, 0.0), (fluid.vx[2, 2], fluid.vy[2, 2], fluid.vx[3, 2]));
        // A half-open cell scales both of its faces by 0.5.
        Assert.Equal((0.5, 0.5), (fluid.vx[3, 3], fluid.vy[3, 3]));
        // The wind source replaces the vertical velocity of 1 set above.
        Assert.Equal(0.0003, fluid.vy[1, 4], 6);
        Assert.Equal(1.0, fluid.vx[1, 1]);
        // Closing a cell of the open right column zeroes its faces too.
        Assert.Equal((0.0, 0.0), (fluid.vx[fluid.numX - 1, 1], fluid.vy[fluid.numX - 1, 1]));
    }

    [Fact]
    public void TheProjectionReducesDivergence()
    {
        var fluid = OpenFluid(10, 10);
        var random = new System.Random(1);
        for (int i = 1; i < fluid.numX - 1; i++)
            for (int j = 1; j < fluid.numY - 1; j++)
                (fluid.vx[i, j], fluid.vy[i, j]) = (random.NextDouble() - 0.5, random.NextDouble() - 0.5);
        // Sums, over interior cells, the net outflow through each cell's four faces.
        double Divergence() => Enumerable.Range(1, fluid.numX - 2).SelectMany(i => Enumerable.Range(1, fluid.numY - 2).Select(j =>
            Math.Abs(fluid.vx[i + 1, j] - fluid.vx[i, j] + fluid.vy[i, j + 1] - fluid.vy[i, j]))).Sum();
        double before = Divergence();

        fluid.SolveIncompressibility(30, 1 / 60.0);

        // Thirty iterations must cut it below a quarter, and the pressure must have been written.
        Assert.True(Divergence() < before / 4, $"{Divergence()} of {before}");
        Assert.NotEqual(0, fluid.p[5, 5]);
    }

    [Fact]
    public void AdvectionReadsTheOldFieldAndTracingPastTheBorderSamplesTheBorder()
    {
        var fluid = OpenFluid(4, 4);
        for (int i = 0; i < fluid.numX; i++)
            for (int j = 0; j < fluid.numY; j++)
                fluid.vx[i, j] = i == 1 ? 5 : 1;

        // A step of 100 traces every face far upstream past the left border, so each reads the
        // border value 5.
        fluid.AdvectVel(100);

        Assert.All(Enumerable.Range(2, fluid.numX - 3), i => Assert.Equal(5, fluid.vx[i, 2]));

        // Each face samples the field as it was before this pass: face 3 traces back half a cell.
        fluid = OpenFluid(4, 4);
        for (int i = 0; i < fluid.numX; i++)
            for (int j = 0; j < fluid.numY; j++)
                fluid.vx[i, j] = i == 2 ? 3 : 1;

        // Face 3 has velocity 1, and 1 × 0.005 is half the 0.01 passed in, so it reads midway
        // between the old 3 and 1, giving 2.
        fluid.AdvectVel(0.005);

        Assert.Equal(2, fluid.vx[3, 2], 6);
    }

    [Fact]
    public void SavedVelocitiesKeepSixDecimalsAtXTimesNumYPlusY()
    {
        var setup = new GameSceneObjectsSetup();
        setup.initV(3, 4);

        setup.setV(2, 1, new Vector3(0.0012345678f, -1.5f, 0));

        // Each component is scaled by a million and rounded: 0.0012345678 gives 1235 and -1.5
        // gives -1500000, at index 2 × 4 + 1 = 9.
        Assert.Equal((1235, -1500000), (setup.vx[2 * 4 + 1], setup.vy[2 * 4 + 1]));
        Assert.Equal(0, setup.vx[1 * 4 + 2]);
        Assert.Equal(0.001235f, setup.getV(2, 1).x, 6);
        // initV(3, 4) fills each list with 3 × 4 zeros.
        Assert.Equal(3 * 4, setup.vz.Count);
    }

    [Fact]
    public void ObstacleMapSkipsIgnoredAndPersonLayersCapsFlowablesKeepsWallsAndWallsTheBorders()
    {
        Load("BasicScene", "frames 1", Mouse(60, 30), "click SpawnBush", Mouse(90, 30), "click SpawnBrickWall", "click SpawnBush",
            Mouse(150, 30), "click SpawnBrickWall");
        // Layer 6 takes the second wall out of the map, which the Logs spawn afterwards rebuilds.
        All("BrickWall(Clone)")[1].layer = 6;
        Run(Mouse(150, 80), "click SpawnLogs");

        var fluid = Fluid;
        Assert.Equal(0.5, fluid.solids[60, 30]);
        // The bush placed over the wall at (90, 30) leaves the wall's 0.
        Assert.Equal(0, fluid.solids[90, 30]);
        Assert.Equal(1, fluid.solids[150, 30]);
        Assert.Equal(1, fluid.solids[40, 55]);
        Assert.Equal((0.0, 0.0, 0.0), (fluid.solids[0, 50], fluid.solids[50, 0], fluid.solids[50, fluid.numY - 1]));
        Assert.Equal(1, fluid.solids[fluid.numX - 1, 50]);
    }
}
