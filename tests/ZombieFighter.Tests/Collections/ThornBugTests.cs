using System.Collections.Generic;
using Base3DWrappers;
using GameObjectCollections.CharacterController;
using Xunit;

namespace ZombieFighter.Tests.Collections
{
    public class ThornBugTests
    {
        class WatchedThornBug : ThornBug
        {
            public WatchedThornBug(CollectionsGame Game) : base(Game.GameInstance, Game.AnimatedBody("thornbug"), true) { }
            public string State { get { return StateMachine.CurrentState.StateName; } }
        }

        [Fact]
        public void PatrolStateMachineWalksOnTheStickAndIdlesWhileResting()
        {
            CollectionsGame Game = new CollectionsGame();
            Game.AnimationFile("idle", "thornbug2");
            Game.AnimationFile("run", "thornbug2");
            // The side view of the level: the camera looks along +X, so the stick's X runs along Z.
            Game.GameInstance.RenderController.Camera.GetCamera().SetDirectionVector(Vector3Class.Create(1, 0, 0));
            WatchedThornBug Bug = new WatchedThornBug(Game);
            Bug.Release();
            List<string> Seen = new List<string> { Bug.State };
            string Last = Bug.State;
            for (int Frame = 0; Frame < 60; Frame++)
            {
                // What the scene calls on the bug each frame.
                Bug.PreEvents();
                Bug.Animate(0.1f);
                if (Last != Bug.State) Seen.Add(Bug.State + "@" + Frame);
                Last = Bug.State;
            }
            // Three seconds of walking, two of rest, then walking again; frames are 0.1 s.
            Assert.Equal(new[] { "Idle", "Walk@0", "Idle@30", "Walk@50" }, Seen);
        }
    }
}
