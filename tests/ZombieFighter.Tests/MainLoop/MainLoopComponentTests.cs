/*
 * Tests three pieces of MainLoopComponent's static state: FindOpenCharacter over Running_Players,
 * GetController over ControllerPlayerMap, and the demo trial countdown run by a LevelRunningBase.
 * Because the tests write statics, they share one collection that xUnit runs without parallelism.
 */
using System.Runtime.CompilerServices;
using GameMainLoop;
using GameObjectCollections.CharacterController;
using Xunit;
using ZombieFighter.Tests.GameObjects;

namespace ZombieFighter.Tests.MainLoop
{
    [CollectionDefinition("MainLoop", DisableParallelization = true)]
    public class MainLoopCollection
    {
    }

    // Alone: these set MainLoopComponent's statics and animate a scene.
    [Collection("MainLoop")]
    public class MainLoopComponentTests
    {
        static void SetPlayers(params bool[] Active)
        {
            MainLoopComponent.Running_Players = new RockAvatar[Active.Length];
            for (int i = 0; i < Active.Length; i++)
            {
                // Created without running the constructor, so only HasActivePlayer is set; that
                // flag is all FindOpenCharacter is tested on.
                RockAvatar Player = (RockAvatar)RuntimeHelpers.GetUninitializedObject(typeof(RockAvatar));
                Player.HasActivePlayer = Active[i];
                MainLoopComponent.Running_Players[i] = Player;
            }
        }

        [Fact]
        public void FindOpenCharacterWrapsBothWaysAndChecksTheStartSlotLast()
        {
            SetPlayers(false, true, true, true);
            // Forward from slot 2: slot 3 is taken, so the search wraps and finds slot 0 open.
            Assert.Equal(0, MainLoopComponent.FindOpenCharacter(2));
            SetPlayers(true, true, true, false);
            // Backward from slot 0 wraps straight to slot 3, which is open.
            Assert.Equal(3, MainLoopComponent.FindOpenCharacter(0, -1));
            SetPlayers(true, true, false, true);
            // Slots 3, 0 and 1 are taken, so the open start slot 2, checked last, is returned.
            Assert.Equal(2, MainLoopComponent.FindOpenCharacter(2));
            SetPlayers(true, true, true, true);
            // With every slot taken the result is -1.
            Assert.Equal(-1, MainLoopComponent.FindOpenCharacter(1, -1));
        }

        [Fact]
        public void GetControllerGivesTheFirstControllerMappedToAPlayerOrMinusOne()
        {
            // The index is the controller and the value the player. Player 2 is on controllers 1
            // and 3, and the first wins; no controller maps player 3.
            MainLoopComponent.ControllerPlayerMap = new int[] { -1, 2, 0, 2 };
            Assert.Equal(1, MainLoopComponent.GetController(2));
            Assert.Equal(2, MainLoopComponent.GetController(0));
            Assert.Equal(-1, MainLoopComponent.GetController(3));
            // Reset so later tests find no controller mapped.
            MainLoopComponent.ControllerPlayerMap = new int[] { -1, -1, -1, -1 };
        }

        class Level : LevelRunningBase
        {
            public Level(TrialTimer Timer)
            {
                GameInstance = new TestGame().GameInstance;
                TrialTimer = Timer;
            }
        }

        [Fact]
        public void TheLevelCountsTheTrialMinuteDownOnlyInTheDemoAndPausesWhenItRunsOut()
        {
            TrialTimer Timer = new TrialTimer();
            Timer.Begin();
            // Half a second of the trial minute is left, so one 1 s level step uses it up.
            Timer.Animate(59.5f);
            Level Level = new Level(Timer);

            MainLoopComponent.DemoVersion = false;
            Level.Animate(1);
            Assert.False(Timer.Finished);
            Assert.Equal(LevelRunningBase.Results.None, Level.Result);

            MainLoopComponent.DemoVersion = true;
            Level.Animate(1);
            Assert.True(Timer.Finished);
            Assert.Equal(LevelRunningBase.Results.Paused, Level.Result);
            Timer.Begin();
            Assert.False(Timer.Finished);
        }
    }
}
