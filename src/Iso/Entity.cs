namespace Melkhior.Iso
{
    /// <summary>
    /// The shader colours of a drawn object, each from 0 to 1.
    /// </summary>
    public class Entity
    {
        public float MonochromeR { get; set; }
        public float MonochromeG { get; set; }
        public float MonochromeB { get; set; }
        public float ColourSwapR { get; set; }
        public float ColourSwapG { get; set; }
        public float ColourSwapB { get; set; }
        public int ColourSwapIndex { get; set; }
    }
}
