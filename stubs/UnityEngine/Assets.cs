// Stand-in for UnityEngine's Time, Resources, textures, sprites, Canvas and Camera. Textures keep
// their pixels and sprites their rect and border; nothing is drawn.
namespace UnityEngine
{
    public static class Time
    {
        /// <summary>Seconds since the start, advanced by the host each frame.</summary>
        public static float unscaledTime { get; set; }
        /// <summary>The frame's number, advanced by the host each frame.</summary>
        public static int frameCount { get; set; }
    }

    public static class Resources
    {
        /// <summary>Every live object of type T: inactive ones and assets included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Alive<T>().ToArray();
    }

    public class ScriptableObject : Object { }

    public enum TextureFormat { RGBA32 = 4 }

    public enum SpriteMeshType { FullRect, Tight }

    public sealed class Texture2D : Object
    {
        private Color32[] _pixels;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            _pixels = new Color32[width * height];
        }

        public void SetPixels32(Color32[] colors) => _pixels = (Color32[])colors.Clone();

        /// <summary>Sends the pixels to the GPU in Unity; there is none here.</summary>
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
                                    SpriteMeshType meshType, Vector4 border) =>
            new Sprite { texture = texture, rect = rect, border = border };
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : MonoBehaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
    }

    public sealed class Camera : MonoBehaviour { }
}
