using System;
using Melkhior.Helper;

namespace Melkhior.Objects
{
    /// <summary>
    /// The four characters, in the order of SoundManager's Death effects.
    /// </summary>
    public enum PlayerCharacterType
    {
        Stamperlot,
        Ashby,
        Zouch,
        Lester
    }

    /// <summary>
    /// The character and the seed of the game being played.
    /// </summary>
    public static class GameVariation
    {
        public static PlayerCharacterType PlayerCharacter { get; set; }

        public static string Seed { get; set; }

        /// <summary>
        /// Restores the character and seed of GameHelper.SaveState from ConfigHelper.State, else
        /// takes the first character and a new seed.
        /// </summary>
        public static void Initialise()
        {
            var state = ConfigHelper.State.Split(':');
            if (state.Length == 2 && Enum.TryParse(state[0], out PlayerCharacterType character))
            {
                PlayerCharacter = character;
                Seed = state[1];
            }
            else
            {
                PlayerCharacter = PlayerCharacterType.Stamperlot;
                NewSeed();
            }
        }

        public static void NewSeed()
        {
            Seed = GameHelper.GetRandomInt(0, 999999).ToString("000000");
        }
    }
}
