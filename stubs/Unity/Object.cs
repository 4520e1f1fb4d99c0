// Stand-in for the engine's API: UnityEngine.Object (engine null, Destroy, Instantiate, finding objects).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        private static int _nextId;
        internal readonly int m_Id;
        internal bool m_Dead;
        internal bool m_PendingDestroy;
        private string _name;

        public Object()
        {
            m_Id = ++_nextId;
            Runtime.Register(this);
        }

        public string name
        {
            get => this is Component c && (object)c.m_GameObject != null ? c.m_GameObject._name : _name;
            set { if (this is Component c && (object)c.m_GameObject != null) c.m_GameObject._name = value; else _name = value; }
        }

        public int GetInstanceID() => m_Id;

        private static bool IsNull(Object o) => (object)o == null || o.m_Dead;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !IsNull(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Dead;
        public override int GetHashCode() => m_Id;
        public override string ToString() => m_Dead ? "null" : $"{name} ({GetType().FullName})";

        public static void Destroy(Object obj)
        {
            if (IsNull(obj) || obj.m_PendingDestroy) return;
            obj.m_PendingDestroy = true;
            Runtime.PendingDestroy.Add(obj);
        }

        /// <summary>
        /// Unity applies DontDestroyOnLoad only to root GameObjects and warns for others, while
        /// this stub marks the root of the target's hierarchy instead.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.m_DontDestroyOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object =>
            Runtime.Instantiate(original, null, false, false, default, default);

        public static T Instantiate<T>(T original, Transform parent) where T : Object =>
            Runtime.Instantiate(original, parent, false, false, default, default);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
            Runtime.Instantiate(original, parent, worldPositionStays, false, default, default);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            Runtime.Instantiate(original, null, true, true, position, rotation);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object =>
            Runtime.Instantiate(original, parent, true, true, position, rotation);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        /// <summary>
        /// sortMode is ignored and results follow the order of Runtime.Objects, while Unity sorts
        /// by instance ID when InstanceID is passed.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sortMode)
            where T : Object
        {
            var result = new List<T>();
            foreach (Object o in Runtime.Objects)
            {
                if (o is T t && Runtime.IsFindable(o, inactive == FindObjectsInactive.Include)) result.Add(t);
            }
            return result.ToArray();
        }

        public static T FindFirstObjectByType<T>(FindObjectsInactive inactive = FindObjectsInactive.Exclude) where T : Object
        {
            foreach (Object o in Runtime.Objects)
            {
                if (o is T t && Runtime.IsFindable(o, inactive == FindObjectsInactive.Include)) return t;
            }
            return null;
        }

        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive = FindObjectsInactive.Exclude) where T : Object =>
            FindFirstObjectByType<T>(inactive);
    }
}
