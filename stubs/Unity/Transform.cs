// Stand-in for the Unity engine: Transform and RectTransform, the object tree with plain
// position, rotation and scale data.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentValue;

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        public Transform parent
        {
            get { return parentValue; }
            set { SetParent(value); }
        }

        public Transform root
        {
            get { return parentValue == null ? this : parentValue.root; }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Vector3 position
        {
            get { return parentValue == null ? localPosition : parentValue.position + parentValue.rotation * Vector3.Scale(parentValue.lossyScale, localPosition); }
            set
            {
                if (parentValue == null)
                {
                    localPosition = value;
                    return;
                }
                Vector3 local = Quaternion.Inverse(parentValue.rotation) * (value - parentValue.position);
                Vector3 s = parentValue.lossyScale;
                localPosition = new Vector3(s.x == 0 ? 0 : local.x / s.x, s.y == 0 ? 0 : local.y / s.y, s.z == 0 ? 0 : local.z / s.z);
            }
        }

        public Vector3 lossyScale
        {
            get { return parentValue == null ? localScale : Vector3.Scale(parentValue.lossyScale, localScale); }
        }

        public Quaternion rotation
        {
            get { return parentValue == null ? localRotation : parentValue.rotation * localRotation; }
            set { localRotation = parentValue == null ? value : Quaternion.Inverse(parentValue.rotation) * value; }
        }

        public Vector3 localEulerAngles
        {
            get { return localRotation.eulerAngles; }
            set { localRotation = Quaternion.Euler(value); }
        }

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        /// <summary>
        /// This stub ignores worldPositionStays, so the local position, rotation and scale are kept
        /// and the world pose moves with the new parent. Unity's SetParent(p) and SetParent(p,
        /// true) keep the world pose instead.
        /// </summary>
        public void SetParent(Transform p, bool worldPositionStays)
        {
            // Unlike Unity, which rejects making a transform a child of itself or of one of its
            // own descendants, nothing here stops such a cycle.
            if (p == parentValue)
            {
                return;
            }
            bool wasActive = gameObject.activeInHierarchy;
            if (wasActive && p != null && !p.gameObject.activeInHierarchy)
            {
                Player.Deactivating(gameObject);
            }
            SceneManagement.SceneData before = gameObject.sceneData;
            parentValue?.children.Remove(this);
            parentValue = p;
            p?.children.Add(this);
            gameObject.ownScene = before;
            if (!wasActive && gameObject.activeInHierarchy)
            {
                Player.Activated(gameObject);
            }
        }

        internal void DetachForDestroy()
        {
            parentValue?.children.Remove(this);
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        public int GetSiblingIndex()
        {
            // A root transform always gets 0 here, while Unity gives its index among the root
            // objects of its scene.
            return parentValue == null ? 0 : parentValue.children.IndexOf(this);
        }

        public void SetAsLastSibling()
        {
            // On a root transform this does nothing, while Unity moves it to the end of its
            // scene's root objects.
            parentValue?.children.Remove(this);
            parentValue?.children.Add(this);
        }

        public void DetachChildren()
        {
            foreach (Transform c in children.ToArray())
            {
                c.SetParent(null);
            }
        }

        // "a/b" walks the path; on objects a scene builder made, a missing child is made blank.
        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = t.children.FirstOrDefault(c => c.name == part && !c.destroyed);
                if (next == null && t.gameObject.sceneMade && !t.destroyed)
                {
                    next = Player.MakeChild(t, part, true);
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public bool IsChildOf(Transform p)
        {
            for (Transform t = this; t != null; t = t.parentValue)
            {
                if (t == p)
                {
                    return true;
                }
            }
            return false;
        }

        public void Rotate(Vector3 eulers)
        {
            localRotation = localRotation * Quaternion.Euler(eulers);
        }

        public void Rotate(float x, float y, float z)
        {
            Rotate(new Vector3(x, y, z));
        }

        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void LookAt(Transform target)
        {
            LookAt(target.position);
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero)
            {
                rotation = Quaternion.LookRotation(dir);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return children.ToList().GetEnumerator();
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 anchoredPosition { get; set; }

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Rect rect
        {
            get { return new Rect(-sizeDelta.x * pivot.x, -sizeDelta.y * pivot.y, sizeDelta.x, sizeDelta.y); }
        }
    }
}
