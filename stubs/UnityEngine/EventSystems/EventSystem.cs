// Part of the Unity engine stand-in: UnityEngine.EventSystems. No input module runs: pointer events are raised
// by callers through PointerInput (stand-in only). RaycastAll asks every active raycaster (BaseRaycaster) and
// sorts their hits: highest sortingOrder first, then the nearest.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() { return isActiveAndEnabled; }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        // The most recently enabled EventSystem that is still active and enabled; null when there is none.
        public static EventSystem current
        {
            get
            {
                for (int i = s_Systems.Count - 1; i >= 0; i--)
                    if (s_Systems[i] != null && s_Systems[i].isActiveAndEnabled) return s_Systems[i];
                return null;
            }
        }

        protected override void OnEnable() { s_Systems.Remove(this); s_Systems.Add(this); }
        protected override void OnDestroy() { s_Systems.Remove(this); }

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            var hits = new List<RaycastResult>();
            foreach (BaseRaycaster r in BaseRaycaster.s_Raycasters.ToArray())
                if (r != null && r.isActiveAndEnabled) r.Raycast(eventData, hits);
            raycastResults.Clear();
            raycastResults.AddRange(hits.OrderByDescending(h => h.sortingOrder).ThenBy(h => h.distance));
        }
    }

    // Casts pointer rays from its eventCamera; active ones are asked by EventSystem.RaycastAll.
    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public abstract Camera eventCamera { get; }
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable() { s_Raycasters.Add(this); }
        protected virtual void OnDisable() { s_Raycasters.Remove(this); }
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
        public BaseRaycaster module;
        public float distance;
        public int sortingOrder;
        public Vector3 worldPosition;
    }

    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 position { get; set; }
        public GameObject pointerPress { get; set; }
        public RaycastResult pointerCurrentRaycast { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

    // Stand-in only: raises a pointer event on the first object, from go up its parents, that has an active
    // handler for it, and calls every such handler there, as Unity's event system would after a raycast hit go.
    public static class PointerInput
    {
        public static GameObject Click(GameObject go, PointerEventData data = null) { return Raise<IPointerClickHandler>(go, data, (h, d) => h.OnPointerClick(d)); }
        public static GameObject Down(GameObject go, PointerEventData data = null) { return Raise<IPointerDownHandler>(go, data, (h, d) => h.OnPointerDown(d)); }
        public static GameObject Up(GameObject go, PointerEventData data = null) { return Raise<IPointerUpHandler>(go, data, (h, d) => h.OnPointerUp(d)); }
        public static GameObject BeginDrag(GameObject go, PointerEventData data = null) { return Raise<IBeginDragHandler>(go, data, (h, d) => h.OnBeginDrag(d)); }
        public static GameObject Drag(GameObject go, PointerEventData data = null) { return Raise<IDragHandler>(go, data, (h, d) => h.OnDrag(d)); }
        public static GameObject EndDrag(GameObject go, PointerEventData data = null) { return Raise<IEndDragHandler>(go, data, (h, d) => h.OnEndDrag(d)); }

        // Returns the object whose handlers ran, or null when none was found.
        static GameObject Raise<T>(GameObject go, PointerEventData data, System.Action<T, PointerEventData> call) where T : class, IEventSystemHandler
        {
            for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
            {
                var handlers = new List<T>();
                foreach (var h in t.gameObject.GetComponents<T>())
                    if (t.gameObject.activeInHierarchy && (!(h is Behaviour) || ((Behaviour)(object)h).isActiveAndEnabled)) handlers.Add(h);
                if (handlers.Count == 0) continue;
                if (data == null) data = new PointerEventData(EventSystem.current) { pointerCurrentRaycast = new RaycastResult { gameObject = go, worldPosition = go.transform.position } };
                if (data.pointerPress == null) data.pointerPress = t.gameObject;
                foreach (var h in handlers) call(h, data);
                return t.gameObject;
            }
            return null;
        }
    }
}
