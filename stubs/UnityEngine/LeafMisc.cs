// Stand-in for UnityEngine's Debug, Mathf, Color, Rect, Touch, TouchPhase, KeyCode, HideFlags, the serialization attributes, Rigidbody, Joint, Collider, IMGUI (GUI, GUILayout) and Profiler (Unity engine, absent here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.Out.WriteLine(Text(message)); }
        public static void LogWarning(object message) { Console.Out.WriteLine("[warning] " + Text(message)); }
        public static void LogError(object message) { Console.Out.WriteLine("[error] " + Text(message)); }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }
    }

    public static class Mathf
    {
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
        public static int CeilToInt(float f) { return (int)Math.Ceiling(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static int Abs(int value) { return Math.Abs(value); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
    }

    // Unity's values for the keys the game and the host use.
    public enum KeyCode
    {
        Escape = 27, F1 = 282, Mouse0 = 323,
    }

    [Flags]
    public enum HideFlags { HideInHierarchy = 1 }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;

        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Field, Inherited = true)]
    public abstract class PropertyAttribute : Attribute { }

    public class Rigidbody : Component
    {
        /// <summary>
        /// Moves the transform at once, whereas Unity's MovePosition and MoveRotation take effect
        /// at the next physics step.
        /// </summary>
        public void MovePosition(Vector3 position) { transform.position = position; }
        public void MoveRotation(Quaternion rot) { transform.rotation = rot; }
    }

    public class Joint : Component
    {
        public Vector3 connectedAnchor;
    }

    public class Collider : Component { }

    public class GUIStyle { }

    public class GUISkin
    {
        public GUIStyle box = new GUIStyle();
    }

    public static class GUI
    {
        public static GUISkin skin = new GUISkin();
    }

    // Labels drawn by OnGUI are collected in Labels; the engine clears the list at each frame's start.
    public static class GUILayout
    {
        internal static readonly List<string> Labels = new List<string>();

        static GUILayout() { Engine.Resetting += () => Labels.Clear(); }

        /// <summary>
        /// BeginArea and EndArea do nothing here, so labels have no position, while in Unity they
        /// place the following controls inside the area.
        /// </summary>
        public static void BeginArea(Rect screenRect, GUIStyle style) { }
        public static void EndArea() { }
        public static void Label(string text) { Labels.Add(text); }
        /// <summary>
        /// Always false here, so no button ever reports a click, while Unity returns true in the
        /// frame the button is clicked.
        /// </summary>
        public static bool Button(string text) { return false; }
    }

    public static class Profiler
    {
        public static int GetRuntimeMemorySize(Object o) { return 0; }
    }
}
