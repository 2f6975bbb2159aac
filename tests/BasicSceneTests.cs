/*
 * Runs BasicScene through the host with scripted commands and checks the UI, the spawned objects
 * and the fluid grid that result. The commands are frame steps, mouse moves, presses, clicks,
 * toggles, slider values and file paths. Each test loads the scene afresh with Load and continues
 * with Run, reading the private fluid through Scene's reflection helper. Grid cells are indexed by
 * world coordinates, so Mouse(x, y) and solids[x, y] name the same spot. In solids, 1 is open, 0
 * is blocked and values between let part of the flow through.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;

/// <summary>The jobs of BasicScene, one test each, as a user runs them through the host.</summary>
public class BasicSceneTests
{
    [Fact]
    public void StartSizesTheGridToTheCameraTurnsEditModeOnAndFitsTheDefaultBackground()
    {
        Load("BasicScene", "frames 1");

        // At the starting camera size of 55 the grid is 296 by 112 cells; the zoom test checks
        // that it shrinks with the view.
        Assert.Equal((296, 112), (Fluid.numX, Fluid.numY));
        Assert.True(IsOn("toggleEditMode"));
        Assert.NotNull(Find("objectCatalogue"));
        var background = Find("bgCustom");
        Assert.Equal("Default", background.GetComponent<SpriteRenderer>().sprite.name);
        // The view is 110 units high and 110*16/9 ≈ 195.6 wide, and both scale axes stretch the
        // Default sprite to that width, which the test divides by 32.
        Near(new Vector3(110 * 16 / 9f / 32, 110 * 16 / 9f / 32, 1), background.transform.localScale);
        // The position is half the view each way, so the view's bottom-left corner sits at the
        // world origin.
        Near(new Vector3(55 * 16 / 9f, 55, 0), background.transform.position);
    }

    [Fact]
    public void WindSpreadsFromTheInflowPausesResumesAndRestarts()
    {
        Load("BasicScene", "frames 1", "slider WindSpeedSlider 0.2", "frames 30");
        // Columns 0 and 1 hold the inflow speed exactly; 30 frames let it reach column 100.
        Assert.Equal(0.2, Fluid.vx[0, 50], 5);
        Assert.Equal(0.2, Fluid.vx[1, 50], 5);
        Assert.True(Fluid.vx[100, 50] > 0.05);

        double before = Fluid.vx[100, 50];
        // One toggle pauses stepping, so 10 frames leave the field unchanged; a second toggle
        // resumes it.
        Run("toggle toggleSimulation", "frames 10");
        Assert.Equal(before, Fluid.vx[100, 50]);
        Run("toggle toggleSimulation", "frames 1");
        Assert.NotEqual(before, Fluid.vx[100, 50]);

        // The interior is zeroed while the inflow column keeps the slider's speed.
        Run("click restartVelocityField");
        Assert.Equal(0, Fluid.vx[100, 50]);
        Assert.Equal(0.2, Fluid.vx[1, 50], 5);
    }

    [Fact]
    public void VariableWindMovesTheSpeedEveryFiveSecondsAroundItsBase()
    {
        // At 60 frames a second, 290 frames are about 4.83 s, short of the first five-second
        // change, so the slider still shows its base 0.1.
        Load("BasicScene", "frames 1", "toggle toggleVariableWind", "frames 290");
        Assert.Equal(0.1f, Slider("WindSpeedSlider"));

        // 302 frames are about 5.03 s, past the change, so the speed takes a new value within 0.1
        // of the base and the inflow column takes it too.
        Run("frames 12");
        float speed = Slider("WindSpeedSlider");
        Assert.NotEqual(0.1f, speed);
        Assert.InRange(speed, 0f, 0.2f);
        Assert.Equal(speed, (float)Fluid.vx[0, 10]);

        // Turning variable wind off puts the slider back to its base.
        Run("toggle toggleVariableWind");
        Assert.Equal(0.1f, Slider("WindSpeedSlider"));
    }

    [Fact]
    public void VelocityArrowsAreScaledAndTurnedByTheFlow()
    {
        Load("BasicScene", "frames 1", "toggle toggleVelocityField", "frames 20");

        var arrows = All("Arrow(Clone)");
        // One arrow stands on every second cell each way: 296/2 by 112/2 = 148 by 56.
        Assert.Equal(148 * 56, arrows.Length);
        var arrow = arrows.Single(a => a.transform.position == new Vector3(100, 50));
        var flow = new Vector2((float)Fluid.vx[100, 50], (float)Fluid.vy[100, 50]);
        // Vector2.Angle is unsigned, so a downward flow is flipped to its upper-half twin before
        // its angle is compared with the arrow's turn.
        if (flow.y < 0) flow = flow * -1;
        Assert.True(flow.magnitude > 0);
        // Arrow length is the speed times 100; the last argument is the decimal precision.
        Assert.Equal(flow.magnitude * 100, arrow.transform.localScale.x, 3);
        Assert.Equal(Vector2.Angle(new Vector2(1, 0), flow), arrow.transform.eulerAngles.z, 3);

        Run("toggle toggleVelocityField");
        Assert.Empty(All("Arrow(Clone)"));
    }

    [Fact]
    public void SmokeOutsideEditModeMovesWithTheFlowAndEditModeClearsIt()
    {
        // Edit mode starts on and smoke runs only outside it, so edit mode is toggled off before
        // the particle system is switched on.
        Load("BasicScene", "frames 1", "toggle toggleEditMode", "toggle toggleParticleSystem", "frames 60");

        var smoke = Find("person").GetComponent<ParticleSystem>();
        var particles = new ParticleSystem.Particle[smoke.particleCount];
        smoke.GetParticles(particles);
        Assert.NotEmpty(particles);
        // The smoke leaves the person at x = 40, so a mean x above 41 and a mean x velocity above
        // 1 show it carried downstream.
        Assert.True(particles.Average(p => p.velocity.x) > 1);
        Assert.True(particles.Average(p => p.position.x) > 41);

        // Going back into edit mode clears the particles and unticks the smoke toggle.
        Run("toggle toggleEditMode");
        Assert.Equal(0, smoke.particleCount);
        Assert.False(IsOn("toggleParticleSystem"));
    }

    [Fact]
    public void EditModeShowsTheCataloguesWhichExcludeEachOther()
    {
        // GameObject.Find sees active objects only, so a null result in these tests means the
        // object is hidden.
        Load("BasicScene", "frames 1", "toggle objectCatalogue");
        Assert.NotNull(Find("panelEdit"));

        // The catalogues exclude each other: opening the background one closes the object panel
        // and unticks its toggle.
        Run("toggle backgroundCatalogue");
        Assert.Null(Find("panelEdit"));
        Assert.NotNull(Find("panelBackground"));
        Assert.False(IsOn("objectCatalogue"));

        Run("toggle objectCatalogue");
        Assert.NotNull(Find("panelEdit"));
        Assert.Null(Find("panelBackground"));

        // Leaving edit mode hides the catalogue toggle, the remove button and the panel together.
        Run("toggle toggleEditMode");
        Assert.Null(Find("objectCatalogue"));
        Assert.Null(Find("removeObject"));
        Assert.Null(Find("panelEdit"));
    }

    [Fact]
    public void EachKindSpawnsAtTheMouseAndBecomesAnObstacle()
    {
        Load("BasicScene", "frames 1", Mouse(60, 30), "click SpawnBush", Mouse(90, 30), "click SpawnBrickWall",
            Mouse(120, 30), "click SpawnLogs", Mouse(150, 30), "click SpawnTree", Mouse(100, 80), "click SpawnWindEffector");

        // The bush passes half the flow, the wall, logs and tree block it, and the wind effector
        // leaves its cell open.
        foreach (var (name, x, y, solid) in new[] { ("Bush", 60, 30, 0.5), ("BrickWall", 90, 30, 0), ("Logs", 120, 30, 0), ("Tree", 150, 30, 0), ("WindEffector", 100, 80, 1) })
        {
            Near(new Vector3(x, y), Find(name + "(Clone)").transform.position);
            Assert.Equal(solid, Fluid.solids[x, y], 5);
        }
        // The cell between the bush and the wall stays open.
        Assert.Equal(1, Fluid.solids[75, 30]);
    }

    [Fact]
    public void DraggingMovesTheHighlightedObjectAndItsObstacle()
    {
        // Pressing on the wall grabs it and the 30-unit mouse move drags it; the extra frames let
        // the drag and the obstacle map catch up.
        Load("BasicScene", "frames 1", Mouse(100, 50), "click SpawnBrickWall", "frames 1", "press", "frames 1", Mouse(130, 50), "frames 2");

        var wall = Find("BrickWall(Clone)");
        Near(new Vector3(130, 50), wall.transform.position);
        // Alpha 0.75 marks the held wall, and its obstacle moves along: cell 130 closes and cell
        // 100 opens again.
        Assert.Equal(0.75f, Tint(wall).a);
        Assert.Equal(0, Fluid.solids[130, 50]);
        Assert.Equal(1, Fluid.solids[100, 50]);

        Run("release", "frames 1");
        Assert.Equal(1f, Tint(wall).a);
    }

    [Fact]
    public void TheRemoveButtonDeletesTheObjectUnderTheMouseButNotThePerson()
    {
        // The press lands on the person at (40, 55) in remove mode, and it survives.
        Load("BasicScene", "frames 1", Mouse(40, 55), "click removeObject", "frames 1", "press", "frames 1", "release", "frames 1");
        Assert.NotNull(Find("person"));

        Run(Mouse(100, 50), "click SpawnBrickWall", "click removeObject", "frames 1");
        // In remove mode the object under the mouse is marked with alpha 0.75 before any press.
        Assert.Equal(0.75f, Tint(Find("BrickWall(Clone)")).a);

        // The press deletes the marked wall and its cell opens again.
        Run("press", "frames 1");
        Assert.Null(Find("BrickWall(Clone)"));
        Assert.Equal(1, Fluid.solids[100, 50]);

        // Moving from a marked object onto the person unmarks it, and the click deletes neither.
        Run(new[] { "release", "frames 1", "click SpawnBrickWall", "click removeObject", "frames 1", Mouse(40, 55), "frames 1" }.With(Click));
        Assert.NotNull(Find("person"));
        Assert.Equal(1f, Tint(Find("BrickWall(Clone)")).a);

        // A deleted wind effector stays in the scene's list; leaving edit mode still hides the others.
        Run(new[] { Mouse(60, 80), "click SpawnWindEffector", Mouse(130, 80), "click SpawnWindEffector",
            "click removeObject", Mouse(60, 80), "frames 1" }.With(Click).With("toggle toggleEditMode"));
        // Of the two effectors one was deleted, and leaving edit mode makes the remaining clone
        // fully transparent.
        Assert.Equal(0f, Tint(All("WindEffector(Clone)").Single()).a);
    }

    [Fact]
    public void ClickingAFlowableObjectEditsItsOpenness()
    {
        // The click on the fresh bush opens its panel, whose slider starts at the bush's 0.5.
        Load("BasicScene", new[] { "frames 1", Mouse(100, 50), "click SpawnBush", "frames 1" }.With(Click));
        Assert.NotNull(Find("panelEditFlowable"));
        Assert.Equal(0.5f, Slider("FlowableSlider"));

        Run("slider FlowableSlider 0.2");
        var bush = Find("Bush(Clone)");
        Assert.Equal(0.2f, bush.GetComponent<FlowableObject>().flowableMaterialValue);
        // The slider writes the bush's value, and the obstacle map carries it into the cell.
        Assert.Equal(0.2, Fluid.solids[100, 50], 5);

        // Once the panel is closed, a press elsewhere leaves the object where it is.
        Run(new[] { "click closePanelEditFlowable", Mouse(150, 80) }.With(Click));
        Assert.Null(Find("panelEditFlowable"));
        Near(new Vector3(100, 50), bush.transform.position);
    }

    [Fact]
    public void ClickingAWindEffectorEditsItsShapeStrengthAndTint()
    {
        Load("BasicScene", new[] { "frames 1", Mouse(100, 50), "click SpawnWindEffector", "frames 1" }.With(Click).With(
            "slider WindEffectorScaleXSlider 2", "slider WindEffectorRotationSlider -60", "slider WindEffectorWESlider 0.0025", "slider WindEffectorFlowableSlider 0.5"));

        var effector = Find("WindEffector(Clone)");
        var wind = effector.GetComponent<WindEffector>();
        // Unity reports the -60 degree turn as 300 in eulerAngles.
        Assert.Equal((2f, 300f, 0.0025f, 0.5f), (effector.transform.localScale.x, effector.transform.eulerAngles.z, wind.we, wind.flowableMaterialValue));
        // A positive strength tints toward red: at 0.0025 green and blue fall to 0.5.
        Assert.Equal((1f, 0.5f, 0.5f), (Tint(effector).r, Tint(effector).g, Tint(effector).b));
        Assert.Equal(0.5, Fluid.solids[100, 50], 5);
        // The cell under the effector takes its openness 0.5, and windEfector holds the strength
        // at [100, 51].
        Assert.Equal(0.0025, Fluid.windEfector[100, 51], 6);

        // A negative strength tints toward blue; at -0.005 red and green reach 0.
        Run("slider WindEffectorWESlider -0.005");
        Assert.Equal((0f, 0f, 1f), (Tint(effector).r, Tint(effector).g, Tint(effector).b));

        // Reopened, the panel shows the turn as a negative angle.
        Run(new[] { "click closePanelEditWindEffector", "frames 1" }.With(Click));
        // Reopened, the slider shows -60, not the 300 that eulerAngles gives.
        Assert.Equal(-60f, Slider("WindEffectorRotationSlider"), 3);

        // Both resets zero their values and the tint goes back to white.
        Run("click clickResetWE", "click clickResetRotation", "click closePanelEditWindEffector");
        Assert.Equal((0f, 0f), (wind.we, effector.transform.eulerAngles.z));
        Assert.Equal((1f, 1f, 1f), (Tint(effector).r, Tint(effector).g, Tint(effector).b));
        Assert.Null(Find("panelEditWindEffector"));
    }

    [Fact]
    public void ZoomResizesTheViewThePanelsTheGridAndTheArrows()
    {
        Load("BasicScene", "frames 1", "toggle toggleVelocityField", "toggle backgroundCatalogue", "slider ZoomSlider 0.3", "frames 1");

        var camera = Camera.main;
        // The camera size is 110 × slider, so 0.3 gives 33; the loading test's 0.6 gives 66.
        Assert.Equal(33, camera.orthographicSize, 3);
        // The camera centre is half the new view each way, keeping the bottom-left corner at the
        // origin.
        Near(new Vector3(33 * 16 / 9f, 33, -10), camera.transform.position);
        // The panels take the slider value as their scale.
        Near(new Vector3(0.3f, 0.3f), Find("PanelControls").transform.localScale);
        Assert.Equal(-347.2f, Find("PanelControls").GetComponent<RectTransform>().anchoredPosition.y, 3);
        Near(new Vector3(0.3f, 0.3f), Basic.panelEditWindEffector.transform.localScale);
        // The background follows the new view width, 66*16/9 units, over the same 32.
        Assert.Equal(66 * 16 / 9f / 32, Find("bgCustom").transform.localScale.x, 3);
        Assert.Equal((178, 68), (Fluid.numX, Fluid.numY));
        // The grid shrinks with the view, and the arrows stay at one per two cells: 178/2 by 68/2.
        Assert.Equal(89 * 34, All("Arrow(Clone)").Length);
    }

    [Fact]
    public void BackgroundsAreTheBuiltInOnesOrAnImageFile()
    {
        Load("BasicScene", "frames 1");
        var background = Find("bgCustom").GetComponent<SpriteRenderer>();
        foreach (string name in new[] { "Les", "Mytina", "Potok", "Default" })
        {
            Run("click setBg" + name);
            Assert.Equal(name, background.sprite.name);
        }

        // The path after the click answers the file dialog; the 40-pixel image counts as 0.4 units
        // wide, so the scale is 195.6 / 0.4 ≈ 489.
        Run("click loadBackground", WritePng(40, 20));
        Assert.Equal((40, 20), (background.sprite.texture.width, background.sprite.texture.height));
        Assert.Equal(110 * 16 / 9f / 0.4f, background.transform.localScale.x, 2);

        var loaded = background.sprite;
        // An empty answer cancels the dialog and the loaded sprite stays.
        Run("click loadBackground", "");
        Assert.Same(loaded, background.sprite);
    }

    [Fact]
    public void SavingWritesObjectsZoomVelocitiesAndTheBackgroundPng()
    {
        string path = TempPath(".pScene");
        // Five frames give the velocity field values to save; the path after saveScene answers the
        // save dialog.
        Load("BasicScene", "frames 1", Mouse(60, 30), "click SpawnBush", Mouse(100, 50), "click SpawnWindEffector", "frames 5",
            "click saveScene", path);

        var saved = JsonUtility.FromJson<GameSceneObjectsSetup>(File.ReadAllText(path));
        Near(new Vector3(60, 30), saved.bushes.Single());
        Assert.Equal(0.5f, saved.bushesFlowable.Single());
        Near(new Vector3(100, 50), saved.windEffector.Single());
        // The wind effector is saved fully open, unlike the bush's 0.5.
        Assert.Equal(1f, saved.windEffectorFlowableMaterialValue.Single());
        Near(new Vector3(40, 55), saved.person);
        Assert.Equal(55f, saved.zoomSize);
        Assert.Equal((296, 112), (saved.numX, saved.numY));
        // Saved velocities keep six decimals, so they match within 1e-6.
        Assert.Equal(Fluid.vx[150, 50], saved.getV(150, 50).x, 1e-6);
        Assert.Equal(Fluid.vy[150, 50], saved.getV(150, 50).y, 1e-6);

        var png = new Texture2D(1, 1);
        // A 32-by-18 PNG is written beside the scene, at its path plus "Png".
        Assert.True(png.LoadImage(File.ReadAllBytes(path + "Png")));
        Assert.Equal((32, 18), (png.width, png.height));
        Assert.Equal("Ulozeno", Text("messagesDisplay"));
        // Saving also turns edit mode off.
        Assert.False(IsOn("toggleEditMode"));
    }

    [Fact]
    public void LoadingBringsBackObjectsValuesZoomVelocitiesAndBackground()
    {
        string path = TempPath(".pScene");
        Load("BasicScene", new[] { "frames 1", "click loadBackground", WritePng(40, 20), Mouse(60, 30), "click SpawnTree", Mouse(100, 50),
            "click SpawnWindEffector", "frames 1" }.With(Click).With("slider WindEffectorWESlider 0.004", "click closePanelEditWindEffector",
            "toggle backgroundCatalogue", "slider ZoomSlider 0.6", "frames 10", "click saveScene", path));
        // Read after saving, while the field still holds the saved values.
        double flow = Fluid.vx[50, 30];

        // Restart clears the scene first, so whatever matches afterwards came from the file.
        Run("click restartScene", "frames 1", "click loadScene", path);

        Near(new Vector3(60, 30), Find("Tree(Clone)").transform.position);
        var effector = Find("WindEffector(Clone)");
        Assert.Equal(0.004f, effector.GetComponent<WindEffector>().we);
        // Alpha 0 shows that the scene comes back outside edit mode, where effectors are hidden.
        Assert.Equal(0f, Tint(effector).a);
        Assert.Equal(66, Camera.main.orthographicSize, 3);
        Assert.Equal(flow, Fluid.vx[50, 30], 1e-6);
        Assert.Equal(0, Fluid.solids[60, 30]);
        Assert.Equal(40, Find("bgCustom").GetComponent<SpriteRenderer>().sprite.texture.width);
        // A loaded scene comes back paused.
        Assert.False(IsOn("toggleSimulation"));
        Assert.Equal("Nacteno", Text("messagesDisplay"));
    }

    [Fact]
    public void LoadingACancelledMissingOrMalformedSceneLeavesTheSceneAsItIs()
    {
        string malformed = TempPath(".pScene");
        File.WriteAllText(malformed, "{ not json");
        // The empty answer cancels, the fresh temp path names no file and prints a message, and
        // the broken JSON file is read and rejected.
        Load("BasicScene", "frames 1", Mouse(100, 50), "click SpawnBrickWall", "click loadScene", "");
        Assert.Contains("Soubor neexistuje.", Run("click loadScene", TempPath(".pScene")));
        Run("click loadScene", malformed);

        Assert.NotEqual("", Text("messagesDisplay"));
        Near(new Vector3(100, 50), Find("BrickWall(Clone)").transform.position);
        // The wall placed before the loads keeps its place and its blocked cell.
        Assert.Equal(0, Fluid.solids[100, 50]);
    }

    [Fact]
    public void RestartBuildsTheSceneAnew()
    {
        Load("BasicScene", "frames 1", Mouse(100, 50), "click SpawnBrickWall", "slider WindSpeedSlider 0.3");
        var before = Basic;

        Run("click restartScene", "frames 1");

        // Unity's == overload makes a destroyed object equal null, so this shows the old
        // BasicScene is gone.
        Assert.True(before == null);
        Assert.Null(Find("BrickWall(Clone)"));
        // The slider is back at its 0.1 default and the wall's cell is open again.
        Assert.Equal(0.1f, Slider("WindSpeedSlider"));
        Assert.Equal(1, Fluid.solids[100, 50]);
    }

    [Fact]
    public void InfoPanelFpsAndMessagesThatClearAfterThreeSeconds()
    {
        // The info panel starts shown, so the first toggle hides it.
        Load("BasicScene", "frames 10", "toggle toggleInfoPanel");
        Assert.Null(Find("panelInfoPanel"));
        Assert.Equal("60", Text("fpsInfo"));
        Run("toggle toggleInfoPanel");
        Assert.NotNull(Find("panelInfoPanel"));

        // 170 frames are about 2.83 s, so the save message still shows; 15 more reach about 3.08
        // s, past three seconds.
        Run("click saveScene", TempPath(".pScene"), "frames 170");
        Assert.Equal("Ulozeno", Text("messagesDisplay"));
        Run("frames 15");
        Assert.Equal("", Text("messagesDisplay"));
    }

    [Fact]
    public void TheResizeHandleSitsOnTheEditedWindEffectorsTopRightCorner()
    {
        Load("BasicScene", new[] { "frames 1", Mouse(100, 50), "click SpawnWindEffector", "frames 1" }.With(Click));
        // At scale 1 the handle sits 5 units right of and above the effector's centre at (100,
        // 50).
        Near(new Vector3(105, 55), Basic.weResize.transform.position);

        Run("slider WindEffectorScaleXSlider 2");
        // Scale 2 doubles the horizontal offset to 10, so x = 110 while y stays 55.
        Near(new Vector3(110, 55), Basic.weResize.transform.position);
    }
}
