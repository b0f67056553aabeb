/*
 * Static wrapper around MonoGame and Windows display APIs that sets up the window or full-screen
 * mode, then draws sprites, text, lines, rectangles and bordered panels through one shared
 * SpriteBatch. InitialiseVideoMode decides the output size from the config, the screens and the
 * adapter, and applies it through the GraphicsDeviceManager. It builds a diagnostic text as it
 * goes and writes it out when graphics diagnostics are on. Initialise then loads the shaders,
 * fills a sixteen-entry colour palette, builds a 1x1 white pixel and sizes the page-flip
 * rectangles from the screen size already chosen, so the video mode must be set first. LoadFont
 * must run before any text call, and a resize handler re-runs mode setup and refreshes the flip
 * rectangles whenever the window's client size changes.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using Melkhior.Iso;
using Melkhior.Objects;

namespace Melkhior.Helper
{
    // Wrapper for drawing functionality from monogame
    public static class GraphicsManager
    {   
        #region extern user methods
        /// <summary>
        /// Native user32 call, used only in FakeFullScreen mode to place and size the window over a
        /// screen's full bounds.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern void SetWindowPos(uint Hwnd, int Level, int X, int Y, int W, int H, uint Flags);
        #endregion

        /// <summary>
        /// The four fonts stay null until LoadFont runs, and DrawText and MeasureString read them
        /// without checking.
        /// </summary>
        private static SpriteFont _fontMain;
        private static SpriteFont _fontDiag;
        private static SpriteFont _fontTas;
        private static SpriteFont _fontScore;
        /// <summary>
        /// A 1x1 white texture created in Initialise; every line and rectangle helper stretches and
        /// tints it instead of using a texture of its own.
        /// </summary>
        private static Texture2D _pixel;
        /// <summary>
        /// Sixteen colours filled in by Initialise and read by index through GetColour, so any
        /// index outside 0 to 15 throws.
        /// </summary>
        private static Color[] _colourPalette;


        // Config
        public static int ScreenWidth { get; set; }
        /// <summary>
        /// Set by InitialiseVideoMode for every mode and read by RefreshPageFlipRectangles as the
        /// destination size.
        /// </summary>
        public static int ScreenHeight { get; set; }

        // Monogame
        public static Game GameObject { get; set; }
        public static ContentManager ContentObject { get; set; }
        /// <summary>
        /// Forwards to the stored Game, so it throws until Initialise has set GameObject.
        /// </summary>
        public static GraphicsDevice Graphics { get { return GameObject.GraphicsDevice; } }
        public static SpriteBatch MainSpriteBatch { get; set; }
        /// <summary>
        /// Both are set only by the two-argument InitialiseVideoMode, which must run before the
        /// five-argument overload or the resize handler.
        /// </summary>
        private static GraphicsDeviceManager _graphics;
        private static GameWindow _window;

        // Page Fip
        public static Rectangle FlipRectangleSource { get; set; }
        /// <summary>
        /// Source is fixed at 480x270 and destination is the current screen size, so drawing source
        /// into destination scales the whole frame to fill the window.
        /// </summary>
        public static Rectangle FlipRectangleDestination { get; set; }

        // Effects
        public static Effect EffectGreyScale { get; set; }
        public static Effect EffectMonochrome { get; set; }
        public static Effect EffectMonochromeKeepGrey { get; set; }
        public static Effect EffectFade { get; set; }
        public static Effect EffectWhiteOut { get; set; }
        public static Effect EffectPaletteSwap { get; set; }
        public static Effect EffectColourSwap { get; set; }
        public static Effect EffectBlackOutline { get; set; }

        // Screen Textures
        public static Texture2D PaletteLookup { get; set; } = null;
        public static Texture2D Cursor { get; set; } = null;
        public static Texture2D ScreenStipple { get; set; } = null;
        public static Texture2D ScreenTearLeft { get; set; } = null;
        public static Texture2D ScreenTearRight { get; set; } = null;
        public static Texture2D Message { get; set; } = null;
        public static Texture2D WindowBorder { get; set; } = null;
        public static Texture2D BossMode { get; set; } = null;
        public static Texture2D BossModeCode { get; set; } = null;
        public static Texture2D CircleOverlay { get; set; } = null;

        // Flag for fonts already loaded
        public static bool FontsLoaded { get; private set; } = false;

        #region alignment types
        /// <summary>
        /// Only Right and Centre change where DrawText places text; Left, Top and Bottom all fall
        /// through to the unadjusted position.
        /// </summary>
        public enum Alignment
        {
            Left,
            Right,
            Top,
            Bottom,
            Centre
        }

        // Palettes
        public enum Palette
        {
            /// <summary>
            /// GetPaletteDescription is the only code here that reads these names, turning each one
            /// into display text.
            /// </summary>
            Spectrum,       // 0
            Pico8,          // 1
            C64,            // 2
            Gameboy,          // 3
            AmstradCPC464,       // 4
            CGA,            // 5
            EGA,            // 6
            VirtualBoy,     // 7
            Sepia,          // 8
            MutedSpeccy
        }
        #endregion

        #region initialise methods

        /// <summary>
        /// Entry point at startup: keeps the device manager and window for later calls, then
        /// applies the size and mode saved in ConfigHelper, with repositioning on and forced
        /// centring off.
        /// </summary>
        public static void InitialiseVideoMode(GraphicsDeviceManager graphics, GameWindow gameWindow)
        {
            _graphics = graphics;
            _window = gameWindow;

            // A saved width of -1 skips the minimum-size clamp because it is negative, so in
            // Windowed mode it reaches the zoom-based sizing below.
            InitialiseVideoMode(ConfigHelper.WindowWidth, ConfigHelper.WindowHeight, ConfigHelper.VideoMode, true, false);
        }

        /// <summary>
        /// Diagnostic log rebuilt on every InitialiseVideoMode call and appended to by
        /// IsFullyOnScreen along the way.
        /// </summary>
        private static string _initialiseString = string.Empty;


        /// <summary>
        /// Applies one of three modes and writes the resulting size, position and mode back to
        /// ConfigHelper, so the next call or the next start reads what was actually used.
        /// </summary>
        public static void InitialiseVideoMode(int windowWidth, int windowHeight, ConfigHelper.VideoModeType mode, bool reposition, bool centre)
        {
            // Clamping runs only when at least one value is non-zero, and only values from 0 up to
            // the minimum are raised. For example, 300x200 becomes 480x270, while -1x-1 passes
            // through unchanged.
            if (windowWidth != 0 || windowHeight != 0)
            {
                // Window boundary checks
                if ((windowWidth < 480) && windowWidth >=0)
                {
                    windowWidth = 480;
                }
                if ((windowHeight < 270) && windowHeight >= 0)
                {
                    windowHeight = 270;
                }
            }

            // Detaching first means the handler is attached at most once after the += below, and
            // that resizes caused during this setup do not re-enter it.
            _window.ClientSizeChanged -= GameWindow_ClientSizeChanged;

            // Only RealFullScreen and Windowed set this, so FakeFullScreen leaves the resize
            // handler detached.
            bool fixAspect = false;

            // Starting a fresh log here drops whatever an earlier call recorded.
            _initialiseString = $"Width: {windowWidth}, Height: {windowHeight}\n";

            switch (mode)
            {
                case ConfigHelper.VideoModeType.RealFullScreen:
                    _initialiseString += $"RealFullScreen\n";
                    _window.AllowUserResizing = false;
                    _window.IsBorderless = true;
                    // Stores -1 as the saved size, which a later Windowed start then treats as a
                    // request to size by zoom.
                    ConfigHelper.WindowWidth = -1;
                    ConfigHelper.WindowHeight = -1;
                    ConfigHelper.VideoMode = ConfigHelper.VideoModeType.RealFullScreen;
                    // Full-screen size is taken from the adapter's current desktop mode, not from
                    // the requested width and height.
                    ScreenWidth = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
                    ScreenHeight = GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;
                    _initialiseString += $"Adapter: {GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width}, {GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height}\n";
                    fixAspect = true;
                    break;

                // Windowed is the only mode that lets the user resize, and those resizes come back
                // through GameWindow_ClientSizeChanged.
                case ConfigHelper.VideoModeType.Windowed:
                    _initialiseString += $"Windowed\n";
                    _window.AllowUserResizing = true;
                    _window.IsBorderless = false;
                    _initialiseString += $"Reposition: {reposition}\n";

                    // Both checks use the position and size saved in ConfigHelper before this call
                    // overwrites them further down.
                    if (reposition) // check against top left
                    {
                        // When the saved window does not fit entirely on any screen, the size is
                        // rebuilt from the zoom and the window is centred on a screen.
                        if (!IsFullyOnScreen())
                        {
                            // windowHeight is not reset here because the zoom branch below
                            // replaces both dimensions together.
                            windowWidth = -1;
                            centre = true;
                            _initialiseString += $"Not on screen\n";
                        }
                        else
                        {
                            _initialiseString += $"On screen\n";
                        }
                    }

                    // Sizes the window to the largest whole multiple of 480x270 that GetMaxZoom
                    // allows. For example, on a 1920x1080 display the zoom is 3, giving 1440x810.
                    if (windowWidth == -1)
                    {
                        _initialiseString += $"Current display width: {GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width}\n";
                        int maxZoom = GetMaxZoom();
                        windowWidth = 480 * maxZoom;
                        windowHeight = 270 * maxZoom;
                        _initialiseString += $"Zoom: {maxZoom}\n";
                    }

                    // Saved after clamping and zoom, so the config always holds the size actually
                    // applied.
                    ConfigHelper.WindowWidth = windowWidth;
                    ConfigHelper.WindowHeight = windowHeight;
                    ConfigHelper.VideoMode = ConfigHelper.VideoModeType.Windowed;
                    ScreenWidth = windowWidth;
                    ScreenHeight = windowHeight;

                    // Centring also happens when the saved left position equals -99999.
                    if (centre || ConfigHelper.WindowLeft == -99999)
                    {
                        _initialiseString += $"Attempting recentre\n";
                        int currentScreen = GetCurrentScreenIndex();
                        _initialiseString += $"Screen index: {currentScreen}\n";
                        _initialiseString += $"Left: {System.Windows.Forms.Screen.AllScreens[currentScreen].WorkingArea.Left}, Top: {System.Windows.Forms.Screen.AllScreens[currentScreen].WorkingArea.Top}, Width: {System.Windows.Forms.Screen.AllScreens[currentScreen].WorkingArea.Width}, Height: {System.Windows.Forms.Screen.AllScreens[currentScreen].WorkingArea.Height}\n";
                        // Centres horizontally in the working area of the screen that holds the
                        // saved top-left corner. For example, a working area 1920 wide starting at
                        // 0 with a 1440-wide window gives a left of 240.
                        ConfigHelper.WindowLeft = System.Windows.Forms.Screen.AllScreens[currentScreen].WorkingArea.Left + (System.Windows.Forms.Screen.AllScreens[currentScreen].WorkingArea.Width - windowWidth) / 2;
                        // Vertical centring uses the height plus 35. For example, a working area
                        // 1040 high starting at 0 with an 810-high window gives (1040 - 845) / 2 =
                        // 97, after integer division.
                        ConfigHelper.WindowTop = System.Windows.Forms.Screen.AllScreens[currentScreen].WorkingArea.Top + (System.Windows.Forms.Screen.AllScreens[currentScreen].WorkingArea.Height - (windowHeight + 35)) / 2;
                    }

                    // Calls from the resize handler pass false for both flags, so a user resize
                    // never moves the window.
                    if (reposition | centre)
                    {
                        _window.Position = new Point(ConfigHelper.WindowLeft, ConfigHelper.WindowTop);
                    }
                    fixAspect = true;
                    break;

                // Covers the whole screen that holds the saved window position with a borderless
                // window in normal windowed mode, rather than switching the device to full screen.
                case ConfigHelper.VideoModeType.FakeFullScreen:

                    _initialiseString += $"FakeFullScreen\n";
                    _window.AllowUserResizing = false;
                    // Chosen before WindowLeft and WindowTop are overwritten, so it is the screen
                    // the window was on before this call.
                    int screenIndex = GetCurrentScreenIndex();
                    ConfigHelper.WindowWidth = -1;
                    ConfigHelper.WindowHeight = -1;
                    // Bounds is used here, not WorkingArea, so the window also covers any area the
                    // system reserves.
                    ConfigHelper.WindowLeft = System.Windows.Forms.Screen.AllScreens[screenIndex].Bounds.Left;
                    ConfigHelper.WindowTop = System.Windows.Forms.Screen.AllScreens[screenIndex].Bounds.Top;
                    ConfigHelper.VideoMode = ConfigHelper.VideoModeType.FakeFullScreen;
                    ScreenWidth = System.Windows.Forms.Screen.AllScreens[screenIndex].Bounds.Width;
                    ScreenHeight = System.Windows.Forms.Screen.AllScreens[screenIndex].Bounds.Height;
                    // The first placement of the window over the screen; it is repeated after
                    // ApplyChanges below.
                    SetWindowPos((uint)(int)_window.Handle, -1, ConfigHelper.WindowLeft, ConfigHelper.WindowTop, ScreenWidth, ScreenHeight, 0);
                    _window.IsBorderless = true;
                    break;
            }

            // Handle full screen
            if (mode == ConfigHelper.VideoModeType.RealFullScreen)
            {
                // Applies the full-screen back buffer only if a supported display mode exactly
                // matches the adapter's current size. If none match, the device settings are left
                // unchanged.
                foreach (var displayMode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
                {
                    // Any further matching entry applies the same settings again.
                    if (displayMode.Width == ScreenWidth && displayMode.Height == ScreenHeight)
                    {
                        _initialiseString += $"Display mode: {displayMode.Width}, {displayMode.Height} - Match\n";
                        _graphics.PreferredBackBufferWidth = ScreenWidth;
                        _graphics.PreferredBackBufferHeight = ScreenHeight;
                        _graphics.IsFullScreen = true;
                        _graphics.ApplyChanges();
                    }
                    else
                    {
                        _initialiseString += $"Display mode: {displayMode.Width}, {displayMode.Height} - No match\n";
                    }
                }
            }
            else
            {
                // Windowed and FakeFullScreen come here.
                _initialiseString += $"Screen: {ScreenWidth}, {ScreenHeight}\n";
                _initialiseString += $"Adapter: {GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width}, {GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height}\n";
                // The back buffer changes only when the chosen size fits within the adapter's
                // current mode; otherwise ScreenWidth and ScreenHeight are updated but the device
                // keeps its previous buffer.
                if (ScreenWidth <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width && ScreenHeight <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height)
                {
                    _graphics.PreferredBackBufferWidth = ScreenWidth;
                    _graphics.PreferredBackBufferHeight = ScreenHeight;
                    _graphics.IsFullScreen = false;
                    _graphics.ApplyChanges();
                    // ApplyChanges runs between the first SetWindowPos call and this one, so the
                    // placement and borderless flag are set again after it.
                    if (mode == ConfigHelper.VideoModeType.FakeFullScreen)
                    {
                        SetWindowPos((uint)(int)_window.Handle, -1, ConfigHelper.WindowLeft, ConfigHelper.WindowTop, ScreenWidth, ScreenHeight, 0);
                        _window.IsBorderless = true;
                    }
                }
            }

            // Re-attaching here undoes the detach at the start, so the handler sees only resizes
            // that happen after setup.
            if (fixAspect)
            {
                _window.ClientSizeChanged += GameWindow_ClientSizeChanged;
            }

            // The log is written at the end so it holds every step of this call, including the
            // screen checks.
            if (ConfigHelper.GraphicsDiagnostics)
            {
                WriteInitialiseString();
            }
        }

        /// <summary>
        /// Finds the largest zoom at which 480 x zoom stays below the display width and 300 x zoom
        /// stays below its height, capped so the result is at most 7.
        /// </summary>
        public static int GetMaxZoom()
        {
            int zoom = 1;
            // Both comparisons are strict. For example, on 1920x1080 the loop stops at zoom 4
            // because 4 x 480 is not less than 1920.
            while(zoom<8 && (zoom*480 < GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width) && (zoom * 300 < GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height))
            {
                zoom++;
            }
            // The loop exits one step past the last zoom that passed both tests, so this steps
            // back to it.
            zoom--;
            return zoom;
        }

        /// <summary>
        /// Initialise the SpriteBatch
        /// </summary>
        /// <param name="gameObject"></param>
        public static void Initialise(Game gameObject)
        {
            // Store a reference to the game
            GameObject = gameObject;

            // Initialise the SpriteBatch
            MainSpriteBatch = new SpriteBatch(gameObject.GraphicsDevice);

            // Fonts and Graphics
            ContentObject = new ContentManager(GameObject.Services, "ContentGame");

            // Load Shaders
            EffectGreyScale = ContentObject.Load<Effect>("Shaders/GreyScale");
            // Each shader is loaded once from the ContentGame folder; a missing asset makes Load
            // throw and stops Initialise at this point.
            EffectMonochrome = ContentObject.Load<Effect>("Shaders/Monochrome");
            EffectMonochromeKeepGrey = ContentObject.Load<Effect>("Shaders/MonochromeKeepGrey");
            EffectFade = ContentObject.Load<Effect>("Shaders/Fade");
            EffectWhiteOut = ContentObject.Load<Effect>("Shaders/WhiteOut");
            EffectPaletteSwap = ContentObject.Load<Effect>("Shaders/PaletteSwap");
            EffectColourSwap = ContentObject.Load<Effect>("Shaders/ColourSwap");
            EffectBlackOutline = ContentObject.Load<Effect>("Shaders/BlackOutline");

            // Index 0 is also the colour DrawText uses for drop shadows.
            _colourPalette = new Color[16];

            _colourPalette[0] = new Color(0, 0, 0);
            _colourPalette[1] = new Color(004, 002, 132);
            _colourPalette[2] = new Color(220, 002, 004);
            _colourPalette[3] = new Color(228, 002, 180);
            _colourPalette[4] = new Color(004, 210, 004);
            _colourPalette[5] = new Color(004, 210, 212);
            _colourPalette[6] = new Color(204, 206, 004);
            _colourPalette[7] = new Color(204, 198, 204);
            _colourPalette[8] = new Color(0, 0, 0);
            _colourPalette[9] = new Color(004, 002, 172);
            _colourPalette[10] = new Color(236, 002, 004);
            _colourPalette[11] = new Color(252, 002, 220);
            _colourPalette[12] = new Color(004, 238, 004);
            _colourPalette[13] = new Color(004, 250, 252);
            _colourPalette[14] = new Color(252, 254, 004);
            _colourPalette[15] = new Color(255, 255, 255);


            // Uses ScreenWidth and ScreenHeight, so the video mode must already be set when
            // Initialise runs.
            RefreshPageFlipRectangles();
            // A single white texel, so tinting it with any colour gives exactly that colour.
            _pixel = new Texture2D(Graphics, 1, 1);
            Color[] colour = new Color[1] { Color.White };
            _pixel.SetData<Color>(colour);
        }

        /// <summary>
        /// Loads through the ContentGame manager created in Initialise, which returns the same
        /// texture again for a name it has already loaded.
        /// </summary>
        public static Texture2D LoadTexture(String name)
        {
            return ContentObject.Load<Texture2D>(name);
        }

        /// <summary>
        /// Called after every mode change made by the resize handler, so the destination always
        /// matches the current screen size.
        /// </summary>
        public static void RefreshPageFlipRectangles()
        {
            // Interleaved 
            FlipRectangleSource = new Rectangle(0, 0, 480, 270);
            // Only the destination follows the screen size; the 480x270 source never changes.
            FlipRectangleDestination = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
        }

        /// <summary>
        /// Loads all four fonts and then sets FontsLoaded, so the flag is set only if every load
        /// succeeds.
        /// </summary>
        public static void LoadFont()
        {
            _fontMain = ContentObject.Load<SpriteFont>("Fonts/MMFont");
            // Overrides the line spacing stored in the font asset, which changes the gap between
            // lines of multi-line text drawn with the main font.
            _fontMain.LineSpacing = 14;

            _fontDiag = ContentObject.Load<SpriteFont>("Fonts/DiagFont");

            _fontTas = ContentObject.Load<SpriteFont>("Fonts/TasFont");

            _fontScore = ContentObject.Load<SpriteFont>("Fonts/ScoreFont");

            // Only this method sets the flag; nothing here clears it.
            FontsLoaded = true;
        }
        #endregion

        #region sprite batch methods
        /// <summary>
        /// Passing null makes later drawing go to the back buffer again, which is standard MonoGame
        /// behaviour.
        /// </summary>
        public static void SetRenderTarget(RenderTarget2D target)
        {
            GameObject.GraphicsDevice.SetRenderTarget(target);
        }

        /// <summary>
        /// All Draw helpers need MainSpriteBatch to be between Begin and End, which is not managed
        /// here.
        /// </summary>
        public static void Draw(Texture2D texture, Vector2 dest, Color colour)
        {
            MainSpriteBatch.Draw(texture, dest, colour);
        }

        /// <summary>
        /// Keeps the argument order texture, source, destination while calling SpriteBatch.Draw,
        /// which takes the destination before the source.
        /// </summary>
        public static void Draw(Texture2D texture, Rectangle source, Vector2 dest, Color colour)
        {
            MainSpriteBatch.Draw(texture,
                dest,
                source,
                colour);
        }

        /// <summary>
        /// With a destination rectangle, the source area is stretched to fit it.
        /// </summary>
        public static void Draw(Texture2D texture, Rectangle source, Rectangle dest, Color colour)
        {
            MainSpriteBatch.Draw(texture,
                dest,
                source,
                colour);
        }

        /// <summary>
        /// Picks the SpriteFont for the Font value, shifts x by the measured text width for the
        /// chosen alignment, and draws an optional shadow before the text itself.
        /// </summary>
        public static void DrawText(Font font, int x, int y, String text, Alignment align, Color color, int shadow)
        {
            Vector2 alignedPosition;
            SpriteFont theFont = null;
            // A Font value not listed here leaves theFont null, and drawing with it would then
            // fail.
            switch (font)
            {
                case Font.Main:
                    theFont = _fontMain;
                    break;
                case Font.Diag:
                    theFont = _fontDiag;
                    break;
                case Font.Tas:
                    theFont = _fontTas;
                    break;
                case Font.Score:
                    theFont = _fontScore;
                    break;
            }

            switch (align)
            {
                // Right alignment makes x the right edge of the text.
                case Alignment.Right:
                    alignedPosition = new Vector2(x - theFont.MeasureString(text).X, y);
                    break;
                case Alignment.Centre:
                    // The half width is truncated to an int. For example, a width of 101 gives
                    // 50.5 and then 50, so the text starts at x - 50.
                    int center = x - (int)(theFont.MeasureString(text).X / 2);
                    alignedPosition = new Vector2(center, y);
                    break;
                default:
                    alignedPosition = new Vector2(x, y);
                    break;
            }

            // draw drop shadow
            if (shadow > 0)
            {
                // The shadow sits shadow pixels lower in palette colour 0 and is submitted before
                // the text, so the text is drawn over it.
                MainSpriteBatch.DrawString(theFont, text,
                           new Vector2(alignedPosition.X, alignedPosition.Y + shadow), GraphicsManager.GetColour(0));
            }

            // The text is drawn at alignedPosition whether or not a shadow was drawn.
            MainSpriteBatch.DrawString(theFont, text,
                       alignedPosition, color);
        }

        /// <summary>
        /// Returns the text size in pixels for the given font, or Vector2.Zero for a Font value not
        /// listed here.
        /// </summary>
        public static Vector2 MeasureString(Font font, string text)
        {
            Vector2 size = Vector2.Zero;
            switch (font)
            {
                case Font.Main:
                    size = _fontMain.MeasureString(text);
                    break;
                case Font.Diag:
                    size = _fontDiag.MeasureString(text);
                    break;
                case Font.Tas:
                    size = _fontTas.MeasureString(text);
                    break;
                case Font.Score:
                    size = _fontScore.MeasureString(text);
                    break;
            }
            return size;
        }

        /// <summary>
        /// Turns two end points into a length and an angle for the overload below. For example,
        /// (0,0) to (3,4) gives a length of 5 and an angle of about 0.927 radians.
        /// </summary>
        public static void DrawLine(Vector2 point1, Vector2 point2, Color color, float thickness = 1f)
        {
            // calculate the distance between the two vectors
            float distance = Vector2.Distance(point1, point2);

            // calculate the angle between the two vectors
            float angle = (float)Math.Atan2(point2.Y - point1.Y, point2.X - point1.X);
            // Lines have no end caps, so the drawn line starts exactly at point1 and is distance
            // pixels long.
            DrawLine(point1, distance, angle, color, thickness);
        }

        /// <summary>
        /// Draws a line by stretching the 1x1 pixel to length by thickness and rotating it by angle
        /// around point.
        /// </summary>
        public static void DrawLine(Vector2 point, float length, float angle, Color color, float thickness = 1f)
        {
            // The origin is at the middle of the texel's left edge, so the thickness is centred on
            // the line and the line starts at point.
            Vector2 origin = new Vector2(0f, 0.5f);
            Vector2 scale = new Vector2(length, thickness);
            MainSpriteBatch.Draw(_pixel, point, null, color,
                       angle, origin, scale, SpriteEffects.None, 0);
        }

        /// <summary>
        /// Filled rectangle made by stretching the white pixel over rect and tinting it with
        /// colour.
        /// </summary>
        public static void DrawRectangle(Rectangle rect, Color colour)
        {
            MainSpriteBatch.Draw(
                        _pixel,
                        rect,
                        new Rectangle(0, 0, 1, 1),
                        colour);
        }

        /// <summary>
        /// The fill is drawn first and then the one-pixel outline on top, along the inside edges of
        /// rect.
        /// </summary>
        public static void DrawRectangle(Rectangle rect, Color fillColour, Color borderColour)
        {
            MainSpriteBatch.Draw(
                        _pixel,
                        rect,
                        new Rectangle(0, 0, 1, 1),
                        fillColour);
            DrawRectangleOutline(rect, borderColour);
        }

        /// <summary>
        /// End points are inclusive, so every edge stays inside rect. For example, a rect at
        /// (10,10) sized 5x3 gets rows y=10 and y=12 from x=10 to 14, and columns x=10 and x=14
        /// from y=10 to 12.
        /// </summary>
        public static void DrawRectangleOutline(Rectangle rect, Color colour)
        {
            DrawHorizontalLine(rect.X, rect.X + rect.Width - 1, rect.Y, colour);
            DrawHorizontalLine(rect.X, rect.X + rect.Width - 1, rect.Y + rect.Height - 1, colour);
            DrawVerticalLine(rect.X, rect.Y, rect.Y + rect.Height - 1, colour);
            DrawVerticalLine(rect.X + rect.Width - 1, rect.Y, rect.Y + rect.Height - 1, colour);
        }

        /// <summary>
        /// y1 and y2 are both inclusive, hence the +1 height; y2 below y1 gives a zero or negative
        /// height.
        /// </summary>
        public static void DrawVerticalLine(int x, int y1, int y2, Color colour)
        {
            MainSpriteBatch.Draw(
                        _pixel,
                        new Rectangle(x, y1, 1, (y2 - y1) + 1),
                        colour);
        }

        /// <summary>
        /// x1 and x2 are both inclusive, hence the +1 width.
        /// </summary>
        public static void DrawHorizontalLine(int x1, int x2, int y, Color colour)
        {
            MainSpriteBatch.Draw(
                        _pixel,
                        new Rectangle(x1, y, (x2 - x1) + 1, 1),
                        colour);
        }

        // Colour swapper
        public static Color GetColour(int index)
        {
            // Indexes the array directly, so this throws before Initialise and for any index
            // outside 0 to 15.
            return _colourPalette[index];
        }

        /// <summary>
        /// Any value outside the enum returns an empty string.
        /// </summary>
        public static string GetPaletteDescription(Palette palette)
        {
            string description = string.Empty;
            switch(palette)
            {
                case Palette.Spectrum:
                    description = "ZX Spectrum";
                    break;
                case Palette.Pico8:
                    description = "Pico8 Fantasy Console";
                    break;
                case Palette.C64:
                    description = "Commodore 64";
                    break;
                case Palette.Gameboy:
                    description = "Game Boy";
                    break;
                case Palette.AmstradCPC464:
                    description = "Amstrad CPC464";
                    break;
                case Palette.CGA:
                    description = "CGA";
                    break;
                case Palette.EGA:
                    description = "EGA";
                    break;
                case Palette.VirtualBoy:
                    description = "Virtual Boy";
                    break;
                case Palette.Sepia:
                    description = "Sepia";
                    break;
                case Palette.MutedSpeccy:
                    description = "Muted Spectrum";
                    break;
            }
            return description;
        }

        /// <summary>
        /// Builds a panel from 10x10 tiles taken left to right from the WindowBorder texture: four
        /// corners at offsets 0 to 30, top and bottom edges at 40 and 50, left and right edges at
        /// 60 and 70.
        /// </summary>
        public static void DrawWindowBorder(int x, int y, int width, int height, Color fillColour, Color borderColour)
        {
            // The fill is inset 3 pixels on each side, so it sits under the inner part of the
            // border tiles.
            DrawRectangle(new Rectangle(x + 3, y + 3, width - 6, height - 6), fillColour);
            // Draw Corners
            Draw(WindowBorder, new Rectangle(0, 0, 10, 10), new Vector2(x, y), borderColour);
            // The corners are drawn at the four extremes, so the panel must be at least 20 pixels
            // in each direction for them not to overlap.
            Draw(WindowBorder, new Rectangle(10, 0, 10, 10), new Vector2(x + width - 10, y), borderColour);
            Draw(WindowBorder, new Rectangle(20, 0, 10, 10), new Vector2(x + width - 10, y + height - 10), borderColour);
            Draw(WindowBorder, new Rectangle(30, 0, 10, 10), new Vector2(x, y + height - 10), borderColour);
            // Top and bottom
            for (int i = x + 10; i < x + width - 20; i = i + 10)
            {
                Draw(WindowBorder, new Rectangle(40, 0, 10, 10), new Vector2(i, y), borderColour);
                Draw(WindowBorder, new Rectangle(50, 0, 10, 10), new Vector2(i, y + height - 10), borderColour);
            }
            // The loop stops short of the last slot, and this tile fills the gap before the right
            // corner by overlapping the previous one. For example, with width 45 the loop places
            // tiles at x+10 and x+20, and this one lands at x+25.
            Draw(WindowBorder, new Rectangle(40, 0, 10, 10), new Vector2(x + width - 20, y), borderColour);
            Draw(WindowBorder, new Rectangle(50, 0, 10, 10), new Vector2(x + width - 20, y + height - 10), borderColour);
            // Left and right
            for (int j = y + 10; j < y + height - 20; j = j + 10)
            {
                // Left and right edges follow the same pattern as the top and bottom, with the
                // extra tile placed at y + height - 20.
                Draw(WindowBorder, new Rectangle(60, 0, 10, 10), new Vector2(x, j), borderColour);
                Draw(WindowBorder, new Rectangle(70, 0, 10, 10), new Vector2(x + width - 10, j), borderColour);
            }
            Draw(WindowBorder, new Rectangle(60, 0, 10, 10), new Vector2(x, y + height - 20), borderColour);
            Draw(WindowBorder, new Rectangle(70, 0, 10, 10), new Vector2(x + width - 10, y + height - 20), borderColour);
        }

        /// <summary>
        /// Sets the object's monochrome colour from a palette entry, turning each 0 to 255 channel
        /// into a 0 to 1 float.
        /// </summary>
        public static void SetMonochrome(GameObject g, int colourIndex)
        {
            Color c = GetColour(colourIndex);
            // For example, a channel value of 204 becomes 204 / 255 = 0.8.
            g.IsoObject.MonochromeR = c.R / 255f;
            g.IsoObject.MonochromeG = c.G / 255f;
            g.IsoObject.MonochromeB = c.B / 255f;
         }

        /// <summary>
        /// Like SetMonochrome, but for the colour-swap values, and it also keeps the palette index
        /// itself.
        /// </summary>
        public static void SetColourSwap(GameObject g, int colourIndex)
        {
            Color c = GetColour(colourIndex);
            g.IsoObject.ColourSwapR = c.R / 255f;
            g.IsoObject.ColourSwapG = c.G / 255f;
            g.IsoObject.ColourSwapB = c.B / 255f;
            // The index is kept as well as the RGB values taken from it.
            g.IsoObject.ColourSwapIndex = colourIndex;
        }

        /// <summary>
        /// Same conversion as the GameObject overload, written directly onto the entity.
        /// </summary>
        public static void SetColourSwap(Entity e, int colourIndex)
        {
            Color c = GetColour(colourIndex);
            e.ColourSwapR = c.R / 255f;
            e.ColourSwapG = c.G / 255f;
            e.ColourSwapB = c.B / 255f;
            // The entity keeps the index as well as the colour.
            e.ColourSwapIndex = colourIndex;
        }
        #endregion

        /// <summary>
        /// Tallest working area among all connected screens, or 0 if the screen list is empty.
        /// </summary>
        public static int GetMaxScreenHeight()
        {
            int max = 0;
            for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
            {
                if(System.Windows.Forms.Screen.AllScreens[i].WorkingArea.Height > max)
                {
                    max = System.Windows.Forms.Screen.AllScreens[i].WorkingArea.Height;
                }
            }
            return max;
        }

        // Output Info
        private static void WriteInitialiseString()
        {
            // A new timestamped file is written for each call, so an earlier log is not
            // overwritten.
            try
            {
                string folderName = FileHelper.GetDiagnosticsFolder();
                string nextFileName = FileHelper.GetDateTimeStampedFilename("SetVideo.txt");
                // Any exception from the folder lookup or the write is swallowed, so a failed log
                // never stops a mode change.
                File.WriteAllText(Path.Combine(folderName, nextFileName), _initialiseString);
            }
            catch (Exception)
            {
                // don't log as there's nothing that can be done
            }
        }

        /// <summary>
        /// True when the saved window rectangle lies strictly inside the bounds of at least one
        /// screen.
        /// </summary>
        private static bool IsFullyOnScreen()
        {
            bool fit = false;
            _initialiseString += $"Display count {System.Windows.Forms.Screen.AllScreens.Length}\n";
            // The !fit test stops the search at the first screen that fits.
            for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length && !fit; i++)
            {
                _initialiseString += $"Display {i}: {System.Windows.Forms.Screen.AllScreens[i].Bounds.Left}, {System.Windows.Forms.Screen.AllScreens[i].Bounds.Top} - {System.Windows.Forms.Screen.AllScreens[i].Bounds.Width}, {System.Windows.Forms.Screen.AllScreens[i].Bounds.Height} - ";
                // Left and top edges may sit on the screen's edge, but the right and bottom sums
                // must be strictly smaller. For example, left 100 with width 1820 on a 1920-wide
                // screen starting at 0 gives 1920, which does not fit.
                if (ConfigHelper.WindowLeft >= System.Windows.Forms.Screen.AllScreens[i].Bounds.Left)
                {
                    if (ConfigHelper.WindowTop >= System.Windows.Forms.Screen.AllScreens[i].Bounds.Top)
                    {
                        if ((ConfigHelper.WindowLeft + ConfigHelper.WindowWidth) < (System.Windows.Forms.Screen.AllScreens[i].Bounds.Left + System.Windows.Forms.Screen.AllScreens[i].Bounds.Width))
                        {
                            if ((ConfigHelper.WindowTop + ConfigHelper.WindowHeight) < (System.Windows.Forms.Screen.AllScreens[i].Bounds.Top + System.Windows.Forms.Screen.AllScreens[i].Bounds.Height))
                            {
                                fit = true;
                                _initialiseString += $"Fit\n";
                                // Skips the "No fit" entry for the screen that matched.
                                continue;
                            }
                        }
                    }
                }
                _initialiseString += $"No fit\n";
            }
            return fit;
        }

        /// <summary>
        /// Index of the first screen whose bounds contain the saved top-left point, or 0 when none
        /// does.
        /// </summary>
        private static int GetCurrentScreenIndex()
        {
            int screenIndex = 0;
            for (int i = 0; i < System.Windows.Forms.Screen.AllScreens.Length; i++)
            {
                // Rectangle.Right and Bottom are one past the last pixel, hence the -1 to keep the
                // test inclusive.
                if (ConfigHelper.WindowLeft >= System.Windows.Forms.Screen.AllScreens[i].Bounds.Left)
                {
                    if (ConfigHelper.WindowLeft <= System.Windows.Forms.Screen.AllScreens[i].Bounds.Right-1)
                    {
                        if (ConfigHelper.WindowTop >= System.Windows.Forms.Screen.AllScreens[i].Bounds.Top)
                        {
                            if (ConfigHelper.WindowTop <= System.Windows.Forms.Screen.AllScreens[i].Bounds.Bottom-1)
                            {
                                // break keeps the first match if screen bounds overlap.
                                screenIndex = i;
                                break;
                            }
                        }
                    }
                }
            }
            return screenIndex;
        }

        /// <summary>
        /// Attached only for Windowed and RealFullScreen and re-attached by each
        /// InitialiseVideoMode call, so it runs once per size change.
        /// </summary>
        private static void GameWindow_ClientSizeChanged(object sender, EventArgs e)
        {
            if(ConfigHelper.VideoMode == ConfigHelper.VideoModeType.Windowed)
            {
                // Reapplies the mode only when the client size differs from the saved size;
                // without this check, a size already applied would be applied again.
                if (_window.ClientBounds.Width != ConfigHelper.WindowWidth || _window.ClientBounds.Height != ConfigHelper.WindowHeight)
                {
                    // Passes false for both reposition and centre, so the window keeps its place
                    // and only the minimum size is enforced.
                    InitialiseVideoMode(_window.ClientBounds.Width, _window.ClientBounds.Height, ConfigHelper.VideoModeType.Windowed, false, false);
                    RefreshPageFlipRectangles();
                }
                // The position is saved on every size event, even when the size is unchanged.
                ConfigHelper.WindowLeft = _window.Position.X;
                ConfigHelper.WindowTop = _window.Position.Y;
            }
            if(ConfigHelper.VideoMode == ConfigHelper.VideoModeType.RealFullScreen)
            {
                // Passing -1 skips the size clamp, and RealFullScreen then takes its size from the
                // adapter anyway.
                InitialiseVideoMode(-1, -1, ConfigHelper.VideoModeType.RealFullScreen, true, false);
                RefreshPageFlipRectangles();
            }
        }
    }
}
