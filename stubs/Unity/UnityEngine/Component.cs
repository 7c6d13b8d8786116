// Stand-in for UnityEngine's Component, Behaviour, MonoBehaviour and CanvasGroup (Unity engine, not available here).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject go;

        public GameObject gameObject => go;

        public Transform transform => go?.transform;

        public Component GetComponent(Type type) => go?.GetComponent(type);

        public T GetComponent<T>() => go != null ? go.GetComponent<T>() : default;

        public T[] GetComponents<T>() => go?.GetComponents<T>();

        public T GetComponentInChildren<T>(bool includeInactive = false) => go != null ? go.GetComponentInChildren<T>(includeInactive) : default;

        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go?.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField] bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour b) EngineHost.EnabledChanged(b);
            }
        }

        public bool isActiveAndEnabled => m_Enabled && go != null && go.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, live, started;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (go == null || !go.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null && routine.owner == this) Coroutines.Stop(routine);
        }

        public void StopCoroutine(IEnumerator routine) => Coroutines.StopAll(this, routine);


        public static void print(object message) => Debug.Log(message);
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        /// <summary>
        /// Nothing reads this flag here; in Unity a non-interactable group makes the Selectables
        /// under it non-interactable.
        /// </summary>
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
    }
}
