using GameObjects;
using MadMan3D.Definitions;
using Base3DWrappers;
using MadMan3D;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;

namespace GameObjectCollections.CharacterController.Fr33
{
  /// <summary>
  /// The state in which the character is performing a falling action.
  /// </summary>
  public class FallingState : Fr33BaseState
  {
    public static Fr33BaseState Instance;
    #region Members

    Vector3Class GoalVelocity = Vector3Class.Create();
    private bool FreeFalling;
    protected float FallTimer;

    #endregion



    #region State-specific Data

    /// <summary>
    /// The animation used when the character is plummeting down like a ragdoll.
    /// </summary>
    protected AnimationInfo FallingDownAni;
    /// <summary>
    /// The animation used when the character is standing in the air while falling.
    /// </summary>
    protected AnimationInfo FallingFreeAni;
    /// <summary>
    /// The rate at which the character responds to user input while in a ragdoll falling animation mode.
    /// </summary>
    protected float DownAnalogueResponseSpeed;
    /// <summary>
    /// The rate at which the character responds to user input while in a standing position.
    /// </summary>
    protected float FreeAnalogueResponseSpeed;
    /// <summary>
    /// The speed of the fall while standing in a free-falling position.
    /// </summary>
    protected float FreeFallSpeed;
    /// <summary>
    /// The speed of the fall while plummeting down.
    /// </summary>
    protected float DownFallSpeed;

    #endregion



    #region Methods

    public FallingState(GameInstance GameInstance, GameCharacter Character)
      : base(GameInstance, Character, "Falling")
    {
    }

    protected override void SetInstance(Fr33BaseState Value)
    {
      Fr33.FallingState.Instance = Value;
    }

    #region State Control Virtuals

    public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
      // Every fall starts in the plummeting posture, whatever the previous state was.
      Character.CharacterNode.LoadBackgroundAnimation(FallingDownAni, 0.2f, true);
      FreeFalling = false;
      Character.CharacterNode.GetVelocity(GoalVelocity);
      GoalVelocity.Y = 0;
      float goalSpeed = 0; //set the goal walk speed to whatever the character's current physics movement speed is, so this movement has continuity.
      Vector3Class.Length(GoalVelocity, out goalSpeed);
      Character.CharacterNode.GetFacingDirection(GoalVelocity);
      GoalVelocity.SetAs_Multiply(GoalVelocity, ref goalSpeed);
      FallTimer = 0;
    }

    public override void OnStateExit()
    {
      base.OnStateExit();
    }

    #endregion



    #region Check Conditions
    private void OnLand()
    {
      if (LandState.LandLevel == LandState.LandLevels.None)
      {
        // The landing strength is taken from how long the fall lasted. Under 0.5 s gives Light,
        // under 1 s gives Mid, and anything longer gives Heavy. It is set only when no other state
        // has already chosen a level.
        if (FallTimer < 0.5f)
          LandState.LandLevel = LandState.LandLevels.Light;
        else if (FallTimer < 1)
          LandState.LandLevel = LandState.LandLevels.Mid;
        else
          LandState.LandLevel = LandState.LandLevels.Heavy;
      }
      stateTransition = Fr33.LandState.Instance;
      stateFinished = true;
    }
    #endregion



    #region Animation Control

    public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
      // The timer runs from state entry and includes any frames that end early on a wall grab or
      // ledge grab.
      FallTimer += SecondsElapsed;
      if (WallGrabCheck())
        return;
      if (LedgeCheck())
        return;
      // The ground check runs before the fall speed is set, so the frame that lands does not also
      // push the character downward.
      if (Fr33Character.IsOnGround(true))
        OnLand();
      else
      {
        if (FreeFalling)
        {
          // In the upright posture the fall speed target is lower (20 against 50) and steering
          // responds faster (30 against 5).
          Character.SetGoalVelocityY(-FreeFallSpeed, 1);
          AnalogueStickVelocityUpdate(AnalogStick_L, FreeAnalogueResponseSpeed, GoalVelocity);
        }
        else
        {
          Character.SetGoalVelocityY(-DownFallSpeed, 1);
          AnalogueStickVelocityUpdate(AnalogStick_L, DownAnalogueResponseSpeed, GoalVelocity);
        }
        // Pushing the right stick more than halfway up switches to the upright posture, and more
        // than halfway down switches back. The ±0.5 gap between the two means small stick
        // movements leave the posture as it is.
        if (AnalogStick_R.Y > 0.5f && !FreeFalling)
        {
          FreeFalling = true;
          Character.CharacterNode.LoadBackgroundAnimation(FallingFreeAni, 0.2f, true);
          // Entering the upright posture clears the carried horizontal momentum, so from then on
          // steering comes only from the stick.
          GoalVelocity.SetValue(0, 0, 0);
        }
        else if (AnalogStick_R.Y < -0.5f  && FreeFalling)
        {
          FreeFalling = false;
          Character.CharacterNode.LoadBackgroundAnimation(FallingDownAni, 0.2f, true);
        }
      }
    }

    #endregion



    #region User Data Input
    public override void ButtonDown(UserInputButtons Button)
    {
      base.ButtonDown(Button);

    }

    #endregion



    #region Default Initialization Controls
    protected override void SetInitialValues()
    {
      base.SetInitialValues();
      FallingDownAni = new AnimationInfo(new EntityNameStruct("falling_down", "fr33_test\\Used"), 0, 0, 1);
      FallingFreeAni = new AnimationInfo(new EntityNameStruct("falling_free", "fr33_test\\Used"), 0, 0, 1);
      DownAnalogueResponseSpeed = 5;
      FreeAnalogueResponseSpeed = 30;
      FreeFallSpeed = 20;
      DownFallSpeed = 50;
    }

    #endregion
    #endregion
  }
}
