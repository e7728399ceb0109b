// Stands in for Xbox Live's Gamer, SignedInGamer and SignedInGamerCollection: local profiles,
// one per controller, signed in by the stand-in Guide. None is ever signed in to Live.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public abstract class Gamer
    {
        private static readonly SignedInGamerCollection signedInGamers = new SignedInGamerCollection();

        public static SignedInGamerCollection SignedInGamers
        {
            get { return signedInGamers; }
        }

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(PlayerIndex playerIndex)
        {
            Gamertag = "Player" + ((int)playerIndex + 1);
            Avatar = AvatarDescription.CreateRandom();
        }

        /// <summary>
        /// A local profile's avatar, made when the profile signs in.
        /// </summary>
        public AvatarDescription Avatar { get; private set; }

        public bool IsSignedInToLive
        {
            get { return false; }
        }
    }

    public class SignedInGamerCollection
    {
        private readonly Dictionary<PlayerIndex, SignedInGamer> gamers = new Dictionary<PlayerIndex, SignedInGamer>();

        /// <summary>
        /// Null when nobody is signed in on that controller.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                lock (gamers)
                {
                    SignedInGamer gamer;
                    gamers.TryGetValue(index, out gamer);
                    return gamer;
                }
            }
        }

        internal void SignIn(PlayerIndex index)
        {
            lock (gamers)
            {
                if (!gamers.ContainsKey(index))
                    gamers[index] = new SignedInGamer(index);
            }
        }
    }
}
