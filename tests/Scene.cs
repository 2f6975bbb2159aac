using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine stand-in keeps one world, as Unity does, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Drives the scene that the host builds, through the host's commands.</summary>
static class Scene
{
    /// <summary>Loads the scene and runs the commands; what the host and the game printed.</summary>
    public static string Load(string scene, params string[] commands)
    {
        Host.Load(scene);
        return Run(commands);
    }

    public static string Run(params string[] commands)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        Console.SetError(output);
        Console.SetIn(new StringReader(string.Join("\n", commands)));
        Host.Run(Console.In);
        return output.ToString();
    }

    /// <summary>The mouse over world point (x, y) while BasicScene's camera is as it starts.</summary>
    public static string Mouse(float x, float y) => FormattableString.Invariant($"mouse {x * 1080 / 110} {y * 1080 / 110}");

    public static string[] Click = { "press", "frames 1", "release", "frames 1" };

    public static string[] With(this string[] first, params string[] then) => first.Concat(then).ToArray();

    public static GameObject Find(string name) => GameObject.Find(name);

    public static GameObject[] All(string name) =>
        Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.name == name).ToArray();

    public static BasicScene Basic => Object.FindObjectsOfType<BasicScene>().Single();

    public static FluidSimulation Fluid =>
        (FluidSimulation)typeof(BasicScene).GetField("fluid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Basic);

    public static float Slider(string name) => Find(name).GetComponent<Slider>().value;

    public static bool IsOn(string name) => Find(name).GetComponent<Toggle>().isOn;

    public static string Text(string name) => Find(name).GetComponent<TMPro.TMP_Text>().text;

    public static Color Tint(GameObject target) => target.GetComponent<SpriteRenderer>().color;

    public static string TempPath(string extension) => Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);

    public static string WritePng(int width, int height)
    {
        string path = TempPath(".png");
        File.WriteAllBytes(path, new Texture2D(width, height).EncodeToPNG());
        return path;
    }

    public static void Near(Vector3 expected, Vector3 actual) =>
        Assert.True(Math.Abs(expected.x - actual.x) + Math.Abs(expected.y - actual.y) + Math.Abs(expected.z - actual.z) < 0.01f, $"expected {expected}, got {actual}");
}
