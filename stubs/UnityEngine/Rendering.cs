// Stand-in for Unity's audio, camera, rendering, Sprite and Canvas types (UnityEngine): each keeps only what is read back.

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

        public bool isPlaying { get; private set; }

        public void Play()
        {
            isPlaying = clip != null;
        }

        public void Stop() => isPlaying = false;

        /// <summary>
        /// Plays nothing in this stub, whereas Unity plays the clip once.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot)
        {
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

        /// <summary>
        /// Copies nothing in this stub, whereas Unity reads the active render target into the
        /// texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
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
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;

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
                // Unity returns null when no enabled camera is tagged MainCamera. Falling back to
                // the first camera found happens only in this stub.
                return cameras.Length > 0 ? cameras[0] : null;
            }
        }

        public void Render()
        {
        }
    }

    public class Material : Object
    {
    }

    public class Renderer : Component
    {
        public Material material;
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public class ParticleSystem : Component
    {
        public void Play()
        {
        }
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
