using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using Base3DWrappers;
using GameMainLoop;
using GameObjectCollections;
using GameObjectCollections.CharacterController;
using GameObjectCollections.Level;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using MadMan3D.Rendering;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;
using ZombieFighter.Tests.Collections;

namespace ZombieFighter.Tests.Screens
{
    /// <summary>
    /// Game1 started once from the shipped content (its renderer keeps process-wide state, so
    /// one game serves every test), its MainLoop handed the buttons a player presses the way
    /// ReleaseEvents hands them on. The level and the avatar collection the intro loads aren't
    /// shipped, so what the screens look up in them is put in the scene here: one camera spot of
    /// each kind at the start view, the "Default" and "Pyro" light groupings, the menu items, the
    /// TV in front of the camera and a band built in code.
    /// </summary>
    public class ScreensGame : IDisposable
    {
        public Game1 Game;
        public GameInstance GameInstance;
        public GameMainLoop.MainLoop Loop;

        public static object Field(object Owner, string Name)
        {
            return Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
        }

        /// <summary>
        /// The renderer's device objects and render stages, and the level's switch effects, are
        /// kept process-wide for the one game a process runs; each game here starts them afresh,
        /// and leaves none behind.
        /// </summary>
        static void FreshRenderer()
        {
            MadRendererBase.DeviceManager = null;
            typeof(MultiSampledRenderer).GetField("LuminanceCalculator", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(LevelRunningBase).GetField("SwitchPMs", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public ScreensGame()
        {
            FreshRenderer();
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game = new Game1();
            // Game1's own single-thread setting: TrueUpdate runs inside Update, so each press
            // lands between two steps, as ReleaseEvents hands it on.
            typeof(Game1).GetField("AnimationThread", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game, false);
            Game.RunOneFrame();
            GameInstance = (GameInstance)Field(Game, "GameInstance");
            Loop = (GameMainLoop.MainLoop)Field(Game, "MainLoop");

            // The helper threads are held while the scene is built, as the intro's loader holds
            // them.
            GameInstance.AnimateThreadLocked = true;
            while (!GameInstance.AllThreadsWaiting)
                Thread.Sleep(0);
            foreach (List<CameraSpot> Spots in MainLoopComponent.CameraSpots.Values)
            {
                CameraSpot Spot = new CameraSpot(GameInstance);
                Spot.SetFromInfo(GameInstance.RenderController.Camera.GetCamera());
                Spots.Add(Spot);
            }
            LightGroup Pyro = new LightGroup();
            Pyro.LightNames.Add("pyro_light");
            MainLoopComponent.LightGroupings = new Dictionary<string, LightGroup> { { "Default", new LightGroup() }, { "Pyro", Pyro } };
            GameInstance.Scene.UpdateWorldDimensions(false, Vector3Class.Create(50, 50, 50), Vector3Class.Create(-50, -50, -50), 16);
            List<string> Names = new List<string> { "pyro_light" };
            foreach (string Item in new[] { "play", "help", "exit", "tellafriend", "buy", "yes", "no" })
            {
                Names.Add("menu_" + Item);
                Names.Add("menu_" + Item + "_selected");
            }
            foreach (string Name in Names)
            {
                GameEmptyPhysicsVolume Item = new GameEmptyPhysicsVolume(GameInstance, new Body(GameInstance.PhysicsWorld, null, new Sphere_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), 0.5f), 0));
                Item.UniqueName = Name;
                GameInstance.Scene.AddNode_Instant(Item);
            }
            CollectionsGame Content = new CollectionsGame();
            EntityNameStruct TV = Content.RigidBodyFile("TVScreen");
            GameRigidBody TVScreen = new GameRigidBody(GameInstance, new BinaryReader(new MemoryStream(Content.Files[TV.GetFile(Content.GameInstance, GameItemTypes.RigidBody)])), TV);
            TVScreen.UniqueName = "TVScreen";
            GameInstance.Scene.AddNode_Instant(TVScreen);
            // The band, one member a slot, each a body with one bone and no enter animation.
            Content.GameInstance = GameInstance;
            MainLoopComponent.Running_Players = new RockAvatar[4];
            foreach (RockAvatarTypes Type in new[] { RockAvatarTypes.Guitar, RockAvatarTypes.Drums, RockAvatarTypes.Bass, RockAvatarTypes.Guitar2 })
            {
                RockAvatar Member = new RockAvatar(GameInstance, Content.AnimatedBody("Avatar_" + Type), Type);
                GameInstance.Scene.AddNode_Instant(Member);
                MainLoopComponent.Running_Players[(int)Type] = Member;
            }
            GameInstance.AnimateThreadLocked = false;
        }

        public void Dispose()
        {
            Game.Exit();
            Game.RunOneFrame();
            Game.Dispose();
            FreshRenderer();
        }
    }

