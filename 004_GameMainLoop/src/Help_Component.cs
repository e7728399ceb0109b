/*
 * Shows a help screen on a TV in the scene. The camera flies to the help spot, and once it arrives
 * the TV shows one title image per entry in a list you can cycle through, with an instructions
 * overlay drawn over the finished frame. Input only records intent: buttons and the stick move the
 * index or set a play or stop request. Render acts on that request once per frame by loading or
 * disposing the video texture. Begin must run before the frame methods, because it finds the TV
 * and saves the textures that End puts back.
 */
namespace GameMainLoop {
	using System;
	using GameObjects;
	using GameObjectCollections;
	using Base3D = Base3DWrappers;
	using CharacterController = GameObjectCollections.CharacterController;
	using MadMan3DPhysics;
	using GameObjects.Entity;
	using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
	using Utilities;
	using MadMan3D.Definitions;
	using MadMan3D.Definitions.MadShaders;

	public class Help_Component: MainLoopComponent {

		/// <summary>
		/// Set by B when no video is playing, and reported through Finished.
		/// </summary>
		private bool finished;
		private GameRigidBody TVScreen;

		/// <summary>
		/// The TV's own base and environment textures, saved by Begin and restored by End.
		/// </summary>
		private int BackupTextureID, BackupEnvTextureID;
		/// <summary>
		/// One title texture per TutorialVideoNames entry, in the same index order, loaded once in
		/// Init.
		/// </summary>
		private int[] TitleTextureIDs;

		/// <summary>
		/// -1 means the camera has not yet reached the TV. Render sets it to 0 on arrival, and from
		/// then on it picks both the title texture and the video to play.
		/// </summary>
		private int CurrentVideoIndex;
		/// <summary>
		/// Non-null exactly while a video is loaded. LoadVideo and DisposeVideo throw if it is in
		/// the wrong state, so callers check it first.
		/// </summary>
		private VideoTextureInterface VideoControl;
		private ShaderInfo HelpShader;

		private enum VideoRequests {
			None,
			Stop,
			Play
		}
		/// <summary>
		/// Written by ButtonDown, then acted on and reset to None by Render, so video textures are
		/// only loaded and freed in the render step.
		/// </summary>
		private VideoRequests VideoRequest;

		/// <summary>
		/// Each pair is a title texture name and a video name. A null video name makes the entry
		/// title-only, because LoadVideo then returns without creating a video.
		/// </summary>
		private string[][] TutorialVideoNames = new string[][] {
			new string[]{"title_vid_one","HelpVid1"},
			new string[]{"title_vid_five","HelpVid5"},
			new string[]{"title_vid_six","HelpVid6"},
			new string[]{"title_vid_two","HelpVid2"},
			new string[]{"title_vid_three","HelpVid3"},
			new string[]{"title_vid_four","HelpVid4"},
			new string[]{"title_veks_trailer","veks_trailer"},
			new string[]{"title_gravebreaker_trailer","gravebreaker_trailer"},
			new string[]{"title_soundcreatures",null}
		};
		/// <summary>
		/// Handle from LoadVideoTexture, or -1 when none is loaded; End uses it to decide whether
		/// to dispose.
		/// </summary>
		private int CurrentVideoTexture = -1;
		/// <summary>
		/// World matrix for the instructions overlay, rebuilt by SetValues.
		/// </summary>
		private Base3D.MatrixClass HelpRenderWorld = Base3D.MatrixClass.Create();

		/// <summary>
		/// Repeat delay for stick navigation; a stick move is only taken once this has dropped
		/// below zero.
		/// </summary>
		private float AnaloguStickTimer;
		/// <summary>
		/// Set when the stick was pushed past the threshold this frame; Animate reads it and clears
		/// it.
		/// </summary>
		private bool AnalogueActive;

		public override void Init(GameInstance GameInstance) {
			base.Init(GameInstance);

			TitleTextureIDs = new int[TutorialVideoNames.Length];
			for (int Lp = 0; Lp < TitleTextureIDs.Length; Lp++) {
				TitleTextureIDs[Lp] = GameInstance.RenderController.LoadStandardTexture(TutorialVideoNames[Lp][0], 1);
			}

			// Unlit, alpha-blended shader textured with the instructions image; Render draws it
			// after post-processing.
			HelpShader = new ShaderInfo();
			HelpShader.CullMode = CullMode.Clockwise;
			HelpShader.Effect = StandardShaders.AmbientOnly;
			HelpShader.LightingOn = false;
			HelpShader.MaterialStruct.Diffuse.SetAs_White();
			HelpShader.MeshPrimitive = MadMan3D.Definitions.MadMesh.MadPrimitives.MESH;
			HelpShader.Pass = 0;
			HelpShader.ZBuffer = ZBuffer.On;
			HelpShader.AlphaTest = 0f;
			HelpShader.Alpha = 1f;
			HelpShader.AlphaBlend = true;
			HelpShader.BaseTextureName = "TV_instructions";
			HelpShader.Initialize(GameInstance.RenderController);

			// Do Values
			SetValues();
		}

