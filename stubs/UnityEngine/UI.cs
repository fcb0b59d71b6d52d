// Stand-in for the Unity engine: UI, event system, UnityEvent, scene management and TextMeshPro.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Dropdown : MonoBehaviour
    {
        /// <summary>
        /// Setting the value raises no change event in this stub, while Unity's Dropdown invokes
        /// onValueChanged.
        /// </summary>
        public int value { get; set; }
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredWidth { get; set; } = -1;
        public float preferredHeight { get; set; } = -1;
        public float flexibleWidth { get; set; } = -1;
        public float flexibleHeight { get; set; } = -1;
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// This stub's EventSystem is empty and sends no pointer or drag events, while Unity's
    /// EventSystem dispatches them through its input module each frame.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public Vector2 position { get; set; }
        public GameObject pointerDrag { get; set; }
    }

    public interface IEventSystemHandler
    {
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler : IEventSystemHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler : IEventSystemHandler
    {
        void OnDrop(PointerEventData eventData);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveListener(UnityAction call) => listeners.Remove(call);

        public void Invoke()
        {
            foreach (var listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single,
        Additive
    }

    public struct Scene
    {
        public string name { get; internal set; }
    }

    /// <summary>
    /// LoadScene takes effect at the start of the next frame: the objects not kept by
    /// DontDestroyOnLoad are destroyed and sceneLoaded is raised, where the host builds the scene.
    /// </summary>
    public static class SceneManager
    {
        private static Scene active = new Scene { name = "" };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static void LoadScene(string sceneName)
        {
            // The stub accepts any name, while Unity logs an error and loads nothing for a scene
            // that is not in the build settings.
            Engine.sceneToLoad = sceneName;
        }

        public static Scene GetActiveScene() => active;

        internal static void Load()
        {
            active = new Scene { name = Engine.sceneToLoad };
            Engine.sceneToLoad = null;
            Engine.DestroyScene();
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Clear()
        {
            sceneLoaded = null;
            active = new Scene { name = "" };
        }
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";

        public void SetText(string sourceText) => text = sourceText;
    }
}
