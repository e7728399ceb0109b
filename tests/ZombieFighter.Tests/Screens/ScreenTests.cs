using System;
using System.IO;
using System.Reflection;
using GameMainLoop;
using GameObjectCollections.Level;
using GameObjectCollections;
using GameObjectCollections.CharacterController;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using MadMan3D.Definitions;
using MadMan3D.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Xunit;

namespace ZombieFighter.Tests.Screens
{
    /// <summary>
    /// Game1 started once from the shipped content (its renderer keeps process-wide state, so
    /// one game serves every test) and run from its start: Start ends the intro's recommendation
    /// and skips both videos, the level and the band load, the band walks in and the main menu
    /// opens. Its MainLoop is handed the buttons a player presses the way ReleaseEvents hands
    /// them on.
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
        public static void FreshRenderer()
        {
            MadRendererBase.DeviceManager = null;
            typeof(MultiSampledRenderer).GetField("LuminanceCalculator", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            typeof(LevelRunningBase).GetField("SwitchPMs", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        static readonly MethodInfo RunQueuedGraphicsWork = typeof(Microsoft.Xna.Framework.Game).Assembly
            .GetType("Microsoft.Xna.Framework.Threading").GetMethod("Run", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// One frame, then the graphics work that the loader thread queued for the main thread,
        /// which MonoGame's own run loop does after each frame.
        /// </summary>
        public static void Frame(Game1 Game)
        {
            Game.RunOneFrame();
            RunQueuedGraphicsWork.Invoke(null, null);
        }

        public static Game1 Start()
        {
            FreshRenderer();
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Game1 Game = new Game1();
            // Game1's own single-thread setting: TrueUpdate runs inside Update, so each press
            // lands between two steps, as ReleaseEvents hands it on.
            typeof(Game1).GetField("AnimationThread", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Game, false);
            Frame(Game);
            return Game;
        }

        public ScreensGame()
        {
            Game = Start();
            GameInstance = (GameInstance)Field(Game, "GameInstance");
            Loop = (GameMainLoop.MainLoop)Field(Game, "MainLoop");
            for (int f = 0; f < 300 && Current.MainLoopState != MainLoopStates.MainMenu && Field(Game, "GameException") == null; f++)
            {
                if (Current.MainLoopState == MainLoopStates.Intro)
                {
                    Loop.ButtonDown(0, UserInputButtons.Start);
                    Loop.ButtonUp(0, UserInputButtons.Start);
                }
                Frame(Game);
            }
        }

        MainLoopComponent Current
        {
            get { return (MainLoopComponent)Field(Loop, "CurrentComponent"); }
        }

        public void Dispose()
        {
            Game.Exit();
            Frame(Game);
            Game.Dispose();
            FreshRenderer();
        }
    }

    [Collection("GraphicsDevice")]
    public partial class ScreenTests : IClassFixture<ScreensGame>, IDisposable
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
                ScreensGame.Frame(Game);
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
            ScreensGame.Frame(Game);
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

        /// <summary>
        /// A test that ends in the level leaves it as its mini menu's Main Menu does, and every
        /// player is logged off, so the next test finds the band with nobody playing.
        /// </summary>
        public void Dispose()
        {
            Guide.IsTrialMode = true;
            Loop.ExitRequest = false;
            if (Screen == MainLoopStates.RunningGame)
            {
                Level.Result = LevelRunningBase.Results.Paused;
                ScreensGame.Frame(Game);
            }
            for (int Controller = 0; Controller < 4; Controller++)
                Level.PlayerLogOff(Controller);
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
        public void HelpShowsTheFirstTitleOnArrivalBrowsesWrappingPlaysAnEntrysVideoOnTheTVAndBLeavesToTheMenu()
        {
            GameRigidBody TV = GameInstance.Scene["TVScreen"].AsRigidBody;
            object Help = Field(Loop, "Tutorial_Component");
            int[] Titles = (int[])Field(Help, "TitleTextureIDs");
            Press(0, UserInputButtons.DPadUp, UserInputButtons.A);
            Assert.Equal(MainLoopStates.Tutorial, Screen);
            Until(() => TV.DebugShader.BaseTextureID == Titles[0]);
            Press(0, UserInputButtons.DPadDown);
            Assert.Equal(Titles[8], TV.DebugShader.BaseTextureID);
            // The last entry, soundcreatures, has no video: A plays nothing.
            Press(0, UserInputButtons.A);
            Assert.Null(Field(Help, "VideoControl"));
            Assert.Equal(Titles[8], TV.DebugShader.BaseTextureID);
            Press(0, UserInputButtons.DPadUp, UserInputButtons.DPadRight);
            Assert.Equal(Titles[1], TV.DebugShader.BaseTextureID);

            // A plays the entry's video on the TV; B stops it and shows the entry's title again.
            Press(0, UserInputButtons.A);
            Assert.Equal(Field(Help, "CurrentVideoTexture"), TV.DebugShader.BaseTextureID);
            Assert.True(((VideoTextureInterface)Field(Help, "VideoControl")).IsPlaying);
            Press(0, UserInputButtons.B);
            Assert.Null(Field(Help, "VideoControl"));
            Assert.Equal(Titles[1], TV.DebugShader.BaseTextureID);
            Assert.Equal(MainLoopStates.Tutorial, Screen);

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
            // Off lets none through.
            GCUtilities.GlobalRumbleEnable = GCUtilities.GlobalRumbleStates.Off;
            Game.Vibrate(new VibroClass { Priority = VibroPriority.Immediate, Duration = 1, ControllerIndex = 0 });
            GCUtilities.GlobalRumbleEnable = GCUtilities.GlobalRumbleStates.Full;
            Assert.True(Left(0) < 0);
        }
    }
}
