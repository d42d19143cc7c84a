// Stand-in for UnityEngine (core module): Instantiate's copy: a new hierarchy whose serialized fields are copied and remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Stubs
{
    internal static class Cloner
    {
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly HashSet<Type> core = new HashSet<Type>
        {
            typeof(Object), typeof(GameObject), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour),
            typeof(Transform), typeof(RectTransform), typeof(ScriptableObject), typeof(object), typeof(ValueType),
        };
        static readonly Dictionary<Type, FieldInfo[]> plans = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> plain = new Dictionary<Type, bool>();
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var srcGo = original as GameObject ?? (original as Component)?.go;
            if (srcGo == null)
            {
                var copy = (Object)New(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) Engine.AwakeAsset(so);
                return copy;
            }

            var pairs = new List<(Component, Component)>();
            var g = CloneTree(srcGo, map, pairs);
            foreach (var (a, b) in pairs)
            {
                (a as ISerializationCallbackReceiver)?.OnBeforeSerialize();
                CopyFields(a, b, map);
                FillNulls(b);
                (b as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            }
            g.name = srcGo.name + "(Clone)";
            var t = g.tr;
            Vector3 wp = srcGo.tr.position; Quaternion wr = srcGo.tr.rotation;
            if (parent != null) { t.parentTr = parent; parent.children.Add(t); }
            if (pos.HasValue) { t.position = pos.Value; t.rotation = rot.Value; }
            else if (parent == null || worldStays) { t.position = wp; t.rotation = wr; }
            Engine.SetSceneTree(t, parent != null ? parent.go.sceneData : SceneData.ForNewObjects);
            Engine.Refresh(g);
            return original is GameObject ? g : (Object)map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var g = new GameObject(src.name, true, null, src.tr is RectTransform)
            { selfActive = src.selfActive, tagName = src.tagName, layerIndex = src.layerIndex };
            map[src] = g;
            map[src.tr] = g.tr;
            g.tr.localPos = src.tr.localPos; g.tr.localRot = src.tr.localRot; g.tr.localScl = src.tr.localScl;
            if (src.tr is RectTransform sr && g.tr is RectTransform dr) dr.size = sr.size;
            foreach (var c in src.components)
            {
                if (c is Transform || c.destroyed) continue;
                var n = (Component)New(c.GetType());
                n.go = g;
                if (c is Behaviour cb) ((Behaviour)n).enabledFlag = cb.enabledFlag;
                g.components.Add(n);
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var ch in src.tr.children)
            {
                if (ch.go.destroyed) continue;
                var cg = CloneTree(ch.go, map, pairs);
                cg.tr.parentTr = g.tr;
                g.tr.children.Add(cg.tr);
            }
            return g;
        }

        // Unity's serializer never leaves a serialized field of a game type null: a string is "", a list
        // or an array is empty and a [Serializable] class gets an instance, filled the same way.
        internal static void FillNulls(object obj, int depth = 0)
        {
            if (obj.GetType().Assembly == stubs || depth > 7) return;
            foreach (var f in Plan(obj.GetType()))
            {
                var t = f.FieldType;
                bool nested = !t.IsValueType && !typeof(Object).IsAssignableFrom(t) && UserSerializable(t);
                var v = f.GetValue(obj);
                if (v == null)
                {
                    if (t == typeof(string)) v = "";
                    else if (t.IsArray) v = Array.CreateInstance(t.GetElementType(), 0);
                    else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(t);
                    else if (nested) v = New(t);
                    else continue;
                    f.SetValue(obj, v);
                }
                if (nested) FillNulls(v, depth + 1);
            }
        }

        static object New(Type t) =>
            t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

        static FieldInfo[] Plan(Type type)
        {
            if (plans.TryGetValue(type, out var p)) return p;
            var list = new List<FieldInfo>();
            for (var k = type; k != null && !core.Contains(k); k = k.BaseType)
                foreach (var f in k.GetFields(Flags))
                {
                    if (f.IsDefined(typeof(NonSerializedAttribute))) continue;
                    if (k.Assembly == stubs || (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType, true)))
                        list.Add(f);
                }
            return plans[type] = list.ToArray();
        }

        static bool Serializable(Type t, bool allowContainer)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (allowContainer && t.IsArray && t.GetArrayRank() == 1) return Serializable(t.GetElementType(), false);
            if (allowContainer && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], false);
            if (typeof(Delegate).IsAssignableFrom(t) || typeof(YieldInstruction).IsAssignableFrom(t) || t.IsInterface || t.IsArray || t.IsGenericTypeDefinition) return false;
            return t.Assembly == stubs || UserSerializable(t);
        }

        static bool UserSerializable(Type t) => t.IsDefined(typeof(SerializableAttribute), false) && t.Namespace?.StartsWith("System") != true;

        static void CopyFields(object src, object dst, Dictionary<object, object> map)
        {
            foreach (var f in Plan(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map));
        }

        static bool Plain(Type t)
        {
            if (plain.TryGetValue(t, out var r)) return r;
            plain[t] = true;
            r = true;
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (!(f.FieldType.IsPrimitive || f.FieldType.IsEnum || (f.FieldType.IsValueType && Plain(f.FieldType)))) { r = false; break; }
            return plain[t] = r;
        }

        static object Copy(object v, Dictionary<object, object> map)
        {
            if (v == null || v is string) return v;
            if (v is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t.IsValueType)
            {
                if (t.Assembly == stubs || Plain(t)) return v;
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)) f.SetValue(v, Copy(f.GetValue(v), map));
                return v;
            }
            if (map.TryGetValue(v, out var done)) return done;
            // Unity's serializer stores no C# delegates, but here a delegate reached through a
            // copied field is kept, and each part whose target was cloned is rebound to the clone.
            if (v is Delegate d)
            {
                Delegate r = null;
                foreach (var part in d.GetInvocationList())
                    r = Delegate.Combine(r, part.Target is Object to && map.TryGetValue(to, out var nt)
                        ? Delegate.CreateDelegate(t, nt, part.Method) : part);
                return map[v] = r;
            }
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                map[v] = na;
                for (int i = 0; i < a.Length; i++) na.SetValue(Copy(a.GetValue(i), map), i);
                return na;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in (IList)v) nl.Add(Copy(e, map));
                return nl;
            }
            // Unity's serializer stores no dictionaries, sets or queues. Here a dictionary reached
            // through a copied field gets a new one with copied keys and values. Another generic
            // collection is rebuilt through its copy constructor with the same entries, or shared
            // when it has none.
            if (v is IDictionary dict && t.GetConstructor(Type.EmptyTypes) != null)
            {
                var nd = (IDictionary)Activator.CreateInstance(t);
                map[v] = nd;
                foreach (DictionaryEntry e in dict) nd[Copy(e.Key, map)] = Copy(e.Value, map);
                return nd;
            }
            if (t.Namespace == "System.Collections.Generic")
            {
                try { return map[v] = Activator.CreateInstance(t, v); } catch (MissingMethodException) { return v; }
            }
            if (t.Assembly != stubs && !UserSerializable(t)) return v;
            var copy = New(t);
            // Registering the copy before its fields are filled keeps shared instances shared and
            // lets cycles close. Unity's serializer instead writes a [Serializable] class inline
            // per field, so two fields holding one instance get two separate copies there.
            map[v] = copy;
            CopyFields(v, copy, map);
            return copy;
        }
    }
}
