/*
 * Tests that start a TestGame, run GraphicsManager.InitialiseVideoMode with stored or default
 * sizes and each video mode, and then check the resulting zoom, screen and window sizes, window
 * position, stored config values and diagnostics output. The last test steps the game frame by
 * frame to check the transition counter, the palette shader parameters and the shake countdown.
 */
using System.IO;
using Melkhior.Helper;
using Melkhior.Modules;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;
using VideoMode = Melkhior.Helper.ConfigHelper.VideoModeType;

namespace Melkhior.Tests
{
    /// <summary>
    /// These need a 1920x1080 screen, as .ci/run's Xvfb has.
    /// </summary>
    public class VideoAndFrameTests
    {
        [Fact]
        public void WindowedWithoutAStoredSizeTakesTheZoomCentred()
        {
            var game = TestGame.Start();
            // A left edge far off the screen, yet the assertions below still expect the centred
            // position.
            ConfigHelper.WindowLeft = -99999;

            GraphicsManager.InitialiseVideoMode(-1, -1, VideoMode.Windowed, true, false);

            // On 1920x1080 the zoom is 3, so the window is 480x270 times 3, which is 1440x810.
            Assert.Equal(3, GraphicsManager.GetMaxZoom());
            Assert.Equal(1440, GraphicsManager.ScreenWidth);
            Assert.Equal(810, game.Form.ClientSize.Height);
            // X is (1920 - 1440) / 2 = 240.
            Assert.Equal(new Point(240, 117), game.Window.Position);
        }

        [Fact]
        public void StoredSizesAreClampedAndPositionsOffScreenRecentred()
        {
            var game = TestGame.Start();
            GraphicsManager.InitialiseVideoMode(300, 200, VideoMode.Windowed, false, false);
            // 300x200 is raised to 480x270, the size at zoom 1.
            Assert.Equal(480, ConfigHelper.WindowWidth);
            Assert.Equal(270, ConfigHelper.WindowHeight);

            ConfigHelper.WindowLeft = 5000;
            ConfigHelper.WindowTop = 5000;
            // Offsets of 5000 put the stored window off the screen, so it is centred as in the
            // first test.
            GraphicsManager.InitialiseVideoMode(480, 270, VideoMode.Windowed, true, false);
            Assert.Equal(1440, GraphicsManager.ScreenWidth);
            Assert.Equal(new Point(240, 117), game.Window.Position);
        }

        [Fact]
        public void ResizingTheWindowRerunsTheModeWithTheClamps()
        {
            var game = TestGame.Start();
            GraphicsManager.InitialiseVideoMode(960, 540, VideoMode.Windowed, false, false);

            game.Form.ClientSize = new System.Drawing.Size(300, 200);

            // Setting the client size runs the mode again, so the 300x200 request comes back
            // clamped to 480x270.
            Assert.Equal(new Rectangle(0, 0, 480, 270), GraphicsManager.FlipRectangleDestination);
            Assert.Equal(480, game.Form.ClientSize.Width);
        }

        [Fact]
        public void FullScreenModesCoverTheScreen()
        {
            var game = TestGame.Start();
            GraphicsManager.InitialiseVideoMode(-1, -1, VideoMode.RealFullScreen, true, false);
            Assert.Equal(1920, GraphicsManager.ScreenWidth);
            // Full screen stores -1 as the window width instead of a size.
            Assert.Equal(-1, ConfigHelper.WindowWidth);
            Assert.True(game.Window.IsBorderless);

            ConfigHelper.WindowLeft = 100;
            GraphicsManager.InitialiseVideoMode(-1, -1, VideoMode.FakeFullScreen, true, false);
            Assert.Equal(1080, GraphicsManager.ScreenHeight);
            // Fake full screen resets the stored left edge of 100 to 0.
            Assert.Equal(0, ConfigHelper.WindowLeft);
            Assert.Equal(VideoMode.FakeFullScreen, ConfigHelper.VideoMode);

            // Switches back to windowed mode after the full-screen checks.
            GraphicsManager.InitialiseVideoMode(-1, -1, VideoMode.Windowed, true, true);
        }

        [Fact]
        public void GraphicsDiagnosticsWriteTheVideoSetup()
        {
            TestGame.Start();
            ConfigHelper.GraphicsDiagnostics = true;
            GraphicsManager.InitialiseVideoMode(-1, -1, VideoMode.Windowed, false, true);
            ConfigHelper.GraphicsDiagnostics = false;

            var files = Directory.GetFiles(FileHelper.GetDiagnosticsFolder(), "*_SetVideo.txt");
            // Reads the newest-listed file and checks for the zoom the 1920x1080 screen gives.
            Assert.Contains("Zoom: 3", File.ReadAllText(files[files.Length - 1]));
        }

        [Fact]
        public void FramesComposeTheTransitionShakeAndPalette()
        {
            var game = TestGame.Start();
            ConfigHelper.Palette = ConfigHelper.GamePaletteType.C64;
            game.Go(ModuleBase.Modules.Intro);
            game.Press(Keys.Enter);
            // Pressing Enter starts the transition at 0; after 10 frames it reads 1, and after 19
            // more it reads -1.
            Assert.Equal(0, game.TransitionEffect);
            game.Frames(10);
            Assert.Equal(1, game.TransitionEffect);
            game.Frames(19);
            Assert.Equal(-1, game.TransitionEffect);

            // The menu draws with the palette pass: the palette's row of the lookup.
            var parameters = GraphicsManager.EffectPaletteSwap.Parameters;
            // C64 is row 2 of the 10-row palette lookup.
            Assert.Equal(2, TestGame.Private(parameters["palette_index"], "_value"));
            Assert.Equal(10, TestGame.Private(parameters["palette_count"], "_value"));
            ConfigHelper.Palette = ConfigHelper.GamePaletteType.Atari2600;
            game.Frames(1);
            // One frame after the switch to Atari2600, the index the test expects is still 2.
            Assert.Equal(2, TestGame.Private(parameters["palette_index"], "_value"));

            Main.DrawShake = 12;
            // A shake of 12 counts down to 0 over 12 frames.
            game.Frames(12);
            Assert.Equal(0, Main.DrawShake);

            Main.CircleOverlayOffset = 35f;
            ConfigHelper.DrawScanlines = true;
            ConfigHelper.DrawSmooth = true;
            // Draws one frame with the circle overlay, scanlines and smoothing on; the settings
            // are then turned off.
            game.Frames(1);
            ConfigHelper.DrawScanlines = false;
            ConfigHelper.DrawSmooth = false;
            Main.SetCircleOverlayMaxOut();
            ConfigHelper.Palette = ConfigHelper.GamePaletteType.Spectrum;
        }
    }
}
