// Stand-in for UnityEngine.EventSystems (UIBehaviour, EventSystem): plain state, no pointer input.
using UnityEngine;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void Start() { }
        protected virtual void OnDestroy() { }
    }

    // The enabled EventSystem is `current` (as in Unity); selection is plain state.
    public class EventSystem : UIBehaviour
    {
        public static EventSystem current { get; set; }
        GameObject m_Selected;

        public GameObject currentSelectedGameObject => m_Selected;
        public void SetSelectedGameObject(GameObject selected) { m_Selected = selected; }
        public bool IsPointerOverGameObject() => false;
        public bool IsPointerOverGameObject(int pointerId) => false;

        void OnEnable() { current = this; }
        void OnDisable() { if (current == this) current = null; }
    }
}
