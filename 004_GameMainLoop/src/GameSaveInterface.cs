using System;
using System.IO;

namespace GameMainLoop
{
    /// <summary>
    /// Base type for platform save code; derived types supply the storage write and its readiness.
    /// </summary>
    public abstract class GameSaveInterface
    {
        /// <summary>Calls the game-specific game storage save routine.</summary>
        public abstract Boolean Save();
        /// <summary>Indicates whether the game device is ready for the saving.</summary>
        public abstract Boolean Ready { get; }

        protected void ClearInfo()
        {

        }

        /// <summary>Reads the saved info that Save wrote; the interface holds none of its own.</summary>
        protected void Read(BinaryReader Reader)
        {

        }

        /// <summary>Writes the saved info for Read; the interface holds none of its own.</summary>
        protected void Save(BinaryWriter Writer)
        {

        }
    }
}
