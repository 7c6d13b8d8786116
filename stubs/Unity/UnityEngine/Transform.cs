// Stand-in for UnityEngine's Transform and RectTransform (Unity engine, not available here); no rotation, no layout.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        [SerializeField] Vector3 m_LocalPosition;
        [SerializeField] Vector3 m_LocalScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get => m_LocalPosition; set => m_LocalPosition = value; }

        public Vector3 localScale { get => m_LocalScale; set => m_LocalScale = value; }

        public Vector3 position
        {
            get => parentTransform is null ? m_LocalPosition : parentTransform.position + Vector3.Scale(parentTransform.WorldScale, m_LocalPosition);
            set => m_LocalPosition = parentTransform is null ? value : Vector3.Unscale(value - parentTransform.position, parentTransform.WorldScale);
        }

        Vector3 WorldScale => parentTransform is null ? m_LocalScale : Vector3.Scale(parentTransform.WorldScale, m_LocalScale);

        public Transform parent { get => parentTransform; set => SetParent(value); }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, parentTransform)) return;
            for (var t = p; (object)t != null; t = t.parentTransform)
                if (ReferenceEquals(t, this)) { Debug.LogError("Cannot make '" + name + "' a child of itself."); return; }
            bool was = go.activeInHierarchy;
            Vector3 world = position, scale = WorldScale;
            if (parentTransform is not null) parentTransform.children.Remove(this);
            else EngineHost.roots.Remove(go);
            parentTransform = p;
            if (p is not null) p.children.Add(this);
            else EngineHost.roots.Add(go);
            if (worldPositionStays)
            {
                position = world;
                m_LocalScale = p is null ? scale : Vector3.Unscale(scale, p.WorldScale);
            }
            EngineHost.ActiveChanged(go, was);
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Transform Find(string n)
        {
            var t = this;
            foreach (var part in n.Split('/'))
            {
                t = t.children.Find(c => c.name == part);
                if (t == null) return null;
            }
            return t;
        }

        public int GetSiblingIndex() => parentTransform is null ? EngineHost.roots.IndexOf(go) : parentTransform.children.IndexOf(this);

        public void SetSiblingIndex(int index)
        {
            if (parentTransform is null) Move(EngineHost.roots, go, index);
            else Move(parentTransform.children, this, index);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        static void Move<T>(List<T> list, T item, int index)
        {
            list.Remove(item);
            list.Insert(System.Math.Clamp(index, 0, list.Count), item);
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }
    }

    public sealed class RectTransform : Transform
    {
        [SerializeField] Vector2 m_SizeDelta;

        internal RectTransform() { }

        public Vector2 sizeDelta { get => m_SizeDelta; set => m_SizeDelta = value; }

        public Vector2 anchoredPosition
        {
            get => new Vector2(localPosition.x, localPosition.y);
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }
    }
}
