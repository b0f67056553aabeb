// Plain stand-in for the MonoGame engine (assembly MonoGame.Framework), holding only the members
// that the game calls. It draws nothing. The game window is a Windows Forms Form; the loop runs
// Initialize (which calls LoadContent), then Update and Draw 60 times a second until Exit or the
// form closes. Keyboard state comes from the form's key events, the display mode is the primary
// screen's size, and content is read from source files under the content root instead of .xnb.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public struct Point
    {
        public int X, Y;

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Vector2
    {
        public float X, Y;

        public static Vector2 Zero => new Vector2(0, 0);

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static float Distance(Vector2 a, Vector2 b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }
    }

    public struct Rectangle
    {
        public int X, Y, Width, Height;

        public int Left => X;
        public int Top => Y;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public struct Color
    {
        public byte R, G, B, A;

        public static Color White => new Color(255, 255, 255);
        public static Color Black => new Color(0, 0, 0);

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        /// <summary>
        /// Values outside 0 to 255 wrap through the byte cast, where MonoGame's Color clamps them;
        /// 200 * 1.5f gives 44 here instead of 255.
        /// </summary>
        private Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public static Color operator *(Color c, float scale)
        {
            return new Color((int)(c.R * scale), (int)(c.G * scale), (int)(c.B * scale), (int)(c.A * scale));
        }
    }

    public class GameTime
    {
        public TimeSpan ElapsedGameTime { get; }
        /// <summary>
        /// This is never set, so it stays false, whereas MonoGame sets it when fixed-step updates
        /// fall behind.
        /// </summary>
        public bool IsRunningSlowly { get; }

        public GameTime(TimeSpan elapsedGameTime)
        {
            ElapsedGameTime = elapsedGameTime;
        }
    }

    public class GameWindow
    {
        private bool _allowUserResizing;
        private bool _isBorderless;

        internal Form Form { get; } = new Form { Text = "Melkhior's Mansion", StartPosition = FormStartPosition.Manual };

        public event EventHandler<EventArgs> ClientSizeChanged;

        internal GameWindow()
        {
            Form.ClientSizeChanged += (s, e) => ClientSizeChanged?.Invoke(this, e);
            Form.KeyDown += (s, e) => Input.Keyboard.KeyDown((Input.Keys)e.KeyCode);
            Form.KeyUp += (s, e) => Input.Keyboard.KeyUp((Input.Keys)e.KeyCode);
        }

        public IntPtr Handle => Form.Handle;

        public bool AllowUserResizing
        {
            get => _allowUserResizing;
            set { _allowUserResizing = value; SetBorderStyle(); }
        }

        public bool IsBorderless
        {
            get => _isBorderless;
            set { _isBorderless = value; SetBorderStyle(); }
        }

        public Point Position
        {
            get => new Point(Form.Left, Form.Top);
            set => Form.Location = new System.Drawing.Point(value.X, value.Y);
        }

        public Rectangle ClientBounds
        {
            get
            {
                var r = Form.RectangleToScreen(Form.ClientRectangle);
                return new Rectangle(r.X, r.Y, r.Width, r.Height);
            }
        }

        private void SetBorderStyle()
        {
            Form.FormBorderStyle = _isBorderless ? FormBorderStyle.None : _allowUserResizing ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
        }
    }

    public class Game : IDisposable
    {
        private readonly Stopwatch _clock = new Stopwatch();
        private TimeSpan _nextFrame;
        private bool _closed;

        public GameWindow Window { get; } = new GameWindow();
        public GraphicsDevice GraphicsDevice { get; } = new GraphicsDevice();
        public IServiceProvider Services { get; } = new ServiceContainer();
        public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);

        /// <summary>
        /// Runs a frame of Update and Draw every TargetElapsedTime until the window closes; time
        /// lost beyond one frame is dropped, not caught up.
        /// </summary>
        public void Run()
        {
            Initialize();
            Window.Form.FormClosed += (s, e) => _closed = true;
            Window.Form.Show();
            _clock.Start();
            while (!_closed)
            {
                Application.DoEvents();
                if (_clock.Elapsed < _nextFrame)
                {
                    Thread.Sleep(1);
                    continue;
                }
                _nextFrame += TargetElapsedTime;
                if (_nextFrame < _clock.Elapsed)
                {
                    ResetElapsedTime();
                }
                var gameTime = new GameTime(TargetElapsedTime);
                Update(gameTime);
                if (!_closed)
                {
                    Draw(gameTime);
                }
            }
        }

        public void Exit()
        {
            Window.Form.Close();
        }

        public void ResetElapsedTime()
        {
            _nextFrame = _clock.Elapsed;
        }

        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            UnloadContent();
            Window.Form.Dispose();
        }
    }

    public class GraphicsDeviceManager
    {
        private readonly Game _game;

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }

        public GraphicsDeviceManager(Game game)
        {
            _game = game;
        }

        /// <summary>
        /// Full screen here only removes the border and moves the form to the primary screen's
        /// top-left corner at the back-buffer size. Setting IsFullScreen back to false does not
        /// restore the border, as MonoGame does when it leaves full screen.
        /// </summary>
        public void ApplyChanges()
        {
            var form = _game.Window.Form;
            form.ClientSize = new System.Drawing.Size(PreferredBackBufferWidth, PreferredBackBufferHeight);
            if (IsFullScreen)
            {
                form.FormBorderStyle = FormBorderStyle.None;
                form.Location = Screen.PrimaryScreen.Bounds.Location;
            }
        }
    }
}

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Values are the Windows virtual key codes, as the form's key events give them.
    /// </summary>
    public enum Keys
    {
        Back = 8,
        Enter = 13,
        Escape = 27,
        Space = 32,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
        D0 = 48,
        D9 = 57,
        A = 65,
        Z = 90
    }

    public struct KeyboardState
    {
        private readonly HashSet<Keys> _keys;

        internal KeyboardState(HashSet<Keys> keys)
        {
            _keys = keys;
        }

        public bool IsKeyDown(Keys key)
        {
            return _keys != null && _keys.Contains(key);
        }
    }

    public static class Keyboard
    {
        private static readonly HashSet<Keys> _down = new HashSet<Keys>();
        // A key pressed and released between two reads still counts as down for one read.
        private static readonly HashSet<Keys> _pressed = new HashSet<Keys>();

        internal static void KeyDown(Keys key)
        {
            _down.Add(key);
            _pressed.Add(key);
        }

        internal static void KeyUp(Keys key)
        {
            _down.Remove(key);
        }

        /// <summary>
        /// Unlike MonoGame, reading the state changes it: a second read in the same frame no longer
        /// sees a key that was pressed and released before the first read.
        /// </summary>
        public static KeyboardState GetState()
        {
            var keys = new HashSet<Keys>(_down);
            keys.UnionWith(_pressed);
            _pressed.Clear();
            return new KeyboardState(keys);
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteSortMode
    {
        Deferred,
        BackToFront
    }

    public enum SpriteEffects
    {
        None
    }

    public class BlendState
    {
        public static readonly BlendState AlphaBlend = new BlendState();
    }

    public class SamplerState
    {
        public static readonly SamplerState PointClamp = new SamplerState();
        public static readonly SamplerState LinearClamp = new SamplerState();
    }

    public class DepthStencilState
    {
        public static readonly DepthStencilState Default = new DepthStencilState();
    }

    public class RasterizerState
    {
        public static readonly RasterizerState CullNone = new RasterizerState();
    }

    public class DisplayMode
    {
        public int Width { get; }
        public int Height { get; }

        internal DisplayMode(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public class GraphicsAdapter
    {
        public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();

        public DisplayMode CurrentDisplayMode => new DisplayMode(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);

        /// <summary>
        /// Only the current mode is listed, where MonoGame lists every mode the adapter supports.
        /// </summary>
        public IEnumerable<DisplayMode> SupportedDisplayModes => new[] { CurrentDisplayMode };
    }

    public class GraphicsDevice
    {
        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
        }

        public void Clear(Color color)
        {
        }
    }

    public class Texture2D
    {
        public int Height { get; }

        /// <summary>
        /// A null device is accepted here, where MonoGame throws ArgumentNullException;
        /// ContentManager.Load passes null.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
        {
            Height = height;
        }

        /// <summary>
        /// Nothing is stored and no length is checked, where MonoGame throws on an array that does
        /// not match the texture's size.
        /// </summary>
        public void SetData<T>(T[] data) where T : struct
        {
        }
    }

    public class RenderTarget2D : Texture2D
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height) : base(graphicsDevice, width, height)
        {
        }
    }

    public class SpriteFont
    {
        private readonly int _size;
        private readonly int _spacing;

        public int LineSpacing { get; set; }

        internal SpriteFont(int size, int spacing)
        {
            _size = size;
            _spacing = spacing;
            LineSpacing = size;
        }

        /// <summary>
        /// No glyphs are read, so every character is taken as half the font size wide plus the
        /// spacing.
        /// </summary>
        public Vector2 MeasureString(string text)
        {
            var lines = text.Split('\n');
            var longest = 0;
            foreach (var line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            return new Vector2(longest * (_size / 2 + _spacing), lines.Length * LineSpacing);
        }
    }

    public class EffectParameter
    {
        private object _value;

        public void SetValue(Texture2D value)
        {
            _value = value;
        }

        public void SetValue(int value)
        {
            _value = value;
        }
    }

    public class EffectParameterCollection
    {
        private readonly Dictionary<string, EffectParameter> _parameters = new Dictionary<string, EffectParameter>();

        /// <summary>
        /// Any name gives a parameter here, made on first use, where MonoGame gives null for a name
        /// the effect does not have.
        /// </summary>
        public EffectParameter this[string name]
        {
            get
            {
                if (!_parameters.ContainsKey(name))
                {
                    _parameters[name] = new EffectParameter();
                }
                return _parameters[name];
            }
        }
    }

    public class Effect
    {
        public EffectParameterCollection Parameters { get; } = new EffectParameterCollection();
    }

    /// <summary>
    /// Checks what MonoGame's SpriteBatch checks (Begin and End in pairs, a texture and a font to
    /// draw with), then draws nothing.
    /// </summary>
    public class SpriteBatch
    {
        private bool _begun;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
        }

        public void Begin(SpriteSortMode sortMode = SpriteSortMode.Deferred, BlendState blendState = null, SamplerState samplerState = null, DepthStencilState depthStencilState = null, RasterizerState rasterizerState = null, Effect effect = null)
        {
            if (_begun)
            {
                throw new InvalidOperationException("End must be called before Begin can be called again.");
            }
            _begun = true;
        }

        public void End()
        {
            if (!_begun)
            {
                throw new InvalidOperationException("Begin must be called before End can be called.");
            }
            _begun = false;
        }

        private void CheckValid(object textureOrFont)
        {
            if (textureOrFont == null)
            {
                throw new ArgumentNullException(nameof(textureOrFont));
            }
            if (!_begun)
            {
                throw new InvalidOperationException("Draw was called, but Begin has not yet been called.");
            }
        }

        public void Draw(Texture2D texture, Vector2 position, Color color)
        {
            CheckValid(texture);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color)
        {
            CheckValid(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            CheckValid(texture);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            CheckValid(texture);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            CheckValid(texture);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            CheckValid(spriteFont);
        }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Reads source files under the root, beside the program: the size of a .png for a Texture2D,
    /// the Size and Spacing of a .spritefont for a SpriteFont, an .xml for an XmlDocument. A
    /// missing file throws. Effects are the renderer's and need no file.
    /// </summary>
    public class ContentManager
    {
        private readonly string _rootDirectory;

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            _rootDirectory = rootDirectory;
        }

        /// <summary>
        /// Each call reads the file again and returns a new object, where MonoGame's ContentManager
        /// keeps loaded assets and returns the same one for the same name.
        /// </summary>
        public T Load<T>(string assetName)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _rootDirectory, assetName);
            object asset = null;
            if (typeof(T) == typeof(Effect))
            {
                asset = new Effect();
            }
            else if (typeof(T) == typeof(Texture2D))
            {
                // The PNG header holds the width and height big-endian at bytes 16 and 20.
                var png = File.ReadAllBytes(path + ".png");
                asset = new Texture2D(null, png[16] << 24 | png[17] << 16 | png[18] << 8 | png[19], png[20] << 24 | png[21] << 16 | png[22] << 8 | png[23]);
            }
            else if (typeof(T) == typeof(SpriteFont))
            {
                var font = new XmlDocument();
                font.Load(path + ".spritefont");
                asset = new SpriteFont(int.Parse(font.SelectSingleNode("//Size").InnerText), int.Parse(font.SelectSingleNode("//Spacing").InnerText));
            }
            else if (typeof(T) == typeof(XmlDocument))
            {
                var doc = new XmlDocument();
                doc.Load(path + ".xml");
                asset = doc;
            }
            return (T)asset;
        }
    }
}
