/*
 * Puts a CameraContainer on a two-second timed move toward a goal. The test checks that the camera
 * is still short of the goal after three half-second steps and sits on it after the fourth.
 */
using Base3DWrappers;
using GameObjects.Camera;
using MadMan3D.Definitions.MadCamera;
using Xunit;

namespace ZombieFighter.Tests.GameObjects
{
    public class CameraContainerTests
    {
        [Fact]
        public void TimedMoveReachesTheTargetAfterItsTime()
        {
            TestGame Game = new TestGame();
            CameraContainer Camera = new CameraContainer(Game.GameInstance, 0.5f);
            Camera.Activate();
            Camera.MotionType = CameraContainer.CameraInfoMotionTypes.Timed;
            Camera.Timed_TotalTime = 2;
            CameraInfo Goal = new CameraInfo();
            Goal.SetPosition(0, 4, 8);
            // The target lies 10 units along +X from the position, so the final direction is
            // (1,0,0).
            Goal.SetTarget(10, 4, 8);
            Camera.SetInfo_Continuous(Goal, Vector3Class.Create(), true);

            CameraInfo Seen = new CameraInfo();
            for (int Step = 0; Step < 3; Step++)
                Camera.Animate(0.5f);
            Camera.GetCameraInfo(Seen);
            Assert.True(Camera.DistanceToTargetSqrd > 0);
            // Z must lie well inside 0 to 8: the camera has moved but not yet arrived.
            Assert.InRange(Seen.Position.Z, 0.5f, 7.5f);

            Camera.Animate(0.5f);
            Camera.GetCameraInfo(Seen);
            Assert.Equal(0f, Camera.DistanceToTargetSqrd);
            Assert.Equal(8f, Seen.Position.Z, 4);
            Assert.Equal(4f, Seen.Position.Y, 4);
            Assert.Equal(1f, Seen.DirectionVector.X, 3);
        }
    }
}
