using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Melkhior.Helper;

namespace Melkhior.Modules
{
    /// <summary>
    /// The end of a lost game: the time and the rooms visited, then Enter goes to SubmitScore.
    /// </summary>
    public class GameOver : ModuleBase
    {
        protected virtual string Title => "Game Over";

        protected virtual MusicManager.Music Song => MusicManager.Music.GameOver;

        public override void Initialise()
        {
            base.Initialise();
            MusicManager.PlaySong(Song, true);
        }

        protected override ModuleAction UpdateModule(GameTime gameTime) => Pressed(Keys.Enter) ? Goto(Modules.SubmitScore) : ModuleAction.Continue;

        protected override void DrawModule()
        {
            DrawCentred(80, Title);
            // Shown as a Score shows its seconds.
            DrawCentred(120, "Time " + new Score("0||" + (int)ScoreHelper.TotalRoomTime + "|0").Score1);
            DrawCentred(140, "Rooms visited " + GameLoop.RoomsVisited);
            DrawCentred(200, "Press Enter");
        }
    }

    /// <summary>
    /// The end of a won game.
    /// </summary>
    public class Completed : GameOver
    {
        protected override string Title => "Completed";

        protected override MusicManager.Music Song => MusicManager.Music.Ending;
    }
}
