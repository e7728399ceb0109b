using System;
using System.IO;
using System.Reflection;
using GameMainLoop;
using Xunit;

namespace ZombieFighter.Tests.GameStart
{
    // Alone, as the other tests that open a graphics device run: it also sets MainLoop's statics.
    [Collection("GraphicsDevice")]
    public class Game1Tests
    {
        static object Field(object Owner, string Name)
        {
            return Owner.GetType().GetField(Name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Owner);
        }

        [Fact]
        public void Game1StartsFromTheShippedContentAndStepsIntoTheIntro()
        {
            // The pack and the texture folders are opened relative to the working directory.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            using (Game1 Game = new Game1())
            {
                for (int f = 0; f < 10; f++)
                    Game.RunOneFrame();

                Assert.Null(Field(Game, "GameException"));
                MainLoopComponent Current = (MainLoopComponent)Field(Field(Game, "MainLoop"), "CurrentComponent");
                Assert.Equal(MainLoopStates.Intro, Current.MainLoopState);
                Assert.True((bool)Field(Current, "InitialRender"));
                Assert.True((bool)Field(Current, "RecommendShowing"));

                Game.Exit();
                Game.RunOneFrame();
            }
        }
    }
}
