/*
 * Runs the room-to-room walk. Initialise resets the score trail and loads the room list, then
 * EnterRoom reads a room's name, theme, exits and style from its XML node and picks the music.
 * Each update adds the frame time to the current room's clock. An arrow key with an exit records
 * the room and its time in ScoreHelper and enters the next room. Escape plays a death sound and
 * waits for Main's shake to run out before going to GameOver.
 */
using System;
using System.Xml;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Melkhior.Helper;
using Melkhior.Objects;
using Melkhior.Physics2D;

namespace Melkhior.Modules
{
    /// <summary>
    /// Walks the rooms of Data/Rooms.xml from Main.StartRoom with the arrow keys, keeping the room
    /// trail and its time in ScoreHelper, until the Exit room (Completed) or Escape (GameOver).
    /// </summary>
    public class GameLoop : ModuleBase
    {
        /// <summary>
        /// The order matches the arrow-key array in UpdateModule and the drawn exit lines, so index
        /// 0 is Up and North, 1 is Right and East, and so on.
        /// </summary>
        private static readonly string[] _directions = { "North", "East", "South", "West" };

        private XmlDocument _rooms;
        private string _roomId;
        private string _roomName;
        private RoomTheme _roomTheme;
        private string[] _exits;
        private double _roomTime;
        private bool _dying;

        /// <summary>
        /// The entries of the room trail: each room left, and the exit room.
        /// </summary>
        public static int RoomsVisited => ScoreHelper.GetTrailString().Split(new[] { ':' }, StringSplitOptions.RemoveEmptyEntries).Length;

        public override void Initialise()
        {
            base.Initialise();
            ScoreHelper.Reset(((int)GameVariation.PlayerCharacter).ToString(), GameVariation.Seed);
            P2D.Initialise(1f);
            _rooms = XmlHelper.GetXmlResourceContent("Rooms");
            Main.SetCircleOverlayMaxIn();
            EnterRoom(Main.StartRoom);
        }

        protected override ModuleAction UpdateModule(GameTime gameTime)
        {
            // The clock also runs through the dying frames, and EnterRoom sets it back to zero.
            _roomTime += gameTime.ElapsedGameTime.TotalSeconds;

            // The circle overlay opens 3 pixels a frame until it is past the -140 cutoff.
            if (Main.CircleOverlayOffset > -141f)
            {
                Main.CircleOverlayOffset -= 3f;
            }

            // The game is over once the shake has run down.
            if (_dying)
            {
                // While dying, no keys are read. The move to GameOver happens on the first frame
                // that DrawShake is zero or less.
                return Main.DrawShake > 0 ? ModuleAction.Continue : Goto(Modules.GameOver);
            }

            if (Pressed(Keys.Escape))
            {
                // The sound is picked by offset, DeathStamperlot plus the character's number, so
                // the SFX members from DeathStamperlot on must follow PlayerCharacterType's order.
                SoundManager.PlaySound(SoundManager.SFX.DeathStamperlot + (int)GameVariation.PlayerCharacter);
                Main.DrawShake = 30;
                _dying = true;
                return ModuleAction.Continue;
            }

            // FindIndex returns the first pressed key in Up, Right, Down, Left order, so with two
            // arrows pressed the earlier one wins. A result of -1 means no arrow was pressed.
            var direction = Array.FindIndex(new[] { Keys.Up, Keys.Right, Keys.Down, Keys.Left }, Pressed);
            if (direction >= 0)
            {
                // An empty string marks a missing exit; EnterRoom stores one for each absent
                // attribute.
                if (_exits[direction] == string.Empty)
                {
                    SoundManager.PlaySound(SoundManager.SFX.Reject);
                }
                else
                {
                    SoundManager.PlaySound(SoundManager.SFX.Door);
                    // The room is logged with its time before EnterRoom zeroes _roomTime. A room
                    // is logged only when it is left, or at once if it is the exit.
                    ScoreHelper.AddRoom(_roomId, _roomTime);
                    return EnterRoom(_exits[direction]);
                }
            }
            return ModuleAction.Continue;
        }

        private ModuleAction EnterRoom(string roomId)
        {
            // Every Get call below reads attributes of this node, so the data source must be set
            // first.
            XmlHelper.SetDataSource(_rooms.SelectSingleNode("Rooms/Room[@Id='" + roomId + "']"));
            _roomId = roomId;
            _roomTime = 0;
            // A room with no Name attribute shows its id instead.
            _roomName = XmlHelper.GetString("@Name", roomId);
            _roomTheme = (RoomTheme)XmlHelper.GetEnum("@Theme", typeof(RoomTheme), RoomTheme.Blank.ToString());
            // Reads the North, East, South and West attributes in _directions order. For example,
            // a room with only South="Hall" gives { "", "", "Hall", "" }.
            _exits = Array.ConvertAll(_directions, d => XmlHelper.GetString("@" + d, string.Empty));
            var style = (RoomStyle)XmlHelper.GetEnum("@Style", typeof(RoomStyle), RoomStyle.None.ToString());

            switch (style)
            {
                case RoomStyle.CastleAttic:
                case RoomStyle.CastleAtticHex:
                    MusicManager.PlaySong(MusicManager.Music.InGameAttic, true);
                    break;
                case RoomStyle.Caves:
                case RoomStyle.Basement:
                case RoomStyle.BasementHex:
                    MusicManager.PlaySong(MusicManager.Music.InGameCaverns, true);
                    break;
                case RoomStyle.StairsDownLeft:
                case RoomStyle.StairsDownRight:
                    MusicManager.PlaySong(MusicManager.Music.InGameStairs, true);
                    break;
                // None, Exit and every style not listed above get the castle song.
                default:
                    MusicManager.PlaySong(MusicManager.Music.InGameCastle, true);
                    break;
            }

            // An Exit room adds itself to the trail with time 0 and ends the game at once, after
            // its music has already been started.
            if (style == RoomStyle.Exit)
            {
                ScoreHelper.AddRoom(roomId, 0);
                return Goto(Modules.Completed);
            }
            return ModuleAction.Continue;
        }

        protected override void DrawModule()
        {
            // The theme's enum number is used as the colour index of the border.
            GraphicsManager.DrawWindowBorder(40, 30, 400, 210, Color.Black, GraphicsManager.GetColour((int)_roomTheme));
            DrawCentred(60, _roomName);
            for (var i = 0; i < _exits.Length; i++)
            {
                if (_exits[i] != string.Empty)
                {
                    // Exits are drawn at North 110, East 130, South 150 and West 170. A missing
                    // exit leaves a gap rather than moving the others up.
                    DrawCentred(110 + i * 20, _directions[i]);
                }
            }
        }
    }
}
