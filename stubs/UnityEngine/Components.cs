// Stand-in for the engine's built-in components and attributes. Nothing renders: cameras, lights,
// canvases, renderers and the animator only hold their values.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The first active camera tagged "MainCamera".
        public static Camera main { get { return Engine.Find<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.gameObject.tag == "MainCamera"); } }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
    }

    public class Light : Behaviour
    {
    }

    public class Animator : Behaviour
    {
        public string state { get; private set; }

        public void Play(string stateName) { state = stateName; }
    }

    public class Material
    {
        public Color color { get; set; } = Color.white;
    }

    public class Renderer : Component
    {
        public Material material { get; set; } = new Material();
    }

    public class SpriteRenderer : Renderer
    {
        public Color color { get; set; } = Color.white;
    }

    public class Collision
    {
        public Collision(GameObject other) { gameObject = other; }

        public GameObject gameObject { get; private set; }
    }

    public class TextGenerator
    {
        /// <summary>
        /// Only newline-separated lines are counted, so "a\nb" gives 2 and wrapping is ignored;
        /// Unity's TextGenerator counts lines after laying out and wrapping the text.
        /// </summary>
        public TextGenerator(string text) { lineCount = string.IsNullOrEmpty(text) ? 0 : text.Split('\n').Length; }

        public int lineCount { get; private set; }
    }

    public class Texture2D : Object
    {
    }

    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type type;

        public RequireComponent(Type requiredComponent) { type = requiredComponent; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
