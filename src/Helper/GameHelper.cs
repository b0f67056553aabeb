using System;
using Melkhior.Objects;

namespace Melkhior.Helper
{
    public static class GameHelper
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// Both bounds are included.
        /// </summary>
        public static int GetRandomInt(int min, int max) => _random.Next(min, max + 1);

        /// <summary>
        /// The player character and seed as "character:seed", which GameVariation.Initialise reads
        /// back at the next start.
        /// </summary>
        public static string SaveState() => (int)GameVariation.PlayerCharacter + ":" + GameVariation.Seed;
    }
}
