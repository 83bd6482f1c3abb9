// Stand-in for Unity's audio, camera, rendering, Sprite and Canvas types (UnityEngine): each records what it was told so it can be read back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public AudioClip()
        {
        }

        public AudioClip(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public List<AudioClip> Played = new List<AudioClip>();

        public bool isPlaying { get; private set; }
        public AudioClip LastOneShot { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
            Played.Add(clip);
        }

        public void Stop() => isPlaying = false;

        public void PlayOneShot(AudioClip oneShot)
        {
            LastOneShot = oneShot;
            Played.Add(oneShot);
        }
    }

    public static class AudioListener
    {
        static AudioListener()
        {
            Engine.OnReset(() => pause = false);
        }

        public static bool pause { get; set; }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture ReadFrom { get; private set; }
        public bool Applied { get; private set; }

        public void ReadPixels(Rect source, int destX, int destY) => ReadFrom = RenderTexture.active;
        public void Apply() => Applied = true;
    }

    public class RenderTexture : Texture
    {
        static RenderTexture()
        {
            Engine.OnReset(() => active = null);
        }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
        public int RenderCount { get; internal set; }
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public int RenderCount { get; private set; }

        // The first live camera on an object tagged "MainCamera", else the first live camera.
        public static Camera main
        {
            get
            {
                Camera[] cameras = FindObjectsOfType<Camera>();
                foreach (Camera camera in cameras)
                {
                    if (camera.enabled && camera.gameObject.tag == "MainCamera")
                    {
                        return camera;
                    }
                }
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        public void Render()
        {
            RenderCount++;
            if (targetTexture != null)
            {
                targetTexture.RenderCount++;
            }
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;
    }

    public class Renderer : Component
    {
        public Material material;
        public bool enabled = true;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
        public Sprite sprite;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public int PlayCount { get; private set; }

        public void Play()
        {
            isPlaying = true;
            PlayCount++;
        }

        public void Stop() => isPlaying = false;
    }

    public class Sprite : Object
    {
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
        public int sortingOrder;
    }
}