		public override MainLoopStates MainLoopState {
			get { 
				return MainLoopStates.Tutorial;
			}
		}

		public override void Begin() {
			Begin(-1);
		}

		public void Begin(int StartPresser) {
			GCUtilities.UnPauseScene(GameInstance);
			GCUtilities.SetLightGrouping(GameInstance, GameMainLoop.MainLoopComponent.LightGroupings, "Default");

			// Prep Camera
			GameInstance.Scene.CameraContainer.Timed_TotalTime = 3f;
			// The camera flight to the help spot lasts three seconds, and Render waits for it to
			// finish before switching the TV to titles.
			GameMainLoop.MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.Help][0].Activate(GameInstance, false);
			GameMainLoop.MainLoopComponent.CurrentShadowCenter.SetValue(GameMainLoop.MainLoopComponent.CameraSpots[MainLoopComponent.CameraSpotTypes.Help][0].ShadowCenter);

			VideoRequest = VideoRequests.None;

			finished = false;

			// Locate TV
			TVScreen = GameInstance.Scene["TVScreen"].AsRigidBody;
			TVScreen.DebugShader.LightingOn = false;
			// These are saved before Render starts overwriting the TV shader's textures.
			BackupTextureID = TVScreen.DebugShader.BaseTextureID;
			BackupEnvTextureID = TVScreen.DebugShader.EnvironmentTextureID;
			// -1 holds off all video handling until the camera arrives.
			CurrentVideoIndex = -1;
		}

		public override void End() {
			// A loaded video is disposed first, so its texture is freed and unbound before the
			// saved TV textures go back.
			if (CurrentVideoTexture >= 0) {
				DisposeVideo();
			}

			TVScreen.DebugShader.BaseTextureID = BackupTextureID;
			TVScreen.DebugShader.EnvironmentTextureID = BackupEnvTextureID;
			TVScreen.DebugShader.TextureUpdate = true;
			// Releases the video lock taken in Render when the TV was switched on.
			Initialization.VideoLock(false);
		}

		/// <summary>
		/// Requires a selected index and no loaded video; Render checks VideoControl before
		/// calling. The texture is created, started, then bound to the TV.
		/// </summary>
		private void LoadVideo() {
			if (CurrentVideoIndex < 0)
				throw new Exception("Help Menu Playing Video Error kmjhd98");
			if (VideoControl != null)
				throw new Exception("Help Menu Playing Video Error kjduh9");
			if (TutorialVideoNames[CurrentVideoIndex][1] == null) return;

			CurrentVideoTexture = GameInstance.RenderController.LoadVideoTexture(TutorialVideoNames[CurrentVideoIndex][1]);
			VideoControl = GameInstance.RenderController.GetVideoControl(CurrentVideoTexture);
			VideoControl.Play();
			TVScreen.SetVideoTexture(CurrentVideoTexture);
		}

		/// <summary>
		/// Unbinds the texture from the TV before freeing it, stops playback and flushes the render
		/// controller. It resets both fields so LoadVideo can run again.
		/// </summary>
		private void DisposeVideo() {
			if (VideoControl == null)
				throw new Exception("Help Menu Playing Video Error kjh089");

			TVScreen.ClearVideoTexture();
			GameInstance.RenderController.FreeTexture(CurrentVideoTexture);
			CurrentVideoTexture = -1;
			VideoControl.Stop();
			VideoControl = null;
			GameInstance.RenderController.Flush();
		}

		/// <summary>
		/// Ignored while a video is loaded or before the camera arrives. The index wraps both ways:
		/// with 9 entries, 8 + 1 gives 9 % 9 = 0, and 0 - 1 gives -1 (C# % keeps the sign), which
		/// is then moved to the last index, 8.
		/// </summary>
		private void UpdateVideoIndex(int Direction) {
			if (VideoControl != null) return;
			if (CurrentVideoIndex < 0) return;
			int NewIndex = (CurrentVideoIndex + Direction) % TitleTextureIDs.Length;
			if (NewIndex < 0) NewIndex = TitleTextureIDs.Length - 1;
			CurrentVideoIndex = NewIndex;
		}

		public override bool Finished {
			get { 
				return finished; 
			}
		}

		public override void Dispose() {
		}

		/// <summary>
		/// Overlay transform: x is scaled by .644 and y by .28 × 16/9 ≈ .498, then the result is
		/// translated by (-.6, .69). It builds the result through the animate thread's shared temp
		/// matrices.
		/// </summary>
		private void SetValues() {
			float ScaleVal = 1f;
			Base3D.GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Scaling(.644f * ScaleVal, .28f * ScaleVal * 16f / 9f, 1f);
			Base3D.GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_Translation(-.6f, .69f, 0f);
			HelpRenderWorld.SetAs_Multiply(Base3D.GlobalTempValues.AnimateThread.TempMatrix_1, Base3D.GlobalTempValues.AnimateThread.TempMatrix_2);
		}

