// Stand-in for Unity's object model (UnityEngine.Object, GameObject, Component, Transform,
// MonoBehaviour). Plain C# objects: no scene, no rendering. Awake, OnDestroy and Update are
// found by name, at any visibility, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        private static int s_nextId;
        internal static readonly List<Object> s_alive = new();
        private int m_instanceId = ++s_nextId;
        internal bool m_destroyed;

        public string name { get; set; } = "";

        public Object()
        {
            s_alive.Add(this);
        }

        public int GetInstanceID() => m_instanceId;

        public override string ToString() => name;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_destroyed;

        public override int GetHashCode() => m_instanceId;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.m_destroyed;
            bool bNull = b is null || b.m_destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => o != null;

        /// <summary>
        /// The object is destroyed at once here, and OnDestroy runs during the call; Unity delays
        /// the actual destruction until after the current Update loop.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.m_children.ToList()) Destroy(child.gameObject);
                foreach (Component component in go.m_components.ToList()) Destroy(component);
            }
            else if (obj is Component component)
            {
                if (component is MonoBehaviour behaviour && behaviour.m_awoken)
                    MonoBehaviour.CallMessage(behaviour, "OnDestroy");
                component.gameObject.m_components.Remove(component);
            }
            obj.m_destroyed = true;
            s_alive.Remove(obj);
        }

        /// <summary>
        /// The sort mode is ignored and results come in creation order, whereas Unity sorts by
        /// instance ID when asked to.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            s_alive.OfType<T>().Where(o => o is Component c && !c.gameObject.m_isAsset && c.gameObject.activeInHierarchy).ToArray();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Object Instantiate(Object original) => CloneObject(original, null);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => CloneObject(original, null);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Object Instantiate(Object original, Transform parent) => CloneObject(original, parent);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => CloneObject(original, parent);

        /// <summary>
        /// The world-space flag is ignored, since there are no positions to keep.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => CloneObject(original, parent);

        private static Object CloneObject(Object original, Transform parent)
        {
            switch (original)
            {
                case GameObject go:
                    GameObject clone = CloneGameObject(go, parent);
                    clone.name = go.name + "(Clone)";
                    clone.AwakeAll();
                    return clone;
                case Component component:
                    return ((GameObject)CloneObject(component.gameObject, parent)).m_components[component.gameObject.m_components.IndexOf(component)];
                default:
                    Object copy = (Object)original.MemberwiseClone();
                    copy.m_instanceId = ++s_nextId;
                    copy.name = original.name + "(Clone)";
                    s_alive.Add(copy);
                    return copy;
            }
        }

        private static GameObject CloneGameObject(GameObject original, Transform parent)
        {
            GameObject clone = new(original.name) { m_activeSelf = original.m_activeSelf };
            clone.transform.SetParent(parent);
            foreach (Component component in original.m_components.Skip(1))
            {
                Component copy = (Component)Activator.CreateInstance(component.GetType(), true);
                // Every instance field is copied, private ones included, while Unity copies only
                // serialized fields and leaves the rest at the values a new instance gets.
                foreach (FieldInfo field in AllFields(component.GetType()))
                    field.SetValue(copy, DeepCopy(field.GetValue(component)));
                copy.m_gameObject = clone;
                clone.m_components.Add(copy);
            }
            foreach (Transform child in original.transform.m_children)
                CloneGameObject(child.gameObject, clone.transform);
            return clone;
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (; type != typeof(Component) && type != null; type = type.BaseType)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return field;
        }

        /// <summary>Copies serialized data (plain classes, lists, arrays) as Unity does; engine objects stay shared.</summary>
        private static object DeepCopy(object value)
        {
            if (value == null || value is Object || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum) return value;
            Type type = value.GetType();
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(DeepCopy(array.GetValue(i)), i);
                return copy;
            }
            if (value is IList list && type.IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in list) copy.Add(DeepCopy(item));
                return copy;
            }
            if (!type.IsValueType && !type.IsDefined(typeof(SerializableAttribute), false)) return value;
            object result = type.IsValueType ? value : Activator.CreateInstance(type, true);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                field.SetValue(result, DeepCopy(field.GetValue(value)));
            return result;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new();
        internal bool m_activeSelf = true;
        internal bool m_isAsset;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Transform t = new() { m_gameObject = this };
            m_components.Add(t);
        }

        public Transform transform => (Transform)m_components[0];

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy => m_activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            m_activeSelf = value;
            if (activeInHierarchy) AwakeAll();
        }

        internal void AwakeAll()
        {
            if (!activeInHierarchy || m_isAsset) return;
            foreach (Component component in m_components.ToList())
                if (component is MonoBehaviour behaviour && !behaviour.m_awoken)
                {
                    behaviour.m_awoken = true;
                    MonoBehaviour.CallMessage(behaviour, "Awake");
                }
            foreach (Transform child in transform.m_children.ToList()) child.gameObject.AwakeAll();
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            Component component = (Component)Activator.CreateInstance(componentType, true);
            component.m_gameObject = this;
            m_components.Add(component);
            AwakeAll();
            return component;
        }

        public T GetComponent<T>() => m_components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy && !m_isAsset) return Array.Empty<T>();
            return m_components.OfType<T>()
                .Concat(transform.m_children.Where(c => includeInactive || c.gameObject.m_activeSelf)
                    .SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        /// <summary>
        /// Unity throws MissingReferenceException here rather than NullReferenceException.
        /// </summary>
        public GameObject gameObject => m_destroyed ? throw new NullReferenceException($"The object of type '{GetType().Name}' has been destroyed.") : m_gameObject;

        public Transform transform => gameObject.transform;

        public new string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public override string ToString() => m_gameObject?.name ?? "";
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new();
        private Transform m_parent;

        public Transform parent => m_parent;

        public void SetParent(Transform newParent)
        {
            m_parent?.m_children.Remove(this);
            m_parent = newParent;
            newParent?.m_children.Add(this);
        }
    }

    public class Behaviour : Component
    {
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;

        internal static void CallMessage(MonoBehaviour behaviour, string message)
        {
            for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                MethodInfo method = type.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method == null) continue;
                try
                {
                    method.Invoke(behaviour, null);
                }
                catch (TargetInvocationException e)
                {
                    // Unity logs an exception thrown by a message and goes on.
                    Debug.LogError(e.InnerException);
                }
                return;
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new(this, routine);
            if (coroutine.Step()) EngineLoop.s_coroutines.Add(coroutine);
            return coroutine;
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;

        public WaitForSeconds(float seconds) => m_seconds = seconds;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        private readonly IEnumerator m_routine;
        private float m_resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        /// <summary>Runs the routine to its next yield once its wait is over; false when it has ended.</summary>
        internal bool Step()
        {
            // The routine stops only when its owner is destroyed, while Unity also stops it when
            // the owner's GameObject is deactivated.
            if (m_owner == null) return false;
            if (Time.time < m_resumeAt) return true;
            if (!m_routine.MoveNext()) return false;
            // Only WaitForSeconds delays the routine, and any other yielded value resumes it next
            // frame; Unity waits for a yielded Coroutine to finish first.
            if (m_routine.Current is WaitForSeconds wait) m_resumeAt = Time.time + wait.m_seconds;
            return true;
        }
    }
}
