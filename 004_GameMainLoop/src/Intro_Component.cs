/*
 * Runs the game's intro phase. It shows a recommendation image for seven seconds or until
 * Start/Back is pressed, then plays the intro videos in order, then draws a loading screen while a
 * background thread loads the level, its camera spots and four avatars. The loading thread waits
 * until Render sets CurrentVideo to -1, and it reports back through the LoadingCompleted and
 * LoadingException fields, which Animate and Render read on the main loop. Once loading completes,
 * Animate sets ready and starts Initialization, and Finished becomes true. Init must run before
 * Begin, and Dispose frees the shader, the queued videos and two of the textures.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using MadMan3D.Definitions;
using Utilities;
using MadMan3DPhysics;
using MadMan3D.Definitions.MadShaders;
using GameObjects.Entity;
using GameObjectCollections.Level.LoadingScreens;
using GameObjectCollections.CharacterController;
using GameObjectCollections;
using GameObjectCollections.Level;
using GameObjects;
using Base3DWrappers;
using MadMan3D.Definitions.MadMesh;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;

namespace GameMainLoop
{
	public class Intro_Component:MainLoopComponent
    {
        /// <summary>
        /// Placeholders 0 to 11 match, in order, the twelve TimeProbe values passed in
        /// SetLoadingResultsString, each printed with one decimal place.
        /// </summary>
        private const string LoadingResultsFormatString = 
            "TotalLoadTime {0:0.0}\r\n" +
            "AniLoad {1:0.0}, {2:0.0}\r\n" +
            "TexturesLoad {3:0.0}, {4:0.0}\r\n" +
            "MeshLoad {5:0.0}, {6:0.0}\r\n" +
            "PhysMeshLoad {7:0.0}\r\n" +
            "SoundLoad {8:0.0}\r\n" +
            "Test0 {9:0.0}\r\n" +
            "Test1 {10:0.0}\r\n" +
            "Test2 {11:0.0}\r\n";

        /// <summary>
        /// Full-screen background texture drawn once the videos have ended and the loading screen
        /// is showing.
        /// </summary>
        private const string LoadingTextureName = "AR_LOGO";

        /// <summary>
        /// Public and static, so it can be changed before Begin. LoadLevel pairs it with "Level" to
        /// build the level's entity name.
        /// </summary>
        public static string LoadLevelName = @"avatarsrock\Final\Studio";
        public static EntityNameStruct AvatarCollectionName = new EntityNameStruct("final", "AvatarCollection");

        private Vector3Class tempV = Vector3Class.Create();

        private string LoadingResultsString = null;

        private string RecomendTexture = "recommendation";
        /// <summary>
        /// Stays -1 until Init loads the recommendation texture.
        /// </summary>
        private int RecomendTextureID = -1;


        //__________________________INIT VARIABLES________________________________
        private ShaderInfo IntroShader = null;

        /// <summary>
        /// Played in array order. Reaching the last index ends the video phase.
        /// </summary>
        private string[] IntroVideoNames = new string[]{
            "EdibleIntroLogo", "AR_Intro"
        };
        /// <summary>
        /// Foreground frames cycled on the loading screen, each shown for LoadingTime seconds.
        /// </summary>
        private string[] LoadingFGTextureNames = new string[]{
            "loading_0", "loading_1", "loading_2", "loading_3", "loading_4", "loading_5", "loading_6"
        };

        private VideoTextureInterface VideoControl = null;
        /// <summary>
        /// -1 means no video is loaded. QueueCurrentVideoForDispose tests for this.
        /// </summary>
        private int IntroVideoTexture = -1;
        private int[] LoadingFGTextures = null;
        private int LoadingTexture = -1;

        /// <summary>
        /// IDs of stopped video textures waiting to be freed. Every read and write happens under a
        /// lock on this list.
        /// </summary>
        private List<int> VideoDisposeQueue = new List<int>();

        private MatrixClass LoadingFGTransform = MatrixClass.Create();

        /// <summary>
        /// Seconds each loading foreground frame stays on screen before the next one.
        /// </summary>
        private float LoadingTime = 0.5f;

        /// <summary>
        /// Written by the loading thread and read by Animate to trigger the one-time switch to
        /// ready.
        /// </summary>
        private bool LoadingCompleted = false;

        /// <summary>
        /// Set by ButtonDown and consumed in Render, which stops the current video as if it had
        /// ended.
        /// </summary>
        private bool VideoSkipRequest = false;

        /// <summary>
        /// Index of the current video, or -1 once every video has played. The loading thread polls
        /// this, and Finished and Render branch on it.
        /// </summary>
        private int CurrentVideo = 0;

        /// <summary>
        /// Becomes true at the end of the first Render, so loading-screen timing only starts after
        /// one frame has been drawn.
        /// </summary>
        private bool InitialRender = false;

        private bool RecommendShowing = false;
        private float RecommendTimer = 0.0f;

        /// <summary>
        /// Holds a failure from the loading thread so that Animate and Render can rethrow it on the
        /// main loop.
        /// </summary>
        private Exception LoadingException = null;


        /// <summary>
        /// Passed to GameLevel.LoadLevel as its loading-screens-ready callback; it takes no action.
        /// </summary>
        private void OnLoadingScreensReady(LoadingScreenManager LoadingScreenManager, int LoadCount)
        {
            
        }


        /// <summary>
        /// Body of the background loading thread, pinned to hardware thread 5 at highest priority.
        /// </summary>
        private void LoadPlayerThread()
        {
            Thread.CurrentThread.SetProcessorAffinity(new int[] { 5 });
            Thread.CurrentThread.Priority = ThreadPriority.Highest;

            // Polls every half second. Loading therefore starts only after the last video finishes
            // and Render sets CurrentVideo to -1.
            while (CurrentVideo >= 0)
            {
                Thread.Sleep(500);
            }

            try
            {
                // Raises the animate lock, then yields until AllThreadsWaiting reports that the
                // other threads have paused. The lock is lowered after the catch, so it is
                // released whether loading succeeds or fails.
                GameInstance.AnimateThreadLocked = true;

                while (!GameInstance.AllThreadsWaiting)
                {
                    Thread.Sleep(0);
                }

                // Clears earlier probes so the results string reflects only this load.
                Utilities.TimeProbe.ClearAll();
                Utilities.TimeProbe.start("TotalLoadTime");

                LoadLevel(LoadLevelName);

                BinaryContentLoaderInterface BinaryFileLoader = GameInstance.BinaryContentLoader;

                System.IO.BinaryReader BinaryReader = BinaryFileLoader.LoadContent(
                    AvatarCollectionName.GetFile(GameInstance, GameItemTypes.AvatarCollection)
                    );

                // The collection is built from the open reader, which is closed straight after
                // construction.
                AvatarCollection AvatarCollection = new AvatarCollection(GameInstance, BinaryReader);
                BinaryReader.Close();

                AvatarLoopMachine.Instance.LoopTime = AvatarCollection.LoopTime;

                LoadCharacters(AvatarCollection);

                // Runs one scene animation pass with zero elapsed time after the avatars have been
                // added.
                GameInstance.Scene.Animate(0.0f);
                GC.Collect();
                // Set before timing ends, so Animate may start initialization while the results
                // string is still being built.
                LoadingCompleted = true;

                Utilities.TimeProbe.end("TotalLoadTime", false, Utilities.TimeProbe.GetTimeInSeconds());

                SetLoadingResultsString();
            }
            catch (Exception e)
            {
                // Wraps the failure with the full text of e.ToString() as its message, so the
                // original stack trace text survives the rethrow on the main loop.
                LoadingException = new Exception(e.ToString());
            }

            GameInstance.AnimateThreadLocked = false;
        }

        /// <summary>
        /// Replaces the level's placeholder node named "Avatar_" plus the type (for Drums,
        /// "Avatar_Drums") with the matching avatar from the collection, placed at the
        /// placeholder's position. The cast throws if that node is not a GameAnimatedBody.
        /// </summary>
        private void LoadCharacter(AvatarCollection AvatarCollection, RockAvatarTypes Type)
        {
            GameAnimatedBody StudioMesh = (GameAnimatedBody)GameInstance.Scene[@"Avatar_" + Type.ToString()];
            GameInstance.Scene.RemoveNode_Instant(StudioMesh);

            // The position is read into CharacterStartPositions before the placeholder is
            // disposed.
            CharacterStartPositions[Type] = Vector3Class.Create(StudioMesh.Position);
            StudioMesh.Dispose();

            RockAvatar RockAvatar;

            switch (Type)
            {
                case RockAvatarTypes.Bass:
                    RockAvatar = AvatarCollection.Bass_Avatar;
                    break;
                case RockAvatarTypes.Drums:
                    RockAvatar = AvatarCollection.Drums_Avatar;
                    break;
                case RockAvatarTypes.Guitar1:
                    RockAvatar = AvatarCollection.Guitar1_Avatar;
                    break;
                case RockAvatarTypes.Guitar2:
                    RockAvatar = AvatarCollection.Guitar2_Avatar;
                    break;
                default:
                    throw new Exception("Bad Avatar Type : " + Type.ToString());
            }

            RockAvatar.Enabled = true;

            RockAvatar.SetPosition(CharacterStartPositions[Type]);
            RockAvatar.CharacterNode.PreRunTransform.SetValue(RockAvatar.CharacterNode.NonScaledTransform);
            RockAvatar.TopLevel = true;
            GameInstance.Scene.AddNode(RockAvatar);

            // Indexed by the enum's integer value, so each type used here must convert to an index
            // below 4, the array length set in LoadCharacters.
            Running_Players[(int)Type] = RockAvatar;
        }

        private void LoadCharacters(AvatarCollection AvatarCollection)
        {
            // A fresh array per load. Begin resets it to null, and Initialized throws if it is
            // still null.
            Running_Players = new RockAvatar[4];

            LoadCharacter(AvatarCollection, RockAvatarTypes.Guitar1);
            LoadCharacter(AvatarCollection, RockAvatarTypes.Guitar2);
            LoadCharacter(AvatarCollection, RockAvatarTypes.Drums);
            LoadCharacter(AvatarCollection, RockAvatarTypes.Bass);
        }

        /// <summary>
        /// Clears the scene, loads the level, sorts its camera spots by name, applies the "Normal"
        /// light grouping, activates the first StageCenter spot, and collects the pyro particle
        /// machines.
        /// </summary>
        private void LoadLevel(string LoadLevelName)
        {
            GameInstance.Scene.Clear(true, false);
            GameInstance.CurrentLoadingCount_Clear();

            EntityNameStruct LevelSpec = new EntityNameStruct(LoadLevelName, "Level");
            GameLevel GameLevel = GameLevel.LoadLevel(
                GameInstance,
                LevelSpec,
                CollectionTypes.Runtime_Level,
                true,
                true,
                new GameLevel.LoadingScreensReadyDel(this.OnLoadingScreensReady),
                false);

            // Each spot whose name matches one of the four exact names goes to that type. Any
            // other spot goes to the first type whose prefix it starts with, tested in the order
            // shown, and spots matching none are ignored. For example "StageCenter" goes to
            // StageCenter, "Stage2" goes to GroundCam, and "Guitar1Close" goes to Guitar1.
            for (int ii = 0; ii < GameLevel.CameraSpots.Count; ii++)
            {
                bool CameraSpotEnumExists = true;
                switch (GameLevel.CameraSpots[ii].Name)
                {
                    case "StageCenter":
                        CameraSpots[CameraSpotTypes.StageCenter].Add(GameLevel.CameraSpots[ii]);
                        break;
                    case "MainMenu":
                        CameraSpots[CameraSpotTypes.MainMenu].Add(GameLevel.CameraSpots[ii]);
                        break;
                    case "Help":
                        CameraSpots[CameraSpotTypes.Help].Add(GameLevel.CameraSpots[ii]);
                        break;
                    case "RUSure":
                        CameraSpots[CameraSpotTypes.RUSure].Add(GameLevel.CameraSpots[ii]);
                        break;
                    default:
                        CameraSpotEnumExists = false;
                        break;
                }

                if (!CameraSpotEnumExists)
                {
                    if (GameLevel.CameraSpots[ii].Name.StartsWith("Stage"))
                    {
                        CameraSpots[CameraSpotTypes.GroundCam].Add(GameLevel.CameraSpots[ii]);
                    }
                    else if (GameLevel.CameraSpots[ii].Name.StartsWith("Crane"))
                    {
                        CameraSpots[CameraSpotTypes.CraneCam].Add(GameLevel.CameraSpots[ii]);
                    }
                    else if (GameLevel.CameraSpots[ii].Name.StartsWith("Wide"))
                    {
                        CameraSpots[CameraSpotTypes.WideCam].Add(GameLevel.CameraSpots[ii]);
                    }
                    else if (GameLevel.CameraSpots[ii].Name.StartsWith("Guitar1"))
                    {
                        CameraSpots[CameraSpotTypes.Guitar1].Add(GameLevel.CameraSpots[ii]);
                    }
                    else if (GameLevel.CameraSpots[ii].Name.StartsWith("Guitar2"))
                    {
                        CameraSpots[CameraSpotTypes.Guitar2].Add(GameLevel.CameraSpots[ii]);
                    }
                    else if (GameLevel.CameraSpots[ii].Name.StartsWith("Bass"))
                    {
                        CameraSpots[CameraSpotTypes.Bass].Add(GameLevel.CameraSpots[ii]);
                    }
                    else if (GameLevel.CameraSpots[ii].Name.StartsWith("Drums"))
                    {
                        CameraSpots[CameraSpotTypes.Drums].Add(GameLevel.CameraSpots[ii]);
                    }
                }
            }
            // Every key in CameraSpots must end up with at least one spot; otherwise loading fails
            // with the missing type's name.
            foreach (CameraSpotTypes CameraSpotType in CameraSpots.Keys)
            {
                if (CameraSpots[CameraSpotType] == null || CameraSpots[CameraSpotType].Count == 0)
                {
                    throw new Exception("Missing Camera Spot : " + CameraSpotType);
                }
            }

            LightGroupings = GameLevel.LightGroupings;
            GCUtilities.SetLightGrouping(GameInstance, LightGroupings, "Normal");

            GameInstance.Scene.CameraContainer.Activate();

            // Index 0 is guaranteed to exist by the check above.
            CameraSpots[CameraSpotTypes.StageCenter][0].Activate(GameInstance, true);

            {
                LevelCamera LevelCamera = null;

                // Cleared first so that repeated loads do not accumulate machines.
                PyroPMs.Clear();

                // One pass finds the single LevelCamera, where a second one or none throws, and
                // disables and collects each particle machine of type ParticleMachine_01D whose
                // name starts with "pyro".
                foreach (GameObject Node in GameInstance.Scene.GetNodes())
                {
                    if (Node is LevelCamera)
                    {
                        if (LevelCamera != null) throw new Exception("Logic error jkldh98");
                        LevelCamera = (LevelCamera)Node;
                    }
                    if (Node.ItemType == GameItemTypes.ParticleMachine_01D && Node.UniqueName.StartsWith("pyro") == true)
                    {
                        Node.Enabled = false;
                        PyroPMs.Add(Node.AsParticleMachine);
                    }

                }

                if (LevelCamera == null) throw new Exception("Logic error ikhusd978");

                // The level camera node is removed at once, then TrimQuadrants is called on the
                // scene.
                GameInstance.Scene.RemoveNode_Instant(LevelCamera);
                GameInstance.Scene.TrimQuadrants();
            }
        }

        /// <summary>
        /// Fills the format string with the twelve probe timings in placeholder order.
        /// </summary>
        private void SetLoadingResultsString()
        {
            LoadingResultsString = string.Format(
                LoadingResultsFormatString,
                Utilities.TimeProbe.Seconds("TotalLoadTime"),
                Utilities.TimeProbe.Seconds("AniLoad"),
                Utilities.TimeProbe.Seconds("AniLoad_Outer"),
                Utilities.TimeProbe.Seconds("TextureLoad"),
                Utilities.TimeProbe.Seconds("TextureLoad_Outer"),
                Utilities.TimeProbe.Seconds("MeshLoad"),
                Utilities.TimeProbe.Seconds("MeshLoad_Outer"),
                Utilities.TimeProbe.Seconds("PhysMeshLoad"),
                Utilities.TimeProbe.Seconds("SoundLoad"),
                Utilities.TimeProbe.Seconds("LoadTest_0"),
                Utilities.TimeProbe.Seconds("LoadTest_1"),
                Utilities.TimeProbe.Seconds("LoadTest_2")
                );
        }
		
		/// <summary>
		/// Sets up one unlit, unculled, depth-free, alpha-blended sprite shader that is reused for
		/// every full-screen and overlay draw. It also loads the loading, foreground and
		/// recommendation textures.
		/// </summary>
		public override void Init(GameInstance GameInstance)
		{
			base.Init (GameInstance);
			
			IntroShader = new ShaderInfo();
			IntroShader.CullMode = MadMan3D.Definitions.MadShaders.CullMode.NoCull;
            IntroShader.Effect = StandardShaders.Textured;
			IntroShader.LightingOn = false;
			IntroShader.MaterialStruct.Diffuse.SetAs_White();
			IntroShader.MeshPrimitive = MadPrimitives.UnitSprite;
			IntroShader.Pass = 0;
			IntroShader.ZBuffer = ZBuffer.Off;
			IntroShader.AlphaTest = 0.0f;
			IntroShader.Alpha = 1.0f;
			IntroShader.AlphaBlend = true;
			IntroShader.Initialize(GameInstance.RenderController);
			
			LoadingFGTextures = new int[LoadingFGTextureNames.Length];
			for(int ii = 0;ii < LoadingFGTextures.Length;ii++){
				LoadingFGTextures[ii] = GameInstance.RenderController.LoadStandardTexture(LoadingFGTextureNames[ii], 1);
			}
			
			LoadingTexture = GameInstance.RenderController.LoadStandardTexture(LoadingTextureName, 1);

            RecomendTextureID = GameInstance.RenderController.LoadStandardTexture(RecomendTexture, 1);
		}
		/// <summary>
		/// Sets CurrentVideo before loading, so pollers see the new index. The video is not started
		/// here; callers call Play.
		/// </summary>
		private void LoadVideo(int index){

			CurrentVideo = index;

			IntroVideoTexture = GameInstance.RenderController.LoadVideoTexture(IntroVideoNames[index]);
			
			VideoControl = GameInstance.RenderController.GetVideoControl(IntroVideoTexture);
		}
		/// <summary>
		/// Does nothing when no video is loaded. Otherwise it stops the video and queues its
		/// texture; the texture is freed only later, in DisposeVideos.
		/// </summary>
		private void QueueCurrentVideoForDispose()
		{
		
			if(IntroVideoTexture >= 0){
				lock(VideoDisposeQueue){
					VideoControl.Stop();
					
					VideoDisposeQueue.Add(IntroVideoTexture);
					
					IntroVideoTexture = -1;
					VideoControl = null;
				}
			}
		}
		/// <summary>
		/// Frees every queued video texture under the lock, empties the queue, then flushes the
		/// render controller.
		/// </summary>
		private void DisposeVideos()
		{
			lock(VideoDisposeQueue){
				foreach(int VideoID in VideoDisposeQueue){				
					GameInstance.RenderController.FreeTexture(VideoID);
				}
				VideoDisposeQueue.Clear();
				GameInstance.RenderController.Flush();
			}
		}
		
		/// <summary>
		/// Resets the phase state and starts the loading thread. CurrentVideo is 0 even though no
		/// video is loaded yet, which keeps the thread waiting; Render skips the video branch while
		/// the recommendation shows.
		/// </summary>
		public override void Begin()
		{
			CurrentVideo = 0;
            LoadingCompleted = false;
			
			
			InitialRender = false;

            RecommendShowing = true;
            RecommendTimer = 7.0f;
			
			VideoSkipRequest = false;
			
			Running_Players = null;
			
			
			Thread LoadAvatarsThread = new Thread(new ThreadStart(this.LoadPlayerThread));
			// A background thread, so that exiting during the intro does not wait on its loop.
			LoadAvatarsThread.IsBackground = true;
			LoadAvatarsThread.Start();
		}
		/// <summary>
		/// True only after every video has played and Animate has seen loading complete.
		/// </summary>
		public override bool Finished{
            get
            {
			    return CurrentVideo < 0 && ready;
            }
		}
        /// <summary>
        /// Set once by Animate and never cleared in this class.
        /// </summary>
        private bool ready = false;

        /// <summary>
        /// Loads and plays the first video. Clearing RecommendShowing stops the timer and the
        /// button from calling this again.
        /// </summary>
        private void EndRecommend()
        {
            LoadVideo(0);
            VideoControl.Play();
            RecommendShowing = false;
        }
		/// <summary>
		/// BaseTextureID is reset to -1 before the shader is disposed.
		/// </summary>
		public override void Dispose()
		{
            IntroShader.BaseTextureID = -1;
			IntroShader.Dispose(GameInstance.RenderController);
			
			DisposeVideos();

            GameInstance.RenderController.FreeTexture(LoadingTexture);

            GameInstance.RenderController.FreeTexture(RecomendTextureID);
		}

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick_L, Vector2Class AnalogueStick_R, float LTrigger, float RTrigger)
        {
        }
		/// <summary>
		/// Rethrows any loading failure, counts down the recommendation timer, and starts
		/// initialization exactly once after loading completes.
		/// </summary>
		public override void Animate(float SecondsElapsed)
		{
            if(LoadingException != null)
            {
                throw new Exception(LoadingException.ToString());
            }

            if (RecommendShowing == true)
            {
                // Starting from 7.0 at 60 frames per second, the timer goes below zero after about
                // 420 frames.
                RecommendTimer -= SecondsElapsed;
                if (RecommendTimer < 0.0f)
                {
                    EndRecommend();
                }
            }
		
			if(LoadingCompleted == true && ready == false)
			{
                ready = true;
                Initialization.BeginInitialize();
			}
		}

        private int CurrentLoadingTexture = 0;
        private float LoadingTimer = 0.0f;
		public override void Render(float SecondsElapsed)
		{
            if (RecommendShowing == false && CurrentVideo >= 0)
            {

                // Advances when the video stops by itself or a skip was requested. With two names,
                // index 0 ending loads index 1; index 1 ending sets -1, which releases the loading
                // thread and starts the loading screen.
                if (VideoControl.IsStopped || VideoSkipRequest == true)
                {
                    VideoSkipRequest = false;
                    QueueCurrentVideoForDispose();

                    if (CurrentVideo == IntroVideoNames.Length - 1)
                    {
                        CurrentVideo = -1;
                    }
                    else
                    {
                        LoadVideo(CurrentVideo + 1);
                        VideoControl.Play();
                    }
                }
            }

			// Loading-screen phase. The 100 ms sleep holds each frame to at most about ten per
			// second while the loading thread works.
			if(ready == false && InitialRender == true && CurrentVideo < 0){
				Thread.Sleep(100);

                if(LoadingException != null)
                {
                    throw new Exception(LoadingException.ToString());
                }

				LoadingTimer += SecondsElapsed;
				// With LoadingTime 0.5 the frame advances roughly every half second, wrapping from
				// index 6 back to 0.
				if(LoadingTimer > LoadingTime){
					CurrentLoadingTexture = (CurrentLoadingTexture + 1) % LoadingFGTextures.Length;
					LoadingTimer = 0.0f;
				}

				float LoadingSize = 0.6f;

				// Scales by 0.48 by about 0.303 (0.6 times 0.284 times 16/9), then moves the
				// overlay to (0.6, -0.7).
				GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(LoadingSize*0.8f, LoadingSize*0.284f*16f/9f, 1.0f);
				GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(0.6f, -0.7f, 0.0f);
				LoadingFGTransform.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
			}

            // Priority order: the recommendation image, then the current video, then the loading
            // background.
            if (RecommendShowing == true)
            {
                IntroShader.BaseTextureID = RecomendTextureID;
            }
            else if (CurrentVideo >= 0)
            {
                IntroShader.BaseTextureID = IntroVideoTexture;
            }
            else
            {
                IntroShader.BaseTextureID = LoadingTexture;
            }

            GameInstance.RenderController.BeginRender_StraightToPostRendering();
			GameInstance.RenderController.Render(IntroShader, FullScreenTransform);
			
			// Draws the foreground overlay once the videos have ended, using the transform built
			// in the loading-phase block.
			if(CurrentVideo < 0){
				IntroShader.BaseTextureID = LoadingFGTextures[CurrentLoadingTexture];
				GameInstance.RenderController.Render(IntroShader, LoadingFGTransform);
			}
		
			
			InitialRender = true;
		}
		/// <summary>
		/// Start or Back ends the recommendation early, or else requests a skip of the current
		/// video. On the loading screen the press is ignored.
		/// </summary>
		public override void ButtonDown(int ControllerIndex, UserInputButtons Button)
		{
			switch(Button){
				case UserInputButtons.Start:
                case UserInputButtons.Back:
                    if (RecommendShowing == true)
                    {
                        EndRecommend();
                    }
                    else if (CurrentVideo >= 0)
                    {
                        VideoSkipRequest = true;
                    }
					break;
			}
		}
		public override void End()
		{
		}
		
		public override void ButtonUp(int ControllerIndex, UserInputButtons Button)
		{
		}

        public override MainLoopStates MainLoopState
        {
            get
            {
                return MainLoopStates.Intro;
            }
        }

        public override void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info)
        {
        }


        /// <summary>
        /// Throws if the characters were never loaded; otherwise it takes no action.
        /// </summary>
        public void Initialized()
        {
            if (Running_Players == null) throw new Exception("Intro logic error o8zdu");

            
            
        }
    }
}
