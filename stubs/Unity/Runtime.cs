// Stand-in for the engine's API: the internal player loop (life cycle, destroys, coroutines, Instantiate copies).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Runtime
    {
        internal static readonly List<Object> Objects = new List<Object>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();
        internal static bool Loading;
        internal static bool CreatingPrefab;
        private static readonly List<Behaviour> Behaviours = new List<Behaviour>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly Dictionary<Type, LifeCycle> Cache = new Dictionary<Type, LifeCycle>();
        private static bool _anyDied;

        private sealed class LifeCycle
        {
            public int Order;
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy;
        }

        private static LifeCycle Info(Type t)
        {
            if (Cache.TryGetValue(t, out LifeCycle lc)) return lc;
            var order = (DefaultExecutionOrder)Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder), true);
            lc = new LifeCycle
            {
                Order = order?.order ?? 0,
                Awake = Find(t, "Awake"), OnEnable = Find(t, "OnEnable"), Start = Find(t, "Start"),
                Update = Find(t, "Update"), LateUpdate = Find(t, "LateUpdate"), OnGUI = Find(t, "OnGUI"),
                OnDisable = Find(t, "OnDisable"), OnDestroy = Find(t, "OnDestroy"),
            };
            Cache[t] = lc;
            return lc;
        }

        private static MethodInfo Find(Type t, string name)
        {
            for (; t != null && t != typeof(Object); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic |
                    BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal static void Register(Object o) => Objects.Add(o);

        internal static void Invoke(Object target, string method) => Call(target, Find(target.GetType(), method));

        private static void Call(Object target, MethodInfo m)
        {
            if (m == null || target.m_Dead) return;
            try
            {
                object r = m.Invoke(target, null);
                // Any message found here that returns an IEnumerator, including Awake, Update or
                // LateUpdate, is started as a coroutine; Unity does this for Start but not for
                // those.
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
            }
            catch (TargetInvocationException ex)
            {
                Debug.LogException(ex.InnerException);
            }
        }

        private static bool CanWake(GameObject go) => !Loading && !go.m_Prefab && !go.m_Dead;

        internal static bool IsFindable(Object o, bool includeInactive)
        {
            if (o.m_Dead) return false;
            GameObject go = o as GameObject ?? (o as Component)?.m_GameObject;
            return go != null && !go.m_Prefab && (includeInactive || go.activeInHierarchy);
        }

        internal static void ComponentAdded(Component c)
        {
            if (c is Behaviour b && CanWake(c.m_GameObject) && c.m_GameObject.activeInHierarchy) Wake(b);
        }

        private static void Wake(Behaviour b)
        {
            LifeCycle lc = Info(b.GetType());
            if (!b.m_Awoken)
            {
                b.m_Awoken = true;
                int i = Behaviours.BinarySearch(b, OrderComparer.Instance);
                Behaviours.Insert(i < 0 ? ~i : i, b);
                Call(b, lc.Awake);
            }
            if (b.m_Enabled && !b.m_OnEnableCalled && !b.m_Dead && b.m_GameObject.activeInHierarchy)
            {
                b.m_OnEnableCalled = true;
                Call(b, lc.OnEnable);
            }
        }

        private static void Disable(Behaviour b)
        {
            if (!b.m_OnEnableCalled) return;
            b.m_OnEnableCalled = false;
            Call(b, Info(b.GetType()).OnDisable);
        }

        private sealed class OrderComparer : IComparer<Behaviour>
        {
            public static readonly OrderComparer Instance = new OrderComparer();

            public int Compare(Behaviour a, Behaviour b)
            {
                int c = Info(a.GetType()).Order.CompareTo(Info(b.GetType()).Order);
                // Behaviours with equal execution order run by m_Id here, a fixed order Unity does
                // not promise.
                return c != 0 ? c : a.m_Id.CompareTo(b.m_Id);
            }
        }

        internal static void EnabledChanged(Behaviour b)
        {
            if (!b.m_Awoken || !CanWake(b.m_GameObject)) return;
            if (b.m_Enabled) Wake(b);
            else Disable(b);
        }

        internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
        {
            if (!CanWake(go)) return;
            if (nowActive) Activate(go.m_Transform);
            else Deactivate(go.m_Transform, true);
        }

        private static void Activate(Transform t)
        {
            GameObject go = t.m_GameObject;
            if (!go.m_ActiveSelf) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (c is Behaviour b && !b.m_Dead && go.activeInHierarchy) Wake(b);
            }
            foreach (Transform child in t.m_Children.ToArray()) Activate(child);
        }

        private static void Deactivate(Transform t, bool root)
        {
            GameObject go = t.m_GameObject;
            if (!root && !go.m_ActiveSelf) return;
            foreach (Component c in go.m_Components.ToArray())
            {
                if (!(c is Behaviour b)) continue;
                Disable(b);
                if (b is MonoBehaviour mb) StopAllCoroutines(mb);
            }
            foreach (Transform child in t.m_Children.ToArray()) Deactivate(child, false);
        }

        internal static void WakeLoaded()
        {
            var list = new List<Behaviour>();
            foreach (Object o in Objects)
            {
                if (o is Behaviour b && !b.m_Awoken && !b.m_Dead && !b.m_GameObject.m_Prefab && b.m_GameObject.activeInHierarchy)
                    list.Add(b);
            }
            list.Sort(OrderComparer.Instance);
            foreach (Behaviour b in list)
            {
                if (!b.m_Dead && b.m_GameObject.activeInHierarchy) Wake(b);
            }
        }

        internal static void RunFrame()
        {
            bool started;
            do
            {
                started = false;
                foreach (Behaviour b in Behaviours.ToArray())
                {
                    if (b.m_Started || !b.m_OnEnableCalled || b.m_Dead) continue;
                    b.m_Started = true;
                    started = true;
                    Call(b, Info(b.GetType()).Start);
                }
            } while (started);
            // Only the eight messages found by Info are ever called, so FixedUpdate and physics
            // messages never run in this loop.
            RunPhase(lc => lc.Update);
            RunCoroutines();
            RunPhase(lc => lc.LateUpdate);
            // OnGUI runs once per frame here, while Unity calls it several times per frame, once
            // for each GUI event such as layout and repaint.
            RunPhase(lc => lc.OnGUI);
            ProcessDestroys();
        }

        private static void RunPhase(Func<LifeCycle, MethodInfo> pick)
        {
            foreach (Behaviour b in Behaviours.ToArray())
            {
                if (b.m_Started && b.m_OnEnableCalled && !b.m_Dead) Call(b, pick(Info(b.GetType())));
            }
        }

        internal static void ProcessDestroys()
        {
            while (PendingDestroy.Count > 0)
            {
                Object[] batch = PendingDestroy.ToArray();
                PendingDestroy.Clear();
                foreach (Object o in batch) DestroyNow(o);
            }
            if (!_anyDied) return;
            _anyDied = false;
            Objects.RemoveAll(o => o.m_Dead);
            Behaviours.RemoveAll(o => o.m_Dead);
        }

        internal static void DestroyNow(Object o)
        {
            if (o.m_Dead) return;
            _anyDied = true;
            if (o is GameObject go)
            {
                var all = new List<GameObject>();
                Collect(go.m_Transform, all);
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        if (c is Behaviour b) Disable(b);
                    }
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components.ToArray())
                    {
                        if (c is Behaviour b && b.m_Awoken && !b.m_Dead) Call(b, Info(b.GetType()).OnDestroy);
                    }
                }
                foreach (GameObject g in all)
                {
                    foreach (Component c in g.m_Components)
                    {
                        if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                        c.m_Dead = true;
                    }
                    g.m_Dead = true;
                }
                go.m_Transform.m_Parent?.m_Children.Remove(go.m_Transform);
            }
            else if (o is Transform)
            {
                // A request to destroy a Transform is dropped without a message, while Unity logs
                // an error for it.
                o.m_PendingDestroy = false;
            }
            else if (o is Component c)
            {
                if (c is Behaviour b)
                {
                    Disable(b);
                    if (b.m_Awoken) Call(b, Info(b.GetType()).OnDestroy);
                    if (b is MonoBehaviour mb) StopAllCoroutines(mb);
                }
                c.m_GameObject.m_Components.Remove(c);
                c.m_Dead = true;
            }
            else
            {
                o.m_Dead = true;
            }
        }

        private static void Collect(Transform t, List<GameObject> all)
        {
            all.Add(t.m_GameObject);
            foreach (Transform child in t.m_Children) Collect(child, all);
        }

        internal static void UnloadScene()
        {
            foreach (Object o in Objects.ToArray())
            {
                if (o is GameObject go && !go.m_Dead && go.m_Transform.m_Parent == null && !go.m_Prefab && !go.m_DontDestroyOnLoad)
                    DestroyNow(go);
            }
            ProcessDestroys();
        }

        internal static void Clear()
        {
            foreach (Object o in Objects) o.m_Dead = true;
            Objects.Clear();
            PendingDestroy.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            Loading = false;
            CreatingPrefab = false;
            _anyDied = false;
        }

        // Coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (!owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { m_Owner = owner, m_Routine = routine };
            Coroutines.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            while (true)
            {
                object current;
                try
                {
                    if (!co.m_Routine.MoveNext())
                    {
                        co.m_Done = true;
                        Coroutine waiter = co.m_Waiter;
                        if (waiter != null && !waiter.m_Done && waiter.m_Waiting == co) Step(waiter);
                        return;
                    }
                    current = co.m_Routine.Current;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.m_Done = true;
                    return;
                }
                if (co.m_Done) return;
                if (current is IEnumerator nested) current = StartCoroutine(co.m_Owner, nested);
                if (current is Coroutine inner)
                {
                    if (inner.m_Done) continue;
                    inner.m_Waiter = co;
                }
                co.m_YieldFrame = Time.frameCount;
                co.m_Waiting = current;
                if (current is WaitForSeconds w) co.m_ResumeTime = Time.time + w.m_Seconds;
                return;
            }
        }

        internal static void StopCoroutine(Coroutine co) => co.m_Done = true;

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in Coroutines)
            {
                if (co.m_Owner == (object)owner) co.m_Done = true;
            }
        }

        private static void RunCoroutines()
        {
            foreach (Coroutine co in Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                if (co.m_Owner.m_Dead) { co.m_Done = true; continue; }
                bool ready = co.m_Waiting switch
                {
                    Coroutine inner => inner.m_Done,
                    WaitForSeconds _ => Time.frameCount > co.m_YieldFrame && Time.time >= co.m_ResumeTime,
                    _ => Time.frameCount > co.m_YieldFrame,
                };
                if (ready) Step(co);
            }
            Coroutines.RemoveAll(c => c.m_Done);
        }

        // Instantiate

        internal static T Instantiate<T>(T original, Transform parent, bool worldStays, bool setPose, Vector3 pos, Quaternion rot)
            where T : Object
        {
            GameObject src = original as GameObject ?? (original as Component)?.m_GameObject;
            // Anything other than a GameObject or component, such as a Material or
            // ScriptableObject, throws here, though Unity can instantiate those too.
            if (src == null) throw new NotSupportedException("Instantiate copies GameObjects and components only");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CloneTree(src, null, map);
            copy.name = src.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, c.GetType(), map);
            }
            Transform st = src.m_Transform, ct = copy.m_Transform;
            if (parent != null)
            {
                ct.m_Parent = parent;
                parent.m_Children.Add(ct);
                if (parent.m_GameObject.m_Prefab) Transform.MarkPrefab(ct);
            }
            if (setPose)
            {
                ct.position = pos;
                ct.rotation = rot;
            }
            else if (parent == null || worldStays)
            {
                if (!(ct is RectTransform rt && rt.CoversScreen)) ct.position = st.position;
                ct.rotation = st.rotation;
            }
            if (CanWake(copy) && copy.activeInHierarchy) Activate(ct);
            return (T)map[original];
        }

        private static GameObject CloneTree(GameObject src, Transform parent, Dictionary<object, object> map)
        {
            var go = src.m_Transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.layer = src.layer;
            go.tag = src.tag;
            map[src] = go;
            Transform st = src.m_Transform, t = go.m_Transform;
            map[st] = t;
            t.m_LocalPosition = st.m_LocalPosition;
            t.m_LocalRotation = st.m_LocalRotation;
            t.m_LocalScale = st.m_LocalScale;
            if (st is RectTransform sr && t is RectTransform r)
            {
                r.m_AnchorMin = sr.m_AnchorMin;
                r.m_AnchorMax = sr.m_AnchorMax;
                r.m_AnchoredPosition = sr.m_AnchoredPosition;
                r.m_SizeDelta = sr.m_SizeDelta;
                r.m_Pivot = sr.m_Pivot;
            }
            if (parent != null)
            {
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            for (int i = 1; i < src.m_Components.Count; i++)
            {
                Component sc = src.m_Components[i];
                var c = (Component)Activator.CreateInstance(sc.GetType(), true);
                c.m_GameObject = go;
                go.m_Components.Add(c);
                if (sc is Behaviour sb) ((Behaviour)c).m_Enabled = sb.m_Enabled;
                map[sc] = c;
            }
            foreach (Transform child in st.m_Children) CloneTree(child.m_GameObject, t, map);
            return go;
        }

        private static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map)
        {
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                // Every instance field is copied, public or private, serialized or not, down to
                // the first engine base class. Unity copies only serialized data, so fields it
                // would leave at their initial values are carried over here.
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(dst, CopyValue(f.GetValue(src), f.GetValue(dst), true, map));
                }
            }
        }

        private static object CopyValue(object v, object existing, bool isField, Dictionary<object, object> map)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out object m) ? m : o;
                case Delegate _: return null;
                case string _: return v;
                // A UnityEvent field becomes a new empty instance, so listeners set in the
                // inspector are lost as well, while Unity copies those persistent listeners.
                case Events.UnityEventBase _: return Activator.CreateInstance(v.GetType(), true);
            }
            Type t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (map.TryGetValue(v, out object done)) return done;
            if (v is Array a)
            {
                var arr = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = arr;
                for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), null, false, map), i);
                return arr;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                map[v] = list;
                foreach (object item in (IList)v) list.Add(CopyValue(item, null, false, map));
                return list;
            }
            bool plainData = t.IsValueType || (t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System"));
            if (!plainData) return isField ? existing : v;
            object copy = RuntimeHelpers.GetUninitializedObject(t);
            if (!t.IsValueType) map[v] = copy;
            for (Type bt = t; bt != null && bt != typeof(object) && bt != typeof(ValueType); bt = bt.BaseType)
            {
                foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(copy, CopyValue(f.GetValue(v), null, false, map));
                }
            }
            return copy;
        }
    }
}
