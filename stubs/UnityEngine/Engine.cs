// Stand-in for Unity's camera, screen, textures, shaders, clock and attributes (UnityEngine.Camera,
// Screen, Texture, RenderTexture, Shader, Time, SerializeField): no renderer, one fixed 1280 x 720
// screen. Only the members UIScrollViewSystem and the NGUI stand-ins call; not Unity's code.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        SolidColor,
    }

    public enum FilterMode
    {
        Point,
    }

    // Orthographic, looking along +z from its world position.
    public class Camera : MonoBehaviour
    {
        public float orthographicSize = 5f;
        public float depth;
        public CameraClearFlags clearFlags;
        public Color backgroundColor;
        public float nearClipPlane;
        public float farClipPlane;
        public bool orthographic;
        public RenderTexture targetTexture;

        private float halfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

        public Vector3 WorldToViewportPoint(Vector3 point)
        {
            Vector3 origin = transform.position;
            return new Vector3((point.x - origin.x) / (2 * halfWidth) + 0.5f, (point.y - origin.y) / (2 * orthographicSize) + 0.5f, point.z - origin.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 point)
        {
            Vector3 origin = transform.position;
            return new Vector3((point.x - 0.5f) * 2 * halfWidth + origin.x, (point.y - 0.5f) * 2 * orthographicSize + origin.y, point.z + origin.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 point)
        {
            return ViewportToWorldPoint(new Vector3(point.x / Screen.width, point.y / Screen.height, point.z));
        }

        // No renderer: nothing is drawn.
        public void Render()
        {
        }
    }

    public static class Screen
    {
        public static int width { get { return 1280; } }
        public static int height { get { return 720; } }
    }

    public class Texture
    {
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public bool useMipMap;
        public FilterMode filterMode;

        /// <summary>
        /// Width, height and depth buffer are ignored here, and ReleaseTemporary does nothing,
        /// whereas Unity hands out a texture of the requested size from a pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            return new RenderTexture();
        }

        public static void ReleaseTemporary(RenderTexture texture)
        {
        }
    }

    public class Shader
    {
        public string name;

        /// <summary>
        /// Unity's Shader.Find returns null when no shader has that name; this stub never does, it
        /// always returns a new Shader carrying the name.
        /// </summary>
        public static Shader Find(string name)
        {
            Shader shader = new Shader();
            shader.name = name;
            return shader;
        }
    }

    public static class Time
    {
        private static readonly Stopwatch sClock = Stopwatch.StartNew();

        public static float realtimeSinceStartup { get { return (float)sClock.Elapsed.TotalSeconds; } }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }
}
