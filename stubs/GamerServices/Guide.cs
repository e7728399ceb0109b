// Stands in for Xbox Live's Guide. Sign-in gives local profiles only, none on Live, so the
// marketplace and message composing throw GamerPrivilegeException. Message boxes hand on to
// MonoGame's Input.MessageBox where the platform has one, else their text goes to the console.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        private static Task<int?> openMessageBox;
        private static bool messageBoxUnavailable;
        private static string lastPrintedMessage;

        /// <summary>
        /// Answers true (unpaid): nothing here can buy the game. Only a test sets it.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;

        /// <summary>
        /// True while a message box is open. Sign-in is over before ShowSignIn returns.
        /// </summary>
        public static bool IsVisible
        {
            get
            {
                Task<int?> open = openMessageBox;
                return open != null && !open.IsCompleted;
            }
        }

        /// <summary>
        /// Signs a local profile in on the controller that asked, the one holding A or Start;
        /// if none is held, on the first controller that has nobody signed in. No profile here
        /// is on Live, so an online-only sign-in signs nobody in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (onlineOnly) return;

            List<PlayerIndex> free = new List<PlayerIndex>();
            List<PlayerIndex> asking = new List<PlayerIndex>();
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (Gamer.SignedInGamers[index] != null) continue;
                free.Add(index);
                GamePadState state = GamePad.GetState(index);
                if (state.IsConnected && (state.IsButtonDown(Buttons.A) || state.IsButtonDown(Buttons.Start)))
                    asking.Add(index);
            }

            List<PlayerIndex> signIn = asking.Count > 0 ? asking : free;
            for (int i = 0; i < signIn.Count && i < paneCount; i++)
            {
                Gamer.SignedInGamers.SignIn(signIn[i]);
            }
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            throw new GamerPrivilegeException();
        }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients)
        {
            throw new GamerPrivilegeException();
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(title, text, buttons, focusButton, icon, callback, state);
        }

        /// <summary>
        /// The result is the index of the button pressed, or null. MonoGame's box has no focus
        /// button or icon.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            TaskCompletionSource<int?> completion = new TaskCompletionSource<int?>(state);
            Task<int?> shown = messageBoxUnavailable ? null : MessageBox.Show(title, text, buttons);

            if (shown == null)
            {
                PrintMessage(title, text);
                completion.SetResult(null);
            }
            else
            {
                shown.ContinueWith(t =>
                {
                    // DesktopGL has no message box: MonoGame fails the task and keeps its box
                    // marked open, so it is not asked again.
                    if (t.IsFaulted && t.Exception.InnerException is NotImplementedException)
                    {
                        messageBoxUnavailable = true;
                        PrintMessage(title, text);
                    }
                    completion.SetResult(t.IsCompletedSuccessfully ? t.Result : null);
                }, TaskContinuationOptions.ExecuteSynchronously);
            }

            if (callback != null)
                completion.Task.ContinueWith(t => callback(t));
            openMessageBox = completion.Task;
            return completion.Task;
        }

        /// <summary>
        /// A box shown again and again with the same text is printed once.
        /// </summary>
        private static void PrintMessage(string title, string text)
        {
            string message = title + ": " + text;
            if (message == lastPrintedMessage) return;
            lastPrintedMessage = message;
            Console.WriteLine(message);
        }
    }
}
