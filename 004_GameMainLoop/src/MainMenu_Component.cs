/*
 * Runs the main menu inside the 3D scene. It moves the camera into place, highlights one of five
 * items by swapping paired scene objects, and turns a confirm press into a Result, which ends the
 * component. Animate also plays random ambient sounds and steps physics and the scene. A sign-in
 * warning component, while shown, takes over input and is drawn on top. Begin must run before the
 * frame methods, because it builds the menu object table they index into. Buy is shown and
 * selectable only in the demo version, and a change in that flag resets the selection to Play.
 */
namespace GameMainLoop {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Base3D = Base3DWrappers;
	using CharacterController = GameObjectCollections.CharacterController;
	using Microsoft.Xna.Framework;
	using GameObjects;
	using GameObjectCollections;
	using GameObjects.Entity;
	using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
	using MadMan3DPhysics;
	using Utilities;

	public class MainMenu_Component: MainLoopComponent {
		/// <summary>
		/// Opened when a purchase or friend message fails. While it is not finished, it takes
		/// button input and blocks menu navigation.
		/// </summary>
		private SignInWarning_Component SignInWarning = new SignInWarning_Component();

		private SoundWrapper[] AmbientSounds;
		/// <summary>
		/// Indices not yet played in the current round. The list is refilled when empty, so each
		/// sound plays once before any repeats.
		/// </summary>
		private List<int> UnPlayedAmbientSounds = new List<int>();
		/// <summary>
		/// Index of the sound now playing, or -1; End stops it.
		/// </summary>
		private int CurrentAmbientSound;

		/// <summary>
		/// True while the camera is still heading to the stage center; Animate then sends it on to
		/// the menu spot.
		/// </summary>
		private bool MovingToStageCenter;

		/// <summary>
		/// Keyed by the MenuItems value; each entry holds the normal object at 0 and the selected
		/// one at 1.
		/// </summary>
		private Dictionary<int, GameObject[]> MenuObjects;
		/// <summary>
		/// The DemoVersion value the menu layout was last built for; Animate compares against it.
		/// </summary>
		private bool LastDemoVersion;

		public enum Results {
			None,
			Tutorial,
			Play,
			Help,
			Exit
		}

		Base3D.MatrixClass RenderWorld = Base3D.MatrixClass.Create();

		public override void Init(GameInstance GameInstance) {
			base.Init(GameInstance);
			SignInWarning.Init(GameInstance);

			AmbientSounds = new SoundWrapper[] {
				new SoundWrapper(GameInstance, new EntityNameStruct("ambient_cough", "avatarsrocksounds")),
				new SoundWrapper(GameInstance, new EntityNameStruct("ambient_cricket", "avatarsrocksounds")),
				new SoundWrapper(GameInstance, new EntityNameStruct("ambient_crowd_whispering", "avatarsrocksounds")),
				new SoundWrapper(GameInstance, new EntityNameStruct("ambient_flush", "avatarsrocksounds")),
				new SoundWrapper(GameInstance, new EntityNameStruct("ambient_sneeze", "avatarsrocksounds")),
				new SoundWrapper(GameInstance, new EntityNameStruct("avatars_ambient_1", "avatarsrocksounds")),
				new SoundWrapper(GameInstance, new EntityNameStruct("avatars_ambient_2", "avatarsrocksounds")),
				new SoundWrapper(GameInstance, new EntityNameStruct("avatars_ambient_3", "avatarsrocksounds"))
			};
		}

		public override void Begin() {
			Begin(false, false);
		}

