using System.Runtime.CompilerServices;
using GameMainLoop;
using GameObjectCollections.CharacterController;
using Xunit;

namespace ZombieFighter.Tests.MainLoop
{
    public class MainLoopComponentTests
    {
        static void SetPlayers(params bool[] Active)
        {
            MainLoopComponent.Running_Players = new RockAvatar[Active.Length];
            for (int i = 0; i < Active.Length; i++)
            {
                RockAvatar Player = (RockAvatar)RuntimeHelpers.GetUninitializedObject(typeof(RockAvatar));
                Player.HasActivePlayer = Active[i];
                MainLoopComponent.Running_Players[i] = Player;
            }
        }

        [Fact]
        public void FindOpenCharacterWrapsBothWaysAndChecksTheStartSlotLast()
        {
            SetPlayers(false, true, true, true);
            Assert.Equal(0, MainLoopComponent.FindOpenCharacter(2));
            SetPlayers(true, true, true, false);
            Assert.Equal(3, MainLoopComponent.FindOpenCharacter(0, -1));
            SetPlayers(true, true, false, true);
            Assert.Equal(2, MainLoopComponent.FindOpenCharacter(2));
            SetPlayers(true, true, true, true);
            Assert.Equal(-1, MainLoopComponent.FindOpenCharacter(1, -1));
        }

        [Fact]
        public void GetControllerGivesTheFirstControllerMappedToAPlayerOrMinusOne()
        {
            MainLoopComponent.ControllerPlayerMap = new int[] { -1, 2, 0, 2 };
            Assert.Equal(1, MainLoopComponent.GetController(2));
            Assert.Equal(2, MainLoopComponent.GetController(0));
            Assert.Equal(-1, MainLoopComponent.GetController(3));
            MainLoopComponent.ControllerPlayerMap = new int[] { -1, -1, -1, -1 };
        }

        [Fact]
        public void TrialTimerFinishesOnlyOnceItsMinuteHasRunOutAndRestartsOnBegin()
        {
            TrialTimer Timer = new TrialTimer();
            Timer.Begin();
            Timer.Animate(59.9f);
            Assert.False(Timer.Finished);
            Timer.Animate(0.2f);
            Assert.True(Timer.Finished);
            Timer.Begin();
            Assert.False(Timer.Finished);
        }
    }
}
