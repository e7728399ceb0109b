/*
 * Idle behaviour for the Fr33 character. Each frame it checks for falling and turns the left stick
 * into a camera-relative goal direction, leaving for Turn180State or WalkState as soon as that
 * direction is non-empty. Otherwise it holds the character at the ground's velocity. After more
 * than three seconds on the base idle clip, it plays one of five extra idle clips picked at
 * random. IdleTimer is the only per-entry value and is reset on entry and whenever an extra clip
 * starts.
 */
using System;

namespace GameObjectCollections.CharacterController.Fr33
{
    public class IdleState : Fr33BaseState
    {

        /// <summary>
        /// Read by other states, DiveCrashState among them, as the target when they hand control
        /// back to idle.
        /// </summary>
        public static Fr33BaseState Instance;

        /// <summary>
        /// Seconds spent on the base idle clip since entry or since the last extra clip started.
        /// </summary>
        float IdleTimer;


        private GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo IdleAni;
        private GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo[] IdleAniExtras;


        public IdleState(GameObjects.GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Idle")
        {
        }

        protected override void SetInstance(Fr33BaseState Value)
        {
            Instance = Value;
        }

        public override void OnStateEnter(Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            // The base clip goes to the background; the extra clips started in Animate go to the
            // foreground.
            Character.CharacterNode.LoadBackgroundAnimation(IdleAni, 0.2f, true);

            IdleTimer = 0;
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
        }

        public override void ButtonDown(UserInputButtons Button)
        {
            ButtonDownStd(Button);
        }

        public override void Animate(float SecondsElapsed, Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            FallingCheck();

            // Writes the goal direction into tempV; an empty result is treated as no movement
            // request.
            Utilities.Rotation.GetGoalDirection(GameInstance.RenderController.Camera.DirectionVector, AnalogStick_L, Character.CharacterNode.PhysicsBody.XZConstraint, AStickMinFilter, tempV, false);

            float dot;

            if (!tempV.IsEmpty())
            {
                // A negative dot product means the requested direction points more than 90 degrees
                // away from the facing direction; pushing straight back against a character facing
                // forward gives about -1, so a turn is chosen instead of a walk.
                Base3DWrappers.Vector3Class.Dot(tempV, Character.CharacterNode.FacingDirection, out dot);

                if (dot < 0)
                {
                    // Copied into the static GoalDirection because tempV is rewritten by the next
                    // Animate call.
                    Turn180State.GoalDirection.SetValue(tempV);
                    stateTransition = Turn180State.Instance;
                }
                else stateTransition = WalkState.Instance;

                stateFinished = true;
            }
            else
            {
                // On the ground the goal velocity copies GroundVelocity on all three axes; in the
                // air this branch sets no goal velocity.
                if (Fr33Character.isOnGround)
                {
                    Character.SetGoalVelocityXZ(Character.GroundVelocity, 1);
                    Character.SetGoalVelocityY(Character.GroundVelocity.Y, 1);
                }

                // The timer advances only on frames where IsCurrentAnimation reports IdleAni. With
                // 0.5-second frames it reaches 3.5 on the seventh frame, because the test is
                // strictly greater than 3.
                if (Character.CharacterNode.IsCurrentAnimation(IdleAni))
                {
                    IdleTimer += SecondsElapsed;
                    if (IdleTimer > 3)
                    {
                        IdleTimer = 0;
                        // The index is drawn across the whole IdleAniExtras array, so adding or
                        // removing entries in SetInitialValues changes the pool with no other
                        // edit.
                        int rand = Random.Next(IdleAniExtras.Length);
                        Character.CharacterNode.LoadForegroundAnimation(IdleAniExtras[rand], 0.1f, 0.1f);
                    }
                }
            }
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            IdleAni = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("idle_0", "fr33_test\\Used"));

            // Animate indexes this array through its Length, so it must stay non-empty.
            IdleAniExtras = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo[] { 
                new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("idle_1_lookback", "fr33_test\\Used")),
                new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("idle_2_checkshoes", "fr33_test\\Used")),
                new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("idle_3_stretch", "fr33_test\\Used")),
                new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("idle_4_wave", "fr33_test\\Used")),
                new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new GameObjects.EntityNameStruct("idle_5_waiting", "fr33_test\\Used"))
            };
        }
    }
}
