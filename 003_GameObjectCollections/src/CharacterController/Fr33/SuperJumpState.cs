using GameObjects;
using MadMan3D.Definitions;
using Base3DWrappers;
using MadMan3D;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity;
using MadMan3DPhysics;
using Utilities;
using VisiblePhysicsEntity = GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;

namespace GameObjectCollections.CharacterController.Fr33
{
  /// <summary>
  /// The state in which the character is performing a standing jump.
  /// </summary>
  public class SuperJumpState : Fr33BaseState
  {
    public static Fr33BaseState Instance;
    #region Members

    Vector3Class GoalVelocity = Vector3Class.Create();
    protected float JumpTimer;
    /// <summary>
    /// The delegate to use when the first animation is done playing.
    /// </summary>
    VisiblePhysicsEntity.Body.AnimatedBody.Controller.AnimationTimeDelegateF IntroFinishedDel;
    float GravityMagnitude;
    protected bool IntroFinished;

    #endregion



    #region Settable Properties

    /// <summary>
    /// The animation data to use when performing the jump.
    /// </summary>
    protected VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo JumpIntroAni;
    /// <summary>
    /// The animation data to use when performing the jump.
    /// </summary>
    protected VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo JumpAni;
    /// <summary>
    /// The maximum time that can elapse where \ref JumpState remains active.
    /// </summary>
    protected float MaxJumpTime;
    /// <summary>
    /// The minimum time that must elapse before the jump can be cancelled by releasing the jump button.
    /// </summary>
    protected float MinJumpTime;
    /// <summary>
    /// The speed applied to the character at the outset of the jump.
    /// </summary>
    protected float JumpSpeed;
    /// <summary>
    /// The rate at which the character responds to user input.
    /// </summary>
    protected float AnalogueResponseSpeed;
    protected float IntroFinishedTime;

    #endregion



    #region Methods

    public SuperJumpState(GameInstance GameInstance, GameCharacter Character)
      : base(GameInstance, Character, "SuperJump")
    {
    }

    protected override void SetInstance(Fr33BaseState Value)
    {
      Fr33.SuperJumpState.Instance = Value;
    }

    #region State Control Virtuals

    public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

      (Character.CharacterNode.PhysicsBody as RigidBody).GetGravityVector(tempV);
      // Only the Y component of the current gravity is kept, so OnStateExit restores gravity as
      // (0, GravityMagnitude, 0) and any X or Z gravity is dropped.
      GravityMagnitude = tempV.Y;
      // While this state is active, gravity is pulled down to -80 on Y. It stays that way until
      // OnStateExit puts the saved value back.
      tempV.Y = -80;
      (Character.CharacterNode.PhysicsBody as RigidBody).SetGravityVector(tempV);
      Character.CharacterNode.LoadForegroundAnimation(JumpIntroAni, AStickMinFilter, 0, IntroFinishedDel, IntroFinishedTime);
      Character.CharacterNode.LoadBackgroundAnimation(JumpAni, 0, false);
      JumpTimer = 0;
      Character.CharacterNode.GetVelocity(GoalVelocity);
      GoalVelocity.Y = 0;
      float goalSpeed = 0; //set the goal walk speed to whatever the character's current physics movement speed is, so this movement has continuity.
      Vector3Class.Length(GoalVelocity, out goalSpeed);
      Character.CharacterNode.GetFacingDirection(GoalVelocity);
      // The horizontal speed is kept, but its direction is replaced by the facing direction. For
      // example, a velocity of (3, 7, 4) gives a speed of 5 along the facing direction.
      GoalVelocity.SetAs_Multiply(GoalVelocity, ref goalSpeed);

      IntroFinished = false;
    }

    protected void OnIntroFinished()
    {
      IntroFinished = true;
    }

    public override void OnStateExit()
    {
      base.OnStateExit();
      tempV.SetValue(0, GravityMagnitude, 0);
      (Character.CharacterNode.PhysicsBody as RigidBody).SetGravityVector(tempV);
    }

    #endregion



    #region Check Conditions

    private void OnLand()
    {
      Character.CharacterNode.GetVelocity(GoalVelocity);
      GoalVelocity.Y = 0;
      float goalSpeed = 0;
      // The squared speed computed here is not used; landing always leads to IdleState.
      Vector3Class.LengthSq(GoalVelocity, out goalSpeed);
      stateTransition = Fr33.IdleState.Instance;
      stateFinished = true;

    }

    #endregion
    #region Animation Control

    public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
      if (!IntroFinished)
        return;
      // The lift force is applied only during the first MaxJumpTime seconds after the intro
      // animation ends. Landing and falling are checked only after that window closes.
      if (JumpTimer < MaxJumpTime)
      {
        JumpTimer += SecondsElapsed;
        // The lift is always applied for MinJumpTime. After that it continues only while A is
        // held, which lets a longer press give a higher jump.
        if (JumpTimer < MinJumpTime || Character.ButtonIsDown(UserInputButtons.A))
        {
          (Character.CharacterNode.PhysicsBody as RigidBody).GetGravityVector(tempV);
          // The force cancels the current gravity and adds JumpSpeed on top. With mass 1,
          // JumpSpeed 50 and the lowered gravity of -80, the force is 1.5 * 1 * (50 + 80) = 195.
          float goalSpeed = 1.5f * (Character.CharacterNode.PhysicsBody as RigidBody).Mass * (JumpSpeed - tempV.Y);
          tempV.X = 0;
          tempV.Z = 0;
          tempV.Y = goalSpeed;
          (Character.CharacterNode.PhysicsBody as RigidBody).AddForce(tempV);
        }
      }
      else
      {
        if (WallGrabCheck())
          return;
        if (CeilingGrabCheck())
          return;
        AnalogueStickVelocityUpdate(AnalogStick_L, AnalogueResponseSpeed, GoalVelocity);
        Character.CharacterNode.GetVelocity(tempV);
        // A ground contact counts as a landing only while not rising, so touching ground on the
        // way up does not end the jump.
        if (tempV.Y <= 0 && Fr33Character.IsOnGround(true))
          OnLand();
        else if (tempV.Y < 0)
        {
          stateTransition = Fr33.FallingState.Instance;
          stateFinished = true;
        }
      }
    }

    #endregion
    #region User Data Input

    public override void ButtonDown(UserInputButtons Button)
    {
      base.ButtonDown(Button);
      switch (Button)
      {
        // Pressing Y at any point in the jump, including during the intro, switches to a dive.
        case UserInputButtons.Y:
          stateTransition = Fr33.DiveState.Instance;
          stateFinished = true;
          break;
      }
    }

    #endregion





    protected override void SetInitialValues()
    {
      base.SetInitialValues();
      JumpIntroAni = new VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new EntityNameStruct("jump__start", "fr33_test\\Used"), 0, 0, 1);
      JumpAni = new VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(new EntityNameStruct("jump__idle", "fr33_test\\Used"), 0, 0, 1);
      JumpSpeed = 50f;
      AnalogueResponseSpeed = 10f;
      MaxJumpTime = 0.3f;
      MinJumpTime = 0.1f;
      // IntroFinishedDel must be set here, before OnStateEnter passes it to the animation.
      // Otherwise IntroFinished never becomes true and the jump never lifts.
      IntroFinishedDel = OnIntroFinished;
      // This is the animation time at which the intro is reported as finished.
      IntroFinishedTime = 0.01f;
    }
    #endregion
  }
}
