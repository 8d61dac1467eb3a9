// Plain stand-in for the Unity engine, which can't be had here: objects, components and the assets
// that the game's scripts hold. It renders nothing and plays no sound; Engine runs the messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        // A destroyed Object tests false.
        public static implicit operator bool(Object o) { return o != null && !o.destroyed; }

        // Takes effect at the end of the frame; null is let be.
        public static void Destroy(Object obj) { if (obj != null) Engine.doomed.Add(obj); }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Engine.Copy(original, null, t => { t.position = position; t.rotation = rotation; });
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return Engine.Copy(original, parent, t => { });
        }

        internal Object Clone() { return (Object)MemberwiseClone(); }
    }

    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public Transform transform;
        internal List<Component> components = new List<Component>();
        internal bool inScene;

        // Made by a script, it joins the running scene; made by the host, it waits for Engine.Load.
        public GameObject()
        {
            transform = AddComponent<Transform>();
            if (Engine.running)
                Engine.Join(this);
        }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (inScene)
                Engine.Wake(component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in components)
                if (component is T found)
                    return found;
            return default;
        }

        public static GameObject FindWithTag(string tag) { return Engine.scene.Find(o => o.tag == tag); }
        public static GameObject FindGameObjectWithTag(string tag) { return FindWithTag(tag); }
        public static GameObject[] FindGameObjectsWithTag(string tag) { return Engine.scene.FindAll(o => o.tag == tag).ToArray(); }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        /// <summary>
        /// This tag can only be read, while Unity's Component.tag can also be set.
        /// </summary>
        public string tag { get { return gameObject.tag; } }

        public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;

        public bool isActiveAndEnabled { get { return enabled && gameObject.inScene; } }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;
    }

    public class Transform : Component
    {
        internal Vector3 localPosition;
        internal Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        // Keeps the local position and rotation.
        public Transform parent
        {
            get { return parentTransform; }
            // Unity's parent setter keeps the world position and rotation and changes the local
            // ones. This one keeps the local values, so a reparented transform moves in the world
            // with its new parent.
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        internal Matrix4x4 localToWorldMatrix
        {
            get
            {
                var local = Matrix4x4.TRS(localPosition, localRotation, localScale);
                return parent == null ? local : parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position
        {
            get { return parent == null ? localPosition : parent.localToWorldMatrix.MultiplyPoint3x4(localPosition); }
            set { localPosition = parent == null ? value : parent.worldToLocalMatrix.MultiplyPoint3x4(value); }
        }

        public Quaternion rotation
        {
            get { return parent == null ? localRotation : parent.rotation * localRotation; }
            set { localRotation = parent == null ? value : parent.rotation.inverse * value; }
        }

        public Vector3 localEulerAngles { set { localRotation = Quaternion.Euler(value.x, value.y, value.z); } }
        public Vector3 forward { get { return rotation * Vector3.forward; } }
        public Vector3 up { get { return rotation * Vector3.up; } }

        public void Translate(float x, float y, float z) { position += rotation * new Vector3(x, y, z); }
        public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
        public void LookAt(Transform target) { LookAt(target.position); }

        public void LookAt(Vector3 worldPosition)
        {
            var direction = worldPosition - position;
            if (direction.magnitude > 1e-5f)
                rotation = Quaternion.LookRotation(direction, Vector3.up);
        }
    }

    // Moved by its velocity at each fixed step, with no gravity.
    public class Rigidbody : Component
    {
        public Vector3 velocity;

        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }

    public class Collider : Component { }

    public class SphereCollider : Collider
    {
        public float radius = .5f;
    }

    // A perspective projection over the screen, looking down its z axis.
    public class Camera : Behaviour
    {
        public Color backgroundColor;

        public static Camera main { get { return GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>(); } }

        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }

        // Half the view's height and width one unit in front of the camera, for a 60 degree field of view.
        float halfHeight { get { return MathF.Tan(30 * Mathf.Deg2Rad); } }
        float halfWidth { get { return halfHeight * pixelWidth / pixelHeight; } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.worldToLocalMatrix.MultiplyPoint3x4(position);
            return new Vector3((p.x / (p.z * halfWidth) + 1) * pixelWidth / 2, (p.y / (p.z * halfHeight) + 1) * pixelHeight / 2, p.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            var x = (position.x * 2 / pixelWidth - 1) * position.z * halfWidth;
            var y = (position.y * 2 / pixelHeight - 1) * position.z * halfHeight;
            return transform.localToWorldMatrix.MultiplyPoint3x4(new Vector3(x, y, position.z));
        }
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer { }

    public class Light : Behaviour
    {
        public float range = 10;
        public Color color = Color.white;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;

        /// <summary>
        /// Play and PlayOneShot do nothing in this stub, while Unity plays the sound.
        /// </summary>
        public void Play() { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public class TextMesh : Component
    {
        public string text;
    }

    public class AudioClip : Object { }

    public class Material : Object { }

    public class Texture2D : Object
    {
        /// <summary>
        /// This stub ignores the size, and SetPixel and Apply store nothing, while Unity keeps a
        /// pixel buffer of that size and uploads it on Apply.
        /// </summary>
        public Texture2D(int width, int height) { }

        public void SetPixel(int x, int y, Color color) { }
        public void Apply() { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public Vector2[] uv = new Vector2[0];
        public int[] triangles = new int[0];

        // Joins the instances' vertices, each moved by its transform, and their triangles, renumbered.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            var allVertices = new List<Vector3>();
            var allTriangles = new List<int>();
            foreach (var instance in combine)
            {
                foreach (var index in instance.mesh.triangles)
                    allTriangles.Add(allVertices.Count + index);
                foreach (var vertex in instance.mesh.vertices)
                    allVertices.Add(useMatrices ? instance.transform.MultiplyPoint3x4(vertex) : vertex);
            }
            vertices = allVertices.ToArray();
            triangles = allTriangles.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public Matrix4x4 transform;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }
}
