/*
 * Runs the main menu in two states. In the item list, Up and Down move the selection, and Left and
 * Right cycle the palette while Palette is selected. Start opens a character choice, where Enter
 * stores the character, draws a new seed and starts GameLoop, and Escape returns to the list. A
 * swatch of the current palette is added to Main's palette-independent textures in Initialise and
 * removed in Terminate, since that list belongs to Main and not to this module.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Melkhior.Helper;
using Melkhior.Objects;

namespace Melkhior.Modules
{
    /// <summary>
    /// Start (through the character selection), Palette and Exit, moved through with Up and Down
    /// and chosen with Enter.
    /// </summary>
    public class MainMenu : ModuleBase
    {
        private static readonly string[] _items = { "Start", "Palette", "Exit" };
        /// <summary>
        /// This counts GraphicsManager.Palette, not ConfigHelper.GamePaletteType, so cycling
        /// reaches only the palettes the former has.
        /// </summary>
        private static readonly int _paletteCount = Enum.GetValues(typeof(GraphicsManager.Palette)).Length;
        private static readonly int _characterCount = Enum.GetValues(typeof(PlayerCharacterType)).Length;

        private readonly PaletteIndependentTexture _swatch = new PaletteIndependentTexture { Destination = new Vector2(208, 220) };
        private int _item;
        private bool _choosingCharacter;
        private PlayerCharacterType _character;

        /// <summary>
        /// A 64x8 swatch for each palette, one under the other in ConfigHelper.GamePaletteType's
        /// order.
        /// </summary>
        public static Texture2D Palettes { get; set; }

        public override void Initialise()
        {
            base.Initialise();
            MusicManager.PlaySong(MusicManager.Music.Title, true);
            Main.EnablePaletteRecolour = true;
            _character = GameVariation.PlayerCharacter;
            // The swatch row starts at the palette's number times 8. For example, C64 (2) reads
            // from y = 16.
            _swatch.SourceRectangle = new Rectangle(0, (int)ConfigHelper.Palette * 8, 64, 8);
            Main.PaletteIndependentTextures.Add(_swatch);
        }

        public override void Terminate()
        {
            Main.PaletteIndependentTextures.Remove(_swatch);
        }

        protected override ModuleAction UpdateModule(GameTime gameTime)
        {
            var step = Pressed(Keys.Left) ? -1 : Pressed(Keys.Right) ? 1 : 0;

            if (_choosingCharacter)
            {
                // Adding the count before the modulo keeps the result non-negative. From 0 with
                // Left, (0 − 1 + n) % n = n − 1, which wraps to the last character.
                _character = (PlayerCharacterType)(((int)_character + step + _characterCount) % _characterCount);
                if (Pressed(Keys.Enter))
                {
                    GameVariation.PlayerCharacter = _character;
                    // The seed is renewed for each new game, after the character is stored.
                    GameVariation.NewSeed();
                    return Goto(Modules.GameLoop, true);
                }
                if (Pressed(Keys.Escape))
                {
                    _choosingCharacter = false;
                    MusicManager.PlaySong(MusicManager.Music.Title, true);
                }
                return ModuleAction.Continue;
            }

            // Up adds length − 1, which is −1 modulo the length. From Start (0), Up gives (0 + 2)
            // % 3 = 2, which is Exit. Down and Up pressed together give (0 + 1 + 2) % 3 = 0, so
            // they cancel out.
            _item = (_item + (Pressed(Keys.Down) ? 1 : 0) + (Pressed(Keys.Up) ? _items.Length - 1 : 0)) % _items.Length;

            if (_items[_item] == "Palette" && step != 0)
            {
                // A stored number at or above _paletteCount is first folded back into range. With
                // a count of n, the value n with Right gives (0 + 1 + n) % n = 1.
                ConfigHelper.Palette = (ConfigHelper.GamePaletteType)(((int)ConfigHelper.Palette % _paletteCount + step + _paletteCount) % _paletteCount);
                _swatch.SourceRectangle = new Rectangle(0, (int)ConfigHelper.Palette * 8, 64, 8);
                SoundManager.PlaySound(SoundManager.SFX.Palette);
            }

            if (Pressed(Keys.Enter))
            {
                // Enter on Palette does nothing; only Start and Exit act on it.
                if (_items[_item] == "Start")
                {
                    _choosingCharacter = true;
                    MusicManager.PlaySong(MusicManager.Music.CharSelection, true);
                }
                if (_items[_item] == "Exit")
                {
                    return Goto(Modules.ByeBye);
                }
            }
            return ModuleAction.Continue;
        }

        protected override void DrawModule()
        {
            DrawCentred(40, "Melkhior's Mansion");
            if (_choosingCharacter)
            {
                DrawCentred(100, "Choose your character");
                DrawCentred(130, "< " + _character + " >");
                return;
            }
            for (var i = 0; i < _items.Length; i++)
            {
                DrawCentred(100 + i * 20, (i == _item ? "> " : string.Empty) + _items[i]);
            }
            // The cast assumes both palette enums share their numbering.
            DrawCentred(200, GraphicsManager.GetPaletteDescription((GraphicsManager.Palette)ConfigHelper.Palette));
        }
    }
}
