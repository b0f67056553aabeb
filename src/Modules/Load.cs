/*
 * Loads every shared asset in Initialise, storing the textures in GraphicsManager's and MainMenu's
 * static properties and starting the sound and music managers. The first update then leaves at
 * once for Main.StartModule.
 */
using Microsoft.Xna.Framework;
using Melkhior.Helper;

namespace Melkhior.Modules
{
    /// <summary>
    /// Loads the fonts, textures, sounds and songs, then goes to Main.StartModule.
    /// </summary>
    public class Load : ModuleBase
    {
        public override void Initialise()
        {
            base.Initialise();
            GraphicsManager.LoadFont();
            GraphicsManager.ScreenTearLeft = GraphicsManager.LoadTexture("Graphics/ScreenTearLeft");
            GraphicsManager.ScreenTearRight = GraphicsManager.LoadTexture("Graphics/ScreenTearRight");
            GraphicsManager.CircleOverlay = GraphicsManager.LoadTexture("Graphics/CircleOverlay");
            GraphicsManager.WindowBorder = GraphicsManager.LoadTexture("Graphics/WindowBorder");
            GraphicsManager.PaletteLookup = GraphicsManager.LoadTexture("Graphics/PaletteLookup");
            // This texture is the one MainMenu reads its 64x8 palette swatches from.
            MainMenu.Palettes = GraphicsManager.LoadTexture("Graphics/Palettes");
            SoundManager.Initialise();
            MusicManager.Initialise();
            // This is set last, so it stays false if any load above throws.
            Main.CanSaveConfig = true;
        }

        /// <summary>
        /// No check is made that loading finished, since Initialise does all of it synchronously
        /// before any update.
        /// </summary>
        protected override ModuleAction UpdateModule(GameTime gameTime) => Goto(Main.StartModule);

        protected override void DrawModule()
        {
            DrawCentred(130, "Loading");
        }
    }
}
