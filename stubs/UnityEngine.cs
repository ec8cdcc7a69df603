/*
 * Stand-in for the Unity engine, with only what the plug-in and the game stand-in use: objects that
 * test false once destroyed, game objects with a transform tree and components, the Awake and Start
 * calls a behaviour gets when its object becomes active, renderers, materials and audio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }

    public enum FindObjectsInactive { Exclude, Include }

    public enum FindObjectsSortMode { None }

    public class Object
    {
        internal bool destroyed;
        public string name;
        public HideFlags hideFlags;

        public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;

        /// <summary>Every live component of T in the scene, in the order they were added.</summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            GameObject.live.Where(g => findObjectsInactive == FindObjectsInactive.Include || g.activeInHierarchy)
                .SelectMany(g => g.components).OfType<T>().ToArray();

        /// <summary>Destroys a game object with its components and children, and takes it off its parent.</summary>
        public static void DestroyImmediate(Object obj)
        {
            // Unity's DestroyImmediate also takes a component and calls OnDestroy; here a
            // component gives an InvalidCastException and no OnDestroy runs.
            var gameObject = (GameObject)obj;
            gameObject.transform.parent = null;
            foreach (var destroyed in gameObject.Tree().ToList())
            {
                GameObject.live.Remove(destroyed);
                destroyed.destroyed = true;
                destroyed.components.ForEach(component => component.destroyed = true);
            }
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> live = new();
        internal readonly List<Component> components = new();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            live.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            Wake();
            return component;
        }

        public void SetActive(bool value)
        {
            activeSelf = value;
            foreach (var gameObject in Tree().ToList()) gameObject.Wake();
        }

        internal IEnumerable<GameObject> Tree() => transform.children.SelectMany(child => child.gameObject.Tree()).Prepend(this);

        /// <summary>Runs Awake, then Start, on each behaviour not woken yet while the object is active.</summary>
        private void Wake()
        {
            foreach (var behaviour in components.OfType<MonoBehaviour>().Where(b => !b.awake).ToList())
            {
                if (!activeInHierarchy) return;
                behaviour.awake = true;
                behaviour.Call("Awake");
                // Unity runs Start later, before the object's first Update, and only for an
                // enabled behaviour; this stub runs it right after Awake.
                behaviour.Call("Start");
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponentInParent<T>(bool includeInactive) where T : Component
        {
            for (var at = transform; at; at = at.parent)
                if ((includeInactive || at.gameObject.activeInHierarchy) && at.gameObject.components.OfType<T>().FirstOrDefault() is { } found)
                    return found;
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive) where T : Component =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component =>
            gameObject.Tree().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal readonly List<Transform> children = new();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        /// <summary>
        /// Unity's Find also takes a slash-separated path; this stub matches only the name of a
        /// direct child.
        /// </summary>
        public Transform Find(string name) => children.FirstOrDefault(child => child.gameObject.name == name);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awake;

        internal void Call(string method) =>
            GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    }

    public class Renderer : Component
    {
        private Material[] materials = { };
        public bool enabled = true;

        /// <summary>Setting it on a destroyed renderer throws, as in the engine.</summary>
        public Material[] sharedMaterials
        {
            // Unity's getter returns a new copy of the array and throws on a destroyed renderer;
            // this stub returns its own array and never throws here.
            get => materials;
            set => materials = destroyed ? throw new InvalidOperationException("The renderer has been destroyed.") : value;
        }
    }

    public class MeshRenderer : Renderer { }

    public class Material : Object
    {
        public Material(string name) => this.name = name;
    }

    public class AudioClip : Object
    {
        public AudioClip(string name) => this.name = name;
    }

    public class AudioSource : Behaviour
    {
        public float pitch = 1;
    }
}
