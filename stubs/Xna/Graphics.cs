// Stand-in for the XNA Framework: a graphics device that draws no 3D; Clear and text go to a
// back-buffer bitmap that the game window shows.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum DeviceType { Hardware }
    public enum SurfaceFormat { Color, Single }
    public enum ResourceUsage { ResolveTarget }
    public enum QueryUsages { PostPixelShaderBlending }
    public enum ResourceType { RenderTarget }
    public enum PrimitiveType { PointList, LineList, TriangleList, TriangleStrip, TriangleFan }
    public enum Blend { Zero, One, SourceColor, SourceAlpha, InverseSourceAlpha }
    public enum BlendFunction { Add }
    public enum VertexElementFormat { Vector2, Vector3, Color }
    public enum VertexElementMethod { Default }
    public enum VertexElementUsage { Position, Normal, Color, TextureCoordinate }

    public class GraphicsAdapter
    {
        public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();

        public bool CheckDeviceFormat(DeviceType deviceType, SurfaceFormat adapterFormat, ResourceUsage usage,
            QueryUsages queryUsages, ResourceType resourceType, SurfaceFormat checkFormat)
        {
            // Every format check passes here, whereas XNA asks the adapter whether the hardware
            // supports that format and usage.
            return true;
        }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; internal set; }
        public int BackBufferHeight { get; internal set; }
    }

    public class DisplayMode
    {
        public SurfaceFormat Format
        {
            // Fixed to Color here, whereas XNA reports the format of the display's current mode.
            get { return SurfaceFormat.Color; }
        }
    }

    public class RenderState
    {
        public BlendFunction BlendFunction { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
        public float PointSize { get; set; }
    }

    public struct Viewport
    {
        public int Width { get; }
        public int Height { get; }

        internal Viewport(int width, int height)
        {
            Width = width;
            Height = height;
        }

        // Window pixel (x down) and depth 0..1 back through projection, view and world.
        public Vector3 Unproject(Vector3 source, Matrix projection, Matrix view, Matrix world)
        {
            Matrix inv = Matrix.Invert(world * view * projection);
            Vector4 clip = new Vector4(source.X / Width * 2 - 1, 1 - source.Y / Height * 2, source.Z, 1);
            Vector4 v = Vector4.Transform(clip, inv);
            return new Vector3(v.X / v.W, v.Y / v.W, v.Z / v.W);
        }
    }

    public class GraphicsDevice : IDisposable
    {
        internal readonly Bitmap m_back_buffer;
        internal readonly System.Drawing.Graphics m_back_graphics;
        private RenderTarget2D m_render_target;

        public PresentationParameters PresentationParameters { get; } = new PresentationParameters();
        public Viewport Viewport { get; private set; }
        public DisplayMode DisplayMode { get; } = new DisplayMode();
        public RenderState RenderState { get; } = new RenderState();
        public VertexDeclaration VertexDeclaration { get; set; }

        internal GraphicsDevice(int width, int height)
        {
            PresentationParameters.BackBufferWidth = width;
            PresentationParameters.BackBufferHeight = height;
            Viewport = new Viewport(width, height);
            m_back_buffer = new Bitmap(width, height);
            m_back_graphics = System.Drawing.Graphics.FromImage(m_back_buffer);
            m_back_graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
        }

        public void SetRenderTarget(int index, RenderTarget2D target)
        {
            m_render_target = target;
        }

        public void ResolveRenderTarget(int index)
        {
        }

        public void Clear(Color color)
        {
            // While a render target is set, Clear does nothing here, where XNA would clear that
            // target instead.
            if (m_render_target == null) m_back_graphics.Clear(ToDrawing(color));
        }

        public void DrawUserPrimitives<T>(PrimitiveType type, T[] vertices, int offset, int count)
        {
        }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType type, T[] vertices, int vertexOffset, int vertexCount,
            int[] indices, int indexOffset, int count)
        {
        }

        public void Dispose()
        {
            m_back_graphics.Dispose();
            m_back_buffer.Dispose();
        }

        internal static System.Drawing.Color ToDrawing(Color c)
        {
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
    }

    public struct VertexElement
    {
        public VertexElement(short stream, short offset, VertexElementFormat format, VertexElementMethod method,
            VertexElementUsage usage, byte usageIndex)
        {
        }
    }

    public class VertexDeclaration
    {
        public VertexDeclaration(GraphicsDevice device, VertexElement[] elements)
        {
        }
    }

    public struct VertexPositionColor
    {
        public Vector3 Position;
        public Color Color;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Color, VertexElementMethod.Default, VertexElementUsage.Color, 0)
        };

        public VertexPositionColor(Vector3 position, Color color)
        {
            Position = position;
            Color = color;
        }
    }

    public struct VertexPositionTexture
    {
        public Vector3 Position;
        public Vector2 TextureCoordinate;

        public static readonly VertexElement[] VertexElements =
        {
            new VertexElement(0, 0, VertexElementFormat.Vector3, VertexElementMethod.Default, VertexElementUsage.Position, 0),
            new VertexElement(0, 12, VertexElementFormat.Vector2, VertexElementMethod.Default, VertexElementUsage.TextureCoordinate, 0)
        };

        public VertexPositionTexture(Vector3 position, Vector2 textureCoordinate)
        {
            Position = position;
            TextureCoordinate = textureCoordinate;
        }
    }

    public class Texture2D
    {
    }

    public class RenderTarget2D
    {
        private readonly Texture2D m_texture = new Texture2D();

        public RenderTarget2D(GraphicsDevice device, int width, int height, int levels, SurfaceFormat format)
        {
        }

        public Texture2D GetTexture()
        {
            // The texture holds no pixels here, and ResolveRenderTarget does nothing, whereas in
            // XNA this texture carries what was drawn into the target up to the last resolve.
            return m_texture;
        }
    }

    public class BasicEffect
    {
        public BasicEffect(GraphicsDevice device, object effectPool)
        {
        }
    }

    // Items by index and by name; a name that is missing gives null.
    public class EffectCollection<T> where T : class
    {
        private readonly List<T> m_items = new List<T>();
        private readonly Dictionary<string, T> m_by_name = new Dictionary<string, T>();

        public int Count
        {
            get { return m_items.Count; }
        }
        public T this[int index]
        {
            get { return m_items[index]; }
        }
        public T this[string name]
        {
            get
            {
                T item;
                return m_by_name.TryGetValue(name, out item) ? item : null;
            }
        }

        internal void Add(string name, T item)
        {
            m_items.Add(item);
            if (name != null) m_by_name[name] = item;
        }
    }

    public class EffectParameter
    {
        public EffectCollection<EffectParameter> Elements { get; } = new EffectCollection<EffectParameter>();

        internal EffectParameter(int elements)
        {
            for (int i = 0; i < elements; i++)
            {
                Elements.Add(null, new EffectParameter(0));
            }
        }

        /// <summary>
        /// Every SetValue drops its value here, whereas XNA stores it in the effect for the passes
        /// that follow.
        /// </summary>
        public void SetValue(Matrix value)
        {
        }
        public void SetValue(Vector3 value)
        {
        }
        public void SetValue(Vector4 value)
        {
        }
        public void SetValue(Vector2[] value)
        {
        }
        public void SetValue(float[] value)
        {
        }
        public void SetValue(Texture2D value)
        {
        }
    }

    public class EffectPass
    {
        public void Begin()
        {
        }
        public void End()
        {
        }
    }

    public class EffectTechnique
    {
        public EffectCollection<EffectPass> Passes { get; } = new EffectCollection<EffectPass>();
    }

    // Parameters and techniques come from the effect's HLSL source: top-level declarations such as
    // "float BlurWeights[13];" and "technique Name { pass Name { ... } }" blocks.
    public class Effect : IDisposable
    {
        public EffectCollection<EffectParameter> Parameters { get; } = new EffectCollection<EffectParameter>();
        public EffectCollection<EffectTechnique> Techniques { get; } = new EffectCollection<EffectTechnique>();
        public EffectTechnique CurrentTechnique { get; set; }

        internal Effect(string path)
        {
            string src = Regex.Replace(File.ReadAllText(path), @"//[^\n]*|/\*.*?\*/", " ", RegexOptions.Singleline);
            int depth = 0, start = 0, body = 0;
            string header = null;
            for (int i = 0; i < src.Length; i++)
            {
                if (src[i] == '{')
                {
                    if (depth++ == 0)
                    {
                        header = src.Substring(start, i - start);
                        body = i + 1;
                    }
                }
                else if (src[i] == '}')
                {
                    if (--depth == 0)
                    {
                        AddTechnique(header, src.Substring(body, i - body));
                        start = i + 1;
                    }
                }
                else if (src[i] == ';' && depth == 0)
                {
                    AddParameter(src.Substring(start, i - start));
                    start = i + 1;
                }
            }
        }

        private void AddParameter(string decl)
        {
            Match m = Regex.Match(decl, @"^\s*(?:(?:uniform|extern|shared|const)\s+)*(\w+)\s+(\w+)\s*(?:\[\s*(\d+)\s*\])?");
            if (!m.Success || decl.Contains("(") || Regex.IsMatch(decl, @"\b(static|struct|typedef)\b")) return;
            Parameters.Add(m.Groups[2].Value, new EffectParameter(m.Groups[3].Success ? int.Parse(m.Groups[3].Value) : 0));
        }

        private void AddTechnique(string header, string body)
        {
            Match m = Regex.Match(header, @"^\s*technique\w*\s+(\w+)");
            if (!m.Success) return;
            EffectTechnique technique = new EffectTechnique();
            foreach (Match pass in Regex.Matches(body, @"\bpass\b\s*(\w*)\s*\{"))
            {
                technique.Passes.Add(pass.Groups[1].Value, new EffectPass());
            }
            Techniques.Add(m.Groups[1].Value, technique);
        }

        public void Begin()
        {
        }
        public void End()
        {
        }
        public void CommitChanges()
        {
        }
        public void Dispose()
        {
        }
    }

    // A System.Drawing font read from an XNA font description (FontName, Size, Style).
    public class SpriteFont : IDisposable
    {
        internal readonly Font m_font;

        public int LineSpacing { get; }

        internal SpriteFont(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement asset = doc.DocumentElement["Asset"];
            FontStyle style = (FontStyle)Enum.Parse(typeof(FontStyle), asset["Style"].InnerText);
            float size = float.Parse(asset["Size"].InnerText, System.Globalization.CultureInfo.InvariantCulture);
            m_font = new Font(asset["FontName"].InnerText, size, style);
            LineSpacing = (int)Math.Ceiling(m_font.GetHeight(96));
        }

        public Vector2 MeasureString(string text)
        {
            using (Bitmap bitmap = new Bitmap(1, 1))
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap))
            {
                SizeF size = g.MeasureString(text, m_font, PointF.Empty, StringFormat.GenericTypographic);
                return new Vector2(size.Width, size.Height);
            }
        }

        public void Dispose()
        {
            m_font.Dispose();
        }
    }

    public class SpriteBatch
    {
        private readonly GraphicsDevice m_device;

        public SpriteBatch(GraphicsDevice device)
        {
            m_device = device;
        }

        public void Begin()
        {
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            using (SolidBrush brush = new SolidBrush(GraphicsDevice.ToDrawing(color)))
            {
                // Text goes straight onto the back buffer here, even while a render target is set
                // or Begin was not called, whereas XNA queues sprites until End, draws into the
                // current target and throws when Begin was not called first.
                m_device.m_back_graphics.DrawString(text, font.m_font, brush, position.X, position.Y, StringFormat.GenericTypographic);
            }
        }

        public void End()
        {
        }
    }
}
