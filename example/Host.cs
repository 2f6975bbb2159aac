// The host's stand-in: does Unity's part for the game's three scenes. It builds the objects that
// Unity's scene files would (art is blank placeholders), runs the frame loop and passes the user's
// input in, read as commands, one a line, from standard input.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// Main builds the named scene, BasicScene by default, then hands standard input to Run. Load hooks
/// Build to SceneManager.sceneLoaded, so each load destroys every object and then builds the new
/// scene's objects. Build wires toggles, sliders and buttons to BasicScene's handlers and sets
/// private serialized fields by reflection. Run turns each line into a change of the static Input
/// state, a UI event, some frames or a print-out. Frame is the only place where time advances,
/// Start and Update run and the one-frame press and release flags are cleared.
/// </summary>
public static class Host
{
    /// <summary>
    /// Includes non-public members, so private Start and Update methods and private
    /// [SerializeField] fields are reached.
    /// </summary>
    const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    /// <summary>
    /// Behaviours whose Start has run; HashSet.Add is true only the first time, which keeps Start
    /// to one call per behaviour. Nothing is removed, not even on a new Load.
    /// </summary>
    static readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

    public static void Main(string[] args)
    {
        Load(args.Length > 0 ? args[0] : "BasicScene");
        Run(Console.In);
    }

    public static void Load(string scene)
    {
        // Removing first keeps Build subscribed once however often Load runs; removing a handler
        // that isn't there does nothing.
        SceneManager.sceneLoaded -= Build;
        SceneManager.sceneLoaded += Build;
        // In the stub this destroys all objects and raises sceneLoaded at once, so the scene is
        // built before Load returns and before any command is read.
        SceneManager.LoadScene(scene);
    }

