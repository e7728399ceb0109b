using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Base3DWrappers;
using GameObjectCollections;
using GameObjects;
using Microsoft.Xna.Framework.GamerServices;

namespace ZombieFighter
{
	class JoystickWrapper
	{
		PlayerIndex PlayerIndex;

		public enum ButtonStates { Up = 0, ToDown, Down, ToUp, };
		/// <summary>
		/// One slot per entry of ExistingButtons, in the same order; GetButtonIndex maps a Buttons
		/// value to its slot.
		/// </summary>
		public ButtonStates[] ButtonState;

        public Vector2Class ThumbStickLeft = new Vector2Class(0, 0);
        public Vector2Class ThumbStickRight = new Vector2Class(0, 0);
        public float LTrigger;
        public float RTrigger;

		/// <summary>
		/// Seconds of rumble left; a negative value means no rumble is running.
		/// </summary>
		float VibroTimer = -1;

        bool WasLoggedIn;
        public bool LoggedOut;

		VibroPriority VibroPriority;
		int VibroID = -1;
		float LastLow = 0.0f;
		float LastHigh = 0.0f;

		bool isActive = false;

        static public Buttons[] ExistingButtons = new Buttons[]
            { Buttons.A, 
              Buttons.B, 

              Buttons.Back, 

              Buttons.DPadDown, 
              Buttons.DPadLeft, 
              Buttons.DPadRight, 
              Buttons.DPadUp, 

              Buttons.LeftShoulder, 
              Buttons.LeftStick, 
              Buttons.LeftThumbstickDown, 
              Buttons.LeftThumbstickLeft, 
              Buttons.LeftThumbstickRight, 
              Buttons.LeftThumbstickUp, 
              Buttons.LeftTrigger, 

              Buttons.RightShoulder, 
              Buttons.RightStick, 
              Buttons.RightThumbstickDown, 
              Buttons.RightThumbstickLeft, 
              Buttons.RightThumbstickRight, 
              Buttons.RightThumbstickUp, 
              Buttons.RightTrigger, 
              
              Buttons.Start, 

              Buttons.X, 
              Buttons.Y,
            };

        /// <summary>
        /// Builds a new list on each call and searches it linearly; returns -1 for a button outside
        /// ExistingButtons, and indexing ButtonState with -1 throws.
        /// </summary>
        public static int GetButtonIndex(Buttons button)
        {
            return new List<Buttons>(ExistingButtons).IndexOf(button);
        }



		public JoystickWrapper(PlayerIndex PlayerIndex)
		{
			this.PlayerIndex = PlayerIndex;
			ButtonState = new ButtonStates[ExistingButtons.Length];
		}

        public GamePadType GetGamePadType()
        {
            return GamePad.GetCapabilities(PlayerIndex).GamePadType;
        }

		public void Animate(float SecondsElapsed)
		{
			if (VibroTimer >= 0)
			{
				VibroTimer -= SecondsElapsed;
				if (VibroTimer < 0)
				{
					GamePad.SetVibration(PlayerIndex, 0, 0);
				}
			}

            // LoggedOut is true only for the one call in which sign-in goes from present to
            // absent.
            bool isLoggedIn = !(Gamer.SignedInGamers[PlayerIndex] == null);
            if (WasLoggedIn && !isLoggedIn)
            {
                LoggedOut = true;
            }
            else
            {
                LoggedOut = false;
            }
            WasLoggedIn = isLoggedIn;

			GamePadState PadState = GamePad.GetState(PlayerIndex);
			isActive = PadState.IsConnected;
			// While disconnected, sticks, triggers and button states keep the values from the last
			// connected frame.
			if (!isActive)
			{
				return;
			}


			// X is negated on both sticks, so pushing a stick right gives a negative X.
			ThumbStickLeft.X = -PadState.ThumbSticks.Left.X;
			ThumbStickLeft.Y = PadState.ThumbSticks.Left.Y;

            ThumbStickRight.X = -PadState.ThumbSticks.Right.X;
            ThumbStickRight.Y = PadState.ThumbSticks.Right.Y;

            LTrigger = PadState.Triggers.Left;
            RTrigger = PadState.Triggers.Right;

			for (int i = 0; i < ExistingButtons.Length; i++)
			{

				//First transimitions
				switch (ButtonState[i])
				{
					case ButtonStates.ToDown: ButtonState[i] = ButtonStates.Down; break;
					case ButtonStates.ToUp: ButtonState[i] = ButtonStates.Up; break;
				}

				//apply new transitions
				if (PadState.IsButtonDown(ExistingButtons[i]))
				{
					if (ButtonState[i] != ButtonStates.Down)
					{
						ButtonState[i] = ButtonStates.ToDown;
					}
				}
				else if (PadState.IsButtonUp(ExistingButtons[i]))
				{
					if (ButtonState[i] != ButtonStates.Up)
					{
						ButtonState[i] = ButtonStates.ToUp;
					}
				}
			}
		}

		public void Vibrate(VibroClass VibroClass, int VibroID)
		{
			// A rumble still running with a higher priority rejects this request; a request of
			// equal or higher priority replaces it.
			if ((VibroTimer > 0))
			{
				//previous vibration more important than this one
				if (VibroPriority > VibroClass.Priority)
				{
					return;
				}
			}

			// Filters by the global setting: Minimal keeps only Immediate, and Standard keeps High
			// or anything later in the enum. Full and any other value let every request through.
			switch (GCUtilities.GlobalRumbleEnable)
			{
				// Off drops every request.
				case GCUtilities.GlobalRumbleStates.Off:
					return;

				case GCUtilities.GlobalRumbleStates.Minimal:
					if (VibroClass.Priority != VibroPriority.Immediate)
					{
						return;
					}
					break;

				case GCUtilities.GlobalRumbleStates.Standard:
					if (VibroClass.Priority < VibroPriority.High)
					{
						return;
					}
					break;

				case GCUtilities.GlobalRumbleStates.Full:
					break;

				default:
					break;
			}

			VibroPriority = VibroClass.Priority;
			this.VibroID = VibroID;
			VibroTimer = VibroClass.Duration;
			LastLow = VibroClass.Low;
			LastHigh = VibroClass.High;
			GamePad.SetVibration(PlayerIndex, VibroClass.Low, VibroClass.High);
		}

		/// <summary>
		/// Stops the running rumble only if it is the one started under VibroID.
		/// </summary>
		public void KillVibrate(int VibroID)
		{
			if (VibroTimer >= 0 && this.VibroID == VibroID)
			{
				VibroTimer = -1;
				GamePad.SetVibration(PlayerIndex, 0, 0);
			}
		}

		public bool IsActive
		{
			get { return isActive; }
		}
	}
}
