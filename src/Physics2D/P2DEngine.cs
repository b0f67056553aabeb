namespace Melkhior.Physics2D
{
    /// <summary>
    /// The shared physics world.
    /// </summary>
    public class P2DEngine
    {
        public float Gravity { get; set; }
    }
}
