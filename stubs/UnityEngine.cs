// Stand-in for the Unity engine's core API (UnityEngine), which these machines lack: only the members
// that the plug-in, the example host and the tests call. Objects form a plain tree; Destroy acts at once.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;
    public virtual string name { get; set; } = "";

    public static implicit operator bool(Object obj) => obj is not null && !obj.destroyed;
    public static bool operator ==(Object a, Object b) => a ? ReferenceEquals(a, b) : !b;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => ReferenceEquals(this, other);
    public override int GetHashCode() => base.GetHashCode();

    public static void Destroy(Object obj)
    {
        if (obj is GameObject gameObject && gameObject) gameObject.DestroyTree();
        else if (obj is Component component && component)
        {
            component.gameObject.components.Remove(component);
            component.Release();
        }
    }

    public static T Instantiate<T>(T original, Transform parent) where T : Component
        => (T)original.gameObject.CloneUnder(parent).components[original.gameObject.components.IndexOf(original)];
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();

    public GameObject(string name, params Type[] types)
    {
        this.name = name;
        Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
        foreach (var type in types.Where(type => type != typeof(RectTransform))) AddComponent(type);
    }

    private GameObject() { }

    public bool activeSelf { get; private set; } = true;
    public Transform transform => (Transform)components[0];
    internal bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);
    public void SetActive(bool value) => activeSelf = value;

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = Attach((Component)Activator.CreateInstance(type));
        (component as MonoBehaviour)?.Send("Awake");
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var found = new List<T>();
        Collect(found, includeInactive);
        return found.ToArray();
    }

    private void Collect<T>(List<T> found, bool includeInactive)
    {
        if (!includeInactive && !activeInHierarchy) return;
        found.AddRange(components.OfType<T>());
        foreach (var child in transform.children) child.gameObject.Collect(found, includeInactive);
    }

    private Component Attach(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        if (component is MonoBehaviour behaviour) MonoBehaviour.live.Add(behaviour);
        return component;
    }

    internal GameObject CloneUnder(Transform parent)
    {
        var copy = new GameObject { name = name, activeSelf = activeSelf };
        foreach (var component in components) copy.Attach(component.Copy());
        copy.transform.SetParent(parent, false);
        foreach (var child in transform.children) child.gameObject.CloneUnder(copy.transform);
        return copy;
    }

    internal void DestroyTree()
    {
        foreach (var child in transform.children.ToArray()) child.gameObject.DestroyTree();
        for (int index = components.Count - 1; index >= 0; index--) components[index].Release();
        transform.SetParent(null, false);
        destroyed = true;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
    public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);
    public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    internal virtual Component Copy() => (Component)MemberwiseClone();
    internal virtual void Release() => destroyed = true;
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal static readonly List<MonoBehaviour> live = new();

    /// <summary>The host's frame: sends Update to every enabled behaviour on an active object.</summary>
    public static void SendUpdate()
    {
        foreach (var behaviour in live.ToArray())
            if (behaviour && behaviour.enabled && behaviour.gameObject.activeInHierarchy) behaviour.Send("Update");
    }

    internal void Send(string message)
        => GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);

    internal override void Release()
    {
        live.Remove(this);
        Send("OnDestroy");
        base.Release();
    }
}

public class Transform : Component, IEnumerable
{
    internal List<Transform> children = new();
    public Transform parent { get; private set; }
    public Quaternion localRotation;

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
    }

    public Transform Find(string childName) => children.Find(child => child.name == childName);
    public bool IsChildOf(Transform ancestor) => this == ancestor || (parent is not null && parent.IsChildOf(ancestor));
    public int GetSiblingIndex() => parent is null ? 0 : parent.children.IndexOf(this);

    public void SetSiblingIndex(int index)
    {
        if (parent is null) return;
        parent.children.Remove(this);
        parent.children.Insert(Math.Min(index, parent.children.Count), this);
    }

    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

    internal override Component Copy()
    {
        var copy = (Transform)base.Copy();
        copy.children = new();
        copy.parent = null;
        return copy;
    }
}

/// <summary>A rectangle placed against its parent's: its edges are offsets from the anchors, its pivot is its centre.</summary>
public sealed class RectTransform : Transform
{
    public enum Axis { Horizontal, Vertical }

    public Vector2 anchorMin = new(0.5f, 0.5f), anchorMax = new(0.5f, 0.5f), offsetMin, offsetMax;

    public Vector2 sizeDelta
    {
        get => offsetMax - offsetMin;
        set => Place(anchoredPosition, value);
    }

    public Vector2 anchoredPosition
    {
        get => new((offsetMin.x + offsetMax.x) / 2, (offsetMin.y + offsetMax.y) / 2);
        set => Place(value, sizeDelta);
    }

    public Rect rect
    {
        get
        {
            var area = parent is RectTransform rectParent ? rectParent.rect : default;
            float width = area.width * (anchorMax.x - anchorMin.x) + sizeDelta.x;
            float height = area.height * (anchorMax.y - anchorMin.y) + sizeDelta.y;
            return new Rect(-width / 2, -height / 2, width, height);
        }
    }

    public void SetSizeWithCurrentAnchors(Axis axis, float size)
    {
        var current = rect;
        var delta = sizeDelta;
        if (axis == Axis.Horizontal) delta.x += size - current.width;
        else delta.y += size - current.height;
        sizeDelta = delta;
    }

    private void Place(Vector2 centre, Vector2 size)
    {
        offsetMin = new(centre.x - size.x / 2, centre.y - size.y / 2);
        offsetMax = offsetMin + size;
    }
}

public record struct Vector2(float x, float y)
{
    public static Vector2 zero => new(0, 0);
    public static Vector2 one => new(1, 1);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
}

public record struct Rect(float x, float y, float width, float height);

public record struct Color(float r, float g, float b, float a = 1);

public record struct Quaternion(float x, float y, float z, float w)
{
    public static Quaternion Euler(float x, float y, float z)
    {
        double Half(float degrees) => degrees * Math.PI / 360;
        double sx = Math.Sin(Half(x)), cx = Math.Cos(Half(x)), sy = Math.Sin(Half(y)), cy = Math.Cos(Half(y));
        double sz = Math.Sin(Half(z)), cz = Math.Cos(Half(z));
        return new((float)(cy * sx * cz + sy * cx * sz), (float)(sy * cx * cz - cy * sx * sz),
            (float)(cy * cx * sz - sy * sx * cz), (float)(cy * cx * cz + sy * sx * sz));
    }
}

public static class Mathf
{
    public static int Max(int a, int b) => Math.Max(a, b);
    public static float Max(float a, float b) => Math.Max(a, b);
}

public static class Time
{
    private static readonly Stopwatch clock = Stopwatch.StartNew();
    public static double unscaledTimeAsDouble => clock.Elapsed.TotalSeconds;
}

public sealed class Sprite : Object { }

public sealed class Material : Object { }

public sealed class Animator : Behaviour { }
