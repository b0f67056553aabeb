/*
 * Drives whole game modules through the TestGame harness: Go switches to a module, Frames runs
 * update frames, and Press and Type send keys. After each step the tests check the active module
 * type, the current music and global state. Together they cover the intro, the main menu's palette
 * and character choices, exiting, a scripted walk to the exit room, a death and game over. Values
 * that tests change and later tests rely on, such as the palette, are set back at the end.
 */
using System.IO;
using Melkhior.Helper;
using Melkhior.Modules;
using Melkhior.Objects;
using Microsoft.Xna.Framework.Input;
using Xunit;
using Music = Melkhior.Helper.MusicManager.Music;

namespace Melkhior.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void TheIntroPlaysUntilEnterGoesToTheMenu()
        {
            var game = TestGame.Start();
            game.Go(ModuleBase.Modules.Intro);
            // After 5 frames the intro music is playing and the module is still Intro.
            game.Frames(5);
            Assert.Equal(Music.Intro, MusicManager.CurrentSongType);
            Assert.IsType<Intro>(game.Module);

            game.Press(Keys.Enter);

            Assert.IsType<MainMenu>(game.Module);
        }

        [Fact]
        public void ThePaletteItemChangesThePaletteAndItsSwatch()
        {
            var game = TestGame.Start();
            ConfigHelper.Palette = ConfigHelper.GamePaletteType.Spectrum;
            game.Go(ModuleBase.Modules.MainMenu);
            Assert.True(Main.EnablePaletteRecolour);

            // Down moves to the palette item and Right steps from Spectrum to Pico8. The menu then
            // shows exactly one palette-independent swatch, taken from source row Y 8.
            game.Type(Keys.Down, Keys.Right);
            Assert.Equal(ConfigHelper.GamePaletteType.Pico8, ConfigHelper.Palette);
            Assert.Equal(8, Assert.Single(Main.PaletteIndependentTextures).SourceRectangle.Y);
            // Two Lefts from Pico8 pass Spectrum and land on MutedSpeccy, so the order runs
            // MutedSpeccy, Spectrum, Pico8.
            game.Type(Keys.Left, Keys.Left);
            Assert.Equal(ConfigHelper.GamePaletteType.MutedSpeccy, ConfigHelper.Palette);

            // Leaving the menu must empty the swatch list; the palette is then set back to
            // Spectrum for later tests.
            game.Go(ModuleBase.Modules.Intro);
            Assert.Empty(Main.PaletteIndependentTextures);
            ConfigHelper.Palette = ConfigHelper.GamePaletteType.Spectrum;
        }

        [Fact]
        public void StartChoosesACharacterAndGoesToTheGame()
        {
            var game = TestGame.Start();
            GameVariation.PlayerCharacter = PlayerCharacterType.Lester;
            GameVariation.Seed = "seed";
            game.Go(ModuleBase.Modules.MainMenu);

            game.Press(Keys.Enter);
            Assert.Equal(Music.CharSelection, MusicManager.CurrentSongType);
            // Right moves the selection from Lester to Stamperlot, and Enter starts the game with
            // a new seed in place of "seed".
            game.Type(Keys.Right, Keys.Enter);

            Assert.IsType<GameLoop>(game.Module);
            Assert.Equal(PlayerCharacterType.Stamperlot, GameVariation.PlayerCharacter);
            Assert.NotEqual("seed", GameVariation.Seed);
        }

        [Fact]
        public void ExitSaysGoodbyeThenSavesAndCloses()
        {
            var game = TestGame.Start();
            game.Go(ModuleBase.Modules.MainMenu);
            File.Delete(TestGame.SettingsFile);
            var closes = game.CloseRequests;

            // Up then Enter picks the exit item. ByeBye must not ask to close within the first 50
            // frames, must ask by 100, and must write the settings file.
            game.Type(Keys.Up, Keys.Enter);
            Assert.IsType<ByeBye>(game.Module);
            game.Frames(50);
            Assert.Equal(closes, game.CloseRequests);
            game.Frames(50);

            Assert.True(game.CloseRequests > closes);
            Assert.True(File.Exists(TestGame.SettingsFile));
        }

        [Fact]
        public void WalkingToTheExitRoomCompletesWithTheTrail()
        {
            var game = TestGame.Start();
            game.Go(ModuleBase.Modules.GameLoop);
            // The circle overlay starts at 135 and is at -48 after 61 frames, a drop of 183.
            Assert.Equal(135f, Main.CircleOverlayOffset);
            game.Frames(61);
            Assert.Equal(-48f, Main.CircleOverlayOffset);
            Assert.Equal(Music.InGameCastle, MusicManager.CurrentSongType);

            // Up and 120 frames take the player into the next room; the Rights then walk on,
            // passing a room with the stairs music, until the exit room completes the game.
            game.Press(Keys.Up);
            game.Frames(120);
            game.Type(Keys.Right);
            Assert.Equal(Music.InGameStairs, MusicManager.CurrentSongType);
            game.Type(Keys.Right, Keys.Right);

            Assert.IsType<Completed>(game.Module);
            // As in ScoreTests, each trail entry is a room id followed by the whole seconds spent
            // there, for example room 001 with 1 second gives "0011". The seconds add up to 3 of
            // the 3.117 total.
            Assert.Equal("0011:0022:0040:0050:0060:", ScoreHelper.GetTrailString());
            Assert.Equal(5, GameLoop.RoomsVisited);
            // The total is 187 frames at 60 per second, about 3.117 seconds, compared to 3 decimal
            // places.
            Assert.Equal(187 / 60.0, ScoreHelper.TotalRoomTime, 3);
            game.Frames(1);
            Assert.Equal(Music.Ending, MusicManager.CurrentSongType);
        }

        [Fact]
        public void AMissingExitIsRejectedAndEscapeLosesTheGame()
        {
            var game = TestGame.Start();
            GameVariation.PlayerCharacter = PlayerCharacterType.Zouch;
            game.Go(ModuleBase.Modules.GameLoop);
            // Moving UpTime forward keeps the repeat gap from holding back the Reject sound.
            Main.UpTime += 1000;

            // Walking left where there is no exit plays Reject and adds nothing to the trail.
            game.Press(Keys.Left);
            Assert.Contains("Reject", SoundManager.GetState());
            Assert.Equal(string.Empty, ScoreHelper.GetTrailString());

            // Escape kills the character, playing the character's own death sound and starting the
            // screen shake; GameOver follows 30 frames later.
            game.Press(Keys.Escape);
            Assert.Contains("DeathZouch", SoundManager.GetState());
            Assert.Equal(29, Main.DrawShake);
            game.Frames(30);
            Assert.IsType<GameOver>(game.Module);
        }

        [Fact]
        public void GameOverGoesToSubmitScoreOnEnter()
        {
            var game = TestGame.Start();
            game.Go(ModuleBase.Modules.GameOver);
            Assert.Equal(Music.GameOver, MusicManager.CurrentSongType);

            game.Press(Keys.Enter);

            Assert.IsType<SubmitScore>(game.Module);
        }
    }
}
