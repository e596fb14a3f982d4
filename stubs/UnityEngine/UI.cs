// Stand-in for part of the Unity engine (not Unity's code): UI components, events, the EventSystem,
// scene management and the audio mixer, keeping what they are told.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public class UnityEvent
    {
        [NonSerialized] List<UnityAction> calls = new List<UnityAction>();
        public void AddListener(UnityAction a) => calls.Add(a);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke() { foreach (var c in calls.ToArray()) c(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized] List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => calls.Add(a);
        public void RemoveAllListeners() => calls.Clear();
        public void Invoke(T0 v) { foreach (var c in calls.ToArray()) c(v); }
    }
}

namespace UnityEngine
{
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public class Canvas : Behaviour { }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class CanvasScaler : Behaviour
    {
        public float scaleFactor = 1f;
    }

    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform
        {
            // Unity's Graphic requires a RectTransform, so one is already there when the component
            // is added. Here it is added on the first read of this property instead.
            get { if (!(transform is RectTransform)) gameObject.AddComponent<RectTransform>(); return (RectTransform)transform; }
        }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
        /// <summary>
        /// The size here is the sprite's rect in pixels and the anchors are left alone. Unity's
        /// Image divides by its pixels-per-unit and also sets anchorMax to anchorMin.
        /// </summary>
        public void SetNativeSize() { if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height); }
    }

    public class Text : Graphic
    {
        public string text = "";
        public FontStyle fontStyle;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        float _value;
        public float minValue, maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();
        public float value
        {
            get => _value;
            set { var v = Mathf.Clamp(value, minValue, maxValue); if (v == _value) return; _value = v; onValueChanged.Invoke(v); }
        }
    }

    public class Dropdown : Selectable
    {
        public class OptionData
        {
            public string text;
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
        }
        [Serializable] public class DropdownEvent : UnityEvent<int> { }
        public List<OptionData> options = new List<OptionData>();
        public DropdownEvent onValueChanged = new DropdownEvent();
        int _value;
        /// <summary>Stand-in: the caption text that RefreshShownValue shows.</summary>
        public string shownText { get; private set; }
        public int value
        {
            get => _value;
            // Here the caption in shownText changes only when RefreshShownValue is called, both
            // after setting the value and after ClearOptions. Unity's Dropdown refreshes its
            // caption in both cases.
            set { var v = options.Count == 0 ? 0 : Mathf.Clamp(value, 0, options.Count - 1); if (v == _value) return; _value = v; onValueChanged.Invoke(v); }
        }
        public void ClearOptions() { options.Clear(); _value = 0; }
        public void AddOptions(List<string> o) => options.AddRange(o.Select(s => new OptionData(s)));
        public void RefreshShownValue() => shownText = options.Count > _value ? options[_value].text : "";
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public class EventSystem : Behaviour
    {
        public static EventSystem current { get; set; }
        /// <summary>Set by the host: whether the pointer is over a UI object.</summary>
        public bool pointerOverGameObject;
        /// <summary>
        /// This returns only the flag the host sets. Unity asks the current input module about the
        /// pointer.
        /// </summary>
        public bool IsPointerOverGameObject() => pointerOverGameObject;
        public EventSystem() { current = this; }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Any name is accepted and true is returned. Unity returns false for a parameter the mixer
        /// does not expose. GetFloat here also fails for any name not yet set.
        /// </summary>
        public bool SetFloat(string n, float v) { values[n] = v; return true; }
        public bool GetFloat(string n, out float v) => values.TryGetValue(n, out v);
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public string name { get; internal set; }
        public int buildIndex { get; internal set; }
    }

    public static class SceneManager
    {
        static string[] buildScenes = new string[0];
        static Scene active;
        static readonly List<(AsyncOperation op, int index)> loads = new List<(AsyncOperation, int)>();
        static int? pendingLoad;
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        /// <summary>Host: the scene names in build order.</summary>
        public static void SetBuildScenes(params string[] names) => buildScenes = names;

        public static Scene GetActiveScene() => active;
        public static void LoadScene(string name) => LoadScene(Index(name));
        public static void LoadScene(int index)
        {
            if (Host.inFrame) pendingLoad = index;
            else Load(index);
        }
        public static AsyncOperation LoadSceneAsync(string name) => LoadSceneAsync(Index(name));
        public static AsyncOperation LoadSceneAsync(int index)
        {
            var op = new AsyncOperation();
            loads.Add((op, index));
            return op;
        }

        static int Index(string name)
        {
            int i = Array.IndexOf(buildScenes, name);
            if (i < 0) throw new ArgumentException("Scene '" + name + "' is not in the build settings");
            return i;
        }

        static void Load(int index)
        {
            if (index < 0 || index >= buildScenes.Length) throw new ArgumentException("Scene index " + index + " is not in the build settings");
            foreach (var go in Host.SceneObjects().Where(g => g.transform.parent == null).ToArray()) Host.DestroyNow(go);
            active = new Scene { name = buildScenes[index], buildIndex = index };
            Host.Load(() => sceneLoaded?.Invoke(active, LoadSceneMode.Single));
        }

        /// <summary>Once a frame: async loads progress to 0.9, and load when activation is allowed.</summary>
        internal static void Tick()
        {
            foreach (var (op, index) in loads.ToArray())
            {
                // Progress here grows by 0.3 per Tick, not with real loading, so it reaches 0.9 on
                // the third Tick.
                op.progress = Mathf.Min(0.9f, op.progress + 0.3f);
                if (op.progress >= 0.9f && op.allowSceneActivation)
                {
                    loads.Remove((op, index));
                    pendingLoad = index;
                    op.progress = 1f;
                    op.isDone = true;
                }
            }
            if (pendingLoad is int i) { pendingLoad = null; Load(i); }
        }

        internal static void Reset() { loads.Clear(); pendingLoad = null; active = default; }
    }
}
