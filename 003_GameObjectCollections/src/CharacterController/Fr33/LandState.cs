/*
 * Plays a landing animation for a Fr33 character and then hands control to the idle state. Callers
 * set the shared static LandLevel before the state is entered. OnStateEnter picks the foreground
 * clip for that level, clears the level and loads the idle clip as background. When the foreground
 * clip ends, the stored delegate calls OnLandFinished, which sets IdleState.Instance as the
 * transition and marks the state finished. SetInitialValues has to run before entry so that the
 * clips and the delegate exist.
 */
using System;
using Base3DWrappers;
using AnimationTimeDelegateF = GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.AnimationTimeDelegateF;
using AnimationInfo = GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo;

namespace GameObjectCollections.CharacterController.Fr33
{
    public class LandState 
        : Fr33BaseState
    {
        #region LandLevels enum

        /// <summary>
        /// None is the cleared value; entering the state while the level is None reaches the
        /// default case and throws.
        /// </summary>
        public enum LandLevels{
            None,
            Light,
            Mid,
            Heavy
        }

        #endregion

        private AnimationTimeDelegateF OnLandFinishedDel;
        /// <summary>
        /// Static and written by SetInstance, so it holds whichever LandState was passed there
        /// last, shared by all characters.
        /// </summary>
        public static Fr33BaseState Instance;
        /// <summary>
        /// Shared by every character and cleared after each entry, so it must be set again before
        /// each landing.
        /// </summary>
        public static LandLevels LandLevel;
        protected AnimationInfo LightLandAni;
        protected AnimationInfo MidLandAni;
        protected AnimationInfo HeavyLandAni;
        protected AnimationInfo IdleAni;

        public LandState(GameObjects.GameInstance GameInstance, GameCharacter Character)
            :base(GameInstance, Character, "Land")
        {
            
        }

        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            switch (LandLevel)
            {
                case LandLevels.Light:
                    Character.CharacterNode.LoadForegroundAnimation(LightLandAni, 0.1f, 0.2f, OnLandFinishedDel, float.MaxValue);
                    break;
                case LandLevels.Mid:
                    Character.CharacterNode.LoadForegroundAnimation(MidLandAni, 0.1f, 0.2f, OnLandFinishedDel, float.MaxValue);
                    break;
                case LandLevels.Heavy:
                    Character.CharacterNode.LoadForegroundAnimation(HeavyLandAni, 0.1f, 0.2f, OnLandFinishedDel, float.MaxValue);
                    break;
                default:
                    // This is hit when no level was set since the last entry, because that entry
                    // reset it to None.
                    throw new Exception("bad land level" + LandLevel.ToString());
            }

            // Clearing it means a stale level cannot carry into the next landing; forgetting to
            // set it again causes the exception above.
            LandLevel = LandLevels.None;

            Character.CharacterNode.LoadBackgroundAnimation(IdleAni, 0f, false);
        }

        protected void OnLandFinished()
        {
            // Reads IdleState's static instance at the moment the clip ends, so that instance must
            // already be set by then.
            this.stateTransition = IdleState.Instance;
            stateFinished = true;
            

        }

        public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();
            this.HeavyLandAni = new AnimationInfo(new GameObjects.EntityNameStruct("falling_land","fr33_test\\Used"), 0f,.2f,1f);
            this.MidLandAni = new AnimationInfo(new GameObjects.EntityNameStruct("jump__land_sandup","fr33_test\\Used"), 0f,.2f,1f);
            // Light uses the same clip as Mid and differs only in the second AnimationInfo
            // argument (0.4 instead of 0).
            this.LightLandAni = new AnimationInfo(new GameObjects.EntityNameStruct("jump__land_sandup","fr33_test\\Used"), .4f,.2f, 1f);
            this.IdleAni = new AnimationInfo(new GameObjects.EntityNameStruct("idle_0", "fr33_test\\Used"), 0f,0f,1f);
            // Kept in a field and passed to every LoadForegroundAnimation call, so before this
            // runs OnStateEnter would pass a null callback.
            this.OnLandFinishedDel = OnLandFinished;
        }
    }
}
