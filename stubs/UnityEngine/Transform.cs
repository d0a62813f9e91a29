// Stand-in for the Unity engine (UnityEngine): Transform and RectTransform. Local position, rotation
// and scale; world values through the parents; every GameObject's transform is a RectTransform.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        private Transform _parent;
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent => _parent;

        public Vector3 position
        {
            get => _parent is null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent is null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent is null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent is null ? value : Quaternion.Inverse(_parent.rotation) * value;
        }

        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        /// <summary>Scales multiplied through the parents (rotation ignored).</summary>
        public Vector3 lossyScale => _parent is null ? localScale : Vector3.Scale(_parent.lossyScale, localScale);

        public Vector3 forward
        {
            get => rotation * Vector3.forward;
            set => rotation = Quaternion.LookRotation(value);
        }

        public Vector3 right
        {
            get => rotation * Vector3.right;
            set => rotation = Quaternion.FromToRotation(Vector3.right, value);
        }

        /// <summary>Enumerates a snapshot, so children can be destroyed or moved meanwhile.</summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        public void SetAsLastSibling()
        {
            // A root transform is left in place here; Unity moves it to the end of the scene's
            // root objects.
            if (_parent is null)
                return;
            _parent.children.Remove(this);
            _parent.children.Add(this);
        }

        public void SetParent(Transform p) => SetParent(p, true);

        /// <summary>The activity that follows from the new parent runs the lifecycle.</summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            for (var t = p; !(t is null); t = t._parent)
                if (ReferenceEquals(t, this))
                    return;
            var worldPosition = position;
            var worldRotation = rotation;
            var worldScale = lossyScale;
            Detach();
            _parent = p;
            p?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                localScale = p is null ? worldScale : Vector3.Divide(worldScale, p.lossyScale);
            }
            Engine.Refresh(gameObject);
        }

        internal void Detach()
        {
            _parent?.children.Remove(this);
            _parent = null;
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            point = localRotation * Vector3.Scale(localScale, point) + localPosition;
            return _parent is null ? point : _parent.TransformPoint(point);
        }

        private Vector3 InverseTransformPoint(Vector3 point)
        {
            if (!(_parent is null))
                point = _parent.InverseTransformPoint(point);
            return Vector3.Divide(Quaternion.Inverse(localRotation) * (point - localPosition), localScale);
        }
    }

    /// <summary>anchoredPosition is the local position's x and y; rect is sized by sizeDelta around pivot.</summary>
    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        public Vector3 anchoredPosition3D
        {
            get => localPosition;
            set => localPosition = value;
        }

        public Rect rect => new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Vector2 size => new Vector2(width, height);
    }
}
