// A plain stand-in for the Unity engine: scene objects, components and transforms.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static readonly List<Object> pendingDestroy = new List<Object>();
        internal bool destroyed;

        /// <summary>
        /// On a component this is its own name, null unless set; in Unity a component's name is its
        /// GameObject's name.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Carried out at the end of the frame, as in the engine.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                pendingDestroy.Add(obj);
            }
        }

        internal static void FlushDestroyed()
        {
            foreach (Object obj in pendingDestroy)
            {
                if (!obj.destroyed)
                {
                    obj.DestroyNow();
                }
            }

            pendingDestroy.Clear();
            GameObject.live.RemoveAll(item => item.destroyed);
        }

        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object obj && this == obj;

        public override int GetHashCode() => base.GetHashCode();
    }

    public enum PrimitiveType
    {
        Sphere,
        Cube
    }

    public sealed class GameObject : Object
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();
        internal string tag = "Untagged";

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            live.Add(this);
        }

        public Transform transform { get; }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            // No mesh or material is set, so MeshFilter.sharedMesh and MeshRenderer.sharedMaterial
            // stay null, whereas Unity gives a primitive its built-in mesh and default material.
            primitive.AddComponent<MeshFilter>();
            primitive.AddComponent<MeshRenderer>();
            if (type == PrimitiveType.Sphere)
            {
                primitive.AddComponent<SphereCollider>();
            }
            else
            {
                primitive.AddComponent<BoxCollider>();
            }
            return primitive;
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T();
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal override void DestroyNow()
        {
            base.DestroyNow();
            foreach (Component component in components)
            {
                component.destroyed = true;
            }
            foreach (Transform child in transform.children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            transform.SetParent(null, false);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public string tag
        {
            get => gameObject.tag;
            // Any string is stored here; Unity throws a UnityException for a tag the project does
            // not define.
            set => gameObject.tag = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal override void DestroyNow()
        {
            base.DestroyNow();
            gameObject.components.Remove(this);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parent;

        public Vector3 localPosition { get; set; } = Vector3.zero;
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.WorldPoint(localPosition);
            set => localPosition = parent == null ? value : parent.LocalPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = LossyScale();
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
                Vector3 parentScale = parent == null ? Vector3.one : parent.LossyScale();
                localScale = new Vector3(worldScale.x / parentScale.x, worldScale.y / parentScale.y, worldScale.z / parentScale.z);
            }
        }

        public void SetPositionAndRotation(Vector3 newPosition, Quaternion newRotation)
        {
            position = newPosition;
            rotation = newRotation;
        }

        /// <summary>
        /// Turns about an axis given in this transform's own space.
        /// </summary>
        public void Rotate(Vector3 axis, float angle)
        {
            localRotation = localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;

        internal Vector3 WorldPoint(Vector3 local)
        {
            Vector3 point = localPosition + localRotation * Vector3.Scale(localScale, local);
            return parent == null ? point : parent.WorldPoint(point);
        }

        internal Vector3 LocalPoint(Vector3 world)
        {
            Vector3 point = Quaternion.Inverse(localRotation) * ((parent == null ? world : parent.LocalPoint(world)) - localPosition);
            return new Vector3(point.x / localScale.x, point.y / localScale.y, point.z / localScale.z);
        }

        private Vector3 LossyScale() => parent == null ? localScale : Vector3.Scale(parent.LossyScale(), localScale);
    }

    public class Renderer : Component
    {
        public Material sharedMaterial { get; set; }

        /// <summary>
        /// The world-space box around the transformed unit shape.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                // The box always comes from the unit cube around the transform, whatever mesh the
                // MeshFilter holds; Unity uses the bounds of the rendered mesh.
                Vector3 min = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity);
                Vector3 max = min * -1.0f;
                for (int corner = 0; corner < 8; corner++)
                {
                    Vector3 p = transform.WorldPoint(new Vector3((corner & 1) - 0.5f, ((corner >> 1) & 1) - 0.5f, ((corner >> 2) & 1) - 0.5f));
                    min = new Vector3(Math.Min(min.x, p.x), Math.Min(min.y, p.y), Math.Min(min.z, p.z));
                    max = new Vector3(Math.Max(max.x, p.x), Math.Max(max.y, p.y), Math.Max(max.z, p.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider
    {
    }

    public sealed class SphereCollider : Collider
    {
    }

    public sealed class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    /// <summary>
    /// Holds what is set; only the unused extrusion helper builds one.
    /// </summary>
    public sealed class Mesh : Object
    {
        internal List<Vector3> vertices = new List<Vector3>();
        internal List<int> triangles = new List<int>();

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = new List<Vector3>(inVertices);
        }

        /// <summary>
        /// The submesh argument is ignored and the list replaces all triangles; Unity sets only the
        /// given submesh.
        /// </summary>
        public void SetTriangles(List<int> inTriangles, int submesh)
        {
            triangles = new List<int>(inTriangles);
        }

        /// <summary>
        /// Empty here; Unity computes the normals from the triangles.
        /// </summary>
        public void RecalculateNormals()
        {
        }

        /// <summary>
        /// Empty here; Unity recomputes the mesh bounds from its vertices.
        /// </summary>
        public void RecalculateBounds()
        {
        }
    }
}
