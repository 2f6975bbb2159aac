/*
 * Runs a 2D grid fluid solver with velocities stored on cell faces: vx on the left face and vy on
 * the bottom face of each cell, plus one pressure value per cell. Simulate drives each step.
 * Integrate applies gravity, solids and wind, p is cleared, and SolveIncompressibility removes
 * divergence over several passes. Extrapolate then fills the border from inner cells, and
 * AdvectVel moves velocities backwards along the flow using SampleField, AvgU and AvgV. All
 * methods share the same arrays. In solids, 0 blocks a cell and a positive value scales flow
 * through it.
 */
using System;
using UnityEngine;

public class FluidSimulation
{
    public int numX { get; private set; }
    public int numY { get; private set; }
    double density;
    public double h { get; private set; }
    // horizontal (u) and vertical (v) velocity components (respectively)
    public double[,] vx { get; private set; }
    public double[,] vy { get; private set; }
    public double[,] newVX { get; private set; }
    public double[,] newVY { get; private set; }
    public double[,] p { get; private set; }
    public double[,] solids { get; private set; }
    public double[,] windEfector { get; private set; }
    /// <summary>
    /// Counts the cells AdvectVel visits; it is never reset, so it grows by numX-1 times numY-1 per
    /// call.
    /// </summary>
    public int cnt { get; private set; }

    const int VX_FIELD = 0;
    const int VY_FIELD = 1;
    /// <summary>
    /// A value between 1 and 2 over-relaxes each Gauss-Seidel correction to converge in fewer
    /// passes.
    /// </summary>
    readonly double overRelaxation = 1.9;

    public FluidSimulation(double density, int numX, int numY, double h)
    {
        this.density = density;
        // One border cell is added on each side, e.g. numX 100 gives arrays 102 wide.
        this.numX = numX + 2;
        this.numY = numY + 2;
        this.h = h;
        this.vx = new double[this.numX, this.numY];
        this.vy = new double[this.numX, this.numY];
        this.newVX = new double[this.numX, this.numY];
        this.newVY = new double[this.numX, this.numY];
        this.p = new double[this.numX, this.numY];
        // solids starts all zero, so every cell blocks flow until the caller fills it in.
        this.solids = new double[this.numX, this.numY];
        this.windEfector = new double[this.numX, this.numY];
    }

    void Start()
    {
        
    }

    public void Integrate(double dt, double gravity)
    {
        for (int i = 1; i < this.numX; i++)
        {
            for (int j = 1; j < this.numY - 1; j++)
            {
                // Gravity only acts on a vertical face whose cells on both sides are open.
                if (this.solids[i, j] != 0 && this.solids[i, j - 1] != 0)
                {
                    this.vy[i, j] += gravity * dt;
                }
                // A blocked cell zeroes its own faces and the faces of the cell to its right, so
                // no flow passes through either side of it; the guard on i+1 keeps the last column
                // in range.
                if (this.solids[i, j] == 0)
                {
                    this.vy[i, j] = 0;
                    this.vx[i, j] = 0;
                    if (i + 1 < this.numX)
                    {
                        this.vy[i + 1, j] = 0;
                        this.vx[i + 1, j] = 0;
                    }
                }
                // Fractional values damp flow each step, e.g. 0.5 halves both components on every
                // Integrate call, and 1 leaves them unchanged.
                if (this.solids[i, j] > 0)
                {
                    this.vy[i, j] *= this.solids[i, j];
                    this.vx[i, j] *= this.solids[i, j];
                }
                if (this.windEfector[i, j] != 0)
                {
                    // Wind replaces vy rather than adding to it.
                    this.vy[i, j] = this.windEfector[i, j] * 0.1f;
                }
            }
        }
    }

