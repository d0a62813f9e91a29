// Stand-in for the Unity engine (UnityEngine): components and assets that draw nothing here. Animator
// keeps its parameters and state, ParticleSystem whether it plays, Material its texture and colours.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>The last state given to Play or the last trigger set (a trigger goes to that state).</summary>
        public string CurrentState { get; private set; } = "";

        public void SetBool(string name, bool value) => parameters[name] = value;

        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && v is bool b && b;

        public void SetFloat(string name, float value) => parameters[name] = value;

        public void SetInteger(string name, int value) => parameters[name] = value;

        public void SetTrigger(string name) => CurrentState = name;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => CurrentState = stateName;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                foreach (var go in Engine.objects)
                {
                    var camera = go.tag == "MainCamera" && go.Live ? go.GetComponent<Camera>() : null;
                    if (!(camera is null) && camera.enabled)
                        return camera;
                }
                return null;
            }
        }
    }

    public enum LightShadows
    {
        None = 0,
        Soft = 2
    }

    public class Light : Behaviour
    {
        public LightShadows shadows { get; set; }
    }

    public class SkinnedMeshRenderer : Component
    {
        public Material material { get; set; }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();

        public Texture mainTexture { get; set; }

        public Color color { get; set; } = Color.white;

        /// <summary>
        /// Colours are kept apart from color, so SetColor("_Color", c) leaves color unchanged here;
        /// in Unity that property is the same one color reads.
        /// </summary>
        public void SetColor(string name, Color value) => colors[name] = value;
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        /// <summary>Blank art: nothing is drawn, so no pixels are kept.</summary>
        public Texture2D(int width, int height)
        {
        }
    }

    public class Sprite : Object
    {
        /// <summary>The sprite's pixel rectangle (Image.SetNativeSize reads its size); set by the host.</summary>
        public Rect rect { get; set; }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) => this.text = text;

        public string text { get; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }

        /// <summary>
        /// Nothing is drawn in this stub; Unity draws the shape in the Scene view.
        /// </summary>
        public static void DrawSphere(Vector3 center, float radius)
        {
        }

        public static void DrawLine(Vector3 from, Vector3 to)
        {
        }
    }

    [System.Serializable]
    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }

    [System.Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1
    }

    [System.AttributeUsage(System.AttributeTargets.Field)]
    public sealed class SerializeField : System.Attribute
    {
    }

    public sealed class HeaderAttribute : System.Attribute
    {
        /// <summary>
        /// The text is dropped here; Unity keeps it in the attribute's readonly header field.
        /// </summary>
        public HeaderAttribute(string header)
        {
        }
    }

    public sealed class SpaceAttribute : System.Attribute
    {
        public SpaceAttribute(float height)
        {
        }
    }

    public sealed class RangeAttribute : System.Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public sealed class CreateAssetMenuAttribute : System.Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
        public int order { get; set; }
    }
}