    [Collection("GraphicsDevice")]
    public class ScreenTests : IClassFixture<ScreensGame>, IDisposable
    {
        Game1 Game;
        GameInstance GameInstance;
        GameMainLoop.MainLoop Loop;

        static object Field(object Owner, string Name)
        {
            return ScreensGame.Field(Owner, Name);
        }

        MainLoopStates Screen
        {
            get { return ((MainLoopComponent)Field(Loop, "CurrentComponent")).MainLoopState; }
        }

        bool Shown(string Name)
        {
            return GameInstance.Scene[Name].Visible;
        }

        /// <summary>
        /// Runs frames until the condition holds, or fails after five seconds of game time.
        /// </summary>
        void Until(Func<bool> Condition)
        {
            for (int f = 0; f < 150 && !Condition(); f++)
                Game.RunOneFrame();
            Assert.True(Condition(), "on " + Screen + ", " + Field(Game, "GameException"));
        }

        static int SignedIn()
        {
            int Count = 0;
            for (PlayerIndex Index = PlayerIndex.One; Index <= PlayerIndex.Four; Index++)
                if (Gamer.SignedInGamers[Index] != null)
                    Count++;
            return Count;
        }

        void Press(int Controller, params UserInputButtons[] Buttons)
        {
            foreach (UserInputButtons Button in Buttons)
            {
                Loop.ButtonDown(Controller, Button);
                Loop.ButtonUp(Controller, Button);
            }
            Game.RunOneFrame();
        }

