/*
 * Shows the title while the intro song plays once. It moves to MainMenu when the song ends or when
 * Enter, Space or Escape is pressed, whichever comes first.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Melkhior.Helper;

namespace Melkhior.Modules
{
    /// <summary>
    /// The title screen, shown while the intro song plays.
    /// </summary>
    public class Intro : ModuleBase
    {
        public override void Initialise()
        {
            base.Initialise();
            MusicManager.PlaySong(MusicManager.Music.Intro, false);
        }

        protected override ModuleAction UpdateModule(GameTime gameTime)
        {
            if (MusicManager.SongEnded || Pressed(Keys.Enter) || Pressed(Keys.Space) || Pressed(Keys.Escape))
            {
                return Goto(Modules.MainMenu, true);
            }
            return ModuleAction.Continue;
        }

        protected override void DrawModule()
        {
            DrawCentred(100, "Melkhior's Mansion");
            DrawCentred(160, "Press Enter");
        }
    }
}