		public override void Animate(float SecondsElapsed) {
			// The overlay matrix is rebuilt every frame from the same constants.
			SetValues();

			// Animate
			GameInstance.Scene.ReleaseCollisions();
			GameInstance.Scene.PostReleaseEvents();

			GameInstance.PhysicsWorld.Animate(SecondsElapsed);
			GameInstance.Scene.Animate(SecondsElapsed);
			GameInstance.Scene.PreReleaseEvents();

			// Animate Controller Input
			AnaloguStickTimer -= SecondsElapsed;
			// If the stick was not pushed this frame, the delay drops to zero instead of keeping
			// what is left of the half second.
			if (!AnalogueActive) AnaloguStickTimer = 0f;
			AnalogueActive = false;
		}

		public override void Render(float SecondsElapsed) {
			// Do Video Stuff
			if (CurrentVideoIndex < 0) {
				// Requests made before the camera arrives are discarded.
				VideoRequest = VideoRequests.None;
				// A squared distance under .01 means the camera is within 0.1 units of the help
				// spot.
				if (GameInstance.Scene.CameraContainer.DistanceToTargetSqrd < .01f) {
					Initialization.VideoLock(true);
					TVScreen.DebugShader.EnvironmentTextureID = -1;
					CurrentVideoIndex = 0;
				}
			}
			else if (VideoRequest != VideoRequests.None) {
				// Play only loads when nothing is loaded, and Stop only disposes when something
				// is, so a repeated press does nothing.
				switch (VideoRequest) {
					case VideoRequests.Play:
						if (VideoControl == null)
							LoadVideo();
						break;
					case VideoRequests.Stop:
						if (VideoControl != null)
							DisposeVideo();
						break;
					default:
						throw new Exception("Bad Request : " + VideoRequest.ToString());
				}
				VideoRequest = VideoRequests.None;
			}
			else if (VideoControl != null && !VideoControl.IsPlaying) {
				// A video that ended by itself is disposed, and the TV goes back to its title
				// image on the next frame.
				DisposeVideo();
			}
			else if (VideoControl == null) {
				// Set every frame while idle, so a change of index shows at once.
				TVScreen.DebugShader.BaseTextureID = TitleTextureIDs[CurrentVideoIndex];
				TVScreen.DebugShader.TextureUpdate = true;
			}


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

			// Drawn last, over the post-processed frame, and only once the TV is active.
			if (CurrentVideoIndex >= 0) {
				GameInstance.RenderController.Render(HelpShader, HelpRenderWorld);
			}
		}

		public override void AnimateController(int ControllerIndex, float SecondsElapsed, Base3D.Vector2Class AnalogueStick_L, Base3D.Vector2Class AnalogueStick_R, float LTrigger, float RTrigger) {
			// Both axes are summed, so a push along either one counts; a positive sum moves to the
			// previous entry and a negative one to the next.
			float StickPos = AnalogueStick_L.Y + AnalogueStick_L.X;

			if (AnaloguStickTimer < 0f) {
				if (StickPos > AnaloguStickMin) {
					UpdateVideoIndex(-1);
					AnaloguStickTimer = .5f;
					AnalogueActive = true;
					return;
				}
				if (StickPos < -.3f) {
					UpdateVideoIndex(1);
					AnaloguStickTimer = .5f;
					AnalogueActive = true;
					return;
				}
			}
			else {
				// While the delay runs, a held stick keeps AnalogueActive set, so Animate keeps
				// counting the delay down instead of zeroing it.
				if (Math.Abs(StickPos) >= AnaloguStickMin)
					AnalogueActive = true;
			}
		}

		public override void ButtonDown(int ControllerIndex, CharacterController.UserInputButtons Button) {
			switch (Button)
			{
				// B first stops a playing video; only a B press with nothing playing leaves the
				// help screen.
				case CharacterController.UserInputButtons.B:
					if (VideoControl != null)
						VideoRequest = VideoRequests.Stop;
					else
						finished = true;
					break;
				case CharacterController.UserInputButtons.A:
					// Only recorded here; Render does the loading.
					VideoRequest = VideoRequests.Play;
					break;

				case CharacterController.UserInputButtons.DUp:
				case CharacterController.UserInputButtons.DRight:
				    UpdateVideoIndex(1);
				    break;
				case CharacterController.UserInputButtons.DDown:
				case CharacterController.UserInputButtons.DLeft:
				    UpdateVideoIndex(-1);
				    break;
			}
		}

		public override void ButtonUp(int ControllerIndex, CharacterController.UserInputButtons Button) {
		}

		public override void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info) {
		}
	}

}
