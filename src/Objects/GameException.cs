using System;

namespace Melkhior.Objects
{
    /// <summary>
    /// A failure of the game's own, reported with its ExtraInfo.
    /// </summary>
    public class GameException : Exception
    {
        public string ExtraInfo { get; }

        public GameException(string extraInfo) : base(extraInfo)
        {
            ExtraInfo = extraInfo;
        }
    }
}
