// Stand-in for the game engine's Transform: world position and rotation, localPosition relative to the
// parent's position, children in the order they were added, LookAt and Rotate with real math.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 local;
        Quaternion worldRotation = Quaternion.identity;

        public Transform parent { get { return parentTransform; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }

        public Vector3 position
        {
            // Local position is a plain offset from the parent's position, ignoring the parent's
            // rotation and scale, unlike the engine.
            get { return parentTransform == null ? local : parentTransform.position + local; }
            set { local = parentTransform == null ? value : value - parentTransform.position; }
        }

        public Vector3 localPosition { get { return local; } set { local = value; } }
        /// <summary>
        /// Rotating a parent leaves its children's rotation and position unchanged here, while the
        /// engine carries children with it.
        /// </summary>
        public Quaternion rotation { get { return worldRotation; } set { worldRotation = value; } }
        public Vector3 forward { get { return worldRotation * Vector3.forward; } }

        // Keeps the world position, as the engine does by default.
        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 world = position;
            if (parentTransform != null)
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent != null)
                newParent.children.Add(this);
            if (worldPositionStays)
                position = world;
        }

        public Transform Find(string n)
        {
            foreach (Transform child in children)
                if (child.name == n && !child.IsDead)
                    return child;
            return null;
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 direction = worldPosition - position;
            if (direction.sqrMagnitude > 0f)
                worldRotation = Quaternion.LookRotation(direction);
        }

        // About the object's own axes.
        public void Rotate(Vector3 eulers)
        {
            worldRotation = worldRotation * Quaternion.Euler(eulers);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) { Rotate(new Vector3(xAngle, yAngle, zAngle)); }

        internal override void CopyFrom(Component source, Func<object, object> remap)
        {
            Transform t = (Transform)source;
            local = t.local;
            worldRotation = t.worldRotation;
        }
    }
}
