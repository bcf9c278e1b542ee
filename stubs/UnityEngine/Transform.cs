// A plain stand-in for the Unity engine, written for these scripts: position, scale, angles and
// the parent/child hierarchy of an object (kept by its GameObject). Rotation and scale do not
// affect world positions here.

namespace UnityEngine
{
    public class Transform : Component
    {
        private Vector3 localPositionValue;
        private Vector3 localScaleValue = Vector3.one;
        private Vector3 localEulerAnglesValue;

        public Transform parent => gameObject.parentObject?.transform;
        public int childCount => gameObject.children.Count;
        public Transform GetChild(int index) => gameObject.children[index].transform;
        public void SetParent(Transform parent) => SetParent(parent, true);

        /// <summary>Re-parents as the last child; activation messages follow from the change.</summary>
        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (gameObject.destroyed)
            {
                return;
            }
            Vector3 world = position;
            bool was = gameObject.activeInHierarchy;
            gameObject.SetParentObject(parent?.gameObject);
            if (worldPositionStays)
            {
                position = world;
            }
            EngineLoop.ActiveChanged(gameObject, was);
        }

        /// <summary>A child by name or "a/b" path, inactive children included.</summary>
        public Transform Find(string path)
        {
            GameObject current = gameObject;
            foreach (string part in path.Split('/'))
            {
                current = current.children.Find(child => child.name == part);
                if (current == null)
                {
                    return null;
                }
            }
            return current.transform;
        }

        public void SetAsLastSibling()
        {
            gameObject.Siblings.Remove(gameObject);
            gameObject.Siblings.Add(gameObject);
        }

        public Vector3 localPosition
        {
            get => localPositionValue;
            set => localPositionValue = value;
        }

        /// <summary>The parent's world position plus the local position.</summary>
        public Vector3 position
        {
            get => parent == null ? localPositionValue : parent.position + localPositionValue;
            set => localPositionValue = parent == null ? value : value - parent.position;
        }

        public Vector3 localScale
        {
            get => localScaleValue;
            set => localScaleValue = value;
        }

        /// <summary>Kept within 0..360.</summary>
        public Vector3 localEulerAngles
        {
            get => localEulerAnglesValue;
            set => localEulerAnglesValue = new Vector3(Wrap(value.x), Wrap(value.y), Wrap(value.z));
        }

        public void Rotate(Vector3 eulers) => localEulerAngles = localEulerAnglesValue + eulers;

        private static float Wrap(float angle) => (angle % 360f + 360f) % 360f;

        internal void CopyLocalValues(Transform other)
        {
            localPositionValue = other.localPositionValue;
            localScaleValue = other.localScaleValue;
            localEulerAnglesValue = other.localEulerAnglesValue;
        }
    }

    /// <summary>A UI transform; anchoredPosition is the x and y of the local position.</summary>
    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;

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

        /// <summary>The rectangle of sizeDelta around a centred pivot.</summary>
        public Rect rect => new Rect(-sizeDelta.x / 2f, -sizeDelta.y / 2f, sizeDelta.x, sizeDelta.y);
    }
}
