/*
 * Collects a name from letter and digit keys, then on Enter posts the score and, if that works,
 * fetches the table around the returned position. _sent switches the module from typing to waiting
 * for a key that returns to MainMenu. It is set whether the calls succeeded or not, so a failed
 * post is not retried.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Melkhior.Helper;

namespace Melkhior.Modules
{
    /// <summary>
    /// The player types a name; Enter posts the score and shows the table around its place, or the
    /// server's answer; then Enter or Escape goes to MainMenu.
    /// </summary>
    public class SubmitScore : ModuleBase
    {
        private string _name = string.Empty;
        private string _message = string.Empty;
        private ScoreList _scores;
        private bool _sent;

        public override void Initialise()
        {
            base.Initialise();
            MusicManager.PlaySong(MusicManager.Music.HighScore, true);
        }

        protected override ModuleAction UpdateModule(GameTime gameTime)
        {
            if (_sent)
            {
                return Pressed(Keys.Enter) || Pressed(Keys.Escape) ? Goto(Modules.MainMenu) : ModuleAction.Continue;
            }

            // The key codes of letters and digits are their characters.
            for (var key = Keys.D0; key <= Keys.Z; key++)
            {
                // The loop also runs over codes 58 to 64, between D9 and A, which this test skips.
                // Letters come out upper case, and keys pressed in the same frame are added in
                // code order, digits first.
                if ((key <= Keys.D9 || key >= Keys.A) && Pressed(key))
                {
                    _name += (char)key;
                }
            }
            if (Pressed(Keys.Back) && _name.Length > 0)
            {
                // Each press removes one character.
                _name = _name.Substring(0, _name.Length - 1);
            }

            if (Pressed(Keys.Enter))
            {
                // An empty name only shows a message and leaves typing open.
                if (_name == string.Empty)
                {
                    _message = "Please type a name";
                    return ModuleAction.Continue;
                }

                // The int cast truncates the trail time, so 93.8 over 12 rooms posts 93 and 12.
                var result = ScoreHelper.PostScore(_name, (int)ScoreHelper.TotalRoomTime, GameLoop.RoomsVisited);
                if (result.Code == WebResult.ResultCode.Success)
                {
                    // The post's Data is parsed as the new position; Data that is not a number
                    // throws FormatException.
                    result = ScoreHelper.GetScores(int.Parse(result.Data), 3);
                }
                if (result.Code == WebResult.ResultCode.Success)
                {
                    _scores = new ScoreList(result.Data);
                    _message = string.Empty;
                }
                else
                {
                    // After either failure the returned Data is shown as the message, and _scores
                    // stays null, so no table is drawn.
                    _message = result.Data;
                }
                _sent = true;
            }
            return ModuleAction.Continue;
        }

        protected override void DrawModule()
        {
            DrawCentred(30, "Type your name");
            DrawCentred(50, _name + (_sent ? string.Empty : "_"));
            DrawCentred(80, _message);
            for (var i = 0; _scores != null && i < _scores.Count; i++)
            {
                var score = _scores[i];
                // The row whose name equals the typed one uses colour 14 and the others 15, so an
                // older score under the same name is highlighted too.
                GraphicsManager.DrawText(Font.Score, 240, 110 + i * 14, score.Position + "  " + score.Name + "  " + score.Score1 + "  " + score.Score2, GraphicsManager.Alignment.Centre, GraphicsManager.GetColour(score.Name == _name ? 14 : 15), 1);
            }
        }
    }
}
