// The part of the host that stands for a Unity scene file: objects, their components, and the
// serialized references a scene would hold. References that no job reads for content are blank
// placeholders made here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public static class Kit
{
    static readonly Assembly game = typeof(GameData).Assembly;

    /// Game scripts that the scene's builder placed, so that a reference to one finds the scene's own.
    public static readonly List<Component> SceneScripts = new List<Component>();

    /// An inactive holder for the prefabs of the scene being built.
    public static Transform Prefabs;

    public static GameObject Go(string name, Transform parent = null, bool active = true)
    {
        var g = new GameObject(name);
        g.SetActive(active);
        if (parent != null) g.transform.SetParent(parent, false);
        return g;
    }

    public static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        var c = Go(name, parent, active).AddComponent<T>();
        if (c.GetType().Assembly == game) SceneScripts.Add(c);
        return c;
    }

    /// A child found by name, made when it is not there yet.
    public static GameObject Child(Component parent, string name, params Type[] comps)
    {
        var t = parent.transform.Find(name);
        var g = t != null ? t.gameObject : Go(name, parent.transform);
        foreach (var c in comps) if (g.GetComponent(c) == null) g.AddComponent(c);
        return g;
    }

    public static Text Label(Component parent, string name, string text = "")
    {
        var t = Child(parent, name, typeof(Text)).GetComponent<Text>();
        if (text != "") t.text = text;
        return t;
    }

    static bool HiddenAtStart(string name) =>
        new[] { "panel", "popup", "shop", "wheel", "prefab", "effect", "notice", "dialog", "guide", "tick" }.Any(w => name.ToLowerInvariant().Contains(w));

    static IEnumerable<FieldInfo> Serialized(Type t)
    {
        for (var ty = t; ty != null && ty.Assembly == game; ty = ty.BaseType)
            foreach (var f in ty.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                if (!f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
                    yield return f;
    }

    /// Fills every empty serialized reference of a game script with what the scene would hold:
    /// the scene's own script of that type, or a blank child object carrying the component.
    public static void Fill(Component c, int depth = 0)
    {
        foreach (var f in Serialized(c.GetType()))
        {
            var v = f.GetValue(c);
            var t = f.FieldType;
            if (t.IsArray && typeof(Object).IsAssignableFrom(t.GetElementType()))
            {
                if (v == null || ((Array)v).Length == 0) f.SetValue(c, MakeArray(c, f.Name, t.GetElementType(), 8, depth));
                continue;
            }
            if (v is Object o && o) continue;
            if (v != null && !(v is Object)) continue;
            if (typeof(Object).IsAssignableFrom(t)) f.SetValue(c, Make(c, f.Name, t, depth));
            else if (t.IsClass && t != typeof(string) && !t.IsArray && t.GetConstructor(Type.EmptyTypes) != null && (t.IsSerializable || t.Assembly == game))
                f.SetValue(c, Activator.CreateInstance(t));
        }
    }

    public static Array MakeArray(Component owner, string name, Type element, int length, int depth = 0)
    {
        var a = Array.CreateInstance(element, length);
        for (int i = 0; i < length; i++) a.SetValue(Make(owner, name + i, element, depth), i);
        return a;
    }

    static Object Make(Component owner, string name, Type t, int depth)
    {
        if (t == typeof(Sprite)) return Sprite.Blank(name);
        if (!typeof(Component).IsAssignableFrom(t) && t != typeof(GameObject))
            return (Object)Activator.CreateInstance(t, true);
        bool isGame = t.Assembly == game;
        var placed = SceneScripts.Where(x => x && (t == typeof(GameObject) || t.IsInstanceOfType(x))).ToList();
        var named = placed.FirstOrDefault(x => string.Equals(x.name, name, StringComparison.OrdinalIgnoreCase));
        if (named != null) return t == typeof(GameObject) ? named.gameObject : (Object)named;
        if (isGame && placed.Count == 1) return placed[0];
        bool prefab = name.ToLowerInvariant().Contains("prefab");
        var parent = prefab ? Prefabs : owner.transform;
        var g = Go(name, parent, prefab || !HiddenAtStart(name + (isGame ? t.Name : "")));
        if (t == typeof(GameObject))
        {
            if (name.EndsWith("Btn") || name.EndsWith("btn")) g.AddComponent<Button>();
            return g;
        }
        if (t == typeof(Transform) || t == typeof(RectTransform)) return g.transform;
        var c = g.AddComponent(t);
        if (isGame && depth < 3) Fill(c, depth + 1);
        return c;
    }
}
