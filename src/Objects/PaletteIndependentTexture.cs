using Microsoft.Xna.Framework;

namespace Melkhior.Objects
{
    /// <summary>
    /// A part of MainMenu.Palettes drawn after the palette pass, at a position in the 480x270
    /// frame.
    /// </summary>
    public class PaletteIndependentTexture
    {
        public Rectangle SourceRectangle { get; set; }

        public Vector2 Destination { get; set; }
    }
}