    public void SolveIncompressibility(int numIters, double dt)
    {
        // Scales each velocity correction into a pressure value, so p ends up in units of density
        // times velocity squared.
        double cp = this.density * this.h / dt;

        for (int step = 0; step < numIters; step++)
        {
            for (int i = 1; i < this.numX - 1; i++)
            {
                for (int j = 1; j < this.numY - 1; j++)
                {

                    if (this.solids[i, j] == 0)
                        continue;

                    double sx0 = this.solids[i - 1, j];
                    double sx1 = this.solids[i + 1, j];
                    double sy0 = this.solids[i, j - 1];
                    double sy1 = this.solids[i, j + 1];

                    // sTotal is the weighted count of open neighbours; a cell with no open
                    // neighbour is skipped to avoid dividing by zero.
                    double sTotal = sx0 + sx1 + sy0 + sy1;
                    if (sTotal == 0)
                        continue;

                    // Net outflow through the cell's four faces; zero means the cell is
                    // divergence-free.
                    double div = this.vx[i + 1, j] - this.vx[i, j] + this.vy[i, j + 1] - this.vy[i, j];

                    // Example: div 0.4, all four neighbours open and solids 1 gives p = -0.1, then
                    // -0.19 after over-relaxation. The four face updates below each move 0.19
                    // inward, so divergence becomes 0.4 - 0.76 = -0.36, and later passes settle
                    // it.
                    double p = -div / sTotal;
                    p *= this.overRelaxation * this.solids[i, j];
                    // p accumulates over all passes, which is why Simulate clears it before each
                    // solve.
                    this.p[i, j] += cp * p;

                    this.vx[i, j] -= sx0 * p;
                    this.vx[i + 1, j] += sx1 * p;
                    this.vy[i, j] -= sy0 * p;
                    this.vy[i, j + 1] += sy1 * p;

                }
            }
        }
    }

    /// <summary>
    /// Copies the tangential velocity into the border: vx on the bottom and top rows, and vy on the
    /// left and right columns, each from the adjacent inner row or column.
    /// </summary>
    public void Extrapolate()
    {
        for (int i = 0; i < this.numX; i++)
        {
            this.vx[i, 0] = this.vx[i, 1];
            this.vx[i, this.numY - 1] = this.vx[i, this.numY - 2];
        }

        for (int j = 0; j < this.numY; j++)
        {
            this.vy[0, j] = this.vy[1, j];
            this.vy[this.numX - 1, j] = this.vy[this.numX - 2, j];
        }
    }

    /// <summary>
    /// Interpolates vx or vy bilinearly at a world position, shifting the point by half a cell so
    /// the four samples line up with where that component is stored. Any other field value returns
    /// 0.
    /// </summary>
    double SampleField(double x, double y, int field)
    {
        double inv_h = 1.0 / this.h;
        double half_h = 0.5 * this.h;

        // Clamping to [h, numX*h] keeps the indices in range. At x = numX*h, x0 is clamped to
        // numX-1 and tx becomes 1, so the last column is used alone.
        x = Math.Max(Math.Min(x, this.numX * this.h), this.h);
        y = Math.Max(Math.Min(y, this.numY * this.h), this.h);


        double dx = 0.0;
        double dy = 0.0;

        switch (field)
        {
            case VX_FIELD:
                dy = half_h;
                break;
            case VY_FIELD:
                dx = half_h;
                break;
        }

        // Example with h 1 and x 2.3 for vy: dx is 0.5, so x0 = 1, tx = 0.8 and x1 = 2.
        int x0 = (int)Math.Min(Math.Floor((x - dx) * inv_h), (this.numX - 1));
        double tx = ((x - dx) - x0 * h) * inv_h;
        int x1 = Math.Min(x0 + 1, this.numX - 1);

        int y0 = (int)Math.Min(Math.Floor((y - dy) * inv_h), (this.numY - 1));
        double ty = ((y - dy) - y0 * h) * inv_h;
        int y1 = Math.Min(y0 + 1, this.numY - 1);

        double sx = 1.0 - tx;
        double sy = 1.0 - ty;

        double val = 0;
        switch (field)
        {
            case VX_FIELD:
                val = sx * sy * this.vx[x0, y0] +
                 tx * sy * this.vx[x1, y0] +
                 tx * ty * this.vx[x1, y1] +
                 sx * ty * this.vx[x0, y1];
                break;
            case VY_FIELD:
                val = sx * sy * this.vy[x0, y0] +
                 tx * sy * this.vy[x1, y0] +
                 tx * ty * this.vy[x1, y1] +
                 sx * ty * this.vy[x0, y1];
                break;
        }

        return val;
    }

