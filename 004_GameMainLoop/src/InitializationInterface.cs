/*
 * Declares what a game startup component must provide: initialization with a readiness flag,
 * access to saved games, and per-controller calls for sign-in, purchases, friend messages,
 * avatars, gamer names and gamepad type, plus an animation-timer reset and video locking.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;

namespace GameMainLoop
{
    public interface InitializationInterface
    {
        void BeginInitialize();

        bool Initialized { get; }

        GameSaveInterface GameSave { get; }

        /// <summary>
        /// This and SendFriendMessage report their outcome only as a bool; the interface leaves its
        /// meaning to each implementation.
        /// </summary>
        bool PurchaseRequest(int ControllerIndex);

        bool SendFriendMessage(int ControllerIndex, string message);

        void SignInGamerCheck(int ControllerIndex);

        void SignInGamer(int ControllerIndex);

        void ResetAniTimer();

        AvatarDescription GetAvatar(int ControllerIndex);


        List<AvatarDescription> GetLoadedAvatars(int ControllerIndex);

        string GetGamerName(int ControllerIndex);

        GamePadType GetGamePadType(int ControllerIndex);

        void VideoLock(bool LockOn);

    }
}
