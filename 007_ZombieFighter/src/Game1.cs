/*
 * Hosts the game on the XNA Game framework. It sets up the graphics device, renderers, sound,
 * physics and the GameInstance, then drives MainLoop with input, fixed 60 Hz animation steps,
 * rendering and collision callbacks. Work is split across threads: UpdateThread1 runs TrueUpdate
 * in a loop, UpdateThread2 animates particles and animated bodies, and UpdateThread3 alpha-sorts
 * the scene, while Draw renders on the framework thread unless RenderThread is set. The threads
 * share GameIsActive, Running and GameException. An exception caught in any of them is stored in
 * GameException, after which the loops and framework overrides stop their work and Update shows
 * the error before exiting. The class also answers the sign-in, purchase, messaging, avatar,
 * rumble and collision calls that game code makes back into it.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

#endregion

#region Namespace Declarations
using MadManWaveSound;
using MadManWaveSound.XACT;
using MadManWaveSound.SoundEffectVersion;
using MadMan3D;
using MadMan3D.Rendering;
using Base3DWrappers;
using GameObjectCollections;
using GameObjectCollections.CharacterController;
using GameObjectCollections.Menu;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects.Camera;
using GameObjects.Text;
using GameMainLoop;
using MadMan3DPhysics;
using Utilities;
#endregion

#region jelly stuff
using MadMan3D.Definitions;
#endregion
using System.Threading;

namespace ZombieFighter
{
	/// <summary>
	/// This is the main type for your game
	/// </summary>
	public partial class Game1 : Microsoft.Xna.Framework.Game, InitializationInterface, AchievementInterface, VibrateInterface, CollisionInterface
	{

		#region Variables
		#region Debugging
		const bool IsBeta = false;
		const int BetaYear = 2009;
		const int BetaMonth = 5;

		const bool Localize = false;

		/// <summary>
		/// Seconds between rebuilds of the stats text in UpdateStatsString. TrueDraw also loads
		/// ViewStatsTimer with this value, so a renderer switch makes the next step rebuild the
		/// text.
		/// </summary>
		const float ViewStatsUpdateTime = 1;
		/// <summary>
		/// Set to ask TrueDraw to move to the next entry of RenderController at the start of its
		/// next frame.
		/// </summary>
		private bool RenderControllerUpd8Request = false;
		#endregion
		#region Constants
		/// <summary>
		/// Length of one fixed animation step: 1/60 s, about 0.0167 s. TrueUpdate advances by
		/// exactly this much per step, and threads 2 and 3 use it as the minimum elapsed time
		/// before they act.
		/// </summary>
		const float FPS60 = (1f / 60f);
		#endregion

		#region Colors
		private ColorClass BlackColor = ColorClass.CreateAs_Black();
		#endregion

		#region Vectors
		/// <summary>
		/// Zero vector passed as the last argument of SoundPlayer.Animate when a camera container
		/// exists.
		/// </summary>
		private Vector3Class EmptyVector = Vector3Class.Create(0, 0, 0);
		#endregion

		#region Other Variables
		/// <summary>
		/// Stopwatch time, in seconds, of the previous TrueDraw. Its difference to the current time
		/// is the render step handed to the renderer and to MainLoop.
		/// </summary>
		double GameTime_Draw;
		GraphicsDeviceManager graphics;
		/// <summary>
		/// Renderers that TrueDraw can cycle through; CurrentRenderController indexes the one
		/// handed to GameInstance.
		/// </summary>
		MadRendererBase[] RenderController;
		int CurrentRenderController = 0;

		GameInstance GameInstance;
		/// <summary>
		/// One wrapper per pad, indexed 0 to 3 like PlayerIndex. ReleaseEvents, Vibrate and
		/// GetGamePadType index into it with controller numbers.
		/// </summary>
		JoystickWrapper[] PlayersJoysticks;
		#endregion

		#region Screen
		/// <summary>
		/// Width over height of the view. The constructor derives the back buffer height from it,
		/// and InitializeRendering gives it to the camera.
		/// </summary>
		private float AspectRatio = (1280f / 720f);
		#endregion
		#region Debug Info
		/// <summary>
		/// ViewStats shows the stats text, and TimeProbing turns on the TimeProbe timings that feed
		/// it. The debug stats button toggles both together.
		/// </summary>
		private bool ViewStats = false;
		private bool TimeProbing = false;
		/// <summary>
		/// Interval argument passed to most TimeProbe.end calls.
		/// </summary>
		private int TimeProbeFrameInterval = 10;
		#endregion

		#region GameState
		/// <summary>
		/// Each worker thread loop runs while this is true; OnExiting clears it.
		/// </summary>
		private bool Running = true;
		MainLoop MainLoop = null;
		/// <summary>
		/// First exception caught anywhere in the game. Once it is set, the framework overrides and
		/// the worker loops return early, and Update shows the error instead of running the game.
		/// </summary>
		private System.Exception GameException = null;
		#endregion
		#region Content
		private SuperBinaryContentLoaderPartial BinaryContentLoader;
		#endregion

		#region Sign In
		/// <summary>
		/// Sign-in progress polled by UpdateSignIn. SignIn means the Guide was opened for
		/// SignInControllerIndex and the result has not been reported yet.
		/// </summary>
		private InitializeStates InitializeState = InitializeStates.None;
		private int SignInControllerIndex = -1;
		/// <summary>
		/// Reused by GetLoadedAvatars on every call, so a list returned earlier changes on the next
		/// call.
		/// </summary>
		private List<AvatarDescription> LoadedAvatars = new List<AvatarDescription>();
		private GameSave gameSave = null;
		private bool initialized = false;
		private string playerName = null;
		#endregion

		#region Controller Requests
		private bool[] ControllerSwitchRequest = new bool[4];
		private bool[] ControllerLogoffRequest = new bool[4];
		#endregion

		#endregion

		#region Debug Variables
		/// <summary>
		/// When true, ReleaseEvents checks the three debug buttons below. They hold button indices
		/// into JoystickWrapper.ButtonState.
		/// </summary>
		public readonly static bool DebugButtons = false;
		public readonly static int ViewStatsButton = JoystickWrapper.GetButtonIndex(Buttons.RightShoulder);
		public readonly static int DebugButton = JoystickWrapper.GetButtonIndex(Buttons.RightTrigger);
		public readonly static int DebugButton2 = JoystickWrapper.GetButtonIndex(Buttons.LeftTrigger);
		public static int DebugModeIndex = 0;
		#region Debug Modes
		public static MadRendererBase.DebugRenderModes[] DebugModes = {
			MadRendererBase.DebugRenderModes.Normal,
			MadRendererBase.DebugRenderModes.Diffuse,
			MadRendererBase.DebugRenderModes.ShadowMap
		};
		#endregion

		#endregion



		/// <summary>
		/// Sets up the device manager, back buffer, framework timing and renderer list. The height
		/// is the width divided by AspectRatio and rounded up: 1280 / (1280/720) gives about 720. A
		/// TargetElapsedTime of 1000/31 ms (about 32.3 ms) asks the framework for about 31 Update
		/// and Draw calls per second, separate from the 60 Hz step that TrueUpdate keeps. Any
		/// exception is kept in GameException instead of escaping, so every later override sees it
		/// and returns.
		/// </summary>
		public Game1()
		{
			#region Initialize GraphicsDevice
			try
			{
				graphics = new GraphicsDeviceManager(this);

				graphics.PreferMultiSampling = false;
				graphics.PreferredBackBufferWidth = 1280;
				graphics.PreferredBackBufferHeight = (int)Math.Ceiling((graphics.PreferredBackBufferWidth / AspectRatio));

				TargetElapsedTime = TimeSpan.FromMilliseconds(1000f / 31f);

				Content.RootDirectory = "Content";
				// The Guide and Gamer.SignedInGamers calls used throughout this class rely on the
				// gamer services component being registered.
				Components.Add(new GamerServicesComponent(this));

				RenderController = new MadRendererBase[] { 
					new MultiSampledRenderer(MultiSampleType.FourSamples, 0)
				};

				GameAnimatedBody.UseCompressedBones = true;
			}
			catch (System.Exception Exception)
			{
				GameException = Exception;
				return;
			}
			#endregion
		}
		static Game1()
		{
		}
		/// <summary>
		/// Allows the game to perform any initialization it needs to before starting to run.
		/// This is where it can query for any required services and load any non-graphic
		/// related content.  Calling base.Initialize will enumerate through any components
		/// and initialize them as well.
		/// </summary>
		protected override void Initialize()
		{
			if (GameException != null)
				return;

			try
			{
				// Created before anything reads input. The array order matches PlayerIndex One to
				// Four.
				PlayersJoysticks = new JoystickWrapper[]
				{
					new JoystickWrapper(PlayerIndex.One),
					new JoystickWrapper(PlayerIndex.Two),
					new JoystickWrapper(PlayerIndex.Three),
					new JoystickWrapper(PlayerIndex.Four),
				};

				// Language code handed to both the menu items and the content loader, so both load
				// the same language.
				string LocalizedString = "eng";

				GameMenuItem.LocalizedString = LocalizedString;

				BinaryContentLoader = new SuperBinaryContentLoaderPartial(Content, LocalizedString, SuperBinaryContentLoaderPartial.LoadStyles.All);

				// Each renderer receives the device and the loader here, before base.Initialize,
				// which in XNA goes on to call LoadContent.
				for (int a = 0; a < RenderController.Length; a++)
					RenderController[a].Initialize(graphics.GraphicsDevice, BinaryContentLoader);
			}
			catch (System.Exception Exception)
			{
				GameException = Exception;
				return;
			}

			// Reached only on success. base.Initialize initializes the components, including gamer
			// services, and then calls LoadContent.
			base.Initialize();
		}
		/// <summary>
		/// LoadContent will be called once per game and is the place to load
		/// all of your content.
		/// </summary>
		protected override void LoadContent()
		{
			if (GameException != null)
				return;

			try
			{
				// XACT player built from the global settings, the sound bank and five wave banks
				// under Content. The two empty arrays fill its remaining parameters.
				MadManWaveSound.XACT.XBOXSoundPlayer SoundPlayer = new MadManWaveSound.XACT.XBOXSoundPlayer("Content\\ARXACT.xgs", "Content\\Sound Bank.xsb",
					new string[] { "Content\\Guitar.xwb", "Content\\Guitar2.xwb", "Content\\Bass.xwb", "Content\\Drums.xwb", "Content\\General.xwb" },
					new string[] { }, new string[] { });

				// GameInstance bundles the current renderer, a new physics world, the sound player
				// and the loader; this Game1 is passed for two further parameters.
				GameInstance = new GameInstance(RenderController[CurrentRenderController], new PhysicsWorld(), SoundPlayer, BinaryContentLoader, this, this);

				GameInstance.IsMultiThreaded = true;

				// InitializeRendering reads GameInstance.RenderController, so it must come after
				// GameInstance is created.
				InitializeRendering();

				InitEvents();

				// A camera container is made, assigned to the scene and activated before MainLoop
				// is built. TrueUpdate later uses its position as the sound listener position.
				CameraContainer Container = new CameraContainer(GameInstance, 1);
				GameInstance.Scene.CameraContainer = Container;
				Container.Activate();
				MainLoop = new MainLoop(GameInstance, this);
				// Collisions reach MainLoop and the objects through the CollisionInterface members.
				GameInstance.PhysicsWorld.SetCollisionInterface(this);

				// Text manager that UpdateStatsString fills and DisplayStats draws.
				DebugTextManager = new GameTextManager(GameInstance);

				for (int a = 0; a < RenderController.Length; a++)
				{
					RenderController[a].UpdateNoLightVal(ColorClass.CreateAs_White(), 2);
				}
				// The light settings are static on MadRendererBase, so they apply to every
				// renderer in the list.
				MadRendererBase.AmbientLightColor.SetValue(.2f, .2f, .2f);
				MadRendererBase.LightColor.SetValue(.6f, .6f, .6f);
				MadRendererBase.LightDirection.SetValue(-1, 0, 0);

				// The threads start last, once GameInstance, MainLoop and the text manager they
				// use all exist.
				InitializeThreads();
			}
			catch (System.Exception Exception)
			{
				GameException = Exception;
				return;
			}
		}

		/// <summary>
		/// Places the starting camera at (10, 10, 0) looking at the origin, with near and far
		/// planes of 0.1 and 30 and the screen aspect ratio. Finalizio is called only after all
		/// settings are in place.
		/// </summary>
		private void InitializeRendering()
		{
			GameInstance.RenderController.Camera.GetCamera().SetPosition(10, 10, 0);
			GameInstance.RenderController.Camera.GetCamera().FOV = 1;
			GameInstance.RenderController.Camera.GetCamera().SetTarget(0, 0, 0);
			GameInstance.RenderController.Camera.GetCamera().AspectRatio = AspectRatio;
			GameInstance.RenderController.Camera.GetCamera().ZFarPlane = 30f;
			GameInstance.RenderController.Camera.GetCamera().ZNearPlane = 0.1f;
			GameInstance.RenderController.Camera.GetCamera().Finalizio();
		}

		/// <summary>
		/// UnloadContent will be called once per game and is the place to unload
		/// all content.
		/// </summary>
		protected override void UnloadContent()
		{
		}

		/// <summary>
		/// Current time from TimeProbe, used as the timestamp in the probe start and end calls.
		/// </summary>
		private float GetTimeInSeconds()
		{
			return TimeProbe.GetTimeInSeconds();
		}

		/// <summary>
		/// Returns Current - Last in seconds, capped at MainLoop.MaxTimeStep and forced to 0 when
		/// below Threshold. With a threshold of FPS60 (about 0.0167), a gap of 0.010 s returns 0,
		/// so threads 2 and 3 keep their last timestamp and act once the gap reaches one 60th of a
		/// second. The cap keeps a long pause from turning into one huge step.
		/// </summary>
		private float GetElapsedTime(double Current, double Last, float Threshold)
		{
			float Elapsed = (float)(Current - Last);
			if (Elapsed > MainLoop.MaxTimeStep)
				Elapsed = MainLoop.MaxTimeStep;
			if (Elapsed < Threshold)
				Elapsed = 0;
			return Elapsed;
		}

		/// <summary>
		/// Framework draw callback. When RenderThread is set, RenderingThread calls TrueDraw
		/// instead and this does nothing; otherwise the frame is rendered here on the framework
		/// thread.
		/// </summary>
		protected override void Draw(GameTime gameTime)
		{
			if (RenderThread)
				return;

			try
			{
				if (GameException != null)
					return;

				TrueDraw();
			}
			catch (System.Exception Exception)
			{
				GameException = Exception;
				return;
			}
		}

		/// <summary>
		/// While a render thread is running, the framework's own BeginDraw is skipped, and with it
		/// Draw and EndDraw. Once an exception is recorded, the framework's drawing runs again.
		/// </summary>
		protected override bool BeginDraw()
		{
			return (!RenderThread || GameException != null) && base.BeginDraw();
		}
		/// <summary>
		/// Mirrors BeginDraw: base.EndDraw, which presents the back buffer, runs only when the
		/// framework does the drawing.
		/// </summary>
		protected override void EndDraw()
		{
			if (!RenderThread || GameException != null)
				base.EndDraw();
		}
		/// <summary>
		/// Renders one frame. It applies a pending renderer switch and updates the renderer with
		/// the time since the last frame. It then pre-renders, draws either the game or a black
		/// screen, ends rendering, and presents when on the render thread. When the device is lost
		/// it returns early, without PreRender or EndRender.
		/// </summary>
		private void TrueDraw()
		{
			if (GameException != null)
				return;

			if (RenderControllerUpd8Request)
			{
				// Cycles through the renderer list: with one entry, (0 + 1) % 1 keeps the index at
				// 0.
				CurrentRenderController = ((CurrentRenderController + 1) % RenderController.Length);
				GameInstance.RenderController = RenderController[CurrentRenderController];

				RenderControllerUpd8Request = false;
				// Putting the stats timer at the update time makes the next UpdateStatsString step
				// go past it and rebuild the text.
				ViewStatsTimer = ViewStatsUpdateTime;
			}

			try
			{
				if (TimeProbing)
					TimeProbe.start("Render", GetTimeInSeconds());

				// Draw time comes from the stopwatch clock with a threshold of 0, so any positive
				// gap up to MainLoop.MaxTimeStep is passed on.
				double GameTime = GlobalGameTime;
				float SecondsElapsed = GetElapsedTime(GameTime, GameTime_Draw, 0);
				GameTime_Draw = GameTime;



				GameInstance.RenderController.Update(SecondsElapsed);

				if (GameInstance.RenderController.DeviceIsLost)
					return;

				if (TimeProbing)
					TimeProbe.start("RenderStart");
				// The scene switches to its render state before PreRender and the game render.
				// TrueUpdate switches it back with SwitchRenderState_Ani after each animation
				// step.
				GameInstance.Scene.SwitchRenderState_Render();
				GameInstance.RenderController.PreRender();
				if (TimeProbing)
					TimeProbe.end("RenderStart", TimeProbeFrameInterval);

				// While the window is inactive or the Guide is open, the frame is cleared to black
				// instead of drawing the game.
				if (GameIsActive)
				{
					if (TimeProbing)
						TimeProbe.start("RenderMain");
					MainLoop.Render(SecondsElapsed);
					if (TimeProbing)
						TimeProbe.end("RenderMain", TimeProbeFrameInterval);

					if (TimeProbing)
						TimeProbe.start("RenderStats");
					DisplayStats();
					if (TimeProbing)
						TimeProbe.end("RenderStats", TimeProbeFrameInterval);
				}
				else
				{
					GameInstance.RenderController.BeginRender_StraightToPostRendering(BlackColor);
				}

				if (TimeProbing)
					TimeProbe.start("RenderEnd");
				GameInstance.RenderController.EndRender();
				if (TimeProbing)
					TimeProbe.end("RenderEnd", false, TimeProbeFrameInterval, GetTimeInSeconds());

				if (TimeProbing)
					TimeProbe.start("RenderPresent");
				// On the framework thread base.EndDraw presents the frame, so only the render
				// thread presents here.
				if (RenderThread)
				{
					graphics.GraphicsDevice.Present();
				}
				if (TimeProbing)
					TimeProbe.end("RenderPresent", false, TimeProbeFrameInterval, GetTimeInSeconds());

				// Render2 is ended and restarted at the same point in each frame, so it measures
				// the full period from one frame to the next, shown as RFR in the stats.
				if (TimeProbing)
					TimeProbe.end("Render", false, TimeProbeFrameInterval, GetTimeInSeconds());
				if (TimeProbing)
					TimeProbe.end("Render2", false, TimeProbeFrameInterval, GetTimeInSeconds());
				if (TimeProbing)
					TimeProbe.start("Render2", GetTimeInSeconds());
			}


			catch (System.Exception Exception)
			{
				GameException = Exception;
			}
		}

		#region Event Wrapping
		public void AchievementReached(Achievements Achievement)
		{
		}

		/// <summary>
		/// A request with no controller index rumbles every pad. The returned ID names this
		/// request on each pad that took it, so KillVibrate stops only this rumble.
		/// </summary>
		public int Vibrate(VibroClass VibroClass)
		{
			// LastVibroID starts at -1, so the first request gets ID 0 and each later request the
			// next integer.
			int VibroID = ++LastVibroID;
			for (int a = 0; a < PlayersJoysticks.Length; a++)
			{
				if (VibroClass.ControllerIndex < 0 || VibroClass.ControllerIndex == a)
					PlayersJoysticks[a].Vibrate(VibroClass, VibroID);
			}
			return VibroID;
		}
		private int LastVibroID = -1;

		/// <summary>
		/// The ID is passed to every pad, whichever pads took the original request.
		/// </summary>
		public void KillVibrate(int VibroID)
		{
			for (int a = 0; a < PlayersJoysticks.Length; a++)
				PlayersJoysticks[a].KillVibrate(VibroID);
		}
		#endregion

		#region Sign In Stuff
		/// <summary>
		/// Polled each Update. In SignIn it waits until the Guide is closed, then reports the
		/// stored controller to MainLoop and resets the state. StorageDevice, or any other value,
		/// throws, and Update's catch stores that as GameException.
		/// </summary>
		private void UpdateSignIn(float SecondsElapsed)
		{
			switch (InitializeState)
			{
				case InitializeStates.SignIn:
					if (Guide.IsVisible == false)
					{
						InitializeState = InitializeStates.None;
						MainLoop.OnControllerSignedIn(SignInControllerIndex);
						SignInControllerIndex = -1;
					}
					break;
				case InitializeStates.None:
					break;
				default:
					throw new System.Exception("Game1 Logic erro aof98");
			}
		}
		public void BeginInitialize()
		{
			InitializeState = InitializeStates.None;
		}
		/// <summary>
		/// Opens the sign-in Guide only when no gamer is signed in on that pad. The cast expects a
		/// ControllerIndex from 0 to 3.
		/// </summary>
		public void SignInGamerCheck(int ControllerIndex)
		{
			if (Gamer.SignedInGamers[(PlayerIndex)ControllerIndex] == null)
			{
				SignInGamer(ControllerIndex);
			}
		}
		/// <summary>
		/// Records the controller and moves to SignIn before opening the Guide with one pane and
		/// without requiring online accounts. This lets UpdateSignIn report that controller once
		/// the Guide closes.
		/// </summary>
		public void SignInGamer(int ControllerIndex)
		{
			SignInControllerIndex = ControllerIndex;
			InitializeState = InitializeStates.SignIn;
			Guide.ShowSignIn(1, false);
		}
		/// <summary>
		/// Returns null when no gamer is signed in on that pad.
		/// </summary>
		public AvatarDescription GetAvatar(int ControllerIndex)
		{
			if (Gamer.SignedInGamers[(PlayerIndex)ControllerIndex] == null)
			{
				return null;
			}
			return Gamer.SignedInGamers[(PlayerIndex)ControllerIndex].Avatar;
		}
		/// <summary>
		/// A negative filter collects avatars from all four pads; otherwise only the given pad is
		/// checked. Pads without a signed-in gamer or without an avatar are skipped.
		/// </summary>
		public List<AvatarDescription> GetLoadedAvatars(int ControllerIndexFilter)
		{
			LoadedAvatars.Clear();
			for (int a = 0; a < 4; a++)
			{
				if (ControllerIndexFilter < 0 || ControllerIndexFilter == a)
				{
					if (Gamer.SignedInGamers[(PlayerIndex)a] != null && Gamer.SignedInGamers[(PlayerIndex)a].Avatar != null)
						LoadedAvatars.Add(Gamer.SignedInGamers[(PlayerIndex)a].Avatar);
				}
			}
			return LoadedAvatars;
		}
		/// <summary>
		/// Gamertag of the gamer signed in on that pad, or null when there is none.
		/// </summary>
		public string GetGamerName(int ControllerIndex)
		{
			if (Gamer.SignedInGamers[(PlayerIndex)ControllerIndex] == null)
				return null;
			return Gamer.SignedInGamers[(PlayerIndex)ControllerIndex].Gamertag;
		}
		#endregion

		#region InitializationInterface Members

		/// <summary>
		/// Always reports true.
		/// </summary>
		public bool Initialized
		{
			get { return true; }
		}

		public string GamerName
		{
			get { return playerName; }
		}

		public GameSaveInterface GameSave
		{
			get { return gameSave; }
		}
		/// <summary>
		/// Opens the marketplace only for a pad whose gamer is signed in to Live, and returns true.
		/// A GamerPrivilegeException shows an error box on that pad and returns false. A negative
		/// index or a pad not signed in to Live also returns false.
		/// </summary>
		public bool PurchaseRequest(int ControllerIndex)
		{
			if (ControllerIndex >= 0 &&
				Gamer.SignedInGamers[(PlayerIndex)ControllerIndex] != null &&
				Gamer.SignedInGamers[(PlayerIndex)ControllerIndex].IsSignedInToLive)
			{
				try
				{
					Guide.ShowMarketplace((PlayerIndex)ControllerIndex);
					return true;
				}
				catch (GamerPrivilegeException)
				{
					Guide.BeginShowMessageBox((PlayerIndex)ControllerIndex, "Purchase Error", "Make Sure You Are Signed In To Live To Purchase This Game.", new string[] { "OK" }, 0, MessageBoxIcon.Error, null, null);
				}
			}
			return false;
		}
		/// <summary>
		/// Same checks as PurchaseRequest, but opens the compose-message Guide with the given text
		/// and no recipients.
		/// </summary>
		public bool SendFriendMessage(int ControllerIndex, string message)
		{
			if (ControllerIndex >= 0 &&
				Gamer.SignedInGamers[(PlayerIndex)ControllerIndex] != null &&
				Gamer.SignedInGamers[(PlayerIndex)ControllerIndex].IsSignedInToLive)
			{
				try
				{
					Guide.ShowComposeMessage((PlayerIndex)ControllerIndex, message, null);
					return true;
				}
				catch (GamerPrivilegeException)
				{
					Guide.BeginShowMessageBox((PlayerIndex)ControllerIndex, "Message Error", "Make Sure You Are Signed In To Live.", new string[] { "OK" }, 0, MessageBoxIcon.Error, null, null);
				}
			}
			return false;
		}
		#endregion

		public void InitEvents()
		{
		}

		public GamePadType GetGamePadType(int ControllerIndex)
		{
			return PlayersJoysticks[ControllerIndex].GetGamePadType(); ;
		}
		/// <summary>
		/// Returns the first pad, 0 to 3, that is active and has a gamer signed in to Live, or -1
		/// when none qualifies.
		/// </summary>
		private int FindActiveControllerIndex()
		{
			for (int a = 0; a < PlayersJoysticks.Length; a++)
			{
				if (PlayersJoysticks[a].IsActive && Gamer.SignedInGamers[(PlayerIndex)a] != null && Gamer.SignedInGamers[(PlayerIndex)a].IsSignedInToLive)
					return a;
			}
			return -1;
		}

		/// <summary>
		/// Maps framework buttons to the game's input enum. Any button not listed, such as the
		/// right stick directions, maps to -1, which ReleaseEvents skips.
		/// </summary>
		private UserInputButtons GetButtonMap(Buttons Button)
		{
			switch (Button)
			{
				case Buttons.A:
					return UserInputButtons.A;
				case Buttons.B:
					return UserInputButtons.B;
				case Buttons.Back:
					return UserInputButtons.Back;
				case Buttons.DPadDown:
					return UserInputButtons.DPadDown;
				case Buttons.DPadLeft:
					return UserInputButtons.DPadLeft;
				case Buttons.DPadRight:
					return UserInputButtons.DPadRight;
				case Buttons.DPadUp:
					return UserInputButtons.DPadUp;
				case Buttons.LeftShoulder:
					return UserInputButtons.LShoulder;
				case Buttons.LeftStick:
					return UserInputButtons.LeftStickButton;
				case Buttons.LeftThumbstickLeft:
					return UserInputButtons.LeftStickLeft;
				case Buttons.LeftThumbstickRight:
					return UserInputButtons.LeftStickRight;
				case Buttons.RightStick:
					return UserInputButtons.RightStickButton;
				case Buttons.LeftTrigger:
					return UserInputButtons.LTrigger;
				case Buttons.RightShoulder:
					return UserInputButtons.RShoulder;
				case Buttons.RightTrigger:
					return UserInputButtons.RTrigger;
				case Buttons.Start:
					return UserInputButtons.Start;
				case Buttons.X:
					return UserInputButtons.X;
				case Buttons.Y:
					return UserInputButtons.Y;
				default:
					return (UserInputButtons)(-1);
			}
		}


		/// <summary>
		/// Dispatches input for all four pads; TrueUpdate calls this once per animation step.
		/// </summary>
		public void ReleaseEvents(float SecondsElapsed)
		{
			for (int a = 0; a < 4; a++)
				ReleaseEvents(a, SecondsElapsed);
		}


		/// <summary>
		/// Sends this pad's sticks and triggers to MainLoop, then a logoff if the wrapper reports
		/// one. It then sends one ButtonDown or ButtonUp for each button whose state changed this
		/// step; held or idle buttons send nothing. ButtonState is indexed in the same order as
		/// JoystickWrapper.ExistingButtons.
		/// </summary>
		private void ReleaseEvents(int ControllerIndex, float SecondsElapsed)
		{
			MainLoop.UpdateAnalogueStick(ControllerIndex,
				PlayersJoysticks[ControllerIndex].ThumbStickLeft,
				PlayersJoysticks[ControllerIndex].ThumbStickRight,
				PlayersJoysticks[ControllerIndex].LTrigger,
				PlayersJoysticks[ControllerIndex].RTrigger);
			if (PlayersJoysticks[ControllerIndex].LoggedOut)
			{
				MainLoop.PlayerLogOff(ControllerIndex);
			}
			{
				for (int a = 0; a < JoystickWrapper.ExistingButtons.Length; a++)
				{
					UserInputButtons Mapped = GetButtonMap((JoystickWrapper.ExistingButtons[a]));
					if ((int)Mapped >= 0)
					{
						if (PlayersJoysticks[ControllerIndex].ButtonState[a] == JoystickWrapper.ButtonStates.ToDown)
						{
							MainLoop.ButtonDown(ControllerIndex, Mapped);
						}
						else if (PlayersJoysticks[ControllerIndex].ButtonState[a] == JoystickWrapper.ButtonStates.ToUp)
						{
							MainLoop.ButtonUp(ControllerIndex, Mapped);
						}
					}
				}
			}

			if (DebugButtons)
			{
				// The stats button toggles the stats display and switches time probing on or off
				// with it, both here and in MainLoopComponent.
				if (PlayersJoysticks[ControllerIndex].ButtonState[ViewStatsButton] == JoystickWrapper.ButtonStates.ToDown)
				{
					ViewStats = !ViewStats;
					TimeProbing = ViewStats;
					MainLoopComponent.TimeProbe = ViewStats;
				}
				if (PlayersJoysticks[ControllerIndex].ButtonState[DebugButton2] == JoystickWrapper.ButtonStates.ToDown)
				{
				}
				if (PlayersJoysticks[ControllerIndex].ButtonState[DebugButton] == JoystickWrapper.ButtonStates.ToDown)
				{
				}
			}
		}

		#region CollisionInterface Members

		/// <summary>
		/// MainLoop hears about the collision first, then each body's parent object. The contact
		/// data is switched between the two object calls, so the second object sees it from its own
		/// side. The switch is made in place on the shared Info array.
		/// </summary>
		public void OnCollisionBegin(float SecondsElapsed, Body Body1, Body Body2, Utilities.ExtendableArray<ContactInfo> Info)
		{
			MainLoop.OnCollisionBegin(Body1, Body2, Info);

			((GameObjects.Entity.GameObject)Body1.ParentObject).OnCollisionBegin(Body1, (GameObjects.Entity.GameObject)Body2.ParentObject, Info);
			for (int a = 0; a < Info.Count; a++)
				Info[a].SwitchBodies();
			((GameObjects.Entity.GameObject)Body2.ParentObject).OnCollisionBegin(Body2, (GameObjects.Entity.GameObject)Body1.ParentObject, Info);
		}

		/// <summary>
		/// Works like OnCollisionBegin but does not notify MainLoop.
		/// </summary>
		public void OnCollisionActive(float SecondsElapsed, Body Body1, Body Body2, ExtendableArray<ContactInfo> Info)
		{
			((GameObjects.Entity.GameObject)Body1.ParentObject).OnCollisionActive(Body1, (GameObjects.Entity.GameObject)Body2.ParentObject, Info);
			for (int a = 0; a < Info.Count; a++)
				Info[a].SwitchBodies();
			((GameObjects.Entity.GameObject)Body2.ParentObject).OnCollisionActive(Body2, (GameObjects.Entity.GameObject)Body1.ParentObject, Info);
		}

		/// <summary>
		/// No contact data is passed on at the end of a collision, so nothing needs switching.
		/// </summary>
		public void OnCollisionEnd(float SecondsElapsed, Body Body1, Body Body2)
		{
			((GameObjects.Entity.GameObject)Body1.ParentObject).OnCollisionEnd(Body1, (GameObjects.Entity.GameObject)Body2.ParentObject);
			((GameObjects.Entity.GameObject)Body2.ParentObject).OnCollisionEnd(Body2, (GameObjects.Entity.GameObject)Body1.ParentObject);
		}

		#endregion

		#region Game Time Logic
		bool SWStarted = false;
		/// <summary>
		/// Stopwatch time in seconds at millisecond resolution. The tick count is first turned into
		/// whole milliseconds by integer division, then divided by 1000. For a frequency of
		/// 10,000,000 and a timestamp of 25,000,000 this gives 2500 ms, so 2.5 s. Reads always come
		/// from the stopwatch.
		/// </summary>
		private double GlobalGameTime
		{
			get
			{
				if (!SWStarted)
				{
					System.Diagnostics.Stopwatch.StartNew();
					SWStarted = true;
				}

				long SWTimeStamp = (1000 * System.Diagnostics.Stopwatch.GetTimestamp() / System.Diagnostics.Stopwatch.Frequency);
				return (SWTimeStamp / 1000.0);
			}
			set
			{
			}
		}
		#endregion

		/// <summary>
		/// Read each Update to keep the save's trial flag in step, and each animation step to pass
		/// trial mode to MainLoop.
		/// </summary>
		private bool Guide_IsTrialMode
		{
			get
			{
				return Guide.IsTrialMode;
			}
		}


		private void ExceptionLookups()
		{
		}

		/// <summary>
		/// ExceptionShowing and GameException_ShowTimer track the error box that Update shows.
		/// </summary>
		bool ExceptionShowing = false;
		bool FinalBuyShown = false;
		double GameException_ShowTimer;
		private class BetaTimeException : System.Exception { public BetaTimeException() : base() { } }
		/// <summary>
		/// Sign-in states for UpdateSignIn; StorageDevice has no case there.
		/// </summary>
		private enum InitializeStates
		{
			None = 0,
			SignIn = 1,
			StorageDevice = 2,
		}
		/// <summary>
		/// Allows the game to run logic such as updating the world,
		/// checking for collisions, gathering input, and playing audio.
		/// </summary>
		/// <param name="gameTime">Provides a snapshot of timing values.</param>
		protected override void Update(GameTime gameTime)
		{
			// GameIsActive is shared with the worker threads. While the window is inactive or the
			// Guide is open, they sleep and keep resetting their timestamps.
			GameIsActive = this.IsActive && !Guide.IsVisible;

			if (TimeProbing)
				TimeProbe.start("BaseUpdate", GetTimeInSeconds());
			base.Update(gameTime);
			if (TimeProbing)
				TimeProbe.end("BaseUpdate", false, TimeProbeFrameInterval, GetTimeInSeconds());

			// With an exception recorded, no game logic runs. The first time the Guide is free, an
			// error box shows the exception text cut to 255 characters, and the time is noted.
			// Each later time the Guide is free, the box is shown again if under 5 seconds have
			// passed; otherwise the game exits. For example, shown at 10 s and closed at 12 s it
			// reappears, but closed at 16 s the game exits.
			if (GameException != null)
			{
				if (Guide.IsVisible == false)
				{
					float AdditionalTimer = 0;
					if (ExceptionShowing == false)
					{
						GameException_ShowTimer = gameTime.TotalGameTime.TotalSeconds;
					}
					else
					{
						AdditionalTimer = (float)(gameTime.TotalGameTime.TotalSeconds - GameException_ShowTimer);
					}

					if (ExceptionShowing == false || AdditionalTimer < 5)
					{
						ExceptionShowing = true;
						string[] Options = new string[] { "ok" };
						string Title = GameException.ToString();

						// Beta-expiry and privilege exceptions get a fixed message instead of the
						// exception text.
						if (GameException is BetaTimeException)
						{
							Title = "Beta Version Has Expired";
						}
						else if (GameException is GamerPrivilegeException)
						{
							Title = "You Must Be Signed In To Live To Purchase This Game.";
						}


						int Length = 255;
						if (Title.Length > Length)
							Title = Title.Substring(0, Length);

						ExceptionLookups();
						Guide.BeginShowMessageBox("Exception", Title,
							Options, 0, MessageBoxIcon.Error, null, null);
					}
					else
					{
						this.Exit();
					}
				}
				return;
			}

			try
			{
				if (MainLoop.ExitRequest)
				{
					this.Exit();
				}

				// Keeps the save's trial flag equal to the current Guide trial mode.
				if (gameSave != null &&
					gameSave.TrialVersion != Guide_IsTrialMode)
				{
					gameSave.TrialVersion = Guide_IsTrialMode;
				}

				double GameTime = gameTime.TotalGameTime.TotalSeconds;
				float SecondsElapsed = GetElapsedTime(GameTime, GlobalGameTime, 0);
				GlobalGameTime = GameTime;

				UpdateSignIn(SecondsElapsed);

				// With AnimationThread on, UpdateThread1 runs TrueUpdate, so the framework thread
				// calls it only when that thread is off.
				if (AnimationThread == false && GameIsActive)
					TrueUpdate();

				// Only the SoundEffectVersion player needs a per-frame call on the game thread.
				if (GameInstance.SoundPlayer is MadManWaveSound.SoundEffectVersion.XBOXSoundPlayer)
					((MadManWaveSound.SoundEffectVersion.XBOXSoundPlayer)GameInstance.SoundPlayer).GameThreadAnimate();
			}
			catch (System.Exception Exception)
			{
				GameException = Exception;
				return;
			}
		}

		/// <summary>
		/// Makes the next TrueUpdate measure elapsed time from now, dropping any time that passed
		/// before this call.
		/// </summary>
		public void ResetAniTimer()
		{
			GameTime_Update1 = GlobalGameTime;
		}
		/// <summary>
		/// Fixed-step animation. The stopwatch time since the last call is added to Update1_Timer,
		/// and a 1/60 s step runs while the timer exceeds one step, carrying the remainder. For
		/// example, 0.04 s runs steps at 0.040 and 0.0233, leaving 0.0067 for next time. Each step
		/// animates the pads, dispatches input, moves the sound listener, animates MainLoop,
		/// updates the stats text and switches the scene back to its animation state.
		/// </summary>
		private void TrueUpdate()
		{
			if (GameException != null)
				return;

			double GameTime = GlobalGameTime;
			float SecondsElapsed = GetElapsedTime(GameTime, GameTime_Update1, 0);
			GameTime_Update1 = GameTime;

			// The timestamp is taken before this check, so time that passes while GameInstance
			// locks animation is dropped rather than caught up.
			if (GameInstance.AnimateThreadLocked)
				return;

			Update1_Timer += SecondsElapsed;
			const float FPS = FPS60;
			while (Update1_Timer > FPS)
			{
				if (TimeProbing)
					TimeProbe.start("Update", GetTimeInSeconds());

				Update1_Timer -= FPS;
				if (TimeProbing)
					TimeProbe.start("Animate", GetTimeInSeconds());
				// Pads are animated with the fixed step first, so their button transitions are
				// current when ReleaseEvents reads them.
				for (int j = 0; j < PlayersJoysticks.Length; j++)
					PlayersJoysticks[j].Animate(FPS);
				ReleaseEvents(FPS);
				// Without a camera container the listener sits at the renderer camera; otherwise
				// it sits at the container's position. Both branches pass a zero vector as the
				// last argument.
				if (GameInstance.Scene.CameraContainer == null)
				{
					GlobalTempValues.AnimateThread.TempVector3_1.SetValue(0, 0, 0);
					GameInstance.SoundPlayer.Animate(FPS, GameInstance.RenderController.Camera.Position,
						GameInstance.RenderController.Camera.DirectionVector, GameInstance.RenderController.Camera.TangentUpVector, GlobalTempValues.AnimateThread.TempVector3_1);
				}
				else
				{
					GameInstance.SoundPlayer.Animate(FPS, GameInstance.Scene.CameraContainer.Position,
						GameInstance.RenderController.Camera.DirectionVector, GameInstance.RenderController.Camera.TangentUpVector, EmptyVector);
				}
				if (TimeProbing)
					TimeProbe.end("Animate", false, TimeProbeFrameInterval, GetTimeInSeconds());

				// Input for this step has already reached MainLoop before it animates.
				MainLoop.Animate(FPS, Guide_IsTrialMode);

				UpdateStatsString(FPS);

				GameInstance.Scene.SwitchRenderState_Ani();
				if (TimeProbing)
					TimeProbe.end("Update", false, TimeProbeFrameInterval, GetTimeInSeconds());
			}
			// UpdateFull is ended and restarted at the same point, timing the whole period between
			// calls.
			if (TimeProbing)
				TimeProbe.end("UpdateFull", false, TimeProbeFrameInterval, GetTimeInSeconds());
			if (TimeProbing)
				TimeProbe.start("UpdateFull", GetTimeInSeconds());
		}

		#region Graphics Stats
		bool GameIsActive = true;
		float ViewStatsTimer = 0;
		string format_str = null;
		private string StatsString = null;
		private double GameTime_Update1;
		private double GameTime_Update2;
		private double GameTime_Update3;
		Vector2Class tempV_1 = new Vector2Class();
		Vector2Class tempV_2 = new Vector2Class();
		Vector2Class tempV_3 = new Vector2Class();
		GameTextManager DebugTextManager;
		ColorClass DebugText_Color = new ColorClass(0, 0, 0);
		Vector2Class DebugText_Size = new Vector2Class();
		Vector2Class DebugText_Transl = new Vector2Class();
		Vector2Class DebugText_LetterSize = new Vector2Class();
		float Update1_Timer = 0;
		/// <summary>
		/// Runs once per animation step. With stats off it clears StatsString, so DisplayStats
		/// draws nothing. Otherwise the text is rebuilt once ViewStatsTimer passes
		/// ViewStatsUpdateTime, and it is prepared for drawing on every step.
		/// </summary>
		private void UpdateStatsString(float SecondsElapsed)
		{
			if (!ViewStats)
			{
				StatsString = null;
				return;
			}

			ViewStatsTimer += SecondsElapsed;
			if (ViewStatsTimer > ViewStatsUpdateTime)
			{
				ViewStatsTimer = 0;
				string Stats;
				if (TimeProbing)
				{
					// Each rate is 1 divided by the average time in seconds, capped at 999. An
					// average of 0.02 s shows 50, and an average of 0 gives infinity, which shows
					// as 999.
					float UpdateRate = Math.Min(999f, 1f / TimeProbe.AverageTime("Update"));
					float FullRenderRate = Math.Min(999f, 1f / TimeProbe.AverageTime("Render2"));
					float RenderRate = Math.Min(999f, 1f / TimeProbe.AverageTime("Render"));
					float RenderStartRate = Math.Min(999f, 1f / TimeProbe.AverageTime("RenderStart"));
					float RenderMainRate = Math.Min(999f, 1f / TimeProbe.AverageTime("RenderMain"));
					float RenderStatsRate = Math.Min(999f, 1f / TimeProbe.AverageTime("RenderStats"));
					float RenderEndRate = Math.Min(999f, 1f / TimeProbe.AverageTime("RenderEnd"));
					float RenderPresentRate = Math.Min(999f, 1f / TimeProbe.AverageTime("RenderPresent"));
					float Update2Rate = Math.Min(999f, 1f / TimeProbe.AverageTime("Update2"));
					float Update3Rate = Math.Min(999f, 1f / TimeProbe.AverageTime("Update3"));
					float Update2aRate = Math.Min(999f, 1f / TimeProbe.AverageTime("Update2a"));
					float Update2bRate = Math.Min(999f, 1f / TimeProbe.AverageTime("Update2b"));

					// The format string is built once and reused on each refresh.
					if (format_str == null)
						format_str = "(Debug){0:0.0}\n(APF){1:0.0}(U2){2:0.0}(U3){3:0.0}\n(RFR){4:0.0} (R){5:0.0}\n(T1){6:0.0} (T2){7:0.0}\n(RStart){8:0.0}, (RMain){9:0.0}(RStats){10:0.0}, (REnd){11:0.0}, (Present){12:0.0} ";

					Stats = string.Format(format_str,
						MadRendererBase.DebugString,
						UpdateRate,
						Update2Rate,
						Update3Rate,
						FullRenderRate,
						RenderRate,
						Update2aRate,
						Update2bRate,
						RenderStartRate,
						RenderMainRate,
						RenderStatsRate,
						RenderEndRate,
						RenderPresentRate);
				}
				else
				{
					// With probing off, the first refresh shows this note and turns probing on, so
					// the next refresh has timings.
					Stats = "Not Time Probing";
					TimeProbing = true;
				}

				// Text position, box size and letter size handed to PrepText below.
				DebugText_Transl.SetValue(-1, .9f);
				DebugText_Size.SetValue(2, .8f);
				DebugText_LetterSize.SetValue(.1f, .13f);
				StatsString = Stats;
			}

			DebugTextManager.PrepText(StatsString, "WhiteParticle2", new EntityNameStruct("MojiFont", null), DebugText_Transl, DebugText_Size, DebugText_LetterSize, true, true, DebugText_Color);
		}

		/// <summary>
		/// Stops the particle, animated-body and alpha-sort helpers and clears Running so the
		/// worker loops end. With an exception recorded it returns at once; the loops already
		/// return on GameException.
		/// </summary>
		protected override void OnExiting(System.Object sender, ExitingEventArgs args)
		{
			if (GameException != null)
				return;
			GameParticleMachine.KillParticleAnimationThread();
			UltimateController.KillAnimationThread();
			SceneBase.KillAlphaSortThread();
			Running = false;

			base.OnExiting(sender, args);
		}
		#region Stats Functions
		/// <summary>
		/// Draws the text last prepared by UpdateStatsString, and only when stats are on.
		/// </summary>
		private void DisplayStats()
		{
			string s = StatsString;
			if (s == null)
				return;

			DebugTextManager.RenderText();
			return;
		}
		#endregion
		#endregion


		#region MultiCore
		/// <summary>
		/// Chooses which work runs on its own thread; InitializeThreads reads these flags once.
		/// With these values, TrueUpdate, particles and animated bodies, and alpha sorting each get
		/// a thread, while drawing stays on the framework thread.
		/// </summary>
		private bool ParticleThread = true;
		private bool AnimatedBodyThread = true;
		private bool AlphaSortThread = true;
		private bool RenderThread = false;
		private bool AnimationThread = true;

		/// <summary>
		/// Processor indices for SetProcessorAffinity; the update thread and the render thread
		/// share index 3.
		/// </summary>
		private int UpdateThreadAffinity = 3;
		private int UpdateThread2Affinity = 5;
		private int UpdateThread3Affinity = 4;
		private int RenderThreadAffinity = 3;

		/// <summary>
		/// Thread2 starts when either particle or animated-body work is threaded, and it runs only
		/// the parts that are enabled. The alpha-sort helper is begun in SceneBase before Thread3
		/// starts calling it.
		/// </summary>
		private void InitializeThreads()
		{
			if (AnimationThread)
			{
				Thread Thread1 = new Thread(new ThreadStart(UpdateThread1));
				Thread1.Start();
			}
			if (RenderThread)
			{
				Thread DrawThread = new Thread(new ThreadStart(RenderingThread));
				DrawThread.Start();
			}
			if (ParticleThread)
				GameParticleMachine.BeginParticleAnimationThread();
			if (AnimatedBodyThread)
				UltimateController.BeginAnimationThread(GameInstance);
			if (ParticleThread || AnimatedBodyThread)
			{
				Thread Thread2 = new Thread(new ThreadStart(UpdateThread2));
				Thread2.Start();
			}
			if (AlphaSortThread)
			{
				SceneBase.BeginAlphaSortThread(GameInstance);
				Thread Thread3 = new Thread(new ThreadStart(UpdateThread3));
				Thread3.Start();
			}
		}
		#region Ani 1
		/// <summary>
		/// Runs TrueUpdate back to back while the game is active. While inactive it sleeps 100 ms
		/// per pass and keeps moving GameTime_Update1 to now, so resuming does not count the paused
		/// time. It ends when Running clears or an exception is recorded; its own exceptions go
		/// into GameException.
		/// </summary>
		private void UpdateThread1()
		{
			Thread.CurrentThread.SetProcessorAffinity(UpdateThreadAffinity);
			try
			{
				while (Running)
				{
					if (GameException != null)
						return;
					if (!GameIsActive)
					{
						System.Threading.Thread.Sleep(100);
						GameTime_Update1 = GlobalGameTime;
					}
					else
						TrueUpdate();
				}
			}
			catch (System.Exception Exception)
			{
				GameException = Exception;
			}
		}
		#endregion
		#region Ani 2
		/// <summary>
		/// Set through VideoLock; pauses thread 2 the same way an inactive window does.
		/// </summary>
		bool VideoLockEnabled;
		public void VideoLock(bool LockOn)
		{
			VideoLockEnabled = LockOn;
		}
		/// <summary>
		/// Registers with GameInstance as an extra thread and tells it when this thread starts or
		/// stops waiting, sending a change only when the state flips. When active, it acts only
		/// once at least 1/60 s has passed since its last step, then animates particles and
		/// animated bodies with that time, capped at MainLoop.MaxTimeStep. When the loop ends
		/// because Running cleared, or after catching its own exception, it marks itself waiting.
		/// </summary>
		private void UpdateThread2()
		{
			Thread.CurrentThread.SetProcessorAffinity(UpdateThread2Affinity);
			int Thread2ID = GameInstance.AddExtraThread();
			bool Thread2IDWaiting = false;
			try
			{
				while (Running)
				{
					if (GameException != null)
						return;
					if (!GameIsActive || GameInstance.AnimateThreadLocked || VideoLockEnabled)
					{
						if (Thread2IDWaiting == false)
						{
							Thread2IDWaiting = true;
							GameInstance.SetThreadWaiting(Thread2ID, true);
						}
						System.Threading.Thread.Sleep(100);
						GameTime_Update2 = GlobalGameTime;
					}
					else
					{
						if (Thread2IDWaiting == true)
						{
							Thread2IDWaiting = false;
							GameInstance.SetThreadWaiting(Thread2ID, false);
						}
						double GameTime = GlobalGameTime;
						float SecondsElapsed = GetElapsedTime(GameTime, GameTime_Update2, FPS60);
						if (SecondsElapsed >= float.Epsilon)
						{
							GameTime_Update2 = GameTime;
							if (TimeProbing)
								TimeProbe.start("Update2", GetTimeInSeconds());
							if (ParticleThread)
								GameParticleMachine.ParticleMachineAnimationThread(SecondsElapsed);

							if (AnimatedBodyThread)
								UltimateController.AnimationThread(SecondsElapsed);
							if (TimeProbing)
								TimeProbe.end("Update2", false, GetTimeInSeconds());
						}
					}
				}
			}
			catch (System.Exception Exception)
			{
				GameException = Exception;
			}
			GameInstance.SetThreadWaiting(Thread2ID, true);
		}
		#endregion
		#region Ani 3
		/// <summary>
		/// Follows the same pattern as UpdateThread2, but for the scene's alpha sort and without
		/// the video lock.
		/// </summary>
		private void UpdateThread3()
		{
			Thread.CurrentThread.SetProcessorAffinity(UpdateThread3Affinity);
			int Thread3ID = GameInstance.AddExtraThread();
			bool Thread3IDWaiting = false;
			try
			{
				while (Running)
				{
					if (GameException != null)
						return;
					if (!GameIsActive || GameInstance.AnimateThreadLocked)
					{
						if (Thread3IDWaiting == false)
						{
							GameInstance.SetThreadWaiting(Thread3ID, true);
							Thread3IDWaiting = true;
						}
						System.Threading.Thread.Sleep(100);
						GameTime_Update3 = GlobalGameTime;
					}
					else
					{
						if (Thread3IDWaiting == true)
						{
							Thread3IDWaiting = false;
							GameInstance.SetThreadWaiting(Thread3ID, false);
						}
						double GameTime = GlobalGameTime;
						float SecondsElapsed = GetElapsedTime(GameTime, GameTime_Update3, FPS60);
						if (SecondsElapsed >= float.Epsilon)
						{
							GameTime_Update3 = GameTime;
							if (TimeProbing)
								TimeProbe.start("Update3", GetTimeInSeconds());
							if (AlphaSortThread)
								SceneBase.AlphaSortThread(SecondsElapsed);
							if (TimeProbing)
								TimeProbe.end("Update3", false, GetTimeInSeconds());
						}
					}
				}
			}
			catch (System.Exception Exception)
			{
				GameException = Exception;
			}
			GameInstance.SetThreadWaiting(Thread3ID, true);
		}
		#endregion
		#region Draw
		/// <summary>
		/// Used only when RenderThread is on. It renders frames back to back at highest priority,
		/// presenting each one itself, until Running clears or an exception is recorded.
		/// </summary>
		private void RenderingThread()
		{
			Thread.CurrentThread.SetProcessorAffinity(RenderThreadAffinity);
			Thread.CurrentThread.Priority = ThreadPriority.Highest;
			try
			{
				while (Running)
				{
					if (GameException != null)
						return;
					TrueDraw();
				}
			}
			catch (System.Exception Exception)
			{
				GameException = Exception;
			}
		}
		#endregion
		#endregion




	}
}
