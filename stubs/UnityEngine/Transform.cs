// Stand-in for UnityEngine's Transform and RectTransform, with Unity's anchor, pivot,
// anchoredPosition, sizeDelta and offset rules. No rotation or scale: world space is the screen,
// as on an overlay canvas.
using System.Collections.Generic;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine
{
    public class Transform : Component
    {
        private Transform _parent;
        internal List<Transform> children = new List<Transform>();

        public Transform parent => _parent;
        public int childCount => children.Count;
        public Vector3 position => _parent == null ? Local : _parent.position + Local;

        /// <summary>Where the object sits in its parent's space.</summary>
        internal virtual Vector3 Local => new Vector3(0f, 0f, 0f);

        public Transform GetChild(int index) => children[index];

        /// <summary>A direct child by name.</summary>
        public Transform Find(string name) => children.Find(c => c.name == name);

        /// <summary>Last among the parent's children. Positions are kept local either way.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            _parent?.children.Remove(this);
            _parent = parent;
            parent?.children.Add(this);
        }

        public Vector3 InverseTransformPoint(Vector3 point) => point - position;

        internal void Detach()
        {
            _parent = null;
            children = new List<Transform>();
        }

        /// <summary>Takes old's place among its parent's children and over its children.</summary>
        internal void Replace(Transform old)
        {
            _parent = old._parent;
            if (_parent != null) _parent.children[_parent.children.IndexOf(old)] = this;
            children = old.children;
            foreach (Transform child in children) child._parent = this;
            gameObject.components[0] = this;
            old.WasCollected = true;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f), anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>The lower left corner relative to the lower left anchor.</summary>
        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                sizeDelta -= offset;
                anchoredPosition += Vector2.Scale(offset, Vector2.one - pivot);
            }
        }

        /// <summary>The upper right corner relative to the upper right anchor.</summary>
        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                sizeDelta += offset;
                anchoredPosition += Vector2.Scale(offset, pivot);
            }
        }

        private Rect ParentRect => parent is RectTransform p ? p.rect : new Rect(0f, 0f, 0f, 0f);

        /// <summary>The rectangle in its own space, around the pivot.</summary>
        public Rect rect
        {
            get
            {
                Rect p = ParentRect;
                float w = p.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
                float h = p.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        internal override Vector3 Local
        {
            get
            {
                Rect p = ParentRect;
                return new Vector3(p.x + p.width * (anchorMin.x + (anchorMax.x - anchorMin.x) * pivot.x) + anchoredPosition.x,
                                   p.y + p.height * (anchorMin.y + (anchorMax.y - anchorMin.y) * pivot.y) + anchoredPosition.y, 0f);
            }
        }

        /// <summary>Bottom left, top left, top right, bottom right, in world space.</summary>
        public void GetWorldCorners(Il2CppStructArray<Vector3> corners)
        {
            Vector3 at = position;
            Rect r = rect;
            corners[0] = new Vector3(at.x + r.xMin, at.y + r.yMin, 0f);
            corners[1] = new Vector3(at.x + r.xMin, at.y + r.yMax, 0f);
            corners[2] = new Vector3(at.x + r.xMax, at.y + r.yMax, 0f);
            corners[3] = new Vector3(at.x + r.xMax, at.y + r.yMin, 0f);
        }
    }

    public static class RectTransformUtility
    {
        /// <summary>Whether the screen point lies within the rectangle; the camera plays no part here.</summary>
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            var corners = new Il2CppStructArray<Vector3>(4);
            rect.GetWorldCorners(corners);
            return screenPoint.x >= corners[0].x && screenPoint.x <= corners[2].x
                && screenPoint.y >= corners[0].y && screenPoint.y <= corners[2].y;
        }
    }
}
