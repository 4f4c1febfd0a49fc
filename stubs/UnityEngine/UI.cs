// Stand-in for Unity's UI and event system: UnityEngine.UI (Graphic, Image, Text, Button),
// UnityEngine.Events (UnityEvent), UnityEngine.EventSystems (PointerEventData, the drag and drop
// handler interfaces, EventTrigger) and UnityEngine.SceneManagement (SceneManager).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke() { foreach (var l in listeners.ToList()) l(); }

        // A copy whose listeners on objects of a copied hierarchy call the copies instead.
        internal UnityEvent Remapped(Func<object, object> remap)
        {
            var copy = (UnityEvent)Activator.CreateInstance(GetType());
            foreach (var l in listeners)
            {
                var target = remap(l.Target);
                copy.listeners.Add(target == l.Target ? l : (UnityAction)Delegate.CreateDelegate(typeof(UnityAction), target, l.Method));
            }
            return copy;
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public Material material { get; set; }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic
    {
        public enum Type { Simple }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }

        public void SetNativeSize()
        {
            if (sprite != null) rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class Text : Graphic
    {
        string current = "";

        public string text
        {
            get { return current; }
            set
            {
                if (current != value) Engine.progress++;
                current = value;
            }
        }
    }

    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        public bool interactable { get; set; } = true;
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
    }

    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }
    public interface IDropHandler { void OnDrop(PointerEventData eventData); }

    // Passes a drop on its object to the methods that the scene wires to onDrop.
    public class EventTrigger : MonoBehaviour, IDropHandler
    {
        public UnityEvent onDrop { get; set; } = new UnityEvent();
        public void OnDrop(PointerEventData eventData) { onDrop.Invoke(); }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        // The scene is built again at the end of the frame, by the builder that loaded the first one.
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }
    }
}
