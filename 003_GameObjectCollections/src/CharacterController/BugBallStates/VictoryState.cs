/*
 * Holds a character in place for a victory or defeat pose. On entry it loops the idle clip in the
 * background and plays a foreground clip chosen by BugCharacter.VictoryType. Each time that clip
 * finishes, the callback either replays it while VictoryActive is still set or hands off to the
 * idle state. Every frame the goal velocity is forced to zero, and button presses are ignored, so
 * the pose can only end through the callback.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using GameObjectCollections.CharacterController.StateMachine;
using MadMan3D;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity;

namespace GameObjectCollections.CharacterController.BugBallStates
{
    public class VictoryState : BaseState
    {
        public override int StateIndex { get { return StateIndex_Static; } }
        /// <summary>
        /// Position of this state in the shared States list.
        /// </summary>
        public static int StateIndex_Static = 12;

        /// <summary>
        /// Assigned once in SetInitialValues, so the same delegate instance is passed to every
        /// foreground load.
        /// </summary>
        AnimationTimeDelegateF VictoryFinishedDel;
        /// <summary>
        /// Maps VictoryType, cast to int, onto the clip to play. Keys 0 to 5 are filled in
        /// SetInitialValues; a type outside that range throws KeyNotFoundException at the lookup.
        /// </summary>
        Dictionary<int, AnimationInfo> VictoryAnis;
        AnimationInfo IdleAni;

        public VictoryState(GameObjects.GameInstance GameInstance, GameCharacter Character)
            : base(GameInstance, Character, "Victory")
        {

        }

        public override void OnStateEnter(Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            Character.CharacterNode.LoadBackgroundAnimation(IdleAni, 0.2f, true);
            // The clip is passed float.MaxValue as its last argument, and its completion is
            // reported through VictoryFinishedDel.
            Character.CharacterNode.LoadForegroundAnimation(VictoryAnis[(int)BugCharacter.VictoryType], 0.2f, 0.2f, VictoryFinishedDel, float.MaxValue);
        }

        public override void OnStateExit()
        {
            base.OnStateExit();
        }

        private void OnVictoryFinished()
        {
            // The clip replays until VictoryActive clears. The flag is read only when a clip ends,
            // so the current pass always completes before the state leaves.
            if (!BugCharacter.VictoryActive)
            {
                stateTransition = States[IdleState.StateIndex_Static];
                stateFinished = true;
                return;
            }
            Character.CharacterNode.LoadForegroundAnimation(VictoryAnis[(int)BugCharacter.VictoryType], 0.2f, 0.2f, VictoryFinishedDel, float.MaxValue);
        }

        /// <summary>
        /// Overrides the base handler with an empty body, so no button can leave this state.
        /// </summary>
        public override void ButtonDown(UserInputButtons Button)
        {
        }

        public override void Animate(float SecondsElapsed, Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            // Zero XZ and zero Y goal velocity, each with 1f as the second argument, keep the
            // character still for the whole pose.
            tempV.SetValue(0f, 0f, 0f);
            Character.SetGoalVelocityXZ(tempV, 1f);
            Character.SetGoalVelocityY(0f, 1f);
        }

        protected override void SetInitialValues()
        {
            base.SetInitialValues();

            // Bound before any foreground animation is loaded; OnStateEnter and OnVictoryFinished
            // both pass this field.
            VictoryFinishedDel = OnVictoryFinished;

            IdleAni = new AnimationInfo(new EntityNameStruct("idle", BugCharacter.AniName), 0f, 0f, 1f);
            Character.CharacterNode.LoadAnimationIntoMemory(IdleAni.Animation);

            VictoryAnis = new Dictionary<int, AnimationInfo>();
            // Types 0 to 2 share winner_point, 3 and 4 share winner_round, and 5 uses looser. Each
            // clip is loaded into memory here, before it is first played.
            int type = 0; VictoryAnis[type] = new AnimationInfo(new EntityNameStruct("winner_point", BugCharacter.AniName), 0f, 0f, 1f);
            Character.CharacterNode.LoadAnimationIntoMemory(VictoryAnis[type].Animation);
            type = 1; VictoryAnis[type] = new AnimationInfo(new EntityNameStruct("winner_point", BugCharacter.AniName), 0f, 0f, 1f);
            Character.CharacterNode.LoadAnimationIntoMemory(VictoryAnis[type].Animation);
            type = 2; VictoryAnis[type] = new AnimationInfo(new EntityNameStruct("winner_point", BugCharacter.AniName), 0f, 0f, 1f);
            Character.CharacterNode.LoadAnimationIntoMemory(VictoryAnis[type].Animation);
            type = 3; VictoryAnis[type] = new AnimationInfo(new EntityNameStruct("winner_round", BugCharacter.AniName), 0f, 0f, 1f);
            Character.CharacterNode.LoadAnimationIntoMemory(VictoryAnis[type].Animation);
            type = 4; VictoryAnis[type] = new AnimationInfo(new EntityNameStruct("winner_round", BugCharacter.AniName), 0f, 0f, 1f);
            Character.CharacterNode.LoadAnimationIntoMemory(VictoryAnis[type].Animation);
            type = 5; VictoryAnis[type] = new AnimationInfo(new EntityNameStruct("looser", BugCharacter.AniName), 0f, 0f, 1f);
            Character.CharacterNode.LoadAnimationIntoMemory(VictoryAnis[type].Animation);
        }
    }
}
