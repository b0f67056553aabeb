/*
 * Gives each game object its own isometric Entity, made when the object is.
 */
using Melkhior.Iso;

namespace Melkhior.Objects
{
    public class GameObject
    {
        public Entity IsoObject { get; set; } = new Entity();
    }
}
