/*
 * Loads the game's settings from an XML file into static properties and writes them all back in
 * one piece. Initialise makes the stored Settings element XmlHelper's data source, so every Get
 * call after it reads from that element, and each value falls back to its default when its element
 * is absent. Until Initialise runs, the properties hold their type defaults: 0, false, the first
 * enum member and null. The data source stays set afterwards, and code that sets its own, such as
 * GameLoop.EnterRoom, replaces it. SaveSettings builds a fresh element from the current values and
 * overwrites the file, so any element it does not list is dropped.
 */
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Melkhior.Helper
{
    /// <summary>
    /// The settings, kept in Settings.xml in the game's application data folder; each has a default
    /// for when none is stored.
    /// </summary>
    public static class ConfigHelper
    {
        public enum VideoModeType
        {
            Windowed,
            RealFullScreen,
            FakeFullScreen
        }

        /// <summary>
        /// The rows of the palette lookup in GraphicsManager.Palette's order, then Atari2600, which
        /// draws without the palette pass.
        /// </summary>
        public enum GamePaletteType
        {
            /// <summary>
            /// The numbers of these members are used as indexes elsewhere. MainMenu reads swatch
            /// rows 8 pixels apart by this number and casts it to GraphicsManager.Palette, so the
            /// order of the members must not change.
            /// </summary>
            Spectrum,
            Pico8,
            C64,
            Gameboy,
            AmstradCPC464,
            CGA,
            EGA,
            VirtualBoy,
            Sepia,
            MutedSpeccy,
            Atari2600
        }

        /// <summary>
        /// -1 means pick a size from the zoom.
        /// </summary>
        public static int WindowWidth { get; set; }
        public static int WindowHeight { get; set; }

        /// <summary>
        /// -99999 means no stored position.
        /// </summary>
        public static int WindowLeft { get; set; }
        public static int WindowTop { get; set; }
        public static VideoModeType VideoMode { get; set; }
        public static bool GraphicsDiagnostics { get; set; }
        public static bool DrawSmooth { get; set; }
        public static bool DrawScanlines { get; set; }
        public static GamePaletteType Palette { get; set; }
        public static int SoundVolume { get; set; }
        public static int MusicVolume { get; set; }

        /// <summary>
        /// The game state that GameHelper.SaveState gives.
        /// </summary>
        public static string State { get; set; }

        private static string SettingsFile => Path.Combine(FileHelper.GetFolder(string.Empty), "Settings.xml");

        public static void Initialise()
        {
            // When the file is absent, a detached Settings element with no children stands in, so
            // every Get call below falls back to its default.
            XmlHelper.SetDataSource(File.Exists(SettingsFile)
                ? XmlHelper.GetXmlResourceContentFromFile(SettingsFile).DocumentElement
                : new XmlDocument().CreateElement("Settings"));

            WindowWidth = XmlHelper.GetInt("WindowWidth", -1);
            WindowHeight = XmlHelper.GetInt("WindowHeight", -1);
            WindowLeft = XmlHelper.GetInt("WindowLeft", -99999);
            WindowTop = XmlHelper.GetInt("WindowTop", -99999);
            // The default is passed as the member's name and the result is cast back to the enum,
            // so a stored name must match a member.
            VideoMode = (VideoModeType)XmlHelper.GetEnum("VideoMode", typeof(VideoModeType), VideoModeType.Windowed.ToString());
            GraphicsDiagnostics = XmlHelper.GetBool("GraphicsDiagnostics", false);
            DrawSmooth = XmlHelper.GetBool("DrawSmooth", false);
            DrawScanlines = XmlHelper.GetBool("DrawScanlines", false);
            // With no stored value the palette starts as Spectrum, the first row of the lookup.
            Palette = (GamePaletteType)XmlHelper.GetEnum("Palette", typeof(GamePaletteType), GamePaletteType.Spectrum.ToString());
            SoundVolume = XmlHelper.GetInt("SoundVolume", 80);
            MusicVolume = XmlHelper.GetInt("MusicVolume", 80);
            // With no saved game this is an empty string rather than null.
            State = XmlHelper.GetString("State", string.Empty);
        }

        public static void SaveSettings()
        {
            // Enums are written by member name, the same form GetEnum's defaults take above, and
            // bools are written as lowercase true or false. The file is overwritten whole, not
            // merged with what was stored.
            new XElement("Settings",
                new XElement("WindowWidth", WindowWidth),
                new XElement("WindowHeight", WindowHeight),
                new XElement("WindowLeft", WindowLeft),
                new XElement("WindowTop", WindowTop),
                new XElement("VideoMode", VideoMode),
                new XElement("GraphicsDiagnostics", GraphicsDiagnostics),
                new XElement("DrawSmooth", DrawSmooth),
                new XElement("DrawScanlines", DrawScanlines),
                new XElement("Palette", Palette),
                new XElement("SoundVolume", SoundVolume),
                new XElement("MusicVolume", MusicVolume),
                new XElement("State", State)).Save(SettingsFile);
        }
    }
}
