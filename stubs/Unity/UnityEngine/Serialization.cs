// Stand-in for Unity's serializer as Instantiate and AddComponent use it (Unity engine, not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

        internal static object Create(Type type)
        {
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        static FieldInfo[] Fields(Type type)
        {
            if (fieldCache.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && IsSerializable(f.FieldType))
                        list.Add(f);
            return fieldCache[type] = list.ToArray();
        }

        static bool IsSerializable(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsElement(t.GetElementType());
            if (IsList(t)) return IsElement(t.GetGenericArguments()[0]);
            if (t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (typeof(UnityEventBase).IsAssignableFrom(t)) return true;
            if (t.Namespace != null && t.Namespace.StartsWith("System")) return false;
            return t.IsDefined(typeof(SerializableAttribute), false) || (t.IsValueType && t.Namespace != null && t.Namespace.StartsWith("UnityEngine"));
        }

        static bool IsElement(Type t) => !t.IsArray && !IsList(t) && IsSerializable(t);

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        internal static void ApplyDefaults(object obj, int depth)
        {
            foreach (var f in Fields(obj.GetType()))
            {
                var v = f.GetValue(obj);
                if (v == null) f.SetValue(obj, Default(f.FieldType, depth));
                else if (!f.FieldType.IsValueType && !(v is Object) && !(v is string) && !(v is IList) && depth < MaxDepth) ApplyDefaults(v, depth + 1);
            }
        }

        static object Default(Type t, int depth)
        {
            if (t == typeof(string)) return "";
            if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
            if (IsList(t)) return Activator.CreateInstance(t);
            if (typeof(Object).IsAssignableFrom(t) || depth >= MaxDepth) return null;
            var n = Create(t);
            ApplyDefaults(n, depth + 1);
            return n;
        }

        static object Copy(object v, Type declared, Dictionary<Object, Object> map, int depth)
        {
            if (typeof(Object).IsAssignableFrom(declared))
                return v is Object o && !o.destroyed && map.TryGetValue(o, out var mapped) ? mapped : v;
            if (v == null) return Default(declared, depth);
            // Copies use the value's runtime type, so a derived instance in a base-typed field
            // stays derived. Unity's serializer, without SerializeReference, rebuilds such a value
            // as the declared type.
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (v is Array a)
            {
                var elem = t.GetElementType();
                var r = Array.CreateInstance(elem, a.Length);
                for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), elem, map, depth), i);
                return r;
            }
            if (IsList(t))
            {
                var elem = t.GetGenericArguments()[0];
                var r = (IList)Activator.CreateInstance(t);
                foreach (var x in (IList)v) r.Add(Copy(x, elem, map, depth));
                return r;
            }
            if (depth >= MaxDepth) return t.IsValueType ? v : null;
            var n = t.IsValueType ? v : Create(t);
            CopyFields(v, n, map, depth + 1);
            return n;
        }

        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in Fields(from.GetType()))
                f.SetValue(to, Copy(f.GetValue(from), f.FieldType, map, depth));
        }

        internal static Object Instantiate(Object original, Transform parent)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var source = original is Component c ? c.go : original as GameObject;
            // Unity can also clone other Object types, such as ScriptableObjects, while this stub
            // throws for anything but a GameObject or a Component.
            if (source == null) throw new ArgumentException("Only GameObjects and Components can be instantiated here.");
            var map = new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            var clone = CloneTree(source, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map, 0);
            clone.name = source.name + "(Clone)";
            if (parent is not null)
            {
                clone.transform.parentTransform = parent;
                parent.children.Add(clone.transform);
            }
            else EngineHost.roots.Add(clone);
            foreach (var (_, to) in pairs)
                if (to is MonoBehaviour b) EngineHost.behaviours.Add(b);
            if (EngineHost.loaded && clone.activeInHierarchy) EngineHost.Activate(clone);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(source.name, false) { selfActive = source.selfActive };
            map[source] = g;
            map[source.transform] = g.transform;
            pairs.Add((source.transform, g.transform));
            foreach (var c in source.components)
            {
                if (c is Transform) continue;
                var n = (Component)Create(c.GetType());
                n.go = g;
                g.components.Add(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in source.transform.children)
            {
                var cg = CloneTree(child.go, map, pairs);
                cg.transform.parentTransform = g.transform;
                g.transform.children.Add(cg.transform);
            }
            return g;
        }
    }
}
