using System;
using System.Diagnostics;
using GameMainLoop;
using GameObjectCollections.CharacterController;
using MadMan3D.Definitions;
using Xunit;
using ZombieFighter.Tests.Screens;

namespace ZombieFighter.Tests.GameStart
{
    // Alone, as the other tests that open a graphics device run: it also sets MainLoop's statics.
    [Collection("GraphicsDevice")]
    public class Game1Tests
    {
        static object Field(object Owner, string Name)
        {
            return ScreensGame.Field(Owner, Name);
        }

        /// <summary>
        /// The intro as Program starts it, on the shipped placeholder videos (2 s each) that the
        /// stand-in player plays by the clock.
        /// </summary>
        [Fact]
        public void Game1StartsIntoTheIntroWhereStartEndsTheRecommendationAndSkipsTheFirstVideoAndTheSecondPlaysItsLengthBeforeTheLoaderGoes()
        {
            using (Game1 Game = ScreensGame.Start())
            {
                GameMainLoop.MainLoop Loop = (GameMainLoop.MainLoop)Field(Game, "MainLoop");
                Intro_Component Intro = (Intro_Component)Field(Loop, "CurrentComponent");
                void Press(UserInputButtons Button)
                {
                    Loop.ButtonDown(0, Button);
                    Loop.ButtonUp(0, Button);
                    ScreensGame.Frame(Game);
                }
                Assert.True((bool)Field(Intro, "RecommendShowing"));

                Press(UserInputButtons.Start);
                Assert.False((bool)Field(Intro, "RecommendShowing"));
                Assert.Equal(0, Field(Intro, "CurrentVideo"));
                Assert.True(((VideoTextureInterface)Field(Intro, "VideoControl")).IsPlaying);

                Stopwatch Clock = Stopwatch.StartNew();
                Press(UserInputButtons.Start);
                Assert.Equal(1, Field(Intro, "CurrentVideo"));
                Assert.True(((VideoTextureInterface)Field(Intro, "VideoControl")).IsPlaying);
                while ((int)Field(Intro, "CurrentVideo") >= 0 && Clock.Elapsed.TotalSeconds < 10)
                    ScreensGame.Frame(Game);
                Assert.Equal(-1, Field(Intro, "CurrentVideo"));
                Assert.InRange(Clock.Elapsed.TotalSeconds, 2, 5);

                // The loader, let go, loads the level and the band before the intro ends.
                while (!(bool)Field(Intro, "LoadingCompleted") && Field(Game, "GameException") == null && Clock.Elapsed.TotalSeconds < 60)
                    ScreensGame.Frame(Game);
                Assert.Null(Field(Game, "GameException"));
                Assert.Equal(4, MainLoopComponent.Running_Players.Length);

                Game.Exit();
                ScreensGame.Frame(Game);
            }
            ScreensGame.FreshRenderer();
        }
    }
}
