// Stand-in for the Unity engine (UnityEngine): GameObject. Each one has a RectTransform as its
// transform; activity changes run the lifecycle through Engine.Refresh.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal readonly RectTransform rectTransform;
        internal bool active = true;
        internal bool prefab;
        internal bool building;

        /// <summary>Active and in the scene at once, like Unity; listed types are added in order.</summary>
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            rectTransform = new RectTransform { go = this };
            this.components.Add(rectTransform);
            Engine.objects.Add(this);
            foreach (var type in components)
                AddComponent(type);
        }

        public Transform transform => rectTransform;

        public GameObject gameObject => this;

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool activeSelf => active;

        public bool activeInHierarchy => active && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>Not a prefab, not a copy still being built and not destroyed.</summary>
        internal bool InScene
        {
            get
            {
                var root = transform;
                while (!(root.parent is null))
                    root = root.parent;
                return !root.gameObject.prefab && !root.gameObject.building && !destroyed;
            }
        }

        /// <summary>Gets the lifecycle: active in the hierarchy of the scene.</summary>
        internal bool Live => activeInHierarchy && InScene;

        public void SetActive(bool value)
        {
            if (active == value)
                return;
            active = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>On an object that is live, Awake and OnEnable run before this returns.</summary>
        public Component AddComponent(Type componentType)
        {
            // Like Unity, an object holds one Rigidbody: a second one is not added.
            if (componentType == typeof(Rigidbody) && GetComponent<Rigidbody>() != null)
                return null;
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.go = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                Engine.behaviours.Add(behaviour);
                Engine.Refresh(behaviour);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in components)
                if (component is T found)
                    return found;
            return default;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (var component in components)
                if (component is T found)
                    list.Add(found);
            return list.ToArray();
        }

        /// <summary>Depth first, this object first; inactive objects only with includeInactive.</summary>
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var all = GetComponentsInChildren<T>(includeInactive);
            return all.Length > 0 ? all[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy)
                return;
            foreach (var component in components)
                if (component is T found)
                    list.Add(found);
            foreach (var child in transform.children)
                child.gameObject.Collect(list, includeInactive);
        }
    }
}
