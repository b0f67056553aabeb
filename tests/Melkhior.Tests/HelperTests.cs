/*
 * Runs the game's static helpers through xUnit facts: music and sound playback, XML data reading,
 * drawing and colour lookups, and the physics world. Tests that need loaded content or audio call
 * TestGame.Start first. The managers keep static state that every test shares, so tests that
 * change volume, fade or culture set them back before returning. Timing checks depend on
 * Thread.Sleep for real audio time and on moving Main.UpTime forward for the sound repeat gap.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using ChaiFoxes.FMODAudio;
using Melkhior.Helper;
using Melkhior.Iso;
using Melkhior.Objects;
using Melkhior.Physics2D;
using Microsoft.Xna.Framework;
using Xunit;
using Music = Melkhior.Helper.MusicManager.Music;
using SFX = Melkhior.Helper.SoundManager.SFX;

namespace Melkhior.Tests
{
    public class HelperTests
    {
        /// <summary>
        /// Reads MusicManager's private static _currentSong by reflection, so tests can check the
        /// real channel volume and not just the stored setting. If that field is renamed, GetField
        /// returns null and every use of this property throws.
        /// </summary>
        private static SoundChannel CurrentSong => (SoundChannel)typeof(MusicManager).GetField("_currentSong", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        [Fact]
        public void SongsPlayPauseLoopAndEnd()
        {
            TestGame.Start();
            MusicManager.StopSong();
            // The song starts without looping at 1900; the asserts below expect that asking again
            // for the same song, or for Music.None, leaves this playback running from the same
            // position.
            MusicManager.PlaySong(Music.Ending, false, 1900);
            MusicManager.PlaySong(Music.Ending, true);
            MusicManager.PlaySong(Music.None, true);
            Assert.Equal(Music.Ending, MusicManager.CurrentSongType);
            Assert.InRange(MusicManager.SongPosition, 1900u, 1999u);

            // While paused, 150 ms is not enough to reach the end; once resumed, the same wait
            // must be, so the start point of 1900 has to lie within that wait of the track's end.
            MusicManager.PauseSong();
            Thread.Sleep(150);
            Assert.False(MusicManager.SongEnded);
            MusicManager.ResumeSong();
            Thread.Sleep(150);
            Assert.True(MusicManager.SongEnded);

            MusicManager.StopSong();
            // A looped song never reports an end, but StopSong makes SongEnded true and sets the
            // current type back to None.
            MusicManager.PlaySong(Music.Ending, true, 1900);
            Thread.Sleep(150);
            Assert.False(MusicManager.SongEnded);
            MusicManager.StopSong();
            Assert.True(MusicManager.SongEnded);
            Assert.Equal(Music.None, MusicManager.CurrentSongType);
        }

        [Fact]
        public void MusicVolumeIsClampedAndFadesToAStop()
        {
            TestGame.Start();
            MusicManager.PlaySong(Music.Title, true);
            // 150 gives a channel volume of 1f and -5 reads back as 0, so the setting is held
            // between 0 and 100.
            MusicManager.MusicVolume = 150;
            Assert.Equal(1f, CurrentSong.Volume);
            MusicManager.MusicVolume = -5;
            Assert.Equal(0, MusicManager.MusicVolume);
            MusicManager.MusicVolume = 50;

            // With the volume at 50, one fade step takes the channel from 0.5 to 0.49 and returns
            // false because the fade has not finished; ClearSongFade puts it back to 0.5.
            MusicManager.ClearSongFade();
            Assert.False(MusicManager.IncreaseSongFade());
            Assert.Equal(0.49f, CurrentSong.Volume);
            MusicManager.ClearSongFade();
            Assert.Equal(0.5f, CurrentSong.Volume);
            // Starting from a cleared fade, the 50th call is the first to return true, since 50
            // steps of 0.01 take 0.5 down to 0; at that point the song has been stopped.
            var calls = 1;
            while (!MusicManager.IncreaseSongFade())
            {
                calls++;
            }
            Assert.Equal(50, calls);
            Assert.Equal(Music.None, MusicManager.CurrentSongType);

            // Clears the fade and sets the volume back to 80, the value the other tests also
            // restore, because MusicManager is shared.
            MusicManager.ClearSongFade();
            MusicManager.MusicVolume = 80;
        }

        [Fact]
        public void SoundsKeepTheirRepeatGapAndQueue()
        {
            TestGame.Start();
            // Moves UpTime forward so that an earlier Door sound in the shared state cannot block
            // the first play here.
            Main.UpTime += 1000;
            Assert.NotNull(SoundManager.PlaySound(SFX.Door));
            // A second Door at the same UpTime gives null because of the repeat gap; 10 more units
            // are enough to allow it again.
            Assert.Null(SoundManager.PlaySound(SFX.Door));
            Main.UpTime += 10;
            Assert.NotNull(SoundManager.PlaySound(SFX.Door));

            // The last argument delays the sound by refreshes: Pop is missing after the first
            // Refresh and plays after the second. Its 0.4 matches 50% of the sound volume of 80
            // that the tests leave set.
            SoundManager.QueueSound(SFX.Pop, 50, 2);
            SoundManager.Refresh();
            Assert.DoesNotContain("Pop", SoundManager.GetState());
            SoundManager.Refresh();
            Assert.Contains("Pop - 0.4", SoundManager.GetState());

            // After 250 ms the short sounds have finished, and Refresh drops their channels.
            Thread.Sleep(250);
            SoundManager.Refresh();
            Assert.Contains("Channels: 0", SoundManager.GetState());
        }

        [Fact]
        public void SoundVolumeIsClampedAndResetStopsTheLongSounds()
        {
            TestGame.Start();
            var door = SoundManager.PlaySound(SFX.Door, 100, true, false);
            var step = SoundManager.PlaySound(SFX.Step1, 100, true, false);
            // 150 is held at 100, and the Door channel reaches full volume, 1f.
            SoundManager.SoundVolume = 150;
            Assert.Equal(100, SoundManager.SoundVolume);
            Assert.Equal(1f, door.Channel.Volume);
            SoundManager.SoundVolume = 80;

            SoundManager.QueueSound(SFX.Pop, 100, 1);
            // The asserts expect ResetSounds to stop Door while Step1 keeps playing, and to empty
            // the queue so the queued Pop never starts.
            SoundManager.ResetSounds();
            SoundManager.Refresh();

            Assert.False(door.Channel.IsPlaying);
            Assert.True(step.Channel.IsPlaying);
            Assert.DoesNotContain("Pop", SoundManager.GetState());
        }

        [Fact]
        public void DataLoadsFromTheContentAndFromAFile()
        {
            TestGame.Start();
            // Later getters read relative to the first Room node of the Rooms content, so "@Id" is
            // that room's attribute.
            XmlHelper.SetDataSource(XmlHelper.GetXmlResourceContent("Rooms").SelectSingleNode("Rooms/Room"));
            Assert.Equal("001", XmlHelper.GetString("@Id", string.Empty));

            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<Data/>");
            Assert.Equal("Data", XmlHelper.GetXmlResourceContentFromFile(file).DocumentElement.Name);
            File.WriteAllText(file, "<Data>");
            // A file whose element is never closed throws a plain Exception with this message.
            // Assert.Throws needs that exact type, not a subclass.
            Assert.Equal("Data file corruption detected", Assert.Throws<Exception>(() => XmlHelper.GetXmlResourceContentFromFile(file)).Message);
            File.Delete(file);
            // Once the file is deleted, the same call fails with "File not found".
            Assert.Equal("File not found", Assert.Throws<Exception>(() => XmlHelper.GetXmlResourceContentFromFile(file)).Message);
        }

        [Fact]
        public void GettersReadElementsAttributesAndDefaults()
        {
            // This overload takes XML text and the root element name, so the test does not need
            // the game content or TestGame.Start.
            XmlHelper.SetDataSource("<Thing Style='Caves'><Name>Hall</Name><Flag>True</Flag><Count>7</Count><Words>a b</Words>"
                + "<Scale>1.5</Scale><Two>1 2</Two><Three>1 2 3</Three><Range>0.5 2.5</Range></Thing>", "Thing");

            Assert.Equal("Hall", XmlHelper.GetString("Name", string.Empty));
            Assert.Equal("none", XmlHelper.GetString("@Missing", "none"));
            Assert.Equal(new List<string> { "a", "b" }, XmlHelper.GetStringList("Words", string.Empty));
            Assert.True(XmlHelper.GetBool("Flag", false));
            Assert.True(XmlHelper.GetBool("Missing", true));
            Assert.Equal(7, XmlHelper.GetInt("Count", 0));
            Assert.Equal(new[] { 1, 2, 3 }, XmlHelper.GetIntArray("Three", string.Empty));
            Assert.Equal(1.5f, XmlHelper.GetFloat("Scale", 0f));
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE the decimal separator is a comma; a missing node must still give the
            // default. The culture is set back afterwards because it belongs to the test thread.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            Assert.Equal(0.5f, XmlHelper.GetFloat("Missing", 0.5f));
            CultureInfo.CurrentCulture = culture;
            Assert.Equal(RoomStyle.Caves, XmlHelper.GetEnum("@Style", typeof(RoomStyle), "None"));
            // Space-separated numbers fill the components in order: "1 2" gives Y and Height 2, "1
            // 2 3" gives Z, Depth and B 3. For a missing node, GetRange parses its default string
            // "1 2" instead.
            Assert.Equal(2, XmlHelper.GetPoint2("Two", string.Empty).Y);
            Assert.Equal(3, XmlHelper.GetPoint3("Three", string.Empty).Z);
            Assert.Equal(2, XmlHelper.GetSize2("Two", string.Empty).Height);
            Assert.Equal(3, XmlHelper.GetSize3("Three", string.Empty).Depth);
            Assert.Equal(2, XmlHelper.GetRange("Missing", "1 2").Max);
            Assert.Equal(2.5f, XmlHelper.GetRangeFloat("Range", string.Empty).Max);
            Assert.Equal(3, XmlHelper.GetRGB("Three", string.Empty).B);
            // A value that is present but not numeric throws FormatException instead of falling
            // back to the default.
            Assert.Throws<FormatException>(() => XmlHelper.GetInt("Name", 0));
        }

        [Fact]
        public void DrawingHelpersDrawAndMeasureWithTheLoadedFonts()
        {
            TestGame.Start();
            GraphicsManager.MainSpriteBatch.Begin();
            // Draws every font with every alignment, and the line, rectangle and border helpers,
            // inside one Begin/End; these calls are checked only for not throwing.
            foreach (Font font in Enum.GetValues(typeof(Font)))
            {
                foreach (GraphicsManager.Alignment align in Enum.GetValues(typeof(GraphicsManager.Alignment)))
                {
                    GraphicsManager.DrawText(font, 240, 10, "Text", align, Color.White, 1);
                }
            }
            GraphicsManager.DrawLine(new Vector2(0, 0), new Vector2(10, 10), Color.White, 2f);
            GraphicsManager.DrawRectangle(new Rectangle(0, 0, 10, 10), Color.White, Color.Black);
            GraphicsManager.DrawWindowBorder(0, 0, 100, 50, Color.Black, Color.White);
            GraphicsManager.MainSpriteBatch.End();

            Assert.Equal(new Vector2(12, 14), GraphicsManager.MeasureString(Font.Main, "abc"));
            Assert.Equal(new Color(220, 2, 4), GraphicsManager.GetColour(2));
            var descriptions = new HashSet<string>();
            foreach (GraphicsManager.Palette palette in Enum.GetValues(typeof(GraphicsManager.Palette)))
            {
                // HashSet.Add returns false on a duplicate, so every palette needs its own
                // description, and none may be empty.
                Assert.True(descriptions.Add(GraphicsManager.GetPaletteDescription(palette)));
            }
            Assert.DoesNotContain(string.Empty, descriptions);

            var gameObject = new GameObject();
            GraphicsManager.SetMonochrome(gameObject, 6);
            GraphicsManager.SetColourSwap(gameObject, 13);
            // The colour components are stored as bytes divided by 255, for example 204 gives
            // 204/255f.
            Assert.Equal(204 / 255f, gameObject.IsoObject.MonochromeR);
            Assert.Equal(252 / 255f, gameObject.IsoObject.ColourSwapB);
            var entity = new Entity();
            GraphicsManager.SetColourSwap(entity, 2);
            // On an Entity, index 2 gives the red of GetColour(2), 220/255, and the index itself
            // is kept as well.
            Assert.Equal(220 / 255f, entity.ColourSwapR);
            Assert.Equal(2, entity.ColourSwapIndex);
        }

        [Fact]
        public void PhysicsInitialiseReplacesTheWorld()
        {
            // Each Initialise must build a new World with the given gravity; it must not change
            // the old one.
            P2D.Initialise(2.5f);
            var first = P2D.World;
            P2D.Initialise(9f);

            Assert.NotSame(first, P2D.World);
            Assert.Equal(9f, P2D.World.Gravity);
        }
    }
}
