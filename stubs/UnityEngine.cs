/*
 * Stand-in for Unity's engine: a scene of plain live objects, nothing rendered. The host sets Time and Application.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Il2CppInterop.Runtime.InteropTypes.Arrays;

namespace UnityEngine;

public class Object
{
    private static readonly List<Object> _live = new List<Object>();
    private static int _lastId;
    private readonly int _id = ++_lastId;
    public string name;

    public Object() { _live.Add(this); }
    public int GetInstanceID() { return _id; }
    public static T FindFirstObjectByType<T>() where T : Object { return _live.OfType<T>().FirstOrDefault(); }
    /// <summary>
    /// Inactive GameObjects are returned too, unlike Unity, which leaves them out by default.
    /// </summary>
    public static Il2CppArrayBase<T> FindObjectsOfType<T>() where T : Object { return new Il2CppArrayBase<T>(_live.OfType<T>().ToArray()); }

    /// <summary>
    /// Removal is immediate here; Unity defers destruction to the end of the frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        // What is no longer live is skipped, as a GameObject destroys its components itself.
        if (!_live.Remove(obj)) return;
        if (obj is GameObject go)
            foreach (Component c in go.Components.ToArray()) Destroy(c);
        else if (obj is Component comp)
            comp.gameObject.Components.Remove(comp);
    }
}

public class GameObject : Object
{
    internal readonly List<Component> Components = new List<Component>();
    public readonly Transform transform;
    public bool activeSelf { get; private set; } = true;

    public GameObject() { transform = AddComponent<Transform>(); }
    public T GetComponent<T>() where T : Component { return Components.OfType<T>().FirstOrDefault(); }
    public void SetActive(bool value) { activeSelf = value; }

    public T AddComponent<T>() where T : Component, new()
    {
        T c = new T();
        c.gameObject = this;
        Components.Add(c);
        return c;
    }

    // Only the quad is asked for: a mesh with a collider and a renderer.
    public static GameObject CreatePrimitive(PrimitiveType type)
    {
        GameObject go = new GameObject();
        go.AddComponent<Collider>();
        go.AddComponent<Renderer>();
        return go;
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform { get { return gameObject.transform; } }
}

public class MonoBehaviour : Component { }
public class Collider : Component { }
public class Renderer : Component { public Material material; }

public class Transform : Component
{
    public Transform parent;
    public Vector3 localPosition, localScale;
    public Quaternion localRotation;

    /// <summary>
    /// worldPositionStays is ignored and local values stay unchanged; Unity recomputes them when it
    /// is true.
    /// </summary>
    public void SetParent(Transform p, bool worldPositionStays) { parent = p; }
}

public class Camera : Component
{
    public StereoTargetEyeMask stereoTargetEye;
    public float fieldOfView, aspect;

    public static Il2CppReferenceArray<Camera> allCameras { get { return new Il2CppReferenceArray<Camera>(FindObjectsOfType<Camera>().ToArray()); } }
}

public class Shader : Object
{
    /// <summary>
    /// Searches only live Shader objects the caller created; Unity looks up the game's own shaders.
    /// </summary>
    public static Shader Find(string name) { return FindObjectsOfType<Shader>().FirstOrDefault(s => s.name == name); }
}

public class Material : Object
{
    public Color color;

    public Material(Shader shader) { }
}

public record struct Color(float r, float g, float b, float a);
public record struct Vector3(float x, float y, float z);

public record struct Quaternion(float x, float y, float z, float w)
{
    public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }
}

public static class Mathf
{
    public const float Deg2Rad = MathF.PI / 180f;
    public static float Min(float a, float b) { return Math.Min(a, b); }
    public static float Tan(float f) { return MathF.Tan(f); }
    public static float Clamp01(float value) { return Math.Clamp(value, 0f, 1f); }
}

public static class Time { public static float unscaledDeltaTime; }
public static class Application { public static string dataPath; }
public enum PrimitiveType { Quad = 5 }
public enum StereoTargetEyeMask { None, Left, Right, Both }
