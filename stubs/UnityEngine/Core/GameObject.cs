// Stand-in for UnityEngine (core module): GameObject with components, tags, layers, activation and SendMessage.
using System;
using System.Collections.Generic;
using Stubs;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal Transform tr;
        [NonSerialized] internal bool selfActive = true;
        [NonSerialized] internal string tagName = "Untagged";
        [NonSerialized] internal int layerIndex;
        [NonSerialized] internal SceneData sceneData;

        public GameObject(string name) : this(name, false, null) { }
        public GameObject(string name, params Type[] components) : this(name, false, components) { }
        internal GameObject(string name, bool prefab, Type[] types, bool rect = false)
        {
            this.name = name;
            tr = rect ? new RectTransform() : new Transform();
            tr.go = this;
            components.Add(tr);
            sceneData = prefab ? null : SceneData.ForNewObjects;
            Engine.Register(this);
            if (types != null) foreach (var t in types) AddComponent(t);
        }

        public Transform transform => tr;
        public GameObject gameObject => this;
        /// <summary>
        /// Unity logs an error when a tag is not defined in its tag list. This stub accepts any
        /// string and turns null into "Untagged".
        /// </summary>
        public string tag { get => tagName; set => tagName = value ?? "Untagged"; }
        public bool CompareTag(string tag) => tagName == tag;
        /// <summary>
        /// Unity only allows layers 0 to 31 and logs an error otherwise. This stub stores any int.
        /// </summary>
        public int layer { get => layerIndex; set => layerIndex = value; }
        public bool activeSelf => selfActive;
        public bool activeInHierarchy => selfActive && (tr.parentTr == null || tr.parentTr.go.activeInHierarchy);
        internal bool InScene => sceneData != null && !destroyed;

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            Engine.Refresh(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform)) return tr;
            if (componentType == typeof(RectTransform)) return tr as RectTransform ?? tr.BecomeRect();
            var c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            Cloner.FillNulls(c);
            components.Add(c);
            Engine.OnComponentAdded(c);
            return c;
        }

        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
        public T GetComponentInChildren<T>() => tr.FindInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => tr.FindInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => tr.FindAllInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => tr.FindAllInChildren<T>(includeInactive);

        /// <summary>
        /// Unity's default RequireReceiver option logs an error when no component has the method.
        /// This stub does nothing in that case.
        /// </summary>
        public void SendMessage(string methodName, object value)
        {
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed) Messages.Send(mb, methodName, value);
        }

        public static GameObject Find(string name) => Engine.FindGameObject(name);
        public static GameObject[] FindGameObjectsWithTag(string tag) => Engine.FindWithTag(tag).ToArray();
    }
}
