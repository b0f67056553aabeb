/*
 * Holds one shared P2DEngine world, replaced by a fresh engine with the given gravity on each
 * Initialise call.
 */
namespace Melkhior.Physics2D
{
    public static class P2D
    {
        public static P2DEngine World { get; set; }

        public static void Initialise(float gravity)
        {
            World = new P2DEngine()
            {
                Gravity = gravity
            };
        }
    }
}
