/*
 * Runs the bug's charge-up while the X button stays held. OnStateEnter saves the mesh transform,
 * starts the charge animation, sound and vibration, and zeroes the timer. Each Animate frame bobs
 * the mesh up and down with a growing amplitude, built on top of the saved pose. After
 * EnergizeTime seconds it calls Energize and returns to Idle. Releasing X returns to Idle without
 * energizing, and A, RT, LT or B jump straight to another move. OnStateExit stops the effects and
 * puts the saved mesh transform back.
 */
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
  public class EnergizeState : BaseState
  {
    public static int StateIndex_Static = 8;

    protected AnimationInfo EnergizeAni;
    protected SoundWrapper EnergizeSound;

    protected float EnergizeTime;
    protected float EnergizeTimer;

    public override int StateIndex
    {
      get { return EnergizeState.StateIndex_Static; }
    }

    private Vector3Class GoalVelocity = Vector3Class.Create();
    private MatrixClass MeshTransform = MatrixClass.Create();

    public EnergizeState(GameInstance GameInstance, GameCharacter Character)
      : base(GameInstance, Character, "Energize")
    {
    }

    public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
      // Keeping the pose from entry lets Animate add each frame's offset to the same base, so
      // offsets do not pile up, and lets OnStateExit undo the bobbing.
      MeshTransform.SetValue(Character.CharacterNode.MeshTransform);
      Character.CharacterNode.LoadBackgroundAnimation(EnergizeAni, AStickMinFilter, true);
      EnergizeSound.Reset();
      EnergizeSound.Play(false);
      BugCharacter.EnergizeBegin();
      // Each entry charges from zero, so a charge that is broken off has to start over.
      EnergizeTimer = 0f;
      BugCharacter.BeginEnergizeVibrate(EnergizeTime);
    }

    public override void OnStateExit()
    {
      base.OnStateExit();
      EnergizeSound.Stop();
      BugCharacter.EnergizeEnd();
      Character.CharacterNode.MeshTransform.SetValue(MeshTransform);
      BugCharacter.EndEnergizeVibrate();
    }

    /// <summary>
    /// Static scratch matrix shared by every EnergizeState instance and rebuilt before each use.
    /// </summary>
    private static MatrixClass tempM = MatrixClass.Create();

    public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
      EnergizeTimer += SecondsElapsed;
      // The timer must pass EnergizeTime strictly, so with 3.5 the charge completes on the first
      // frame after 3.5 seconds have added up.
      if (EnergizeTimer > EnergizeTime)
      {
        BugCharacter.Energize();
        stateTransition = States[IdleState.StateIndex_Static];
        stateFinished = true;
      }
      // This runs after the completion check, so a frame that both completes the charge and sees X
      // released still calls Energize first; both branches choose Idle.
      if (!Character.ButtonIsDown(UserInputButtons.X))
      {
        stateTransition = States[IdleState.StateIndex_Static];
        stateFinished = true;
      }
      float period = 0.1f;
      // Amplitude grows linearly with charge progress: at 1.75 of 3.5 seconds it is 0.05, and it
      // peaks at 0.1.
      float amplitude = 0.1f * EnergizeTimer / EnergizeTime;
      // A 0.1 second period gives ten full up-and-down cycles per second.
      float yOffset = amplitude * FloatMath.Sin(FloatMath.PI * 2 * EnergizeTimer / period);
      tempM.SetAs_Translation(0f, yOffset, 0f);
      Character.CharacterNode.MeshTransform.SetAs_Multiply(MeshTransform, tempM);
    }

    public override void ButtonDown(UserInputButtons Button)
    {
      base.ButtonDown(Button);
      // Buttons not listed here get only the base handling and leave the charge running.
      switch (Button)
      {
        case UserInputButtons.A:
          stateTransition = States[JumpState.StateIndex_Static];
          stateFinished = true;
          return;
        case UserInputButtons.RT:
          stateTransition = States[DashState.StateIndex_Static];
          stateFinished = true;
          return;
        case UserInputButtons.LT:
          stateTransition = States[ReverseDashState.StateIndex_Static];
          stateFinished = true;
          return;
        case UserInputButtons.B:
          stateTransition = States[SuperJumpState.StateIndex_Static];
          stateFinished = true;
          return;
      }
    }

    protected override void SetInitialValues()
    {
      base.SetInitialValues();
      EnergizeAni = new AnimationInfo(new EntityNameStruct("charge", BugCharacter.AniName), 0f, 0f, 1f);
      BugCharacter.CharacterNode.LoadAnimationIntoMemory(EnergizeAni.Animation);
      EnergizeSound = new SoundWrapper(GameInstance, new EntityNameStruct("bug_energizing", "Bugs"));

      // The same duration is handed to BeginEnergizeVibrate on entry.
      EnergizeTime = 3.5f;
    }

    public override void Dispose()
    {
      base.Dispose();
      EnergizeSound.Dispose();
    }

  }
}