        /// <summary>
        /// Stands the game where the intro leaves it once the level is loaded: the band walking
        /// in (here no member has an enter animation, so it ends at once), then the main menu.
        /// </summary>
        public ScreenTests(ScreensGame Fixture)
        {
            Game = Fixture.Game;
            GameInstance = Fixture.GameInstance;
            Loop = Fixture.Loop;
            Guide.IsTrialMode = true;
            Loop.ExitRequest = false;
            MainLoopComponent WalkIn = (MainLoopComponent)Field(Loop, "AvatarsWalkIn_Component");
            typeof(GameMainLoop.MainLoop).GetField("CurrentComponent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Loop, WalkIn);
            WalkIn.Begin();
            // The menu takes no input until its items are seen by the camera.
            Until(() => Screen == MainLoopStates.MainMenu && GameInstance.Scene["menu_play_selected"].VisibleCheckResult);
        }

        public void Dispose()
        {
            Guide.IsTrialMode = true;
            Loop.ExitRequest = false;
        }

        [Fact]
        public void MainMenuSelectionWrapsSkipsBuyInTheFullGameAndAPickOpensItsScreen()
        {
            Assert.True(Shown("menu_play_selected"));
            Assert.True(Shown("menu_buy"));
            Press(0, UserInputButtons.DPadDown);
            Assert.True(Shown("menu_buy_selected"));
            Press(0, UserInputButtons.DPadUp);
            Assert.True(Shown("menu_play_selected"));

            // A purchase: the menu goes back to Play and Buy is gone.
            Guide.IsTrialMode = false;
            Press(0, UserInputButtons.DPadUp);
            Until(() => Shown("menu_play_selected") && !Shown("menu_buy"));
            Press(0, UserInputButtons.DPadDown);
            Assert.True(Shown("menu_tellafriend_selected"));
            Press(0, UserInputButtons.DPadUp);
            Assert.True(Shown("menu_play_selected"));

            Press(2, UserInputButtons.DPadUp, UserInputButtons.DPadUp, UserInputButtons.A);
            Assert.Equal(MainLoopStates.RUSureMenu, Screen);
            Assert.Equal(2, ((MainMenu_Component)Field(Loop, "MainMenu_Component")).StartPresser);
        }

        [Fact]
        public void AreYouSureStartsOnYesTogglesAndNoGoesBackToTheMenuWhileYesAsksToExit()
        {
            Press(0, UserInputButtons.DPadUp, UserInputButtons.DPadUp, UserInputButtons.Start);
            Assert.Equal(MainLoopStates.RUSureMenu, Screen);
            Assert.True(Shown("menu_yes_selected"));
            Assert.False(Shown("menu_no_selected"));
            Press(0, UserInputButtons.DPadUp);
            Assert.True(Shown("menu_no_selected"));
            Press(0, UserInputButtons.DPadUp);
            Assert.True(Shown("menu_yes_selected"));
            Press(0, UserInputButtons.DPadDown, UserInputButtons.Accept);
            Assert.Equal(MainLoopStates.MainMenu, Screen);
            Assert.True(Shown("menu_play_selected"));
            Assert.False(Loop.ExitRequest);

            Press(0, UserInputButtons.DPadUp, UserInputButtons.DPadUp, UserInputButtons.A);
            Press(0, UserInputButtons.A);
            Assert.True(Loop.ExitRequest);
            Assert.Equal(MainLoopStates.RUSureMenu, Screen);
        }

        [Fact]
        public void HelpShowsTheFirstTitleOnArrivalBrowsesWrappingAndBLeavesToTheMenu()
        {
            GameRigidBody TV = GameInstance.Scene["TVScreen"].AsRigidBody;
            int[] Titles = (int[])Field(Field(Loop, "Tutorial_Component"), "TitleTextureIDs");
            Press(0, UserInputButtons.DPadUp, UserInputButtons.A);
            Assert.Equal(MainLoopStates.Tutorial, Screen);
            Until(() => TV.DebugShader.BaseTextureID == Titles[0]);
            Press(0, UserInputButtons.DPadDown);
            Assert.Equal(Titles[8], TV.DebugShader.BaseTextureID);
            Press(0, UserInputButtons.DPadUp, UserInputButtons.DPadRight);
            Assert.Equal(Titles[1], TV.DebugShader.BaseTextureID);

            Press(0, UserInputButtons.B);
            Assert.Equal(MainLoopStates.MainMenu, Screen);
            Assert.True(Shown("menu_play_selected"));
        }

        [Fact]
        public void TellAFriendWithoutLiveOpensTheSignInWarningThatOnlyItsControllerCloses()
        {
            // Tell a friend needs a Live profile; none is, so the warning opens over the menu and
            // the menu takes no presses.
            Press(1, UserInputButtons.DPadDown, UserInputButtons.DPadDown, UserInputButtons.A);
            Press(1, UserInputButtons.DPadUp);
            Assert.True(Shown("menu_tellafriend_selected"));
            Press(0, UserInputButtons.Back);
            Press(1, UserInputButtons.DPadUp);
            Assert.True(Shown("menu_tellafriend_selected"));

            Press(1, UserInputButtons.Back);
            Press(1, UserInputButtons.DPadUp);
            Assert.True(Shown("menu_buy_selected"));

            // Accept signs a profile in, then the warning closes.
            int Before = SignedIn();
            Press(1, UserInputButtons.DPadDown, UserInputButtons.Start, UserInputButtons.Accept);
            Assert.Equal(Before + 1, SignedIn());
            Press(1, UserInputButtons.DPadDown);
            Assert.True(Shown("menu_exit_selected"));
            Assert.Equal(MainLoopStates.MainMenu, Screen);
        }

        [Fact]
        public void LevelAsksAControllerWithNoProfileToSignInAndItsMiniMenuGoesBackToTheMenuOnBuy()
        {
            int Before = SignedIn();
            Press(3, UserInputButtons.A);
            Assert.Equal(MainLoopStates.RunningGame, Screen);
            Assert.Equal(-1, MainLoopComponent.ControllerPlayerMap[3]);
            // The sign-in prompt: Yes first, both ways wrap; No joins with a random avatar.
            Press(3, UserInputButtons.DPadRight, UserInputButtons.DPadRight, UserInputButtons.DPadLeft, UserInputButtons.A);
            Assert.Equal(0, MainLoopComponent.ControllerPlayerMap[3]);
            Assert.True(MainLoopComponent.Running_Players[0].HasActivePlayer);
            Assert.Equal(Before, SignedIn());

            // The mini menu opens on Resume and wraps back to Main Menu; in the trial the menu
            // comes back with Buy picked.
            Press(3, UserInputButtons.Start, UserInputButtons.DPadLeft, UserInputButtons.Start);
            Assert.Equal(MainLoopStates.MainMenu, Screen);
            Assert.True(Shown("menu_buy_selected"));
            Assert.False(Shown("menu_play_selected"));
        }

        [Fact]
        public void VibrateRumblesTheAskedPadsKeepsAStrongerRumbleAndKillStopsOnlyItsOwn()
        {
            object[] Pads = (object[])Field(Game, "PlayersJoysticks");
            float Left(int Pad) => (float)Field(Pads[Pad], "VibroTimer");

            int Strong = Game.Vibrate(new VibroClass { Priority = VibroPriority.High, Duration = 2, ControllerIndex = 1 });
            Assert.Equal(2, Left(1));
            Assert.True(Left(0) < 0);
            int Weak = Game.Vibrate(new VibroClass { Priority = VibroPriority.Low, Duration = 1 });
            Assert.Equal(new float[] { 1, 2, 1, 1 }, new[] { Left(0), Left(1), Left(2), Left(3) });

            Game.KillVibrate(Weak);
            Assert.Equal(new float[] { -1, 2, -1, -1 }, new[] { Left(0), Left(1), Left(2), Left(3) });
            Game.KillVibrate(Strong);
            Assert.True(Left(1) < 0);

            // The standard rumble setting lets only high-priority rumbles through.
            GCUtilities.GlobalRumbleEnable = GCUtilities.GlobalRumbleStates.Standard;
            Game.Vibrate(new VibroClass { Priority = VibroPriority.Mid, ControllerIndex = 0 });
            GCUtilities.GlobalRumbleEnable = GCUtilities.GlobalRumbleStates.Full;
            Assert.True(Left(0) < 0);
        }
    }
}
