// Stand-in for the Unity engine: renderers, particles, materials and textures keep their settings
// and state; nothing is drawn.
namespace UnityEngine
{
    /// <summary>
    /// Renderers, particle systems, materials and textures only store the settings written to them
    /// and draw nothing. Renderer.material returns the stored material itself, while Unity hands
    /// out a per-renderer copy of a shared material.
    /// </summary>
    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
    }

    public enum LineAlignment
    {
        View,
        TransformZ
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_positions = new Vector3[0];

        public bool useWorldSpace { get; set; }
        public float startWidth { get; set; }
        public float endWidth { get; set; }
        public int numCapVertices { get; set; }
        public int numCornerVertices { get; set; }
        public LineAlignment alignment { get; set; }
        public Gradient colorGradient { get; set; }

        public int positionCount
        {
            get => m_positions.Length;
            set => System.Array.Resize(ref m_positions, value);
        }

        public void SetPosition(int index, Vector3 position)
        {
            m_positions[index] = position;
        }

        public Vector3 GetPosition(int index)
        {
            return m_positions[index];
        }
    }

    public enum ParticleSystemSimulationSpace
    {
        Local,
        World
    }

    public enum ParticleSystemShapeType
    {
        Sphere = 0,
        Cone = 4,
        Box = 5
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear,
        StopEmitting
    }

    public enum ParticleSystemRenderMode
    {
        Billboard
    }

    public class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
    }

    public class ParticleSystem : Component
    {
        private float m_duration = 5f;
        private bool m_loop = true;
        private MinMaxCurve m_startLifetime = 5f;
        private MinMaxCurve m_startSpeed = 5f;
        private MinMaxCurve m_startSize = 1f;
        private MinMaxCurve m_gravityModifier;
        private ParticleSystemSimulationSpace m_simulationSpace;
        private int m_maxParticles = 1000;
        private bool m_playOnAwake = true;
        private bool m_emissionEnabled = true;
        private MinMaxCurve m_rateOverTime = 10f;
        private bool m_shapeEnabled = true;
        private ParticleSystemShapeType m_shapeType = ParticleSystemShapeType.Cone;
        private Vector3 m_shapeScale = new Vector3(1f, 1f, 1f);
        private float m_shapeAngle = 25f;
        private float m_shapeRadius = 1f;
        private bool m_colorEnabled;
        private MinMaxGradient m_color;

        public bool isPlaying { get; private set; }

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);

        private void Awake()
        {
            isPlaying = m_playOnAwake;
        }

        /// <summary>
        /// Play only sets isPlaying and emits no particles. isPlaying stays true until Stop even
        /// when loop is false, while a finished Unity system stops on its own.
        /// </summary>
        public void Play()
        {
            isPlaying = true;
        }

        /// <summary>
        /// Both arguments are ignored, and child systems are not stopped.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            isPlaying = false;
        }

        public struct MinMaxCurve
        {
            public float constantMin;
            public float constantMax;

            public MinMaxCurve(float min, float max)
            {
                constantMin = min;
                constantMax = max;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant, constant);
        }

        public struct MinMaxGradient
        {
            public Gradient gradient;

            public MinMaxGradient(Gradient gradient)
            {
                this.gradient = gradient;
            }
        }

        public struct MainModule
        {
            private readonly ParticleSystem m_system;

            internal MainModule(ParticleSystem system)
            {
                m_system = system;
            }

            public float duration
            {
                get => m_system.m_duration;
                set
                {
                    // As in the engine: a playing system keeps its duration and logs an error.
                    if (m_system.isPlaying) System.Console.WriteLine("[Error] ParticleSystem: the duration cannot be set while the system plays");
                    else m_system.m_duration = value;
                }
            }
            public bool loop { get => m_system.m_loop; set => m_system.m_loop = value; }
            public MinMaxCurve startLifetime { get => m_system.m_startLifetime; set => m_system.m_startLifetime = value; }
            public MinMaxCurve startSpeed { get => m_system.m_startSpeed; set => m_system.m_startSpeed = value; }
            public MinMaxCurve startSize { get => m_system.m_startSize; set => m_system.m_startSize = value; }
            public MinMaxCurve gravityModifier { get => m_system.m_gravityModifier; set => m_system.m_gravityModifier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => m_system.m_simulationSpace; set => m_system.m_simulationSpace = value; }
            public int maxParticles { get => m_system.m_maxParticles; set => m_system.m_maxParticles = value; }
            public bool playOnAwake { get => m_system.m_playOnAwake; set => m_system.m_playOnAwake = value; }
        }

        public struct EmissionModule
        {
            private readonly ParticleSystem m_system;

            internal EmissionModule(ParticleSystem system)
            {
                m_system = system;
            }

            public bool enabled { get => m_system.m_emissionEnabled; set => m_system.m_emissionEnabled = value; }
            public MinMaxCurve rateOverTime { get => m_system.m_rateOverTime; set => m_system.m_rateOverTime = value; }
        }

        public struct ShapeModule
        {
            private readonly ParticleSystem m_system;

            internal ShapeModule(ParticleSystem system)
            {
                m_system = system;
            }

            public bool enabled { get => m_system.m_shapeEnabled; set => m_system.m_shapeEnabled = value; }
            public ParticleSystemShapeType shapeType { get => m_system.m_shapeType; set => m_system.m_shapeType = value; }
            public Vector3 scale { get => m_system.m_shapeScale; set => m_system.m_shapeScale = value; }
            public float angle { get => m_system.m_shapeAngle; set => m_system.m_shapeAngle = value; }
            public float radius { get => m_system.m_shapeRadius; set => m_system.m_shapeRadius = value; }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem m_system;

            internal ColorOverLifetimeModule(ParticleSystem system)
            {
                m_system = system;
            }

            public bool enabled { get => m_system.m_colorEnabled; set => m_system.m_colorEnabled = value; }
            public MinMaxGradient color { get => m_system.m_color; set => m_system.m_color = value; }
        }
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color color, float time)
        {
            this.color = color;
            this.time = time;
        }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    public class Gradient
    {
        private GradientColorKey[] m_colorKeys = new GradientColorKey[0];
        private GradientAlphaKey[] m_alphaKeys = new GradientAlphaKey[0];

        /// <summary>
        /// The caller's arrays are kept as given, so later changes to them show through, while
        /// Unity copies the keys.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_colorKeys = colorKeys;
            m_alphaKeys = alphaKeys;
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name yields a new Shader, even one that names no shader, whereas Unity returns null.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
    }

    public enum TextureFormat
    {
        RGBA32 = 4
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly Color[] m_pixels;

        /// <summary>
        /// textureFormat and mipChain are ignored, and every texture stores one Color per pixel.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            m_pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            m_pixels[y * width + x] = color;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = colors[i];
        }

        /// <summary>
        /// Apply does nothing, since there is no GPU copy to upload to.
        /// </summary>
        public void Apply()
        {
        }
    }

    public class Font : Object
    {
    }

    public class Sprite : Object
    {
    }
}
