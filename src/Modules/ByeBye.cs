using Microsoft.Xna.Framework;

namespace Melkhior.Modules
{
    /// <summary>
    /// Says goodbye for a second and a half, then ends the program.
    /// </summary>
    public class ByeBye : ModuleBase
    {
        private int _frames;

        protected override ModuleAction UpdateModule(GameTime gameTime) => ++_frames < 90 ? ModuleAction.Continue : ModuleAction.Exit;

        protected override void DrawModule()
        {
            DrawCentred(130, "Goodbye");
        }
    }
}
