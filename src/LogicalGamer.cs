// LogicalGamer.cs

using System;
using Microsoft.Xna.Framework;

namespace FirecrackerHD
{
    /// <summary>
    /// This static class binds the four LogicalGamerIndex values to be the
    /// first four valid PlayerIndex values. The array that holds this
    /// can be reset with SetPlayerIndex. Note that static
    /// fields can be initialized in-place. A static constructor is not
    /// needed for this case.
    /// </summary>
    public static class LogicalGamer
    {
        // Array of four PlayerIndex values, one for each LogicalGamerIndex value.
        private static readonly PlayerIndex[] playerIndices =
        {
            PlayerIndex.One,
            PlayerIndex.Two,
            PlayerIndex.Three,
            PlayerIndex.Four
        };

        /// <summary>
        /// This method takes a valid LogicalGamerIndex value and returns the
        /// PlayerIndex value that is stored at the corresponding location in the
        /// static array. In other words, you can use LogicalGamerIndex values
        /// to select the PlayerIndex / GamePad associated with that gamer.
        /// </summary>
        /// <param name="index">The value used to access the array position.</param>
        /// <returns>The current value assigned to that array position.</returns>
        public static PlayerIndex GetPlayerIndex(LogicalGamerIndex index)
        {
            // The enum value is used directly as the array position, so it must lie in 0 to 3 or
            // this throws IndexOutOfRangeException.
            return playerIndices[(int)index];
        }

        /// <summary>
        /// This method takes a valid LogicalGamerIndex value and resets the
        /// PlayerIndex value that is stored at the corresponding location in the
        /// static array. In other words, this method can be used to make
        /// LogicalGamerIndex.PlayerThree into GamePad four, etc.
        /// </summary>
        /// <param name="gamerIndex">The value used to access the array position.</param>
        /// <param name="playerIndex">The new PlayerIndex value to store there.</param>
        public static void SetPlayerIndex(LogicalGamerIndex gamerIndex,
                    PlayerIndex playerIndex)
        {
            // The mapping is shared by all callers and is not checked for duplicates, so two
            // logical gamers can be bound to the same controller. Only the stored entry changes;
            // other positions keep their values.
            playerIndices[(int)gamerIndex] = playerIndex;
        }
    }
}