		public void Begin(bool GoToBuy, bool StageCenterFirst) {
			// Resetting Result makes Finished false again for this visit.
			Result = Results.None;
			CurrentAmbientSound = -1;
			GCUtilities.UnPauseScene(GameInstance);
			GCUtilities.SetLightGrouping(GameInstance, GameMainLoop.MainLoopComponent.LightGroupings, "Default");

			// With StageCenterFirst, the camera takes one second to reach the stage center and
			// Animate moves it on to the menu spot. Otherwise it flies straight to the menu spot
			// in three seconds.
			MovingToStageCenter = StageCenterFirst;


			if(MovingToStageCenter)
			{
				// Prep Camera
				GameInstance.Scene.CameraContainer.Timed_TotalTime = 1;
				GameMainLoop.MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.StageCenter][0].Activate(GameInstance, false);
				GameMainLoop.MainLoopComponent.CurrentShadowCenter.SetValue(GameMainLoop.MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.StageCenter][0].ShadowCenter);
			}
			else
			{
				// Prep Camera
				GameInstance.Scene.CameraContainer.Timed_TotalTime = 3;
				GameMainLoop.MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.MainMenu][0].Activate(GameInstance, false);
				GameMainLoop.MainLoopComponent.CurrentShadowCenter.SetValue(GameMainLoop.MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.MainMenu][0].ShadowCenter);
			}

			// Prep Mouse
			MenuObjects = new Dictionary<int, GameObject[]>();
			FindMenuObject(MenuItems.Exit);
			FindMenuObject(MenuItems.Help);
			FindMenuObject(MenuItems.Play);
			FindMenuObject(MenuItems.TellAFriend);
			FindMenuObject(MenuItems.Buy);

			// Buy is preselected only when asked for and in demo mode.
			if (GoToBuy && DemoVersion) {
				SetCurrentItem(MenuItems.Buy);
			}
			else {
				SetCurrentItem(MenuItems.Play);
			}

			LastDemoVersion = DemoVersion;
			UpdateDemoVersion(DemoVersion);
		}

		/// <summary>
		/// Draws without replacement. For example, with 3 indices left, Random.Next(3) picks one of
		/// the three and removes it; once all 8 have played, the list is refilled.
		/// </summary>
		private void PlayAmbientSound() {
			if (UnPlayedAmbientSounds.Count == 0) {
				for (int Lp = 0; Lp < AmbientSounds.Length; Lp++) {
					UnPlayedAmbientSounds.Add(Lp);
				}
			}

			int NextSound = Random.Next(UnPlayedAmbientSounds.Count);

			CurrentAmbientSound = UnPlayedAmbientSounds[NextSound];
			UnPlayedAmbientSounds.RemoveAt(NextSound);
			AmbientSounds[CurrentAmbientSound].Play(false);
		}

		private enum MenuItems {
			Play,
			Help,
			Exit,
			TellAFriend,
			Buy
		}

		/// <summary>
		/// Scene names come from the lowercased item name. For example, TellAFriend gives
		/// "menu_tellafriend" and "menu_tellafriend_selected". Both objects start unhighlighted.
		/// </summary>
		private void FindMenuObject(MenuItems Item) {
			MenuObjects[(int)Item] = new GameObject[] {
				GameInstance.Scene["menu_" + Item.ToString().ToLower()],
				GameInstance.Scene["menu_" + Item.ToString().ToLower() + "_selected"]
			};
			SetHighlighted(Item, false);
		}

		/// <summary>
		/// Highlighting shows the selected object and hides the normal one.
		/// </summary>
		private void SetHighlighted(MenuItems Item, bool Highlighted) {
			MenuObjects[(int)Item][0].Visible = !Highlighted;
			MenuObjects[(int)Item][1].Visible = Highlighted;
		}

		/// <summary>
		/// The old item is unhighlighted before the new one is highlighted, so only one item shows
		/// as selected.
		/// </summary>
		private void SetCurrentItem(MenuItems Item) {
			SetHighlighted(CurrentItem, false);
			CurrentItem = Item;
			SetHighlighted(Item, true);
		}

		private void UpdateDemoVersion(bool DemoVersion) {
			if (DemoVersion) {
				// In demo mode Buy keeps its highlight state; outside it, both Buy objects are
				// hidden.
				SetHighlighted(MenuItems.Buy, CurrentItem == MenuItems.Buy);
			}
			else {
				MenuObjects[(int)MenuItems.Buy][0].Visible = false;
				MenuObjects[(int)MenuItems.Buy][1].Visible = false;
			}
		}

		private MenuItems CurrentItem;
		/// <summary>
		/// Controller that pressed A or Start on a menu item.
		/// </summary>
		public int StartPresser;


		public override MainLoopStates MainLoopState {
			get { return MainLoopStates.MainMenu; }
		}

		public override void End() {

			// Pauses the scene that Begin unpaused, and stops any ambient sound still playing.
			GCUtilities.PauseScene(GameInstance);
			if (CurrentAmbientSound >= 0) {
				AmbientSounds[CurrentAmbientSound].Stop();
			}
		}

		public override void Dispose() {

		}

		public Results Result;

		public override void Animate(float SecondsElapsed) {
			// LevelRunningMaxTimeStep is used as the arrival threshold for the squared camera
			// distance.
			if (MovingToStageCenter && GameInstance.Scene.CameraContainer.DistanceToTargetSqrd < LevelRunningMaxTimeStep)
			{
				MovingToStageCenter = false;
				GameInstance.Scene.CameraContainer.Timed_TotalTime = 3;
				CameraSpots[CameraSpotTypes.MainMenu][0].Activate(GameInstance, false);
				CurrentShadowCenter.SetValue(CameraSpots[CameraSpotTypes.MainMenu][0].ShadowCenter);
			}

			if (CurrentAmbientSound >= 0) {
				if (!AmbientSounds[CurrentAmbientSound].IsPlaying) {
					CurrentAmbientSound = -1;
				}
			}
			else {
				// The chance scales with frame time, so silence lasts about three seconds on
				// average; at 1/60 s per frame the chance is about 0.0056.
				if (Random.NextDouble() < SecondsElapsed / 3f) {
					PlayAmbientSound();
				}
			}

			// Animate
			GameInstance.Scene.ReleaseCollisions();
			GameInstance.Scene.PostReleaseEvents();

			GameInstance.PhysicsWorld.Animate(SecondsElapsed);
			GameInstance.Scene.Animate(SecondsElapsed);
			GameInstance.Scene.PreReleaseEvents();



			// Do Controllers
			if (!SignInWarning.Finished)
				return;

			// Reached only after the sign-in warning is finished. The stick delay is zeroed when
			// the stick was idle this frame.
			AnaloguStickTimer -= SecondsElapsed;
			if (!AnalogueActive) AnaloguStickTimer = 0f;
			AnalogueActive = false;

			// Update Demo incase signed in
			if (DemoVersion != LastDemoVersion) {
				// A demo status change, for example after signing in, can hide Buy, so the
				// selection goes back to Play.
				SetCurrentItem(MenuItems.Play);
				LastDemoVersion = DemoVersion;
				UpdateDemoVersion(DemoVersion);
			}
		}

		private float AnaloguStickTimer;
		private bool AnalogueActive;
		public override void AnimateController(int ControllerIndex, float SecondsElapsed, Base3D.Vector2Class AnalogueStick_L, Base3D.Vector2Class AnalogueStick_R, float LTrigger, float RTrigger) {
			if (!SignInWarning.Finished) return;

			// Stick input is ignored until at least one of the two Play objects passes its
			// visibility check.
			if (!MenuObjects[(int)MenuItems.Play][0].VisibleCheckResult && !MenuObjects[(int)MenuItems.Play][1].VisibleCheckResult)
				return;

			// A positive sum of both axes moves to the previous item and a negative one to the
			// next. While held, a move repeats at most every half second.
			float StickPos = AnalogueStick_L.Y + AnalogueStick_L.X;

			if (AnaloguStickTimer < 0f) {
				if (StickPos > AnaloguStickMin) {
					UpdateCurrentItem(-1);
					AnaloguStickTimer = .5f;
					AnalogueActive = true;
					return;
				}
				if (StickPos < -.3f) {
					UpdateCurrentItem(1);
					AnaloguStickTimer = .5f;
					AnalogueActive = true;
					return;
				}
			}
			else {
				if (Math.Abs(StickPos) >= AnaloguStickMin)
					AnalogueActive = true;
			}
		}

		/// <summary>
		/// Steps through the enum, skipping values it does not define (their ToString is just the
		/// number) and skipping Buy outside demo mode. Going forward past the end wraps to Play
		/// (0). Going back from Play gives -1, which becomes 100 and then counts down to the last
		/// shown item: 4 (Buy) in demo mode, otherwise 3 (TellAFriend).
		/// </summary>
		private void UpdateCurrentItem(int Direction) {
			int NewItem = (int)CurrentItem;

			NewItem += Direction;
			if (NewItem < 0) NewItem = 100;
			while (NewItem.ToString() == ((MenuItems)NewItem).ToString() || (NewItem == (int)MenuItems.Buy && !DemoVersion)) {
				if (Direction > 0)
					NewItem = 0;
				else
					NewItem--;

			}

			SetCurrentItem((MenuItems)NewItem);
		}

		public override void Render(float SecondsElapsed) {
			GameInstance.RenderController.BeginRender_0_ShadowMap(CurrentShadowCenter);
			GameInstance.Scene.Draw_0_Shadows();

			GameInstance.RenderController.BeginRender_0b_Reflections();
			GameInstance.Scene.Draw_0b_Reflections();

			GameInstance.RenderController.BeginRender_1_Scene(BlackColor);
			GameInstance.Scene.Draw_1_Initial(SecondsElapsed);

			GameInstance.RenderController.BeginRender_2_SceneRedraw();
			GameInstance.Scene.Draw_2_RedrawInitial(SecondsElapsed);

			GameInstance.RenderController.BeginRender_3_Lighting();
			GameInstance.Scene.Draw_3_Lighting();

			GameInstance.RenderController.BeginRender_4_Splatter();
			GameInstance.Scene.Draw_4_Splatter();

			GameInstance.RenderController.BeginRender_5_AlphaBlendedScene();
			GameInstance.Scene.Draw_5_AlphaBlended();

			GameInstance.RenderController.BeginRender_6_FinalImageWarping();
			GameInstance.Scene.Draw_6_Warp();

			GameInstance.RenderController.BeginRender_7_PostRendering();
			GameInstance.Scene.Draw_7_Post();

			if (!SignInWarning.Finished) {
				// Drawn after all scene passes, so the warning appears over the menu.
				SignInWarning.Render(SecondsElapsed);
			}
		}

		public override void ButtonDown(int ControllerIndex, CharacterController.UserInputButtons Button) {
			// Don't worry about disconnect
			if (!SignInWarning.Finished) {
				// If this press closes the warning, the Buy or TellAFriend action for the current
				// item is tried again.
				SignInWarning.ButtonDown(ControllerIndex, Button);
				if (SignInWarning.Finished) {
					switch (CurrentItem) {
						case MenuItems.Buy:
							if (DemoVersion) {
								Initialization.PurchaseRequest(ControllerIndex);
							}
							break;
						case MenuItems.TellAFriend:
							Initialization.SendFriendMessage(ControllerIndex, FriendMessage);
							break;
					}
				}
				return;
			}

			// The same visibility gate as for stick input.
			if (!MenuObjects[(int)MenuItems.Play][0].VisibleCheckResult && !MenuObjects[(int)MenuItems.Play][1].VisibleCheckResult)
				return;

			switch (Button) {
				case CharacterController.UserInputButtons.A:
				case CharacterController.UserInputButtons.Start:
					StartPresser = ControllerIndex;
					switch (CurrentItem) {
						case MenuItems.Play:
							Result = Results.Play;
							break;
						case MenuItems.Exit:
							Result = Results.Exit;
							break;
						case MenuItems.Help:
							Result = Results.Tutorial;
							break;
						case MenuItems.Buy:
							// Outside demo mode Buy does nothing; in demo mode a failed purchase
							// request opens the sign-in warning.
							if (!DemoVersion || Initialization.PurchaseRequest(ControllerIndex)) { }
							else
								SignInWarning.Begin(ControllerIndex);
							break;
						case MenuItems.TellAFriend:
							// A friend message that can't be sent opens the sign-in warning.
							if (!Initialization.SendFriendMessage(ControllerIndex, FriendMessage))
								SignInWarning.Begin(ControllerIndex);
							break;
					}
					break;
				case CharacterController.UserInputButtons.DUp:
				case CharacterController.UserInputButtons.DRight:
				    UpdateCurrentItem(1);
				    break;
				case CharacterController.UserInputButtons.DDown:
				case CharacterController.UserInputButtons.DLeft:
				    UpdateCurrentItem(-1);
				    break;
			}
		}

		public override void ButtonUp(int ControllerIndex, CharacterController.UserInputButtons Button) {
		}

		public override void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info) {
		}

		protected virtual void CharacterCollision(GameObject GameObject) {
		}

		public override bool Finished {
			// Any Result other than None, including Exit, ends the component.
			get { return Result != Results.None; }
		}

		public override float MaxTimeStep {
			get {
				return LevelRunningMaxTimeStep;
			}
		}
	}
}