    /// <summary>
    /// Average of the four vx faces around the vy face at (x, y). Needs y &gt;= 1 and x+1 &lt;
    /// numX.
    /// </summary>
    public double AvgU(int x, int y)
    {
        return (
        this.vx[x, y - 1] +
        this.vx[x, y] +
        this.vx[x + 1, y - 1] +
        this.vx[x + 1, y]) * 0.25;
    }

    /// <summary>
    /// Average of the four vy faces around the vx face at (x, y). Needs x &gt;= 1 and y+1 &lt;
    /// numY.
    /// </summary>
    public double AvgV(int x, int y)
    {
        return (
        this.vy[x - 1, y] +
        this.vy[x, y] +
        this.vy[x - 1, y + 1] +
        this.vy[x, y + 1]) * 0.25;
    }

    public void AdvectVel(double dt)
    {
        // Copying first keeps the value of any face the loop skips. All reads then come from the
        // old arrays, so the update order within the loop does not change the result.
        Array.Copy(this.vx, this.newVX, this.vx.Length);
        Array.Copy(this.vy, this.newVY, this.vy.Length);

        double h2 = 0.5 * this.h;

        // The j < numY-1 and i < numX-1 checks below keep AvgV and AvgU inside the arrays on the
        // last row and column.
        for (int i = 1; i < this.numX; i++)
        {
            for (int j = 1; j < this.numY; j++)
            {
                cnt++;
                // u component
                if (
                    this.solids[i, j] != 0 &&
                    this.solids[i - 1, j] != 0 && j < this.numY - 1)
                {
                    // Centre of the left face of cell (i, j).
                    double x = i * this.h;
                    double y = j * this.h + h2;
                    double u = this.vx[i, j];
                    double v = this.AvgV(i, j);

                    // Traces back one time step. Example with h 1, dt 0.1 at (5, 5): u 2 and v 0
                    // moves the point from (5, 5.5) to (4.8, 5.5), and the vx found there becomes
                    // the new value.
                    x -= dt * u;
                    y -= dt * v;

                    u = this.SampleField(x, y, VX_FIELD);
                    this.newVX[i, j] = u;
                }

                // v component
                if (
                    this.solids[i, j] != 0 &&
                    this.solids[i, j - 1] != 0 && i < this.numX - 1)
                {
                    double x = i * this.h + h2;
                    double y = j * this.h;
                    double u = this.AvgU(i, j);
                    double v = this.vy[i, j];

                    x -= dt * u;
                    y -= dt * v;

                    v = this.SampleField(x, y, VY_FIELD);
                    this.newVY[i, j] = v;
                }
            }
        }

        Array.Copy(this.newVX, this.vx, this.vx.Length);
        Array.Copy(this.newVY, this.vy, this.vy.Length);
    }

    public void Simulate(double dt, double gravity, int numIters)
    {
        // Gravity, solids and wind are applied before the projection, so the solve also removes
        // the divergence they add. A numIters of 0 skips the projection.
        this.Integrate(dt, gravity);

        for (int i = 0; i < this.numX; i++)
            for (int j = 0; j < this.numY; j++)
            {
                this.p[i, j] = 0;
            }

        this.SolveIncompressibility(numIters, dt);



        // The border is filled before advection so that samples near the edge read copied values.
        this.Extrapolate();
        this.AdvectVel(dt);
    }

    void Update()
    {

    }
}
