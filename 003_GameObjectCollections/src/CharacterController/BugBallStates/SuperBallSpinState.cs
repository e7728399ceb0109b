/*
 * Plays the bug's energized spike: the bug spins through three rotation phases and then launches
 * the ball it is holding. OnStateEnter saves the non-scaled transform and the ball's X position,
 * picks the spin direction and makes the ball's bubble glow. Animate moves SpinTimer through modes
 * 0, 1 and 2, rotating about X, then Y, then Z, and builds the pose fresh from the saved transform
 * each frame. When mode 2 ends it sets LaunchReady, and the next frame switches to Falling.
 * OnStateExit clears Energized and calls Launch. Launch frees the ball and pushes it, restores the
 * bug's normal physics and transforms, and plays a random spike sound.
 */
using System;
using Base3DWrappers;
using MadMan3DPhysics;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using Utilities;

namespace GameObjectCollections.CharacterController.BugBallStates
{
  public class SuperBallSpinState : BaseState
  {
    public static int StateIndex_Static = 10;

    public float SpinPeriod;
    private MatrixClass NonScaledTransform = MatrixClass.Create();
    private SoundWrapper SpikeSound_Current;

    private AnimationInfo IdleAni;
    protected SoundWrapper[] SpikeSounds;
    private float InitialBallX;

    private bool ReverseSpin;
    private int SpinMode;
    private bool LaunchReady;

    public override int StateIndex
    {
      get { return SuperBallSpinState.StateIndex_Static; }
    }

    public SuperBallSpinState(GameInstance GameInstance, GameCharacter Character)
      : base(GameInstance, Character, "SuperBallSpin")
    {
    }

    public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
      Character.CharacterNode.LoadBackgroundAnimation(IdleAni, .2f, true);
      NonScaledTransform.SetValue(Character.CharacterNode.NonScaledTransform);
      BugCharacter.SpinTimer = 0f;

      ////right side up and spinning to left, OR
      ////upside down and spinning to right
      ReverseSpin = (BugCharacter.PositionType == Bug.PositionTypes.Positive &&
                     Character.CharacterNode.FacingDirection.Z < 0) ||
                    (BugCharacter.PositionType == Bug.PositionTypes.Negative &&
                     Character.CharacterNode.FacingDirection.Z > 0);

      // Launch puts the ball back at this X before pushing it.
      InitialBallX = BugCharacter.ConnectedBubble.Position.X;

      FindBubble(BugCharacter.ConnectedBubble).Glow(BugCharacter);
      LaunchReady = false;
      SpinMode = 0;
    }

    /// <summary>
    /// Follows ParentObject links until it reaches a Bubble, so the glow also reaches the bubble
    /// when the connected object is nested under it.
    /// </summary>
    private Bubble FindBubble(GameObject GO)
    {
      if (GO is Bubble)
        return (Bubble)GO;
      else
        return FindBubble(GO.ParentObject);
    }

    public override void OnStateExit()
    {
      BugCharacter.Energized = false;
      base.OnStateExit();
      Launch();
    }

