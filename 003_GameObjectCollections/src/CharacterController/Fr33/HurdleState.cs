/*
 * Runs the Fr33 character's running hurdle. On entry it starts the pre-hurdle animation with timed
 * callbacks and swaps gravity for a fixed -80 on Y. It also builds a horizontal goal velocity
 * along the facing direction at the current ground speed plus MinHurdleSpeed. At IntroFinishedTime
 * the OnIntroFinished callback adds upward speed. While still grounded, a wall hit before landing
 * crashes into DiveCrash, and falling too fast goes to Falling with a heavy landing. Touching the
 * ground in the air loop plays the post-hurdle animation and turns on buttons; when that animation
 * finishes the character goes to Walk and keeps its run level.
 */
using System.Collections.Generic;
using Base3DWrappers;
using MadMan3DPhysics;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;

namespace GameObjectCollections.CharacterController.Fr33
{
  public class HurdleState : Fr33BaseState
  {
    public static Fr33BaseState Instance;
    private AnimationTimeDelegateF PostHurdleFinishedDel;
    private bool InAirLoop;
    private bool ButtonsEnabled;
    /// <summary>
    /// Paired by index with PreHurdleTimes: OnIntroFinished goes with IntroFinishedTime, and
    /// OnPreHurdleFinished with float.MaxValue.
    /// </summary>
    private List<AnimationTimeDelegateF> PreHurdleDels;
    private List<float> PreHurdleTimes;

    private float GravityMagnitude;

    protected AnimationInfo PreHurdleAni;
    protected AnimationInfo HurdleLoopAni;
    protected AnimationInfo PostHurdleAni;
    protected float IntroFinishedTime;

    protected float MinHurdleSpeed;
    protected float HurdleYSpeed;

    private Vector3Class GoalVelocity = Vector3Class.Create();

    public HurdleState(GameInstance GameInstance, GameCharacter Character)
      : base(GameInstance, Character, "Hurdle")
    {
    }

    protected override void SetInstance(Fr33BaseState Value)
    {
      Instance = Value;
    }

    public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
      Character.CharacterNode.LoadForegroundAnimation(PreHurdleAni, 0f, 0f, PreHurdleDels, PreHurdleTimes);
      Character.CharacterNode.LoadBackgroundAnimation(HurdleLoopAni, 0f, false);
      Character.CharacterNode.PhysicsBody.GetGravityVector(tempV);
      // Only the Y component is kept, and OnStateExit rebuilds gravity as a purely vertical vector
      // from it.
      GravityMagnitude = tempV.Y;
      tempV.Y = -80f;
      Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);

      // Horizontal speed becomes the current XZ speed plus MinHurdleSpeed, along the facing
      // direction. For example, moving at 20 gives a goal of facing × 50.
      Character.CharacterNode.GetVelocity(GoalVelocity);
      GoalVelocity.Y = 0f;
      float HurdleSpeed = 0f;
      Vector3Class.Length(GoalVelocity, out HurdleSpeed);
      HurdleSpeed += MinHurdleSpeed;
      Character.CharacterNode.GetFacingDirection(GoalVelocity);
      GoalVelocity.SetAs_Multiply(GoalVelocity, ref HurdleSpeed);

      InAirLoop = false;
      ButtonsEnabled = false;
    }

    public override void OnStateExit()
    {
      base.OnStateExit();
      tempV.SetValue(0f, GravityMagnitude, 0f);
      Character.CharacterNode.PhysicsBody.SetGravityVector(tempV);
      //effect
      Fr33Character.MotionEffectDeactivate();
    }

    private void OnIntroFinished()
    {
      Character.CharacterNode.PhysicsBody.GetVelocity(tempV);
      // The hurdle's lift adds to whatever vertical speed the body already has. If it is falling
      // at -5, the goal becomes 195.
      float velY = HurdleYSpeed + tempV.Y;
      Character.SetGoalVelocityY(velY, 1f);
    }
    private void OnPreHurdleFinished()
    {
      InAirLoop = true;
    }

    private void OnHitGround()
    {
      Character.CharacterNode.LoadForegroundAnimation(PostHurdleAni, 0f, 0.1f, PostHurdleFinishedDel, float.MaxValue);
      ButtonsEnabled = true;
    }

    private void OnPostHurdleFinished()
    {
      stateTransition = WalkState.Instance;
      // Static flag read by the walk state, set here so the character keeps its running pace after
      // landing.
      WalkState.PreserveRunLevel = true;
      stateFinished = true;
    }

    protected override bool NoCapsulePhysics
    {
      get { return false; }
    }

    public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

      // The horizontal push stops once the air loop begins, so the character moves freely in the
      // air.
      if (!InAirLoop)
        Character.SetGoalVelocityXZ(GoalVelocity, 1);
      // A wall hit counts only before landing, while buttons are still off.
      if (!ButtonsEnabled && Fr33Character.IsAgainstWall)
      {
        stateTransition = DiveCrashState.Instance;
        stateFinished = true;
        return;
      }
      // Clearing InAirLoop means OnHitGround, and the post-hurdle animation it loads, run only
      // once per hurdle.
      if (InAirLoop && Fr33Character.IsOnGround(true))
      {
        OnHitGround();
        InAirLoop = false;
      }
      else if (InAirLoop)
      {
        Character.CharacterNode.GetVelocity(tempV);
        // Falling faster than 50 downward turns the hurdle into a fall with a heavy landing.
        if (tempV.Y < -50)
        {
          LandState.LandLevel = LandState.LandLevels.Heavy;
          stateTransition = FallingState.Instance;
          stateFinished = true;
        }
      }
    }

    protected override void SetInitialValues()
    {
      base.SetInitialValues();

      PreHurdleAni = new AnimationInfo(new EntityNameStruct("jump_hurdle_noheight", @"fr33_test\Used"), 0.8f, 1.36f, 1f);
      HurdleLoopAni = new AnimationInfo(new EntityNameStruct("jump_hurdle_noheight", @"fr33_test\Used"), 1.3f, 2f, 1f);
      PostHurdleAni = new AnimationInfo(new EntityNameStruct("jump_hurdle_noheight", @"fr33_test\Used"), 1.6f, 0.6f, 2f);

      MinHurdleSpeed = 30f;
      HurdleYSpeed = 200f;
      IntroFinishedTime = 0.9f;

      PostHurdleFinishedDel = new AnimationTimeDelegateF(OnPostHurdleFinished);
      PreHurdleDels = new List<AnimationTimeDelegateF>();
      PreHurdleTimes = new List<float>();
      PreHurdleDels.Add(new AnimationTimeDelegateF(OnIntroFinished));
      PreHurdleDels.Add(new AnimationTimeDelegateF(OnPreHurdleFinished));
      PreHurdleTimes.Add(IntroFinishedTime);
      // Sets up the two pre-hurdle callbacks with their trigger times in matching order.
      PreHurdleTimes.Add(float.MaxValue);
    }

    public override void ButtonDown(UserInputButtons Button)
    {
      // Input is ignored until OnHitGround runs, and then handled by the standard button mapping.
      if (!ButtonsEnabled)
        return;
      ButtonDownStd(Button);
    }

  }
}