    /// <summary>Runs the commands until the input ends; a file dialog takes the next line.</summary>
    public static void Run(TextReader input)
    {
        // Numbers then parse and print with a dot whatever the machine's locale, so "slider
        // ZoomSlider 0.5" reads the same everywhere.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        for (string line; (line = input.ReadLine()) != null;)
        {
            // Runs of spaces give no empty words; a blank line gives no words at all, so
            // FirstOrDefault yields null and the null case ignores it.
            string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (word.FirstOrDefault())
                {
                    case "mouse": Input.mousePosition = new Vector3(float.Parse(word[1]), float.Parse(word[2])); break;
                    // press and release only set flags; the next frame's Update calls see them and
                    // the frame clears them, so "press" then "frames 2" gives one frame with the
                    // button down.
                    case "press": Input.wentDown = true; break;
                    case "release": Input.wentUp = true; break;
                    // Find sees only live, active objects; a missing name gives null, and the
                    // NullReferenceException is reported by the catch below.
                    case "click": GameObject.Find(word[1]).GetComponent<Button>().onClick.Invoke(); break;
                    case "toggle": var toggle = GameObject.Find(word[1]).GetComponent<Toggle>(); toggle.isOn = !toggle.isOn; break;
                    // The stub Slider clamps to its range and fires only on a change: "slider
                    // WindSpeedSlider 3" sets 1, that slider's maximum.
                    case "slider": GameObject.Find(word[1]).GetComponent<Slider>().value = float.Parse(word[2]); break;
                    case "frames": for (int i = int.Parse(word[1]); i > 0; i--) Frame(); break;
                    // Once trimmed, the line starts with "show", so Substring(4) drops it: "show
                    // person" asks for person, and a bare "show" gives the empty name, meaning
                    // every object.
                    case "show": Show(line.Trim().Substring(4).Trim()); break;
                    case null: break;
                    default: Console.Error.WriteLine("unknown command: " + line); break;
                }
            }
            catch (Exception e)
            {
                // A bad number, a missing word or a missing object costs only that line: the error
                // goes to standard error and reading goes on.
                Console.Error.WriteLine($"{line}: {e.Message}");
            }
        }
    }

    /// <summary>One frame of 1/60 s: Start once and Update for each live active behaviour, an
    /// exception logged as Unity does, then the particle systems step and input edges clear.</summary>
    static void Frame()
    {
        // The step is fixed, not measured, so 60 frames advance Time.time by one second; delayed
        // Destroy calls count against this clock.
        Time.deltaTime = 1 / 60f;
        Time.time += Time.deltaTime;
        // One snapshot serves the whole frame: objects made or activated during Start or Update
        // get no call until the next frame.
        var behaviours = Object.FindObjectsOfType<MonoBehaviour>();
        foreach (var behaviour in behaviours.Where(started.Add)) Call(behaviour, "Start");
        foreach (var behaviour in behaviours) Call(behaviour, "Update");
        // Stepping after Update makes new particles start from the position Update left.
        foreach (var system in Object.FindObjectsOfType<ParticleSystem>()) system.Step(Time.deltaTime);
        // Clearing last means a press is seen by exactly one frame.
        Input.wentDown = Input.wentUp = false;
    }

    static void Call(MonoBehaviour behaviour, string method)
    {
        try
        {
            // The null check goes through Object's ==, so a behaviour destroyed earlier in the
            // frame is skipped; a type without the method is skipped by the ?.
            if (behaviour != null) behaviour.GetType().GetMethod(method, AnyInstance)?.Invoke(behaviour, null);
        }
        catch (TargetInvocationException e)
        {
            // Invoke wraps the method's own exception, so the inner one is logged and the
            // remaining behaviours still run this frame.
            Debug.LogError(e.InnerException);
        }
    }

    /// <summary>A line per live active object (or those named so): where it is and what it shows.</summary>
    static void Show(string name)
    {
        // FindObjectsOfType returns only live active objects, so hidden panels and prefabs are not
        // listed.
        foreach (var transform in Object.FindObjectsOfType<Transform>().Where(t => name == "" || t.gameObject.name == name))
        {
            var line = new StringBuilder($"{transform.gameObject.name} pos {transform.position} scale {transform.localScale} rot {transform.eulerAngles.z:F1}");
            if (transform.GetComponent<SpriteRenderer>() is SpriteRenderer renderer) line.Append($" sprite {renderer.sprite?.name} color {renderer.color}");
            if (transform.GetComponent<Toggle>() is Toggle toggle) line.Append(toggle.isOn ? " toggle on" : " toggle off");
            if (transform.GetComponent<Slider>() is Slider slider) line.Append($" slider {slider.value}");
            if (transform.GetComponent<TMP_Text>() is TMP_Text text) line.Append($" text \"{text.text}\"");
            if (transform.GetComponent<RawImage>() is RawImage image && image.texture != null) line.Append($" image {image.texture.width}x{image.texture.height}");
            if (transform.GetComponent<ParticleSystem>() is ParticleSystem system)
            {
                // Sized to the count so GetParticles copies every particle.
                var particles = new ParticleSystem.Particle[system.particleCount];
                system.GetParticles(particles);
                line.Append($" particles {particles.Length}");
                // The means are taken only when there are particles, since Mean divides by the
                // count.
                if (particles.Length > 0) line.Append($" at {Mean(particles.Select(p => p.position))} moving {Mean(particles.Select(p => p.velocity))}");
            }
            // The ?. chain gives null without a mesh or uvs, and the pattern then fails, so only a
            // MeshFilter with uvs is described.
            if (transform.GetComponent<MeshFilter>()?.mesh?.uv is Vector2[] uv)
            {
                var vertices = transform.GetComponent<MeshFilter>().mesh.vertices;
                // Each four uvs make one quad, listed only when its first corner's u is not 0, so
                // quads left at zero uvs are skipped; with 8 uvs, quads 0 and 1 are tested.
                foreach (int quad in Enumerable.Range(0, uv.Length / 4).Where(q => uv[4 * q].x != 0))
                {
                    line.Append($" quad {Mean(vertices.Skip(4 * quad).Take(4))} u {uv[4 * quad].x}");
                }
            }
            Console.WriteLine(line);
        }
    }

    /// <summary>
    /// Sums, then scales by one over the count: (0,0,0) and (2,4,0) give (1,2,0). Empty input would
    /// give NaN, as 0 times infinity.
    /// </summary>
    static Vector3 Mean(IEnumerable<Vector3> vectors) => vectors.Aggregate(Vector3.zero, (sum, v) => sum + v) * (1f / vectors.Count());

    static void Build(Scene scene)
    {
        // An unknown name builds nothing, and LoadScene has already destroyed the old objects, so
        // the scene is left empty.
        switch (scene.name)
        {
            case "BasicScene": BuildBasicScene(); break;
            case "GridTesting":
                MakeCamera(50, new Vector3(50, 50, -10));
                var heatMap = new GameObject("HeatMapVisual", typeof(MeshFilter), typeof(HeatMapVisual)).GetComponent<HeatMapVisual>();
                // The field is set after the constructor has run GridTesting's Awake, so
                // heatMapVisual is there from Start on, not in Awake.
                SetSerialized(new GameObject("GridTesting", typeof(GridTesting)).GetComponent<GridTesting>(), "heatMapVisual", heatMap);
                break;
            case "CanvasSampleOpenFileImage":
                var output = new GameObject("RawImage", typeof(RawImage)).GetComponent<RawImage>();
                // Likewise output is set after Awake and before the first frame's Start.
                new GameObject("Button", typeof(Button), typeof(CanvasSampleOpenFileImage)).GetComponent<CanvasSampleOpenFileImage>().output = output;
                break;
            default: Console.Error.WriteLine("no scene named " + scene.name); break;
        }
    }

    /// <summary>BasicScene's objects; the sizes and places are the scene's data.</summary>
    static void BuildBasicScene()
    {
        // With the stub's 16:9 aspect the left edge is 55*16/9 - 55*16/9 = 0 and the bottom 55 -
        // 55 = 0, so world (0,0) is the view's lower-left corner and the view spans about 195.6 by
        // 110.
        MakeCamera(55, new Vector3(55 * 16 / 9f, 55, -10));
        // AddComponent runs BasicScene's Awake at once, before any field below is set.
        var scene = new GameObject("BasicScene").AddComponent<BasicScene>();
        foreach (string background in new[] { "Default", "Les", "Mytina", "Potok" })
        {
            // Sets the private fields backgroundSpriteDefault, backgroundSpriteLes and so on, each
            // a blank 32 by 18 sprite.
            SetSerialized(scene, "backgroundSprite" + background, Blank(background, 32, 18));
        }
        scene.bgCustom = MakeSprite("bgCustom", 32, 18, 0, false);
        // The smoke system sits on person itself, so particles are emitted from its position.
        scene.person = MakeSprite("person", 6, 12, 8, true, typeof(ParticleSystem));
        scene.person.transform.position = new Vector3(40, 55);
        scene.smokeParticleSystem = scene.person.GetComponent<ParticleSystem>();

        scene.bushPrefab = MakeSprite("Bush", 10, 10, 3, true, typeof(FlowableObject));
        scene.bushPrefab.GetComponent<FlowableObject>().flowableMaterialValue = 0.5f;
        scene.brickWallPrefab = MakeSprite("BrickWall", 4, 20, 0, true);
        scene.logsPrefab = MakeSprite("Logs", 12, 4, 0, true);
        scene.treePrefab = MakeSprite("Tree", 10, 20, 3, true, typeof(FlowableObject));
        scene.windEffectorPrefab = MakeSprite("WindEffector", 10, 10, 7, true, typeof(WindEffector));
        scene.windEffectorPrefab.GetComponent<WindEffector>().flowableMaterialValue = 1;
        scene.velocityDescriptor = MakeSprite("Arrow", 1, 1, 0, false);
        // Made inactive so Find, FindObjectsOfType and OverlapPointAll pass them over; the stub's
        // Instantiate gives active copies.
        foreach (var prefab in new[] { scene.bushPrefab, scene.brickWallPrefab, scene.logsPrefab, scene.treePrefab, scene.windEffectorPrefab, scene.velocityDescriptor })
        {
            prefab.SetActive(false);
        }
        scene.velocityField = new List<GameObject>();

        new GameObject("PanelControls", typeof(RectTransform));
        // A panel made inactive can't be found by name until it is activated.
        scene.panelEdit = MakePanel("panelEdit", false);
        scene.panelInfoPanel = MakePanel("panelInfoPanel", true);
        scene.panelBackground = MakePanel("panelBackground", false);
        scene.panelSimulationControls = MakePanel("panelSimulationControls", true);
        scene.panelEditFlowable = MakePanel("panelEditFlowable", false);
        scene.panelEditWindEffector = MakePanel("panelEditWindEffector", false);
        scene.weResize = MakePanel("weResize", true);

        // Handlers are BasicScene's methods; toggleSimulation gets none.
        MakeToggle("toggleEditMode", true, scene.toggleEditMode);
        MakeToggle("toggleSimulation", true, null);
        MakeToggle("toggleVelocityField", false, scene.toggleVelocityField);
        MakeToggle("toggleParticleSystem", false, scene.toggleSmoke);
        MakeToggle("toggleInfoPanel", true, scene.toggleInfoPanel);
        MakeToggle("toggleVariableWind", false, scene.toggleVariableWind);
        scene.objectCatalogue = MakeToggle("objectCatalogue", false, scene.clickObjectCatalogue);
        scene.backgroundCatalogue = MakeToggle("backgroundCatalogue", false, scene.clickBackroundCatalogue);

        MakeSlider("WindSpeedSlider", 0, 1, 0.1f, scene.windVelocityChange);
        MakeSlider("ZoomSlider", 0.1f, 1, 0.5f, scene.zoomSliderChange);
        MakeSlider("FlowableSlider", 0, 1, 0, scene.flowableMaterialChange);
        MakeSlider("WindEffectorScaleXSlider", 0.1f, 5, 1, scene.windEffectorChange);
        MakeSlider("WindEffectorScaleYSlider", 0.1f, 5, 1, scene.windEffectorChange);
        MakeSlider("WindEffectorRotationSlider", -90, 90, 0, scene.windEffectorChange);
        MakeSlider("WindEffectorWESlider", -WindEffector.maxWe, WindEffector.maxWe, 0, scene.windEffectorChange);
        MakeSlider("WindEffectorFlowableSlider", 0, 1, 1, scene.windEffectorChange);

        new GameObject("messagesDisplay", typeof(TMP_Text));
        new GameObject("fpsInfo", typeof(TMP_Text));

        scene.removeObject = MakeButton("removeObject", scene.toggleDeleteAction);
        // Each name is both the button's object name, used by "click", and a parameterless
        // BasicScene method bound to the scene; a name with no such method makes CreateDelegate
        // throw and stops the build.
        foreach (string method in new[] { "SpawnBush", "SpawnBrickWall", "SpawnLogs", "SpawnTree", "SpawnWindEffector",
            "setBgDefault", "setBgLes", "setBgMytina", "setBgPotok", "loadBackground", "saveScene", "loadScene", "restartScene",
            "restartVelocityField", "closePanelEditFlowable", "closePanelEditWindEffector", "clickResetWE", "clickResetRotation" })
        {
            MakeButton(method, (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), scene, method));
        }
    }

    static void MakeCamera(float size, Vector3 position)
    {
        var camera = new GameObject("Main Camera", typeof(Camera)).GetComponent<Camera>();
        camera.orthographicSize = size;
        camera.transform.position = position;
    }

    static Sprite Blank(string name, int width, int height)
    {
        // Centre pivot and one pixel per unit, so the sprite is width by height world units
        // centred on its object.
        var sprite = Sprite.Create(new Texture2D(width, height), new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 1);
        sprite.name = name;
        return sprite;
    }

    static GameObject MakeSprite(string name, int width, int height, int layer, bool collider, params Type[] components)
    {
        // The extra components are attached, and their Awake run, inside the constructor, so Awake
        // sees layer 0, no SpriteRenderer and no collider, all of which come after.
        var sprite = new GameObject(name, components) { layer = layer };
        sprite.AddComponent<SpriteRenderer>().sprite = Blank(name, width, height);
        if (collider) sprite.AddComponent<BoxCollider2D>().size = new Vector2(width, height);
        return sprite;
    }

    static GameObject MakePanel(string name, bool active)
    {
        var panel = new GameObject(name);
        panel.SetActive(active);
        return panel;
    }

    static GameObject MakeToggle(string name, bool on, UnityAction handler)
    {
        var toggle = new GameObject(name, typeof(Toggle)).GetComponent<Toggle>();
        // The value is set before the listener exists, so building a toggle never runs its
        // handler.
        toggle.isOn = on;
        // The new value is dropped; the handler takes no argument.
        if (handler != null) toggle.onValueChanged.AddListener(_ => handler());
        return toggle.gameObject;
    }

    static void MakeSlider(string name, float min, float max, float value, UnityAction handler)
    {
        var slider = new GameObject(name, typeof(Slider)).GetComponent<Slider>();
        // Limits go first so the start value isn't clamped to the default 0..1 range, and the
        // value comes before the listener, so no handler runs on setup.
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;
        slider.onValueChanged.AddListener(_ => handler());
    }

    static GameObject MakeButton(string name, UnityAction handler)
    {
        var button = new GameObject(name, typeof(Button)).GetComponent<Button>();
        button.onClick.AddListener(handler);
        return button.gameObject;
    }

    /// <summary>Sets a [SerializeField] private field, as Unity's loader does.</summary>
    static void SetSerialized(object target, string field, object value) => target.GetType().GetField(field, AnyInstance).SetValue(target, value);
}
