// Stand-in for the game engine, written for this project: the transform hierarchy. Every transform is a RectTransform
// (this is a UI game); anchors are taken as centred, so rect size is sizeDelta and anchoredPosition is localPosition's x, y.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        [NonSerialized] internal Transform parentTr;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get => parentTr; set => SetParent(value); }
        public int childCount => children.Count;
        /// <summary>
        /// An index out of range throws the list's ArgumentOutOfRangeException here, where Unity
        /// throws a UnityException saying the child is out of bounds.
        /// </summary>
        public Transform GetChild(int index) => children[index];
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < children.Count; i++) yield return children[i];
        }

        internal Vector3 lossyScale => parentTr == null ? localScale : Vector3.Scale(parentTr.lossyScale, localScale);

        public Vector3 position
        {
            // World position here adds only the parents' offsets and scales, with no rotation,
            // unlike Unity, whose transforms also rotate.
            get => parentTr == null ? localPosition : parentTr.position + Vector3.Scale(parentTr.lossyScale, localPosition);
            set => localPosition = parentTr == null ? value : Divide(value - parentTr.position, parentTr.lossyScale, localPosition);
        }

        static Vector3 Divide(Vector3 a, Vector3 b, Vector3 keep) =>
            new Vector3(b.x == 0 ? keep.x : a.x / b.x, b.y == 0 ? keep.y : a.y / b.y, b.z == 0 ? keep.z : a.z / b.z);

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentTr) return;
            Vector3 pos = position, scale = lossyScale;
            bool was = gameObject.activeInHierarchy;
            DetachFromParent();
            if (p != null) Attach(p);
            if (worldPositionStays)
            {
                position = pos;
                localScale = parentTr == null ? scale : Divide(scale, parentTr.lossyScale, localScale);
            }
            if (p != null && p.gameObject.prefab) Engine.MakePrefab(gameObject);
            if (was != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject);
        }

        internal void Attach(Transform p) { parentTr = p; p.children.Add(this); }
        internal void DetachFromParent() { parentTr?.children.RemoveAll(c => ReferenceEquals(c, this)); parentTr = null; }

    }

    public partial class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        internal Vector2 pivot = new Vector2(0.5f, 0.5f);

        internal Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 d = value - offsetMin;
                sizeDelta -= d;
                anchoredPosition += Vector2.Scale(d, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 d = value - offsetMax;
                sizeDelta += d;
                anchoredPosition += Vector2.Scale(d, pivot);
            }
        }
    }
}