    public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
      // The launch pose from the previous frame stays in place, and the transition happens one
      // frame after the last spin phase ends.
      if (LaunchReady)
      {
        stateTransition = States[FallingState.StateIndex_Static];
        stateFinished = true;
        return;
      }
      SpinPeriod = .2f;
      BugCharacter.SpinTimer += SecondsElapsed;
      float PhaseOffset = 0f;
      switch (SpinMode)
      {
        case 0:
          PhaseOffset = FloatMath.PI / 2f;
          break;
        case 1:
          PhaseOffset = FloatMath.PI / 2f;
          break;
        case 2:
          PhaseOffset = FloatMath.PI * 3f / 4f;
          if (ReverseSpin)
            PhaseOffset = FloatMath.PI * 1f / 4f;
          break;
      }
      // The phase offset extends the spin past one full period. With a 0.2 s period and π/2,
      // SpinTime = 0.2 + 0.05 = 0.25 s. Mode 2 gives 0.275 s, or 0.225 s when reversed.
      float SpinTime = SpinPeriod + PhaseOffset * SpinPeriod / (2f * FloatMath.PI);
      if (BugCharacter.SpinTimer >= SpinTime)
      {
        // Modes 0 and 1 reset the timer and advance. Mode 2 is the last one and arms the launch
        // instead.
        if (SpinMode == 2)
        {
          // Clamping the timer holds the final angle exactly at the phase end, for example 2.75π
          // in mode 2, instead of overshooting by the frame's leftover time.
          BugCharacter.SpinTimer = SpinTime;
          LaunchReady = true;
        }
        else
        {
          BugCharacter.SpinTimer = 0f;
          SpinMode++;
        }
      }
      // At the end of mode 0 the angle is 2π·0.25/0.2 = 2.5π, which matches the fixed π/2 X
      // rotation that modes 1 and 2 start from, so there is no jump between phases.
      float angle = 2f * FloatMath.PI * BugCharacter.SpinTimer / SpinPeriod;
      switch (SpinMode)
      {
        case 0:
          GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(angle);
          GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_Identity();
          GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_Identity();
          break;
        case 1:
          GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(FloatMath.PI / 2f);
          GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationY(angle);
          GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_Identity();
          break;
        case 2:
          GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_RotationX(FloatMath.PI / 2f);
          GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationY(FloatMath.PI / 2f);
          GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_RotationZ(angle);
          break;
      }
      // Combines the three phase rotations, then applies them to the pose saved on entry, so the
      // spin never builds up on itself across frames.
      GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2, GlobalTempValues.AnimateThread.TempMatrix_3);
      GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, NonScaledTransform);
      Character.CharacterNode.SetNonScaledTransform(GlobalTempValues.AnimateThread.TempMatrix_1);
    }

    /// <summary>
    /// Left empty and without the base call, so no button can interrupt the spin.
    /// </summary>
    public override void ButtonDown(UserInputButtons Button)
    {
    }

    private void Launch()
    {
      BugCharacter.SuperSpikePM();
      SuperJumpState tempSuperJumpState = (SuperJumpState)States[SuperJumpState.StateIndex_Static];
      GameInstance.Scene.CameraShake(BugCharacter.SpikeShake);
      // Controller vibration happens only when the bug has a controller index of zero or more.
      if (BugCharacter.ControllerIndex >= 0)
        GameInstance.Scene.Vibrate(BugCharacter.EnergizedSpikeVibrate);
      BugCharacter.ConnectedBubble.Disconnect();
      BugCharacter.ConnectedBubble.PhysicsBody.AffectedByOtherBodies = true;
      Character.CharacterNode.PhysicsBody.AffectedByOtherBodies = true;
      BugCharacter.ConnectedBubble.PhysicsBody.UnFreeze();
      BugCharacter.ConnectedBubble.GetPosition(tempV);
      tempV.X = InitialBallX;
      BugCharacter.ConnectedBubble.SetPosition(tempV);
      BugCharacter.ConnectedBubble.PhysicsBody.GetGravityVector(tempV);
      // The push direction is 45 degrees up, and its Z sign follows the bug's position type. After
      // normalizing, (0, 1, ±1) becomes about (0, 0.707, ±0.707).
      if (BugCharacter.PositionType == Bug.PositionTypes.Negative)
        tempV.SetValue(0f, 1f, 1f);
      else
        tempV.SetValue(0f, 1f, -1f);
      tempV.Normalize();
      // Scaling by the ball's mass makes the force per unit of mass 10000 whatever the ball
      // weighs. For example, mass 2 gives 20000.
      float forceMag = 10000f * BugCharacter.ConnectedBubble.Mass;
      tempV.SetAs_Multiply(tempV, ref forceMag);
      BugCharacter.ConnectedBubble.PhysicsBody.AddForce(tempV);

      ////restore normal mode
      Character.CharacterNode.PhysicsBody.EmptyOverride = false;
      Character.CharacterNode.PhysicsBody.UnFreeze();
      // Brings back the mesh transform kept on BugCharacter and the non-scaled transform saved
      // when the state was entered.
      Character.CharacterNode.MeshTransform.SetValue(BugCharacter.BkpMeshTransform);
      Character.CharacterNode.SetNonScaledTransform(NonScaledTransform);

      // Picks one of the five spike sounds by an index below the array length, and restarts it
      // from the beginning.
      SpikeSound_Current = SpikeSounds[Random.Next(SpikeSounds.Length)];
      SpikeSound_Current.Reset();
      SpikeSound_Current.Play(false);
    }

    protected override void SetInitialValues()
    {
      base.SetInitialValues();
      IdleAni = new AnimationInfo(new EntityNameStruct("grab_ball", BugCharacter.AniName), 0f, 0f, 1f);
      BugCharacter.CharacterNode.LoadAnimationIntoMemory(IdleAni.Animation);
      SpikeSounds = new SoundWrapper[] 
      { new SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_energized_1", "Bugs")),
        new SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_energized_2", "Bugs")),
        new SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_energized_3", "Bugs")),
        new SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_energized_4", "Bugs")),
        new SoundWrapper(GameInstance, new EntityNameStruct("bug_spike_energized_5", "Bugs"))
      };
    }

    public override void Dispose()
    {
      base.Dispose();
      // Each spike sound created in SetInitialValues is disposed here.
      for (int ctr = 0; ctr < SpikeSounds.Length; ctr++)
        SpikeSounds[ctr].Dispose();
    }

  }
}
