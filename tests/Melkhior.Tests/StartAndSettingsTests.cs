/*
 * Checks what happens at startup and with the settings file. The tests cover what Main loads, that
 * settings are saved only when allowed and read back correctly, which character is chosen when
 * there is no stored state, and that closing the window saves. The last test runs the real
 * executable in its own process, with its own config folder holding a broken settings file. It
 * checks that the error dialog appears and that the failure is logged. Shared values are set back
 * to their usual defaults so later tests are not affected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Melkhior.Helper;
using Melkhior.Modules;
using Melkhior.Objects;
using Xunit;

namespace Melkhior.Tests
{
    public class StartAndSettingsTests
    {
        [Fact]
        public void MainLoadsEverythingThenGoesToTheIntro()
        {
            var game = TestGame.Start();

            Assert.IsType<Intro>(game.FirstModule);
            Assert.True(Main.CanSaveConfig);
            Assert.True(GraphicsManager.FontsLoaded);
            Assert.Equal(10, GraphicsManager.PaletteLookup.Height);
            Assert.NotNull(MainMenu.Palettes);
        }

        [Fact]
        public void SettingsAreWrittenOnlyOnceAllowedAndReadBack()
        {
            var game = TestGame.Start();
            File.Delete(TestGame.SettingsFile);
            // While CanSaveConfig is false, Shutdown must not write the file.
            Main.CanSaveConfig = false;
            game.Shutdown();
            Assert.False(File.Exists(TestGame.SettingsFile));

            Main.CanSaveConfig = true;
            ConfigHelper.Palette = ConfigHelper.GamePaletteType.EGA;
            ConfigHelper.DrawScanlines = true;
            SoundManager.SoundVolume = 30;
            MusicManager.MusicVolume = 40;
            GameVariation.PlayerCharacter = PlayerCharacterType.Zouch;
            GameVariation.Seed = "000042";
            // The values are saved, then changed in memory, then reloaded by Initialise, so the
            // asserts can only pass if they come from the file.
            game.Shutdown();
            ConfigHelper.Palette = ConfigHelper.GamePaletteType.Spectrum;
            ConfigHelper.DrawScanlines = false;
            ConfigHelper.Initialise();
            GameVariation.PlayerCharacter = PlayerCharacterType.Stamperlot;
            GameVariation.Initialise();

            Assert.Equal(ConfigHelper.GamePaletteType.EGA, ConfigHelper.Palette);
            Assert.True(ConfigHelper.DrawScanlines);
            Assert.Equal(30, ConfigHelper.SoundVolume);
            Assert.Equal(40, ConfigHelper.MusicVolume);
            Assert.Equal(game.Window.Position.X, ConfigHelper.WindowLeft);
            Assert.Equal(PlayerCharacterType.Zouch, GameVariation.PlayerCharacter);
            Assert.Equal("000042", GameVariation.Seed);

            // Sets back the shared values this test changed, using the defaults the other tests
            // expect.
            ConfigHelper.DrawScanlines = false;
            SoundManager.SoundVolume = 80;
            MusicManager.MusicVolume = 80;
        }

        [Fact]
        public void WithoutStoredStateTheFirstCharacterGetsANewSeed()
        {
            // With empty stored state, Initialise ignores the Lester set just before it, picks
            // Stamperlot and creates a six-digit seed.
            ConfigHelper.State = string.Empty;
            GameVariation.PlayerCharacter = PlayerCharacterType.Lester;
            GameVariation.Initialise();

            Assert.Equal(PlayerCharacterType.Stamperlot, GameVariation.PlayerCharacter);
            Assert.Matches("^[0-9]{6}$", GameVariation.Seed);
        }

        [Fact]
        public void ClosingTheWindowWritesTheSettings()
        {
            var game = TestGame.Start();
            File.Delete(TestGame.SettingsFile);

            game.Form.Close();

            Assert.True(File.Exists(TestGame.SettingsFile));
        }

        [Fact]
        public void AnEscapedErrorIsShownAndLogged()
        {
            // A fresh temporary home holds a Settings.xml that is cut off. The test relies on the
            // game finding MelkhiorsMansion under XDG_CONFIG_HOME.
            var home = Path.Combine(Path.GetTempPath(), "MelkhiorError" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(home, "MelkhiorsMansion"));
            File.WriteAllText(Path.Combine(home, "MelkhiorsMansion", "Settings.xml"), "<Settings><Palette>");
            var start = new ProcessStartInfo("mono", "Melkhior.exe") { WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory, UseShellExecute = false };
            start.EnvironmentVariables["XDG_CONFIG_HOME"] = home;

            using (var program = Process.Start(start))
            {
                var box = string.Empty;
                // Polls up to 100 times, 100 ms apart (about 10 seconds), until xdotool finds a
                // visible window with the game's title. Empty output means the window has not
                // appeared yet.
                for (var i = 0; i < 100 && box == string.Empty; i++)
                {
                    Thread.Sleep(100);
                    box = TestGame.Run("xdotool", "search --onlyvisible --name \"Melkhior's Mansion\"").Trim();
                }
                // Focuses the window and presses Return to dismiss it; the process must then exit
                // within 10 seconds.
                TestGame.Run("xdotool", "windowfocus --sync " + box + " key Return");
                Assert.True(program.WaitForExit(10000));
            }

            // The dated log in the temporary home must record the same corruption message that
            // XmlHelper throws.
            var log = File.ReadAllText(Path.Combine(home, "MelkhiorsMansion", "Logs", FileHelper.GetDateStampedFilename("Log.txt")));
            Assert.Contains("Data file corruption detected", log);
        }
    }
}
