// Stand-in for Unity's UI, events and scene loading (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems, UnityEngine.Networking, UnityEngine.SceneManagement) and for
// TextMeshPro's text (TMPro): the members the game's scripts and the host example call. Not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => calls.Add(call);
        public void Invoke() => Array.ForEach(calls.ToArray(), c => c());
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => calls.Add(call);
        public void Invoke(T0 arg0) => Array.ForEach(calls.ToArray(), c => c(arg0));
    }
}

namespace UnityEngine.UI
{
    /// <summary>Fires onValueChanged when code or the user changes the value, as Unity does.</summary>
    public class Toggle : MonoBehaviour
    {
        bool on;
        public UnityEvent<bool> onValueChanged { get; } = new UnityEvent<bool>();

        public bool isOn
        {
            get => on;
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }
    }

    /// <summary>Keeps its value within minValue..maxValue and fires onValueChanged on a change.</summary>
    public class Slider : MonoBehaviour
    {
        float current;
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;
        public UnityEvent<float> onValueChanged { get; } = new UnityEvent<float>();

        public float value
        {
            get => current;
            set
            {
                value = Math.Clamp(value, minValue, maxValue);
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(current);
            }
        }
    }

    public class Button : MonoBehaviour
    {
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class RawImage : MonoBehaviour
    {
        public Texture texture { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public class PointerEventData { }
}

namespace UnityEngine.Networking
{
    /// <summary>Only here so that the namespace exists; the scripts use none of it.</summary>
    public class UnityWebRequest { }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active;

        /// <summary>The host answers it by building the scene.</summary>
        public static event Action<Scene> sceneLoaded;

        public static Scene GetActiveScene() => active;

        /// <summary>Destroys every live object, makes the scene the active one and raises sceneLoaded.</summary>
        public static void LoadScene(string sceneName)
        {
            GameObject.DestroyAll();
            active = new Scene { name = sceneName };
            sceneLoaded?.Invoke(active);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }
}
