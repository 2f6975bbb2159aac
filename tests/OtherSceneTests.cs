/*
 * Loads the two small scenes and checks what the host's show command prints: two clicks at pixel
 * (960, 540) fill the heat map's middle cell, and a chosen 40-by-20 PNG fills the RawImage.
 */
using Xunit;
using static Scene;

/// <summary>The jobs of the two small scenes.</summary>
public class OtherSceneTests
{
    [Fact]
    public void EachClickOnAGridCellAddsFiveThatTheHeatMapShows()
    {
        string shown = Load("GridTesting", new[] { "frames 1", "mouse 960 540" }.With(Click).With(Click).With("show HeatMapVisual"));

        Assert.Contains("quad (50.50, 50.50, 0.00) u 0.1", shown);
    }

    [Fact]
    public void TheButtonOpensAPngIntoTheRawImage()
    {
        string shown = Load("CanvasSampleOpenFileImage", "frames 1", "click Button", WritePng(40, 20), "show RawImage");

        Assert.Contains("image 40x20", shown);
    }
}
