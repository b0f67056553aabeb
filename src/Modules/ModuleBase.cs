using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Melkhior.Helper;

namespace Melkhior.Modules
{
    /// <summary>
    /// A screen of the game. Main sets Graphics, GameBase and the timing mode, then calls
    /// Initialise; each frame it calls Update, which says whether to go on, go to TargetModule or
    /// exit, and Draw; it calls Terminate when it switches away.
    /// </summary>
    public abstract class ModuleBase
    {
        public enum Modules
        {
            Load,
            Intro,
            MainMenu,
            GameLoop,
            GameOver,
            Completed,
            SubmitScore,
            ByeBye
        }

        public enum ModuleAction
        {
            Continue,
            Goto,
            Exit
        }

        public enum TimingMode
        {
            Accurate
        }

        private KeyboardState _keys;
        private KeyboardState _lastKeys;

        public Modules TargetModule { get; private set; }

        public bool UseTransitionEffect { get; private set; }

        public GraphicsDeviceManager Graphics { get; set; }

        public Game GameBase { get; set; }

        /// <summary>
        /// The 480x270 frame that Main scales to the window.
        /// </summary>
        public RenderTarget2D BackBuffer { get; private set; }

        public virtual void Initialise()
        {
            BackBuffer = new RenderTarget2D(GameBase.GraphicsDevice, 480, 270);
            // A key still held from the last module does not count as pressed here.
            _keys = Keyboard.GetState();
        }

        public virtual void Terminate()
        {
        }

        /// <summary>
        /// Accurate runs a fixed step of 60 frames a second.
        /// </summary>
        public void SetTimeMode(TimingMode mode)
        {
            GameBase.TargetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
        }

        public ModuleAction Update(GameTime gameTime)
        {
            _lastKeys = _keys;
            _keys = Keyboard.GetState();
            return UpdateModule(gameTime);
        }

        /// <summary>
        /// Draws into BackBuffer, which is still the render target when this returns, so Main can
        /// draw its overlays into it.
        /// </summary>
        public void Draw(GameTime gameTime)
        {
            GraphicsManager.SetRenderTarget(BackBuffer);
            GameBase.GraphicsDevice.Clear(Color.Black);
            GraphicsManager.MainSpriteBatch.Begin();
            DrawModule();
            GraphicsManager.MainSpriteBatch.End();
        }

        protected abstract ModuleAction UpdateModule(GameTime gameTime);

        protected abstract void DrawModule();

        /// <summary>
        /// True when the key went down since the last Update.
        /// </summary>
        protected bool Pressed(Keys key) => _keys.IsKeyDown(key) && !_lastKeys.IsKeyDown(key);

        protected ModuleAction Goto(Modules module, bool transitionEffect = false)
        {
            TargetModule = module;
            UseTransitionEffect = transitionEffect;
            return ModuleAction.Goto;
        }

        protected static void DrawCentred(int y, string text)
        {
            GraphicsManager.DrawText(Font.Main, 240, y, text, GraphicsManager.Alignment.Centre, GraphicsManager.GetColour(15), 1);
        }
    }
}
