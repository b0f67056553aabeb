/*
 * Runs the game as one active module at a time. Update asks that module to update and acts on the
 * action it returns: carry on, switch to its target module, or exit. Draw lets the module render,
 * adds the tear transition and the circle overlay, then copies the module's back buffer to the
 * screen with optional palette shader, shake, palette-independent pictures and scanlines. Public
 * static properties hold state shared across the program, such as the shake amount, overlay offset
 * and recolour flag. After every module switch, a ten-frame settle delay holds back both updating
 * and drawing.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Melkhior.Modules;
using Melkhior.Helper;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;
using Melkhior.Objects;
using MainMenu = Melkhior.Modules.MainMenu;

namespace Melkhior
{
    public class Main : Game
    {
        private readonly GraphicsDeviceManager _graphics;
        /// <summary>
        /// Frames left before the current module may update or draw. While positive, Update only
        /// counts it down and Draw returns at once. It starts at 10, so the first module waits too.
        /// </summary>
        private int _moduleSettleDelay = 10;
        /// <summary>
        /// Step of the screen-tear transition, or -1 when none is running. A switch with a
        /// transition sets it to 0, and Draw advances it once per drawn frame up to 20.
        /// </summary>
        private int _transitionEffect = -1;
        private ModuleBase _currentModule;
        /// <summary>
        /// Toggled on every shaken frame so the shake offset alternates left and right.
        /// </summary>
        private bool _shakeFlip;

        /// <summary>
        /// The module to start with
        /// By default it uses Intro, but can be set to start elsewhere
        /// </summary>
        public static ModuleBase.Modules StartModule { get; set; } = ModuleBase.Modules.Intro;

        /// <summary>
        /// Specific room to start at, eg when using the elevator
        /// </summary>
        public static string StartRoom { get; set; } = "001";

        /// <summary>
        /// Specific textures to draw that are not impacted by the palette effect
        /// Used for things like the pictures or my intro secret
        /// </summary>
        public static List<PaletteIndependentTexture> PaletteIndependentTextures { get; set; } = new List<PaletteIndependentTexture>();



        public static bool DrawOldMovie { get; set; }

        /// <summary>
        /// When set to a positive value, draw routine will shake the rendering window by this
        /// many pixels
        /// </summary>
        public static int DrawShake { get; set; }

        /// <summary>
        /// How many frames ago did the application start?
        /// </summary>
        public static int UpTime { get; set; }

        /// <summary>
        /// How many frames was the application not drawn due to slowing down?
        /// </summary>
        public static int FrameDropCount { get; set; }

        /// <summary>
        /// Counts down only on frames outside a settle delay. Slow frames are added to
        /// FrameDropCount only once it reaches 0, so the first 100 such frames are never counted.
        /// </summary>
        private static int _frameDropCountDelay = 100;

        /// <summary>
        /// 999 means the overlay is off. Draw shows it only for values from -140 upward. Larger
        /// values shrink the visible circle; for example, 0 shows a 270x270 circle centred in the
        /// 480x270 frame.
        /// </summary>
        public static float CircleOverlayOffset { get; set; } = 999f;

        public static void SetCircleOverlayMaxOut()
        {
            // One below the -140 threshold, so the overlay is skipped entirely rather than drawn
            // fully open.
            CircleOverlayOffset = -141f;
        }

        public static void SetCircleOverlayMaxIn()
        {
            // At 135 the circle's destination shrinks to zero size and each side bar is 240 wide,
            // so the whole 480-wide frame is black.
            CircleOverlayOffset = 135f;
        }

        /// <summary>
        /// True if colour should be recalculated when drawing
        /// If false, colour is not recalculated and graphics are drawn in their original colour
        /// </summary>
        public static bool EnablePaletteRecolour { get; set; } = false;

        /// <summary>
        /// Shutdown writes settings only when this is true, so nothing is saved while it keeps its
        /// default.
        /// </summary>
        public static bool CanSaveConfig { get; set; } = false;

        public Main()
        {
            // Create new graphics device variable
            _graphics = new GraphicsDeviceManager(this);
        }

        protected override void Initialize()
        {
            // Save settings when closing window
            var gameForm = (Form)Form.FromHandle(Window.Handle);
            // Lets settings be saved when the window itself is closed, a path that does not go
            // through the Exit action in Update.
            gameForm.Closing += ClosingForm;

            ConfigHelper.Initialise();
            GraphicsManager.InitialiseVideoMode(_graphics, Window);
            GameVariation.Initialise();
            
            // In MonoGame, base.Initialize calls LoadContent, so config, video mode and variation
            // are set up before the first module is created.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            // Initialise managers
            GraphicsManager.Initialise(this);

            // Set as the start module
            SwitchModule(ModuleBase.Modules.Load, false);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            if (_moduleSettleDelay > 0)
            {
                _moduleSettleDelay--;
            }
            else
            {
                if (_frameDropCountDelay > 0)
                {
                    _frameDropCountDelay--;
                }

                // If running slowly, we want skip one frame
                if (gameTime.IsRunningSlowly == false)
                {
                    // The module's returned action decides what this frame does next. Sound is
                    // refreshed after every module update that runs.
                    ModuleBase.ModuleAction action = _currentModule.Update(gameTime);
                    SoundManager.Refresh();
                    switch (action)
                    {
                        case ModuleBase.ModuleAction.Continue:
                            // Normal update
                            base.Update(gameTime);
                            break;
                        // TargetModule and UseTransitionEffect are read from the outgoing module
                        // before SwitchModule terminates it. base.Update is not called on this
                        // frame.
                        case ModuleBase.ModuleAction.Goto:
                            // Move to next module
                            SwitchModule(_currentModule.TargetModule, _currentModule.UseTransitionEffect);
                            break;
                        case ModuleBase.ModuleAction.Exit:
                            // End
                            Shutdown();
                            // Settings are saved by Shutdown before the exit is requested.
                            Exit();
                            break;
                    }
                }
                else
                {
                    // The module gets no update this frame. Resetting elapsed time stops the
                    // fixed-step loop from queuing catch-up updates.
                    ResetElapsedTime();

                    if (_frameDropCountDelay == 0)
                    {
                        FrameDropCount++;
                    }
                }
            }

            // Counts every Update call, including settle-delay and slow frames.
            UpTime++;
        }

        protected override void Draw(GameTime gameTime)
        {
            if (_moduleSettleDelay > 0)
            {
                // Wait for draw till after a module switch and the settle delay has finished
                return;
            }
            // Matches the skipped update on slow frames, so a stale frame is not presented.
            if (gameTime.IsRunningSlowly) return;

            // Ask the active module to draw to the back buffer
            _currentModule.Draw(gameTime);

            // Point sampling keeps pixels sharp when the back buffer is scaled up. DrawSmooth
            // switches to linear filtering. This sampler applies to the back-buffer copy and to
            // the palette-independent pictures.
            SamplerState sampleState = SamplerState.PointClamp;
            if (ConfigHelper.DrawSmooth)
            {
                sampleState = SamplerState.LinearClamp;
            }

            if (_transitionEffect > -1)
            {
                GraphicsManager.MainSpriteBatch.Begin();
                // Drawn before SetRenderTarget(null), so it lands on the target still active after
                // the module's Draw. At step 5 the left half sits at x -60 and the right half at
                // 480-250+60 = 290, each moving 12 pixels further out per frame.
                GraphicsManager.Draw(GraphicsManager.ScreenTearLeft, new Vector2(-_transitionEffect * 12, 0), Color.White);
                GraphicsManager.Draw(GraphicsManager.ScreenTearRight, new Vector2(480 - 250 + _transitionEffect * 12, 0), Color.White);
                GraphicsManager.MainSpriteBatch.End();

                _transitionEffect++;

                // Stops after 20 drawn frames. Because Draw returns early during the settle delay,
                // the tear starts only once the delay is over.
                if (_transitionEffect == 20)
                {
                    _transitionEffect = -1;
                }
            }

            // For offsets between -140 and -106 only the stretched circle is drawn. From -105 the
            // side bars appear, and from 0 the top and bottom bars also appear.
            if (CircleOverlayOffset != 999f && CircleOverlayOffset >= -140f)
            {
                GraphicsManager.MainSpriteBatch.Begin();
                if (CircleOverlayOffset >= -105)
                {
                    // Each side bar is 105+offset wide, covering everything left and right of the
                    // circle. At offset 0 they span x 0..105 and 375..480.
                    GraphicsManager.DrawRectangle(new Rectangle(0, 0, 105 + (int)CircleOverlayOffset, 270), Color.Black);
                    GraphicsManager.DrawRectangle(new Rectangle(375 - (int)CircleOverlayOffset, 0, 105 + (int)CircleOverlayOffset, 270), Color.Black);
                }

                if (CircleOverlayOffset >= 0)
                {
                    // Top and bottom bars fill above and below the circle once it is narrower than
                    // the frame height. At offset 35 each is 200 wide and 35 high, starting at x
                    // 140.
                    GraphicsManager.DrawRectangle(new Rectangle(105 + (int)CircleOverlayOffset, 0, 270 - (int)CircleOverlayOffset * 2, (int)CircleOverlayOffset), Color.Black);
                    GraphicsManager.DrawRectangle(new Rectangle(105 + (int)CircleOverlayOffset, 270 - (int)CircleOverlayOffset, 270 - (int)CircleOverlayOffset * 2, (int)CircleOverlayOffset), Color.Black);
                }

                // Source is the full 270x270 overlay texture; the destination square is
                // 270-2*offset on each side. At -105 it becomes 480x480 at y -105, so the circle
                // opens past the screen edges.
                GraphicsManager.Draw(GraphicsManager.CircleOverlay, new Rectangle(0, 0, 270, 270), new Rectangle(105 + (int)CircleOverlayOffset, (int)CircleOverlayOffset, 270 - (int)CircleOverlayOffset*2, 270 - (int)CircleOverlayOffset*2), Color.White);
                GraphicsManager.MainSpriteBatch.End();
            }

            // From here on, drawing goes to the screen rather than to a render target.
            GraphicsManager.SetRenderTarget(null);

            // Now draw the back buffer to the screen
            if (ConfigHelper.Palette == ConfigHelper.GamePaletteType.Atari2600 
                || GraphicsManager.PaletteLookup == null 
                || !EnablePaletteRecolour)
            {
                // Normal drawing flow
                GraphicsManager.MainSpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, sampleState, DepthStencilState.Default, RasterizerState.CullNone);
            }
            else
            {
                // FX is drawn during SpriteBatch end with an effect
                GraphicsManager.EffectPaletteSwap.Parameters["palette"].SetValue(GraphicsManager.PaletteLookup);
                // The shader gets the lookup texture, its row count and the selected palette as
                // the int value of the palette enum.
                GraphicsManager.EffectPaletteSwap.Parameters["palette_count"].SetValue(GraphicsManager.PaletteLookup.Height);
                GraphicsManager.EffectPaletteSwap.Parameters["palette_index"].SetValue((int)ConfigHelper.Palette);

                // The effect is applied when the batch ends, so everything drawn in this batch is
                // recoloured.
                GraphicsManager.MainSpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, sampleState, DepthStencilState.Default, RasterizerState.CullNone, GraphicsManager.EffectPaletteSwap);
            }

            // If shaking, draw into a random screen position
            if (DrawShake > 0)
            {
                int shake = 0;

                if (DrawShake > 10)
                {
                    // Above 10, the jump starts at 10 plus a random value from 10 up to DrawShake.
                    // For example, DrawShake 15 gives 10 + GetRandomInt(10, 15).
                    shake = 10 + GameHelper.GetRandomInt(10, DrawShake);
                }
                else
                {
                    shake = GameHelper.GetRandomInt(0, DrawShake);
                }

                _shakeFlip = !_shakeFlip;

                int offset = shake;

                // Only the horizontal position moves; size and source rectangle stay as in the
                // normal copy.
                if (_shakeFlip) offset = -offset;

                var output = new Rectangle(offset, 0, GraphicsManager.FlipRectangleDestination.Width, GraphicsManager.FlipRectangleDestination.Height);
                GraphicsManager.MainSpriteBatch.Draw(_currentModule.BackBuffer, output, GraphicsManager.FlipRectangleSource, Color.White);

                // DrawShake counts down once per drawn frame. It sets both how long the shake
                // lasts and how large it can be, so the shake weakens as it runs out, and slow
                // frames do not use it up.
                DrawShake--;
            }
            else
            {
                GraphicsManager.MainSpriteBatch.Draw(_currentModule.BackBuffer, GraphicsManager.FlipRectangleDestination, GraphicsManager.FlipRectangleSource, Color.White);
            }

            GraphicsManager.MainSpriteBatch.End();

            // Drawn after the palette pass and without the effect, so these keep their own
            // colours. Positions are given in the 480x270 frame and scaled; at 1920x1080 the scale
            // is 4, so a 30x40 source at (10,20) is drawn 120x160 at (40,80).
            if (PaletteIndependentTextures.Count > 0)
            {
                float scaleX = GraphicsManager.FlipRectangleDestination.Width / 480.0f;
                float scaleY = GraphicsManager.FlipRectangleDestination.Height / 270.0f;

                // Picture/image overlay
                foreach (PaletteIndependentTexture tex in PaletteIndependentTextures)
                {
                    // Each picture gets its own Begin/End pair.
                    GraphicsManager.MainSpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, sampleState, DepthStencilState.Default, RasterizerState.CullNone);
                    GraphicsManager.Draw(MainMenu.Palettes,
                        tex.SourceRectangle,
                        new Rectangle((int)(tex.Destination.X * scaleX), (int)(tex.Destination.Y * scaleY), (int)(tex.SourceRectangle.Width * scaleX), (int)(tex.SourceRectangle.Height * scaleY)),
                        Color.White);
                    GraphicsManager.MainSpriteBatch.End();
                }
            }

            if (ConfigHelper.DrawScanlines)
            {
                // Uses the default sampler, since only solid rectangles are drawn.
                GraphicsManager.MainSpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend);

                // More towards a mode3 recreation
                if (GraphicsManager.FlipRectangleDestination.Height >= 1080)
                {
                    // Four screen rows per frame row (1080 = 4*270). Rows 0, 2 and 3 of each group
                    // are darkened, with row 3 darkest, and row 1 is left untouched.
                    for (int i = 0; i < GraphicsManager.FlipRectangleDestination.Height; i += 4)
                    {
                        GraphicsManager.DrawRectangle(new Rectangle(0, i, GraphicsManager.FlipRectangleDestination.Width, 1), Color.Black * 0.2f);
                        GraphicsManager.DrawRectangle(new Rectangle(0, i + 2, GraphicsManager.FlipRectangleDestination.Width, 1), Color.Black * 0.2f);
                        GraphicsManager.DrawRectangle(new Rectangle(0, i + 3, GraphicsManager.FlipRectangleDestination.Width, 1), Color.Black * 0.5f);
                    }
                }
                else if (GraphicsManager.FlipRectangleDestination.Height == 810)
                {
                    // Three screen rows per frame row (810 = 3*270). Rows 0 and 2 are darkened and
                    // row 1 is left untouched.
                    for (int i = 0; i < GraphicsManager.FlipRectangleDestination.Height; i += 3)
                    {
                        GraphicsManager.DrawRectangle(new Rectangle(0, i, GraphicsManager.FlipRectangleDestination.Width, 1), Color.Black * 0.2f);
                        GraphicsManager.DrawRectangle(new Rectangle(0, i + 2, GraphicsManager.FlipRectangleDestination.Width, 1), Color.Black * 0.4f);
                    }
                }
                else
                {
                    // 1x and 2x
                    for (int i = 0; i < GraphicsManager.FlipRectangleDestination.Height; i += 2)
                    {
                        // Every other row is darkened lightly at any other height.
                        GraphicsManager.DrawRectangle(new Rectangle(0, i, GraphicsManager.FlipRectangleDestination.Width, 1), Color.Black * 0.2f);
                    }
                }

                GraphicsManager.MainSpriteBatch.End();
            }

            base.Draw(gameTime);
        }

        private void Shutdown()
        {
            // Stores window position, both volumes and the current game state from
            // GameHelper.SaveState, then writes them out in one SaveSettings call.
            if (CanSaveConfig)
            {
                ConfigHelper.WindowLeft = Window.Position.X;
                ConfigHelper.WindowTop = Window.Position.Y;
                ConfigHelper.SoundVolume = SoundManager.SoundVolume;
                ConfigHelper.MusicVolume = MusicManager.MusicVolume;
                ConfigHelper.State = GameHelper.SaveState();
                ConfigHelper.SaveSettings();
            }
        }

        private void ClosingForm(object sender, CancelEventArgs e)
        {
            // Same save as the Exit path, for a window closed directly.
            Shutdown();
        }

        private void SwitchModule(ModuleBase.Modules newModule, bool transitionEffect)
        {
            // The first call, from LoadContent, has no module yet, so the teardown of music,
            // sounds and the old module is skipped.
            if (_currentModule != null)
            {
                // Stop any playing music
                MusicManager.StopSong();

                // Recycle any leftover sounds in the module
                SoundManager.ResetSounds();

                // Kill the current module
                _currentModule.Terminate();
            }

            switch (newModule)
            {
                case ModuleBase.Modules.Load:
                    _currentModule = new Load();
                    break;
                case ModuleBase.Modules.MainMenu:
                    _currentModule = new MainMenu();
                    break;
                case ModuleBase.Modules.GameLoop:
                    _currentModule = new GameLoop();
                    break;
                case ModuleBase.Modules.ByeBye:
                    _currentModule = new ByeBye();
                    break;
                case ModuleBase.Modules.GameOver:
                    _currentModule = new GameOver();
                    break;
                case ModuleBase.Modules.Completed:
                    _currentModule = new Completed();
                    break;
                case ModuleBase.Modules.SubmitScore:
                    _currentModule = new SubmitScore();
                    break;
                case ModuleBase.Modules.Intro:
                    _currentModule = new Intro();
                    break;
            }

            // Set transition effect
            if (transitionEffect)
            {
                // A switch without a transition leaves the current tear step as it is.
                _transitionEffect = 0;
            }

            // Every new module starts with the circle overlay hidden.
            SetCircleOverlayMaxOut();

            // The settle delay is restarted, and Graphics, GameBase and the timing mode are set
            // before Initialise, so they are in place when Initialise runs.
            _moduleSettleDelay = 10;
            _currentModule.Graphics = _graphics;
            _currentModule.GameBase = this;
            _currentModule.SetTimeMode(ModuleBase.TimingMode.Accurate);
            _currentModule.Initialise();
        }
    }
}
