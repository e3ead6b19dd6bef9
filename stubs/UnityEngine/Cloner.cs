// Stand-in for Unity's Instantiate: a deep copy of a hierarchy. Serialized fields are copied
// (public or [SerializeField], not [NonSerialized]); references to objects inside the copied
// hierarchy point at their copies; serializable plain classes, arrays and lists are copied by value.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly stubs = typeof(Cloner).Assembly;

        internal static Object Clone(Object original, Transform parent, (Vector3 pos, Quaternion rot)? at)
        {
            if (original is null || original.destroyed) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
            if (srcGo == null)
            {
                // CloneValue returns any Object unchanged, so an asset such as a material or clip
                // comes back as the same instance with (Clone) added to its name, where Unity
                // makes a new copy.
                var copy = (Object)CloneValue(original, null);
                copy.objName = original.objName + "(Clone)";
                return copy;
            }
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var newRoot = Build(srcGo, map);
            newRoot.objName = srcGo.name + "(Clone)";
            foreach (var pair in map.ToList())
                if (pair.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)pair.Value, map);
            var t = newRoot.transform;
            var src = srcGo.transform;
            t.localPos = src.localPos; t.localRot = src.localRot; t.localScl = src.localScl;
            if (parent != null)
            {
                t.parentT = parent;
                parent.children.Add(t);
            }
            if (at.HasValue) { t.position = at.Value.pos; t.rotation = at.Value.rot; }
            if (newRoot.activeInHierarchy) Engine.Activate(newRoot);
            return original is GameObject ? newRoot : map[original];
        }

        static GameObject Build(GameObject src, Dictionary<Object, Object> map)
        {
            var g = new GameObject(src.name);
            g.activeSelfFlag = src.activeSelfFlag;
            g.tag = src.tag; g.layer = src.layer;
            map[src] = g;
            map[src.transform] = g.transform;
            if (src.transform is RectTransform sr && g.transform is RectTransform gr)
            { gr.sizeDelta = sr.sizeDelta; gr.anchorMin = sr.anchorMin; gr.anchorMax = sr.anchorMax; gr.pivot = sr.pivot; }
            foreach (var c in src.components.Skip(1).Where(c => !c.destroyed))
            {
                var nc = (Component)Activator.CreateInstance(c.GetType(), true);
                nc.go = g;
                g.components.Add(nc);
                map[c] = nc;
                if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabledFlag;
            }
            foreach (var child in src.transform.children.Where(c => !c.destroyed))
            {
                var nc = Build(child.go, map);
                nc.transform.parentT = g.transform;
                g.transform.children.Add(nc.transform);
                nc.transform.localPos = child.localPos; nc.transform.localRot = child.localRot; nc.transform.localScl = child.localScl;
            }
            return g;
        }

        static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var fs)) return fs;
            var list = new List<FieldInfo>();
            for (var ty = t; ty != null && ty != typeof(Object); ty = ty.BaseType)
                foreach (var f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    // Every instance field declared in a stub class is copied, private ones
                    // included (an AudioSource's play end time), where Unity copies only the
                    // fields it serializes.
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField)) || ty.Assembly == stubs;
                    if (!serialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    list.Add(f);
                }
            return fieldCache[t] = list.ToArray();
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            foreach (var f in Fields(src.GetType()))
            {
                var v = CloneValue(f.GetValue(src), map);
                if (v != Skip) f.SetValue(dst, v);
            }
        }

        static readonly object Skip = new object();

        static object CloneValue(object v, Dictionary<Object, Object> map)
        {
            switch (v)
            {
                case null: return null;
                case string _: return v;
                case Object o: return map != null && map.TryGetValue(o, out var m) ? m : o;
                case Array a:
                    var na = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) { var ce = CloneValue(a.GetValue(i), map); if (ce != Skip) na.SetValue(ce, i); }
                    return na;
            }
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum) return v;
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in (IList)v) { var ce = CloneValue(e, map); nl.Add(ce == Skip ? null : ce); }
                return nl;
            }
            // A struct is returned as is, so lists or arrays inside it stay shared and its
            // references into the hierarchy keep pointing at the originals, whereas Unity copies
            // serialized structs field by field.
            if (t.IsValueType) return v;
            if (t.IsSerializable || t.Assembly == stubs)
            {
                if (v is IDictionary) return Skip;
                var copy = RuntimeHelpers.GetUninitializedObject(t);
                if (v is Object) { copy = Activator.CreateInstance(t, true); }
                CopyFields(v, copy, map);
                return copy;
            }
            return Skip;
        }
    }
}
