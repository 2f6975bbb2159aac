/*
 * Runs a 2D grid wind simulation over an editable scene of bushes, walls, logs, trees, wind
 * effectors and a person. Each Update advances the FluidSimulation at a 1/60 s cadence, steers
 * smoke particles by the cell velocities and handles hover, drag, delete and panel edits driven by
 * the mouse and UI toggles. Placed objects are kept in per-kind lists and rasterized by
 * setupFluidObstacles into the fluid's solids and windEfector arrays, so that pass must run again
 * whenever an object is added, moved, edited or removed. The grid size follows the camera's
 * orthographic size: setupScene builds a new FluidSimulation whenever the zoom changes, which also
 * resets velocities and the arrow overlay. A scene can be saved to JSON with a companion PNG of
 * the background and loaded back, restoring objects and cell velocities; UI elements are looked up
 * by name with GameObject.Find, so those names must exist.
 */
using CodeMonkey.Utils;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BasicScene : MonoBehaviour
{
    /// <summary>
    /// Redrawn by draw after draw writes one scaled speed value per cell into grid.
    /// </summary>
    [SerializeField] private HeatMapVisual heatMapVisual;
    [SerializeField] private GameObject squareObject;
    /// <summary>
    /// The four sprites are swapped onto bgCustom by the setBg methods; a user image loaded from
    /// disk replaces them through loadBackgroundFromFile.
    /// </summary>
    [SerializeField] private Sprite backgroundSpriteDefault;
    [SerializeField] private Sprite backgroundSpriteLes;
    [SerializeField] private Sprite backgroundSpritePotok;
    [SerializeField] private Sprite backgroundSpriteMytina;

    /// <summary>
    /// Seconds each circle spawned by updateCustomCircles lives before Unity destroys it; the
    /// destroyed entries are then pruned from circles.
    /// </summary>
    private float circleLifetime = 10f;

    /// <summary>
    /// Layer numbers decide how setupFluidObstacles treats a collider: FlowableLayer cells take the
    /// object's flowableMaterialValue, WindEfectorLayer cells add a push,
    /// IgnoreFluidSimulationLayer and personLayer are skipped (and can't be picked for deletion),
    /// and any other layer is fully solid.
    /// </summary>
    private const int FlowableLayer = 3;
    private const int IgnoreFluidSimulationLayer = 6;
    private const int WindEfectorLayer = 7;
    private const int personLayer = 8;
    Grid grid;
    public GameObject myCircle;
    /// <summary>
    /// Circles spawned while the mouse is held in updateCustomCircles; entries become null once
    /// destroyed and are removed on the next call.
    /// </summary>
    public List<GameObject> circles;
    public GameObject velocityDescriptor;
    /// <summary>
    /// Arrow instances of the velocity overlay, one per velocityFieldMeshSize cells in each
    /// direction, positioned at their cell coordinates.
    /// </summary>
    public List<GameObject> velocityField;
    /// <summary>
    /// Step in cells between arrows; on a 300 x 100 grid a step of 2 gives 150 x 50 = 7500 arrows.
    /// </summary>
    private const int velocityFieldMeshSize = 2;

    public ParticleSystem smokeParticleSystem;

    public GameObject bushPrefab;
    public GameObject brickWallPrefab;
    public GameObject logsPrefab;
    public GameObject treePrefab;
    public GameObject windEffectorPrefab;
    
    public GameObject person;
    public GameObject bgCustom;


    /// <summary>
    /// Vector from the mouse to the dragged object's position captured at pick-up, so the object
    /// keeps its place under the cursor instead of snapping its pivot to it.
    /// </summary>
    private Vector3 dragAndDropOffset = Vector3.zero;

    /// <summary>
    /// World mouse position at the start of a press; Vector3.zero doubles as "no press recorded",
    /// and a release at the same position counts as a click that opens an edit panel.
    /// </summary>
    private Vector3 clickDetector = Vector3.zero;
    /// <summary>
    /// Target interval between simulation steps; simulate advances nextActionTime by this amount,
    /// but the step itself uses the measured elapsed time.
    /// </summary>
    double dt = (1.0 / 60.0);
    /// <summary>
    /// Solver iteration count handed to FluidSimulation.Simulate on every step.
    /// </summary>
    int numIters = 30;

    int frameNr = 0;

    double gravity = 0.0;

    /// <summary>
    /// Grid size before setupScene replaces both values with sizes derived from the camera.
    /// </summary>
    int numX = 300;
    int numY = 100;
    FluidSimulation fluid;

    double simHeight = 1.0f;
    double simWidth = 1.0f;
    /// <summary>
    /// Time.time at which the next simulation step is due; moved forward by dt after each step,
    /// starting from zero.
    /// </summary>
    private float nextActionTime;
    /// <summary>
    /// Time.time of the previous step, used to measure the real elapsed time; zero means no step
    /// has run yet, and dt is used instead.
    /// </summary>
    private float lastSimulationTime;
    //FPS informations
    public float m_refreshTime = 0.1f;
    /// <summary>
    /// Frames and seconds accumulated since the last FPS readout; fpsController resets both when
    /// m_refreshTime has elapsed.
    /// </summary>
    private int m_frameCounter;
    private float m_timeCounter;
    private float m_lastFramerate;

    /// <summary>
    /// Wind slider value captured when variable wind is switched on; gusts are averaged toward it
    /// and it is written back when variable wind is switched off.
    /// </summary>
    private float baseWindSpeed;
    private float lastWindUpdateTime;

    private float lastUpdateTime;
    /// <summary>
    /// Start is called on the frame when a script is enabled just before
    /// any of the Update methods is called the first time.
    /// </summary>
    void Start()
    {
        // -1 leaves the frame rate at the platform default rather than capping it; simulate paces
        // the fluid steps with its own timer.
        Application.targetFrameRate = -1;

        // The lists must exist before toggleEditMode below, which walks sceneWindEffectors, and
        // before any spawn or load adds to them.
        sceneBushes = new List<GameObject>();
        sceneWalls = new List<GameObject>();
        sceneLogs = new List<GameObject>();
        sceneTrees = new List<GameObject>();
        sceneWindEffectors = new List<GameObject>();

        // Creates the FluidSimulation sized to the camera, rasterizes obstacles and seeds the wind
        // inflow; simulate in Update depends on fluid existing.
        setupScene();

        //toggle on edit mode toggle pri startu
        toggleEditMode();

        //load default background
        setBgDefault();

    }

    /// <summary>
    /// Update is called every frame, if the MonoBehaviour is enabled.
    /// </summary>
    void Update()
    {
        // Frame countdown set to 2 by spawns and loads: obstacles are rasterized once immediately
        // and again here two Updates later, giving newly created objects a later frame in which
        // Physics2D.OverlapPointAll can find them.
        if (delayedSetupFluidObstacles > 0)
        {
            delayedSetupFluidObstacles--;
            if (delayedSetupFluidObstacles == 0)
            {
                setupFluidObstacles();
            }
        }
        // The fluid step runs before the particle pass so smoke is driven by this frame's
        // velocities, and before the input handlers that may rebuild obstacles.
        simulate();
        integrateParticleSystem();
        mouseController();
        performEditMode();
        deleteActionController();
        fpsController();
        userMessageController();

        //if toggle variable wind - make it burst
        if (GameObject.Find("toggleVariableWind").GetComponent<Toggle>().isOn  && (Time.time - lastWindUpdateTime) > 5f)
        {
            // Every 5 s the slider moves to the mean of its current value plus a random offset in
            // [-0.2, 0.2] and the base speed; with base 1.0, current 1.0 and offset 0.1 the new
            // value is (1.1 + 1.0) / 2 = 1.05, so gusts stay near the base and drift back toward
            // it.
            GameObject.Find("WindSpeedSlider").GetComponent<Slider>().value = (GameObject.Find("WindSpeedSlider").GetComponent<Slider>().value + UnityEngine.Random.Range(-0.2f, 0.2f) + baseWindSpeed) / 2;
            lastWindUpdateTime = Time.time;
        }

        lastUpdateTime = Time.time;
    }

    /// <summary>
    /// Toggle handler: switching on records the current wind as the base and restarts the gust
    /// timer; switching off writes the base back to the slider, undoing any drift.
    /// </summary>
    public void toggleVariableWind()
    {
        if (GameObject.Find("toggleVariableWind").GetComponent<Toggle>().isOn)
        {
            baseWindSpeed = GameObject.Find("WindSpeedSlider").GetComponent<Slider>().value;
            lastWindUpdateTime = Time.time;
        }
        else
        {
            GameObject.Find("WindSpeedSlider").GetComponent<Slider>().value = baseWindSpeed;
        }
    }
    private void performEditMode()
    {
    }
    /// <summary>
    /// Ticks the message timer down by frame time and blanks the message text once the countdown
    /// passes below zero.
    /// </summary>
    private void userMessageController()
    {
        if (userMsgCountdown > 0)
        {
            userMsgCountdown -= Time.deltaTime;
            if(userMsgCountdown < 0)
            {
                userMsgCountdown = 0;
                GameObject.Find("messagesDisplay").GetComponent<TMP_Text>().text = "";
            }
        }
    }
    /// <summary>
    /// Shows msg in the on-screen message field for USER_MSG_DURATION seconds; a new message
    /// restarts the countdown.
    /// </summary>
    private void showUserMessage(string msg)
    {
        GameObject.Find("messagesDisplay").GetComponent<TMP_Text>().text = msg;
        userMsgCountdown = USER_MSG_DURATION;
    }
    /// <summary>
    /// Hiding the panel also clears the action, which lets mouseController resume hover
    /// highlighting and dragging.
    /// </summary>
    public void closePanelEditFlowable()
    {
        panelEditFlowable.SetActive(false);
        actionSelected = ACTION_NONE;
    }
    public void closePanelEditWindEffector()
    {
        panelEditWindEffector.SetActive(false);
        actionSelected = ACTION_NONE;
    }
    /// <summary>
    /// Each setBg method swaps the background sprite and refits it, since sprites differ in size.
    /// </summary>
    public void setBgDefault()
    {
        SpriteRenderer sr = bgCustom.GetComponent<SpriteRenderer>();

        // Nastav výchozí sprite
        sr.sprite = backgroundSpriteDefault;

        FitSpriteToScreen(sr);
    }
    public void setBgLes()
    {
        SpriteRenderer sr = bgCustom.GetComponent<SpriteRenderer>();

        sr.sprite = backgroundSpriteLes;

        FitSpriteToScreen(sr);
    }
    public void setBgMytina()
    {
        SpriteRenderer sr = bgCustom.GetComponent<SpriteRenderer>();

        sr.sprite = backgroundSpriteMytina;

        FitSpriteToScreen(sr);
    }
    public void setBgPotok()
    {
        SpriteRenderer sr = bgCustom.GetComponent<SpriteRenderer>();

        sr.sprite = backgroundSpritePotok;

        FitSpriteToScreen(sr);
    }

    public void loadBackground()
    {
            // file selection panel

        var extensions = new[] {
            new SFB.ExtensionFilter("Image Files", "png", "jpg", "jpeg" ),
        };

        // Single selection; the returned array is empty when the dialog is dismissed, and the
        // checks below also cover an empty path and a path that no longer exists.
        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Vyber obrázek", "", extensions, false);
        if(paths.Length == 0)
        {
            //no file selected, return
            return;
        }
        string path = paths[0];

        if (string.IsNullOrEmpty(path))
        {
            // Cancel was pressed
            return;
        }

        if (!File.Exists(path))
        {
            Debug.LogError("Soubor neexistuje.");
            return;
        }


        loadBackgroundFromFile(path);

    }
    /// <summary>
    /// Decodes an image file into a new sprite on bgCustom and fits it to the view; a file that
    /// LoadImage can't decode is logged and the current background stays.
    /// </summary>
    private void loadBackgroundFromFile(string path)
    {
        byte[] fileData = File.ReadAllBytes(path);
        // The 2 x 2 size is a placeholder; LoadImage resizes the texture to the decoded image's
        // dimensions.
        Texture2D tex = new Texture2D(2, 2);

        if (!tex.LoadImage(fileData))
        {
            Debug.LogError("Obrázek se nepodařilo načíst.");
            return;
        }

        // Center pivot with 100 pixels per unit, so a 1920 x 1080 image is 19.2 x 10.8 world units
        // before FitSpriteToScreen scales it.
        Sprite newSprite = Sprite.Create(
            tex,
            new Rect(0, 0, tex.width, tex.height),
            new Vector2(0.5f, 0.5f),
            100.0f // pixels per unit
        );

        SpriteRenderer sr = bgCustom.GetComponent<SpriteRenderer>();
        sr.sprite = newSprite;

        FitSpriteToScreen(sr);
    }

    /// <summary>
    /// Scales the sprite so its width equals the camera's visible width and centers it on the
    /// camera at z 0.
    /// </summary>
    void FitSpriteToScreen(SpriteRenderer sr)
    {
        Camera cam = Camera.main;

        // Vypočítej šířku a výšku kamery v jednotkách světa
        float camHeight = cam.orthographicSize * 2f;
        // With orthographicSize 50 and a 16:9 aspect, camHeight is 100 and camWidth is about 177.8
        // world units.
        float camWidth = camHeight * cam.aspect;

        // Velikost spritu v jednotkách světa (bez škálování)
        float spriteWidth = sr.sprite.bounds.size.x;
        float spriteHeight = sr.sprite.bounds.size.y;

        // Škálování, aby cover celý výřez
        Vector3 scale = sr.transform.localScale;
        // Both axes use the width ratio, so the sprite keeps its aspect and spans exactly the
        // camera width; a 19.2-unit-wide sprite in a 177.8-unit view gets scale about 9.26, and
        // its height is whatever that aspect gives.
        scale.x = camWidth / spriteWidth;
        scale.y = camWidth / spriteWidth;
        sr.transform.localScale = scale;


        // Zarovnej do středu výřezu kamery
        sr.transform.position = new Vector3(cam.transform.position.x, cam.transform.position.y, 0f);
    }

    /// <summary>
    /// Reloading the active scene by name discards all spawned objects, the fluid state and UI
    /// settings.
    /// </summary>
    public void restartScene()
    {
        //load currene scene
        UnityEngine.SceneManagement.SceneManager.LoadScene(UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }
    /// <summary>
    /// Collects the person, zoom, every live scene object with its editable values and the whole
    /// velocity grid into a GameSceneObjectsSetup, then writes it through SaveSceneSetupToFile; any
    /// exception is shown to the user as text.
    /// </summary>
    public void saveScene()
    {
        try
        {

            //cancel edit mode
            try
            {
                // Leaving edit mode first hides the catalogues and panels; a failure here is
                // reported but does not stop the save.
                GameObject.Find("toggleEditMode").GetComponent<Toggle>().isOn = false;
                toggleEditMode();

            }
            catch (System.Exception ex) {
                showUserMessage(ex.ToString());
            }


            GameSceneObjectsSetup sceneSetup = new GameSceneObjectsSetup();
            sceneSetup.person = person.transform.position;
            sceneSetup.zoomSize = Camera.main.orthographicSize;

            //save all bushes and their position into arrays
            for (int i = 0; i < sceneBushes.Count; i++)
            {
                // Deleted objects remain in the lists as destroyed references, which compare equal
                // to null under Unity's equality, so they are skipped.
                if (sceneBushes[i] != null)
                {
                    sceneSetup.bushes.Add(sceneBushes[i].transform.position);
                    // bushesFlowable is parallel to bushes, one value per saved position at the
                    // same index; loadScene reads them back by that shared index.
                    sceneSetup.bushesFlowable.Add(sceneBushes[i].GetComponent<FlowableObject>().flowableMaterialValue);
                }
            }
            for (int i = 0; i < sceneWalls.Count; i++)
            {
                if (sceneWalls[i] != null)
                {
                    sceneSetup.walls.Add(sceneWalls[i].transform.position);
                }
            }
            for (int i = 0; i < sceneLogs.Count; i++)
            {
                if (sceneLogs[i] != null)
                {
                    sceneSetup.logs.Add(sceneLogs[i].transform.position);
                }
            }
            for (int i = 0; i < sceneTrees.Count; i++)
            {
                if (sceneTrees[i] != null)
                {
                    sceneSetup.trees.Add(sceneTrees[i].transform.position);
                    sceneSetup.treesFlowable.Add(sceneTrees[i].GetComponent<FlowableObject>().flowableMaterialValue);

                }
            }
            for (int i = 0; i < sceneWindEffectors.Count; i++)
            {
                if (sceneWindEffectors[i] != null)
                {
                    // A wind effector is stored as six parallel lists: position, X and Y scale, Z
                    // rotation, push strength and flowable value.
                    sceneSetup.windEffector.Add(sceneWindEffectors[i].transform.position);
                    sceneSetup.windEffectorScaleX.Add(sceneWindEffectors[i].transform.localScale.x);
                    sceneSetup.windEffectorScaleY.Add(sceneWindEffectors[i].transform.localScale.y);
                    sceneSetup.windEffectorRotation.Add(sceneWindEffectors[i].transform.eulerAngles.z);
                    WindEffector we = sceneWindEffectors[i].GetComponent<WindEffector>();
                    sceneSetup.windEffectorWe.Add(we.we);
                    sceneSetup.windEffectorFlowableMaterialValue.Add(we.flowableMaterialValue);
                }
            }

            //save velocities
            sceneSetup.initV(fluid.numX, fluid.numY);
            // Velocities are stored per cell for the current grid size; loadScene reads them back
            // over the grid rebuilt from the saved zoom.
            for (int i = 0; i < fluid.numX; i++)
            {
                for (int j = 0; j < fluid.numY; j++)
                {
                    sceneSetup.setV(i, j, new Vector3((float)fluid.vx[i, j], (float)fluid.vy[i, j], 0));
                }
            }

            //save setup
            SaveSceneSetupToFile(sceneSetup);
            showUserMessage("Ulozeno");
        }
        catch (System.Exception ex)
        {
            showUserMessage(ex.ToString());
        }
       

    }
    /// <summary>
    /// Copies a texture into a new CPU-readable RGBA32 texture by blitting it into a temporary
    /// RenderTexture and reading the pixels back, so EncodeToPNG can be used on it; the caller owns
    /// the returned texture and must Destroy it.
    /// </summary>
    private Texture2D GetReadableTexture(Texture2D source)
    {
        RenderTexture rt = RenderTexture.GetTemporary(
            source.width,
            source.height,
            0,
            RenderTextureFormat.ARGB32,
            RenderTextureReadWrite.Linear
        );

        // The blit renders source into rt on the GPU, so this works without reading the source
        // texture's pixels directly.
        Graphics.Blit(source, rt);

        var prev = RenderTexture.active;
        RenderTexture.active = rt;

        // ReadPixels copies from RenderTexture.active, which is why rt is made active first and
        // the previous target restored afterwards.
        var tex = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false, false);
        tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
        tex.Apply();

        RenderTexture.active = prev;
        RenderTexture.ReleaseTemporary(rt);

        return tex;
    }
    public void SaveSceneSetupToFile(GameSceneObjectsSetup sceneSetup)
    {
        // The second argument pretty-prints the JSON.
        string json = JsonUtility.ToJson(sceneSetup, true); // true pro hezčí, lidsky čitelný JSON

        //file selection panel
        string path = SFB.StandaloneFileBrowser.SaveFilePanel("Uložit scénu", "", "PatracPachy", "pScene");
        // An empty path means the save dialog was cancelled; nothing is written.
        if (string.IsNullOrEmpty(path))
        {
            return; // Uživatel zrušil dialog
        }

        File.WriteAllText(path, json);

        
        // nakonec uložit PNG
        SpriteRenderer sr = bgCustom.GetComponent<SpriteRenderer>();
        // The background is saved beside the scene file under the scene path plus the suffix Png,
        // so a file named a.pScene gets a.pScenePng; LoadSceneSetupFromFile looks for the same
        // name.
        if (sr != null && sr.sprite != null)
        {
            // Získáme Texture2D
            Texture2D tex = sr.sprite.texture;

            string spritePath = path + "Png"; // stejný název se suffixem

            var readableTexture = GetReadableTexture(tex);

            // Uložíme PNG
            byte[] pngData = readableTexture.EncodeToPNG();
            File.WriteAllBytes(spritePath, pngData);
            // Destroys only the read-back copy; the sprite's own texture stays in use.
            Destroy(readableTexture);

        }
        Debug.Log("Setup uložen do: " + path);
    }
    /// <summary>
    /// Restores a saved scene: leaves edit mode, reads the file, applies the zoom (which rebuilds
    /// the grid), replaces every scene object, writes the saved velocities, then pauses the
    /// simulation; failures show only the exception message.
    /// </summary>
    public void loadScene()
    {
        try
        {
            //cancel edit mode
            GameObject.Find("toggleEditMode").GetComponent<Toggle>().isOn = false;
            toggleEditMode();

            //first parse locally
            GameSceneObjectsSetup sceneSetup = LoadSceneSetupFromFile();
            if (sceneSetup == null)
            {
                return;
            }

            // The zoom must be applied before the objects and velocities: setZoom calls
            // setupScene, which replaces the fluid and zeroes its velocities, so doing it later
            // would wipe what is restored below.
            Camera.main.orthographicSize = sceneSetup.zoomSize;
            setZoom();//aby se nastvilo i zoomslideru

            // Emptying the lists first means the i-th saved entry ends up at index i of the
            // freshly filled list, which the loops below rely on.
            cleanSceneObjects();

            //retrieve position stored

            person.transform.position = sceneSetup.person;

            //instantiate all bushes and set their position from array
            for (int i = 0; i < sceneSetup.bushes.Count; i++)
            {
                addBush(sceneSetup.bushes[i]);
                // addBush has just appended this bush at index i because the list started empty.
                sceneBushes[i].GetComponent<FlowableObject>().flowableMaterialValue = sceneSetup.bushesFlowable[i];
            }
            //all walls
            for (int i = 0; i < sceneSetup.walls.Count; i++)
            {
                addWall(sceneSetup.walls[i]);
            }

            //all logs
            for (int i = 0; i < sceneSetup.logs.Count; i++)
            {
                addLogs(sceneSetup.logs[i]);
            }
            //all trees
            for (int i = 0; i < sceneSetup.trees.Count; i++)
            {
                addTree(sceneSetup.trees[i]);
                sceneTrees[i].GetComponent<FlowableObject>().flowableMaterialValue = sceneSetup.treesFlowable[i];
            }
            //all wind efectors
            for (int i = 0; i < sceneSetup.windEffector.Count; i++)
            {
                addWindEffector(sceneSetup.windEffector[i]);

                // Scale X and Y are applied in two steps so each keeps the other's current value,
                // matching the order used in windEffectorChange.
                sceneWindEffectors[i].transform.localScale = new Vector2(sceneSetup.windEffectorScaleX[i], sceneWindEffectors[i].transform.localScale.y);
                sceneWindEffectors[i].transform.localScale = new Vector2(sceneWindEffectors[i].transform.localScale.x, sceneSetup.windEffectorScaleY[i]);

                sceneWindEffectors[i].transform.rotation = Quaternion.Euler(0, 0, sceneSetup.windEffectorRotation[i]);
                WindEffector we = sceneWindEffectors[i].GetComponent<WindEffector>();
                we.we = sceneSetup.windEffectorWe[i];
                we.flowableMaterialValue = sceneSetup.windEffectorFlowableMaterialValue[i];
                
                // Alpha 0 hides the effector; edit mode was just turned off and toggleEditMode
                // only makes effectors visible while editing.
                visualizeWindEffector(sceneWindEffectors[i], 0);

            }

            //instantiate all velocities
            for (int i = 0; i < fluid.numX; i++)
            {
                // fluid here is the grid rebuilt by setZoom from the saved zoom, so its size is
                // derived the same way as when the scene was saved, given the same aspect ratio.
                for (int j = 0; j < fluid.numY; j++)
                {
                    Vector3 v = sceneSetup.getV(i, j);
                    fluid.vx[i, j] = v.x;
                    fluid.vy[i, j] = v.y;
                }
            }

            // The restored objects are rasterized now and the arrows refreshed to the restored
            // velocities; the smoke is restarted from empty, the simulation is then paused and a
            // repeat rasterization is scheduled two frames later.
            setupFluidObstacles();
            updateVelocityField();
            smokeParticleSystem.Clear();
            smokeParticleSystem.Play();

            //pause simulation
            GameObject.Find("toggleSimulation").GetComponent<Toggle>().isOn = false;
            //give time to show the preffabs...
            delayedSetupFluidObstacles = 2;
            showUserMessage("Nacteno");
        }
        catch (System.Exception ex)
        {
            showUserMessage(ex.Message);
        }
    }
    /// <summary>
    /// Asks for a .pScene file, parses it with JsonUtility, and if a companion background PNG
    /// exists beside it loads that as the background; returns null when nothing usable was chosen.
    /// </summary>
    public GameSceneObjectsSetup LoadSceneSetupFromFile()
    {
        // file selection panel

        var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Načíst scénu", "", "pScene", false);
        // The dialog returns an empty array when dismissed.
        if (paths.Length == 0)
        {
            //no file selected, return
            return null;
        }
        string path = paths[0];

        if (string.IsNullOrEmpty(path))
        {
            // Cancel was pressed
            return null;
        }

        if (!File.Exists(path))
        {
            Debug.LogError("Soubor neexistuje.");
            return null;
        }

        string json = File.ReadAllText(path);
        // JsonUtility fills only the serializable fields of GameSceneObjectsSetup that appear in
        // the JSON.
        GameSceneObjectsSetup sceneSetup = JsonUtility.FromJson<GameSceneObjectsSetup>(json);

        Debug.Log("Setup načten z: " + path);


        //try to load .png
        string spritePath = path + "Png"; // stejný název se suffixem "png"

        // The companion image is optional; without it the current background stays.
        if (File.Exists(spritePath))
        {
            loadBackgroundFromFile(spritePath);
        }


        return sceneSetup;
    }
    /// <summary>
    /// Destroys every tracked object of each kind and empties its list, leaving no stale entries
    /// for the next load to index into.
    /// </summary>
    private void cleanSceneObjects()
    {
        for (int i = 0; i < sceneBushes.Count; i++)
        {
            Destroy(sceneBushes[i]);
        }
        sceneBushes.Clear();


        for (int i = 0; i < sceneWalls.Count; i++)
        {
            Destroy(sceneWalls[i]);
        }
        sceneWalls.Clear();

        for (int i = 0; i < sceneLogs.Count; i++)
        {
            Destroy(sceneLogs[i]);
        }
        sceneLogs.Clear();

        for (int i = 0; i < sceneTrees.Count; i++)
        {
            Destroy(sceneTrees[i]);
        }
        sceneTrees.Clear();

        for (int i = 0; i < sceneWindEffectors.Count; i++)
        {
            Destroy(sceneWindEffectors[i]);
        }
        sceneWindEffectors.Clear();
    }
    /// <summary>
    /// Counts frames and elapsed time until m_refreshTime has passed, then shows frames divided by
    /// seconds rounded to a whole number; with a 0.1 s refresh, 12 frames in 0.104 s show as 115.
    /// </summary>
    private void fpsController()
    {
        // FPS 
        if (m_timeCounter < m_refreshTime)
        {
            m_timeCounter += Time.deltaTime;
            m_frameCounter++;
        }

        else
        {
            //This code will break if you set your m_refreshTime to 0, which makes no sense.
            m_lastFramerate = m_frameCounter / m_timeCounter;
            // Both counters restart after each readout, so each displayed rate covers one refresh
            // window only.
            m_frameCounter = 0;
            m_timeCounter = 0.0f;

            GameObject.Find("fpsInfo").GetComponent<TMP_Text>().text = System.Math.Round(m_lastFramerate, 0).ToString();
        }

    }
    /// <summary>
    /// While delete mode is active, hovering marks a candidate by dimming it and a click destroys
    /// it and rebuilds obstacles; any click ends delete mode, even over empty space.
    /// </summary>
    private void deleteActionController()
    {
        if (actionSelected == ACTION_DELETE)
        {
            // Only the first collider under the cursor is considered, so with overlapping objects
            // the one at index 0 of the returned array is the candidate.
            Collider2D[] colliderArr = Physics2D.OverlapPointAll(UtilsClass.GetMouseWorldPosition());
            if (colliderArr.Length != 0)
            {
                //najdi stávající kolizní objekt
                GameObject collGameObject = colliderArr[0].gameObject;
                // Objects on the ignored and person layers are never marked, so they can't be
                // deleted this way.
                if (selectedToBeDeletedObject == null)
                {
                    //přiřaď a pobarvi objekt
                    if(collGameObject.layer != IgnoreFluidSimulationLayer &&  collGameObject.layer != personLayer)
                    {
                        selectedToBeDeletedObject = collGameObject;
                        colorSelectedObject(selectedToBeDeletedObject);
                    }
                    
                }
                else if (selectedToBeDeletedObject.GetInstanceID()  != collGameObject.GetInstanceID())
                {
                    //odbarvi předchozí označený objekt
                    decolorSelectedObject(selectedToBeDeletedObject);
                    // Moving onto a different object restores the old candidate's alpha before
                    // marking the new one; the new object may be on an excluded layer, leaving no
                    // candidate.
                    selectedToBeDeletedObject = null;
                    //přiřaď a pobarvi objekt
                    if(collGameObject.layer != IgnoreFluidSimulationLayer &&  collGameObject.layer != personLayer)
                    {
                        selectedToBeDeletedObject = collGameObject;
                        colorSelectedObject(selectedToBeDeletedObject);
                    }
                }
            }
            else
            {
                //odbarvi předchozí označený objekt
                if (selectedToBeDeletedObject != null)
                {
                    decolorSelectedObject(selectedToBeDeletedObject);
                    selectedToBeDeletedObject = null;
                }
            }

            // Fire1 is the Input Manager's primary fire button, by default the left mouse button.
            if (Input.GetButtonDown("Fire1"))
            {
                //remove object
                if (selectedToBeDeletedObject != null)
                {
                    // The destroyed object stays in its scene list as a destroyed reference, which
                    // saveScene skips; obstacles are rebuilt at once so the fluid no longer sees
                    // it.
                    Destroy(selectedToBeDeletedObject);
                    selectedToBeDeletedObject = null;
                    setupFluidObstacles();
                }

                actionSelected = ACTION_NONE;
            }
        }
    }

    /// <summary>
    /// Runs at most one fluid step per frame whenever Time.time has passed the due time; below 60
    /// fps the due time falls behind and a step runs every frame.
    /// </summary>
    private void simulate()
    {
        // SIMULATION
        if(Time.time > nextActionTime)
        {
            // Adding dt to the previous due time rather than to the current time keeps the
            // schedule from drifting.
            nextActionTime += (float) dt;

            //ensure dt will be correct even when lags present
            double dt_corrected = dt;
            if (lastSimulationTime > 0)
            {
                // The step uses the real time since the previous check, so at 30 fps each step
                // advances about 0.033 s instead of 1/60 s.
                dt_corrected = Time.time - lastSimulationTime;
            }
            // Updated even while paused, so resuming does not apply the whole paused interval in
            // one step.
            lastSimulationTime = Time.time;

            //pokud je toggleSimulaiton... continue
            GameObject simulationToggleObject = GameObject.Find("toggleSimulation");
            // The simulation only advances while the toggleSimulation toggle is on; arrows are
            // only refreshed when a step ran.
            if (simulationToggleObject != null && simulationToggleObject.GetComponent<Toggle>().isOn)
            {
                fluid.Simulate(dt_corrected, gravity, numIters);
                frameNr++;

                updateVelocityField();
            }


        }
    }
    /// <summary>
    /// Slider callback for the flowable panel; writes the value into the object under edit and
    /// rebuilds obstacles so the cells pick it up.
    /// </summary>
    public void flowableMaterialChange()
    {

        // editHighlightedObject is the FlowableLayer object that opened the panel in
        // mouseController.
        editHighlightedObject.GetComponent<FlowableObject>().flowableMaterialValue = GameObject.Find("FlowableSlider").GetComponent<Slider>().value;
        setupFluidObstacles();
    }
    /// <summary>
    /// Slider callback for the wind effector panel: applies scale, rotation, push and flowable
    /// value from the panel sliders, recolors the effector while keeping its current alpha, moves
    /// the weResize handle to its new corner and rebuilds obstacles.
    /// </summary>
    public void windEffectorChange()
    {
        if (actionSelected == ACTION_EDIT_WINDEFFECTOR)
        {
            // X and Y scale are set separately so each slider changes only its own axis.
            editHighlightedObject.transform.localScale = new Vector2(GameObject.Find("WindEffectorScaleXSlider").GetComponent<Slider>().value, editHighlightedObject.transform.localScale.y);
            editHighlightedObject.transform.localScale = new Vector2(editHighlightedObject.transform.localScale.x, GameObject.Find("WindEffectorScaleYSlider").GetComponent<Slider>().value);

            editHighlightedObject.transform.rotation = Quaternion.Euler(0, 0, GameObject.Find("WindEffectorRotationSlider").GetComponent<Slider>().value);

            WindEffector we = editHighlightedObject.GetComponent<WindEffector>();
            we.we = GameObject.Find("WindEffectorWESlider").GetComponent<Slider>().value;
            we.flowableMaterialValue = GameObject.Find("WindEffectorFlowableSlider").GetComponent<Slider>().value;

            visualizeWindEffector(editHighlightedObject, editHighlightedObject.GetComponent<SpriteRenderer>().color.a);
            PlaceObjectToTopRightCorner(weResize, editHighlightedObject);
            setupFluidObstacles();
        }
    }
    /// <summary>
    /// Zeroes the push slider and reapplies the whole panel, so the effector becomes neutral.
    /// </summary>
    public void clickResetWE()
    {
        GameObject.Find("WindEffectorWESlider").GetComponent<Slider>().value = 0;
        windEffectorChange();
    }
    /// <summary>
    /// Zeroes the rotation slider and reapplies the whole panel.
    /// </summary>
    public void clickResetRotation()
    {
        GameObject.Find("WindEffectorRotationSlider").GetComponent<Slider>().value = 0;
        windEffectorChange();
    }
    /// <summary>
    /// Slider callback: sets the camera size from the slider, then rebuilds the view and the grid
    /// for it.
    /// </summary>
    public void zoomSliderChange()
    {
        setCameraSize();
        setZoom();

    }
    private void setCameraSize()
    {
        float zoomSetting = GameObject.Find("ZoomSlider").GetComponent<Slider>().value;
        // The slider value is a fraction of MAX_CAM_SIZE: 0.5 gives an orthographic size of 55.
        Camera.main.orthographicSize = zoomSetting * MAX_CAM_SIZE;
        
    }
    /// <summary>
    /// Derives the zoom fraction from the camera, scales and moves the UI to it, places the camera
    /// so its bottom-left corner is at world origin, refits the background and rebuilds the fluid
    /// grid.
    /// </summary>
    private void setZoom()
    {
        float zoomSetting = Camera.main.orthographicSize / MAX_CAM_SIZE;

        GameObject panelGO = GameObject.Find("PanelControls");
        // Panels scale with the zoom fraction: 0.5 halves them and 1 shows them at full size.
        panelGO.transform.localScale = new Vector2(zoomSetting, zoomSetting);

        panelEditFlowable.transform.localScale = new Vector2(zoomSetting, zoomSetting);

        panelEditWindEffector.transform.localScale = new Vector2(zoomSetting, zoomSetting);

        RectTransform rectTransform = panelGO.GetComponent<RectTransform>();

        // The control panel moves up 70 units for each half step of zoom above 0.5: zoom 0.5 gives
        // -319.2 and zoom 1 gives -249.2.
        float rectY = -319.2f + 2f * (zoomSetting - 0.5f) * 70f;
        rectTransform.anchoredPosition = new Vector3(0, rectY, 0);
        

        // Centering the camera at half the visible width and height puts the view's bottom-left
        // corner at world (0, 0), so grid cell (i, j) lies at world (i, j) as the obstacle and
        // particle code assume.
        Camera.main.transform.position = new Vector3(Camera.main.orthographicSize * Camera.main.aspect, Camera.main.orthographicSize, Camera.main.transform.position.z);

        //change sprite size
        SpriteRenderer bgCustomSr = bgCustom.GetComponent<SpriteRenderer>();

        // setupScene replaces the fluid, so every zoom change also resets the velocities to the
        // wind inflow.
        FitSpriteToScreen(bgCustomSr);
        setupScene();
        // The arrows stand on the grid's cells, so shown ones are placed anew on the rebuilt grid.
        toggleVelocityField();
    }
    /// <summary>
    /// Slider callback for wind speed.
    /// </summary>
    public void windVelocityChange()
    {
        setWindVelocity();
    }
    /// <summary>
    /// Drives the inflow by writing the slider speed into the horizontal velocity of the first two
    /// columns in every row; the rest of the grid is left to the solver.
    /// </summary>
    private void setWindVelocity()
    {
        // get slider value
        float windSpeed = GameObject.Find("WindSpeedSlider").GetComponent<Slider>().value;
        for (int i = 0; i < fluid.numY; i++)
        {
            fluid.vx[0, i] = windSpeed;
            fluid.vx[1, i] = windSpeed;
        }
    }
    /// <summary>
    /// Zeroes both velocity components in every cell, reseeds the inflow columns and switches the
    /// simulation toggle on.
    /// </summary>
    public void restartVelocityField()
    {
        //fluid.vx sets to zeroes
        for (int i = 0; i < fluid.numX; i++)
        {
            for (int j = 0; j < fluid.numY; j++)
            {
                fluid.vx[i, j] = 0;
                fluid.vy[i, j] = 0;
            }
        }
        //set default vectors by windspeed value in columns 0,1
        setWindVelocity();
        //resume simulation
        GameObject.Find("toggleSimulation").GetComponent<Toggle>().isOn = true;
    }
    /// <summary>
    /// Rebuilds the arrow overlay from scratch when shown, since its cells depend on the current
    /// grid, and destroys it when hidden.
    /// </summary>
    public void toggleVelocityField()
    {
        bool isVelocityFieldVisible = GameObject.Find("toggleVelocityField").GetComponent<Toggle>().isOn;

        if (isVelocityFieldVisible)
        {
            //zbili jsme vektory drive
            instantiateVelocityField();
            updateVelocityField();
        }
        else
        {
            removeVelocityField();
        }
    }
    public void toggleSmoke()
    {
        // enableEmission is the legacy particle system switch for emission.
        smokeParticleSystem.enableEmission = GameObject.Find("toggleParticleSystem").GetComponent<Toggle>().isOn;
    }
    public void toggleInfoPanel()
    {
        bool isShowDataOn = GameObject.Find("toggleInfoPanel").GetComponent<Toggle>().isOn;

        panelInfoPanel.SetActive(isShowDataOn);
    }

    /// <summary>
    /// Syncs edit mode with its toggle: entering shows the catalogues and delete button, stops and
    /// clears the smoke and makes wind effectors fully visible; leaving hides the catalogues,
    /// delete button and side panels and makes effectors invisible.
    /// </summary>
    public void toggleEditMode()
    {

        editMode = GameObject.Find("toggleEditMode").GetComponent<Toggle>().isOn;
        
        objectCatalogue.SetActive(editMode);
        removeObject.SetActive(editMode);
        backgroundCatalogue.SetActive(editMode);

        //toggle off particles
        if (editMode)
        {
            GameObject.Find("toggleParticleSystem").GetComponent<Toggle>().isOn = false;
            smokeParticleSystem.enableEmission = false;
            smokeParticleSystem.Clear();
          
            // Null checks skip effectors already destroyed by a delete, which remain in the list.
            for (int i = 0; i < sceneWindEffectors.Count; i++)
            {
                if (sceneWindEffectors[i] != null) visualizeWindEffector(sceneWindEffectors[i], 1);
            }
        }
        else {
            // Both calls use the default false, closing the object and background panels and
            // unchecking their toggles.
            setEditPanelVisibility();
            setBackgroundPanelVisibility();

            for (int i = 0; i < sceneWindEffectors.Count; i++)
            {
                if (sceneWindEffectors[i] != null) visualizeWindEffector(sceneWindEffectors[i], 0);
            }
        }
    }
    /// <summary>
    /// Tints an effector by the sign and strength of its push and applies the given alpha.
    /// </summary>
    private void visualizeWindEffector(GameObject gameObject, float alphaChannel)
    {
        WindEffector we = gameObject.GetComponent<WindEffector>();
        SpriteRenderer sr = gameObject.GetComponent<SpriteRenderer>();
        // Positive push fades green and blue toward red; push at half of WindEffector.maxWe gives
        // (1, 0.5, 0.5).
        if (we.we > 0)
        {
            sr.color = new Color(1, 1 - we.we / WindEffector.maxWe, 1 - we.we / WindEffector.maxWe, alphaChannel);
        }else if(we.we < 0)
        {
            // Negative push fades red and green toward blue; push at minus half of maxWe gives
            // (0.5, 0.5, 1).
            sr.color = new Color(1 + we.we / WindEffector.maxWe, 1 + we.we / WindEffector.maxWe, 1, alphaChannel);
        }
        else
        {
            sr.color = new Color(1, 1, 1, alphaChannel); // bílá
        }
    }
    /// <summary>
    /// Shows the background panel to match its toggle; turning it on unchecks the object catalogue
    /// toggle so only one catalogue is checked at a time.
    /// </summary>
    public void clickBackroundCatalogue()
    {
        setBackgroundPanelVisibility(backgroundCatalogue.GetComponent<Toggle>().isOn);
        if (backgroundCatalogue.GetComponent<Toggle>().isOn)
            objectCatalogue.GetComponent<Toggle>().isOn = false;
    }
    private void setBackgroundPanelVisibility(bool visible = false)
    {
        panelBackground.SetActive(visible);
        backgroundCatalogue.GetComponent<Toggle>().isOn = visible;

        //set slider to init position
        if (visible)
        {
            // Opening the panel moves the zoom slider to the current camera size so the slider
            // matches what is on screen.
            float zoomSetting = Camera.main.orthographicSize / MAX_CAM_SIZE;
            GameObject.Find("ZoomSlider").GetComponent<Slider>().value = zoomSetting;
        }
    }
    /// <summary>
    /// Shows the object panel to match its toggle; turning it on unchecks the background catalogue
    /// toggle.
    /// </summary>
    public void clickObjectCatalogue()
    {
        
        setEditPanelVisibility(objectCatalogue.GetComponent<Toggle>().isOn);
        if (objectCatalogue.GetComponent<Toggle>().isOn)
            backgroundCatalogue.GetComponent<Toggle>().isOn = false;
    }
    private void setEditPanelVisibility(bool visible = false) {
        panelEdit.SetActive(visible);
        objectCatalogue.GetComponent<Toggle>().isOn = visible;
        
    }
    
    /// <summary>
    /// Button handler that flips delete mode on and off.
    /// </summary>
    public void toggleDeleteAction()
    {
        //test if not already selected
        if (actionSelected == ACTION_DELETE)
        {
            actionSelected = ACTION_NONE;
        }
        else
        {
            actionSelected = ACTION_DELETE;//mouse now listens to removing objects
        }
    }
    /// <summary>
    /// Button handler: closes the catalogue, places a bush at the mouse, rasterizes it, resumes the
    /// simulation and schedules a second rasterization two frames later; the other Spawn methods
    /// follow the same steps.
    /// </summary>
    public void SpawnBush()
    {

        setEditPanelVisibility();

         addBush(CodeMonkey.Utils.UtilsClass.GetMouseWorldPosition());

        setupFluidObstacles();

        //resume simulation
        GameObject.Find("toggleSimulation").GetComponent<Toggle>().isOn = true;

        delayedSetupFluidObstacles = 2;
    }
    private void addBush(Vector3 bushPosition)
    {

        // The whole mouse position, including its z, becomes the bush's position.
        GameObject bush = Instantiate(bushPrefab);
        bush.transform.position = bushPosition;
        sceneBushes.Add(bush);

    }
    public void SpawnBrickWall()
    {
        setEditPanelVisibility();
        addWall(CodeMonkey.Utils.UtilsClass.GetMouseWorldPosition());
        setupFluidObstacles();

        //resume simulation
        GameObject.Find("toggleSimulation").GetComponent<Toggle>().isOn = true;

        delayedSetupFluidObstacles = 2;
    }
    private void addWall(Vector3 wallPosition)
    {
        GameObject wall = Instantiate(brickWallPrefab);
        wall.transform.position = wallPosition;
        sceneWalls.Add(wall);
    }
    public void SpawnLogs()
    {
        setEditPanelVisibility();
        addLogs(CodeMonkey.Utils.UtilsClass.GetMouseWorldPosition());
        setupFluidObstacles();

        //resume simulation
        GameObject.Find("toggleSimulation").GetComponent<Toggle>().isOn = true;

        delayedSetupFluidObstacles = 2;
    }
    private void addLogs(Vector3 logsPosition)
    {
        GameObject logs = Instantiate(logsPrefab);
        logs.transform.position = logsPosition;
        sceneLogs.Add(logs);
    }
    public void SpawnTree()
    {
        setEditPanelVisibility();
        addTree(CodeMonkey.Utils.UtilsClass.GetMouseWorldPosition());
        setupFluidObstacles();

        //resume simulation
        GameObject.Find("toggleSimulation").GetComponent<Toggle>().isOn = true;

        delayedSetupFluidObstacles = 2;
    }

    private void addTree(Vector3 treePosition)
    {
        GameObject tree = Instantiate(treePrefab);
        // Trees and wind effectors take only x and y from the mouse and keep the prefab's z.
        tree.transform.position = new Vector3(treePosition.x, treePosition.y, tree.transform.position.z);
        sceneTrees.Add(tree);
    }
    public void SpawnWindEffector()
    {
        setEditPanelVisibility();
        addWindEffector(CodeMonkey.Utils.UtilsClass.GetMouseWorldPosition());
        setupFluidObstacles();

        //resume simulation
        GameObject.Find("toggleSimulation").GetComponent<Toggle>().isOn = true;

        delayedSetupFluidObstacles = 2;
    }

    private void addWindEffector(Vector3 windEffectorPosition)
    {
        GameObject windEffector = Instantiate(windEffectorPrefab);
        windEffector.transform.position = new Vector3(windEffectorPosition.x, windEffectorPosition.y, windEffector.transform.position.z);
        sceneWindEffectors.Add(windEffector);
    }
    /// <summary>
    /// Handles edit-mode mouse work in two stages: hover highlighting of the object under the
    /// cursor, and, when no action is active, drag-and-drop plus click detection that opens the
    /// flowable or wind effector edit panel for the highlighted object.
    /// </summary>
    private void mouseController()
    {
        //select object - highlight
        if (editMode && actionSelected != ACTION_EDIT_FLOWABLE && actionSelected != ACTION_EDIT_WINDEFFECTOR)
        {
            //zjisti, jestil je něco vybráno
            Vector3 mousePosition = CodeMonkey.Utils.UtilsClass.GetMouseWorldPosition();


            // Highlighting is skipped while an edit panel is open, so the object being edited
            // stays the slider target.
            GameObject collGameObject = null;
            Collider2D[] colliderArr = Physics2D.OverlapPointAll(mousePosition);
            if (colliderArr.Length != 0)
            {
                //najdi stávající kolizní objekt
                 collGameObject = colliderArr[0].gameObject;
            }

            if (collGameObject != null)
            {
                if (editHighlightedObject != null)
                {
                    if (collGameObject != editHighlightedObject)
                    {
                        //odbarvi předchozí označený objekt
                        decolorSelectedObject(editHighlightedObject);
                        //přiřaď a pobarvi objekt
                        editHighlightedObject = collGameObject;
                        colorSelectedObject(editHighlightedObject);
                    }
                }
                else
                {
                    editHighlightedObject = collGameObject;
                    colorSelectedObject(editHighlightedObject);
                }
            }
            else
            {
                //odbarvi předchozí označený objekt
                if (editHighlightedObject != null)
                {
                    decolorSelectedObject(editHighlightedObject);
                    editHighlightedObject = null;
                }
            }

        }
        // Dragging and panel clicks only run in edit mode with no delete or edit action active.
        if (actionSelected == ACTION_NONE && editMode)
        {
            Vector3 mousePosition = CodeMonkey.Utils.UtilsClass.GetMouseWorldPosition();
            if (Input.GetButtonDown("Fire1"))
            {
                mouseButtonDown = true;
            }
            if (Input.GetButtonUp("Fire1"))
            {
                mouseButtonDown = false;
            }
            if (mouseButtonDown)
            {
                // The first collider under the cursor at press time becomes the dragged object;
                // the person can be dragged too, but only other layers resume the simulation.
                if (dragAndDropObject == null)
                {
                    Collider2D[] colliderArr = Physics2D.OverlapPointAll(mousePosition);
                    if (colliderArr.Length != 0)
                    {
                        dragAndDropObject = colliderArr[0].gameObject;
                        colorSelectedObject(dragAndDropObject);

                        dragAndDropOffset = new Vector3(dragAndDropObject.transform.position.x, dragAndDropObject.transform.position.y, 0) - mousePosition;

                        if(dragAndDropObject.layer != IgnoreFluidSimulationLayer && dragAndDropObject.layer != personLayer)
                        {
                            //resume simulation
                            GameObject.Find("toggleSimulation").GetComponent<Toggle>().isOn = true;
                        }
                        
                    }
                }
                else
                {
                    // The object follows the mouse at its pick-up offset, and obstacles are
                    // rebuilt every frame of the drag so the fluid sees it move.
                    dragAndDropObject.transform.position = mousePosition + dragAndDropOffset;

                    setupFluidObstacles();
                }
                //detect click
                if (clickDetector == Vector3.zero)
                {
                    // Only the first position of a press is kept; a release at exactly the same
                    // world position is treated as a click rather than a drag.
                    clickDetector = mousePosition;
                }
            }
            //button released
            if (!mouseButtonDown)
            {
                
                // A click on a FlowableLayer object opens its panel at the camera's x and y, loads
                // its current value into the slider and sets the flowable edit action, which
                // pauses highlighting.
                if (clickDetector != Vector3.zero && clickDetector.x == mousePosition.x && clickDetector.y == mousePosition.y && clickDetector.z == mousePosition.z && editHighlightedObject != null && editHighlightedObject.layer == FlowableLayer)
                {
                  
                    //show edit flowable panel
                    panelEditFlowable.SetActive(true);
                    Vector3 position = Camera.main.transform.position;
                    position.z = panelEditFlowable.transform.position.z;
                    panelEditFlowable.transform.position = position;

                    //set slider
                    GameObject.Find("FlowableSlider").GetComponent<Slider>().value = editHighlightedObject.GetComponent<FlowableObject>().flowableMaterialValue;

                    //set action for sliders
                    actionSelected = ACTION_EDIT_FLOWABLE;
                }
                else if (clickDetector != Vector3.zero && clickDetector.x == mousePosition.x && clickDetector.y == mousePosition.y && clickDetector.z == mousePosition.z && editHighlightedObject != null && editHighlightedObject.layer == WindEfectorLayer)
                {

                    //show edit wind effector panel
                    panelEditWindEffector.SetActive(true);
                    Vector3 position = Camera.main.transform.position;
                    position.z = panelEditWindEffector.transform.position.z;
                    panelEditWindEffector.transform.position = position;

                    //set slider
                    GameObject.Find("WindEffectorScaleXSlider").GetComponent<Slider>().value = editHighlightedObject.transform.localScale.x;
                    GameObject.Find("WindEffectorScaleYSlider").GetComponent<Slider>().value = editHighlightedObject.transform.localScale.y;

                    // eulerAngles.z runs from 0 to 360; angles above 90 are shifted down by 360,
                    // so 300 shows as -60 while 45 stays 45.
                    if (editHighlightedObject.transform.eulerAngles.z > 90)
                    {
                        GameObject.Find("WindEffectorRotationSlider").GetComponent<Slider>().value = editHighlightedObject.transform.eulerAngles.z - 360;
                    }
                    else
                    {
                        GameObject.Find("WindEffectorRotationSlider").GetComponent<Slider>().value = editHighlightedObject.transform.eulerAngles.z;
                    }

                    WindEffector we = editHighlightedObject.GetComponent<WindEffector>();
                    GameObject.Find("WindEffectorWESlider").GetComponent<Slider>().value = we.we;
                    GameObject.Find("WindEffectorFlowableSlider").GetComponent<Slider>().value = we.flowableMaterialValue;

                    PlaceObjectToTopRightCorner(weResize, editHighlightedObject);
                    //set action for sliders
                    actionSelected = ACTION_EDIT_WINDEFFECTOR;
                }
                // Releasing ends the drag: the object's alpha is restored and obstacles are
                // rebuilt at its final place.
                if (dragAndDropObject != null)
                {
                    decolorSelectedObject(dragAndDropObject);
                    dragAndDropObject = null;
                    //flood fill
                    setupFluidObstacles();
                }
                // Clearing the press position every frame the button is up means a click is only
                // detected once per press.
                clickDetector = Vector3.zero;
            }
        }
    }
    /// <summary>
    /// Moves targetObject to the top-right corner of the other object's renderer bounds, keeping
    /// its own z; the bounds are axis-aligned in world space, so for a rotated sprite this is the
    /// corner of its bounding box.
    /// </summary>
    public void PlaceObjectToTopRightCorner(GameObject targetObject, GameObject windEffectorObject)
    {
        Debug.Log("hledam pravy horni roh.");
        // Najdi SpriteRenderer na WindEffector objektu
        SpriteRenderer sr = windEffectorObject.GetComponent<SpriteRenderer>();
        if (sr == null)
        {
            Debug.LogError("WindEffector nemá SpriteRenderer.");
            return;
        }

        // Získej bounds WindEffectoru ve světových souřadnicích
        Bounds bounds = sr.bounds;

        // Spočítej pravý horní roh
        Vector3 topRightCorner = new Vector3(bounds.max.x, bounds.max.y, targetObject.transform.position.z);
        // Nastav pozici cílového objektu
        targetObject.transform.position = topRightCorner;
    }

    private void colorSelectedObject(GameObject selectedObject)
    {
        SpriteRenderer spriteRenderer = selectedObject.GetComponent<SpriteRenderer>();
        // Only alpha changes, so a wind effector keeps its push tint while highlighted.
        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 0.75f);
    }

    private void decolorSelectedObject(GameObject selectedObject)
    {
        SpriteRenderer spriteRenderer = selectedObject.GetComponent<SpriteRenderer>();
        // Restores full opacity while keeping the current tint.
        spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g, spriteRenderer.color.b, 1f);
    }

    /// <summary>
    /// Sets each live smoke particle's velocity from the grid cell it sits in, scaled by 100;
    /// particles outside the grid keep their own velocity.
    /// </summary>
    private void integrateParticleSystem()
    {
        ParticleSystem.Particle[] particleArray = new ParticleSystem.Particle[smokeParticleSystem.particleCount];
        smokeParticleSystem.GetParticles(particleArray);

        for (int i = 0; i < smokeParticleSystem.particleCount; ++i)
        {
            // The cast truncates toward zero, so a particle at (12.7, 40.2) reads cell (12, 40),
            // and one at x = -0.5 reads column 0.
            int posX = (int)(particleArray[i].position.x);
            int posY = (int)(particleArray[i].position.y);
            if (posX < fluid.numX && posX >= 0 && posY < fluid.numY && posY >= 0)
            {
                particleArray[i].velocity = new Vector2((float)fluid.vx[posX, posY] * 100f, (float)fluid.vy[posX, posY] * 100f);
            }
        }

        smokeParticleSystem.SetParticles(particleArray);
    }

    private Rect GetScreenWorldRect()
    {
        Vector3 bottomLeft = Camera.main.ViewportToWorldPoint(new Vector3(0, 0, 0));
        Vector3 topRight = Camera.main.ViewportToWorldPoint(new Vector3(1, 1, 0));

        // Rect začíná na levém dolním rohu
        return new Rect(bottomLeft.x,
            bottomLeft.y,
            topRight.x,
            topRight.y);
    }

    /// <summary>
    /// Spawns a circle and moves the smoke emitter to the mouse on every frame the button is held,
    /// prunes destroyed circles, then sets each remaining circle's rigidbody velocity from its grid
    /// cell scaled by 100.
    /// </summary>
    private void updateCustomCircles()
    {
        if (Input.GetButtonDown("Fire1"))
        {
            mouseButtonDown = true;
        }
        if (Input.GetButtonUp("Fire1"))
        {
            mouseButtonDown = false;
        }
        if (mouseButtonDown)
        {
            Vector3 mousePosition = CodeMonkey.Utils.UtilsClass.GetMouseWorldPosition();
            smokeParticleSystem.gameObject.transform.position = mousePosition;

            GameObject circle = Instantiate(myCircle);
            Destroy(circle, circleLifetime);
            circle.transform.position = mousePosition;
            circles.Add(circle);

        }
        // Iterating backwards keeps the indices of unvisited entries valid while RemoveAt shifts
        // the list.
        for (int i = circles.Count - 1; i >= 0; i--)
        {
            if (circles[i] == null)
            {
                circles.RemoveAt(i);
            }
        }

        for (int i = 0; i < circles.Count; i++)
        {
            Rigidbody2D rb2d = circles[i].GetComponent<Rigidbody2D>();
            int posX = (int)(rb2d.position.x);
            int posY = (int)(rb2d.position.y);
            if (posX < fluid.numX && posX >= 0 && posY < fluid.numY && posY >= 0)
            {
                rb2d.velocity = new Vector2((float)fluid.vx[posX, posY] * 100f, (float)fluid.vy[posX, posY] * 100f);
            }
        }
    }

    /// <summary>
    /// Removes any old arrows, then places one arrow at every velocityFieldMeshSize-th cell, with
    /// its world position equal to the cell indices.
    /// </summary>
    private void instantiateVelocityField()
    {
        removeVelocityField();
        for (int i = 0; i < fluid.numX; i+=velocityFieldMeshSize)
        {
            for (int j = 0; j < fluid.numY; j+=velocityFieldMeshSize)
            {
                GameObject velocityDescriptorInstance = Instantiate(velocityDescriptor);
                velocityDescriptorInstance.transform.position = new Vector3(i, j, velocityDescriptorInstance.transform.position.z);
                velocityField.Add(velocityDescriptorInstance);
            }
        }
    }
    /// <summary>
    /// Turns each arrow to point along its cell's velocity, with its length in X set to 100 times
    /// the speed.
    /// </summary>
    private void updateVelocityField()
    {
        for (int i = 0; i < velocityField.Count; i++)
        {
            int posX = (int)(velocityField[i].transform.position.x);
            int posY = (int)(velocityField[i].transform.position.y);
            Vector2 desiredVelocity = new Vector2((float)fluid.vx[posX, posY], (float)fluid.vy[posX, posY]);
            // Vector2.Angle is unsigned, so directions are mapped to 0 to 180 degrees; a velocity
            // of (0.01, -0.02) becomes (-0.01, 0.02), length about 2.24 and angle about 116.6
            // degrees.
            if(desiredVelocity.y < 0)
            {
                //so vector is pointing upwards and bottom arrows are hidden
                desiredVelocity *= (-1);
            }

            velocityField[i].transform.localScale = new Vector3(desiredVelocity.magnitude * 100f, velocityField[i].transform.localScale.y, velocityField[i].transform.localScale.z);
            velocityField[i].transform.localEulerAngles = new Vector3(0f, 0f, Vector2.Angle(new Vector2(1, 0), desiredVelocity));

        }
    }

    private void removeVelocityField()
    {
        for (int i = 0; i < velocityField.Count; i++)
        {
            Destroy(velocityField[i]);
        }
        velocityField.Clear();
    }

    /// <summary>
    /// Builds a fresh FluidSimulation sized to the camera view, rasterizes obstacles into it and
    /// restarts the velocity field with the wind inflow.
    /// </summary>
    private void setupScene()
    {
        if (fluid != null) { fluid = null; }
        int res = 100;
        // Grid spacing and density are handed to the FluidSimulation constructor; the grid itself
        // is one world unit per cell.
        double dx = 1.0 / res;
        double density = 100;

        var cam = Camera.main;
        float frustumHeight = cam.orthographicSize * 2f;
        float frustumWidth = frustumHeight * cam.aspect;

        // With orthographicSize 50 and a 16:9 aspect the view is 100 x 177.8 units, giving numY =
        // 100 and numX = ceil(266.7) = 267; the grid reaches half a view past the right edge.
        numY = Mathf.CeilToInt(frustumHeight);
        numX = Mathf.CeilToInt(frustumWidth*1.5f);

        fluid = new FluidSimulation(density, numX, numY, dx);

        // The obstacles must be written into the new fluid before restartVelocityField resumes
        // stepping it.
        setupFluidObstacles();

        restartVelocityField();
    }

    /// <summary>
    /// Samples the point (i, j) of every cell against the scene's colliders and writes the cell's
    /// openness into solids (1 open, 0 solid, values between partly blocked) and its push into
    /// windEfector, then shifts the push up one row.
    /// </summary>
    private void setupFluidObstacles()
    {
        for (int i = 0; i < fluid.numX; i++)
        {
            for (int j = 0; j < fluid.numY; j++)
            {
                //kazdý je solid - 1
                double solid = 1;
                double windE = 0;

                //pro každý area_element udělej check kolizí a podle vrstvy najdi objekt a přiřaď solid
                Collider2D[] colliderArr = Physics2D.OverlapPointAll(new Vector2(i, j));
                // Colliders are checked in the order OverlapPointAll returns them; the first wind
                // effector or flowable collider ends the scan, while any other counted collider
                // sets the cell solid and scanning goes on.
                foreach (var coll in colliderArr)
                {
                    if(coll.gameObject.layer != IgnoreFluidSimulationLayer && coll.gameObject.layer != personLayer)
                    {
                        // A wind effector adds its push and scales openness by its flowable value;
                        // after an earlier solid collider openness stays 0 but the push is still
                        // added.
                        if (coll.gameObject.layer == WindEfectorLayer )
                        {
                            WindEffector we = coll.gameObject.GetComponent<WindEffector>();
                            //zatím jen jeden windEffector
                            windE += we.we;
                            //vyšší hodnota = více pasivní
                            solid = solid * we.flowableMaterialValue;
                            break;
                        }
                        // Flowable objects cap openness at their value, so a bush at 0.4 in an
                        // open cell gives 0.4, and after an earlier solid collider the cell stays
                        // 0.
                        if (coll.gameObject.layer == FlowableLayer)
                        {
                            //app object is solid with custom friction between 0-1
                            solid = System.Math.Min(coll.gameObject.GetComponent<FlowableObject>().flowableMaterialValue, solid);
                            break; //in one chunk of matrix will be only one flowable object
                        }
                        //at thispoint it is solid
                        solid = 0f;
                    }
                }
                //boundaries of simulation are solid
                if (i == 0 || j == 0 || j == (fluid.numY - 1))
                {
                    // The left column and the bottom and top rows are forced solid; the right
                    // column is not forced, so flow can leave through it.
                    solid = 0f;
                }

                fluid.solids[i, j] = solid;
                fluid.windEfector[i, j] = windE;
            }
        }

        // Each row takes the push of the row below, row 0 keeping its own; an effector covering
        // rows 10 to 12 ends up pushing rows 11 to 13.
        for (int i = 0; i < fluid.numX; i++)
        {
            for (int j = fluid.numY - 1; j > 0; j--)
            {
                fluid.windEfector[i, j] = fluid.windEfector[i, j - 1];
            }
        }
    }

    /// <summary>
    /// Writes 100 times the flow speed of each cell, except the last row and column, into grid and
    /// refreshes the heat map.
    /// </summary>
    private void draw()
    {
        double minP = 0.0f;
        double maxP = 0.0f;

        // make mesh for data

        for (int i = 0; i < fluid.numX - 1; i++)
        {
            for (int j = 0; j < fluid.numY - 1; j++)
            {
                Vector3 position = new Vector3(i, j, 0f);
                // Speed is the magnitude of the velocity summed over the cell and the one above
                // it; sums of 0.03 and 0.04 give 0.05, stored as 5.
                double velocity = System.Math.Sqrt(System.Math.Pow(fluid.vx[i, j] + fluid.vx[i, j + 1], 2)
                            + System.Math.Pow(fluid.vy[i, j] + fluid.vy[i, j + 1], 2));
                if (minP > velocity)
                {
                    minP = velocity;
                }

                if (maxP < velocity)
                {
                    maxP = velocity;
                }

                grid.SetValue(i, j, (int)(100 * velocity));

            }
        }
        heatMapVisual.UpdateHeatMapVisual();
    }

    /// <summary>
    /// Shared by mouseController and updateCustomCircles; set on Fire1 down and cleared on Fire1
    /// up.
    /// </summary>
    private bool mouseButtonDown;
    /// <summary>
    /// Non-null only while a drag is in progress; cleared on release.
    /// </summary>
    private GameObject dragAndDropObject;

    private bool editMode;
    /// <summary>
    /// Object under the cursor in edit mode; the edit panels' sliders write into it, so it must not
    /// change while a panel is open.
    /// </summary>
    private GameObject editHighlightedObject;
    public GameObject panelEdit;
    public GameObject panelInfoPanel;
    public GameObject objectCatalogue;
    public GameObject panelBackground;
    public GameObject backgroundCatalogue;
    public GameObject removeObject;
    public GameObject panelSimulationControls;
    public GameObject panelEditFlowable;
    public GameObject panelEditWindEffector;
    /// <summary>
    /// Handle object placed at the top-right corner of the wind effector being edited, moved again
    /// after every panel change.
    /// </summary>
    public GameObject weResize;
    /// <summary>
    /// Exactly one action is active at a time; mouseController and deleteActionController branch on
    /// it and it returns to ACTION_NONE when an action ends.
    /// </summary>
    private const int ACTION_NONE = 0;
    private const int ACTION_DELETE = 1;
    private const int ACTION_EDIT_FLOWABLE = 2;
    private const int ACTION_EDIT_WINDEFFECTOR = 3;
    private int actionSelected = ACTION_NONE;
    /// <summary>
    /// Orthographic size at zoom slider value 1; setZoom and setBackgroundPanelVisibility divide by
    /// it to get the zoom fraction.
    /// </summary>
    private const float MAX_CAM_SIZE = 110;
    /// <summary>
    /// Object dimmed as the delete candidate, cleared when the cursor leaves it or it is deleted.
    /// </summary>
    private GameObject selectedToBeDeletedObject;
    /// <summary>
    /// Each scene list keeps every spawned object of one kind; deleted objects stay as destroyed
    /// references until cleanSceneObjects clears the lists.
    /// </summary>
    private List<GameObject> sceneBushes;

    private List<GameObject> sceneWalls;

    private List<GameObject> sceneLogs;

    private List<GameObject> sceneTrees;

    private List<GameObject> sceneWindEffectors;

    private GameObject weToBeResized;

    /// <summary>
    /// Frames left until the repeat obstacle rasterization; 0 means none is pending.
    /// </summary>
    private int delayedSetupFluidObstacles;

    /// <summary>
    /// Seconds left before the on-screen message is cleared.
    /// </summary>
    private float userMsgCountdown;
    private const float USER_MSG_DURATION = 3;
}
