/*
 * Pulls the Fr33 character up onto a ledge marked by the static LedgeIV volume. OnStateEnter turns
 * the character to face into the wall and freezes its physics. It then snaps the character flat
 * against the wall plane and places it just above the top of LedgeIV's bounding box. The climb
 * animation then runs on its own, and its finish callback moves to Idle. OnStateExit unfreezes the
 * body.
 */
using Base3DWrappers;
using MadMan3DPhysics;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using GameObjectCollections.InteractiveObjects;

namespace GameObjectCollections.CharacterController.Fr33
{
  public class LedgeClimbState : Fr33BaseState
  {
    public static Fr33BaseState Instance;
    private AnimationTimeDelegateF LedgeClimbFinishedDel;
    protected AnimationInfo LedgeClimbAni;
    protected AnimationInfo IdleAni;
    private Vector3Class WallDirection = Vector3Class.Create();
    /// <summary>
    /// Static plane shared by all instances and rebuilt on every entry.
    /// </summary>
    private static PlaneClass WallPlane = new PlaneClass();
    private static float xz_offset = 0.1f;
    private static float y_offset = 2.0f;

    /// <summary>
    /// Must be set before this state is entered, since OnStateEnter reads the top of its physics
    /// body's bounding box.
    /// </summary>
    public static InteractiveVolume LedgeIV;

    public LedgeClimbState(GameInstance GameInstance, GameCharacter Character)
      : base(GameInstance, Character, "LedgeClimb")
    {
    }

    protected override void SetInstance(Fr33BaseState Value)
    {
      Instance = Value;
    }

    public override void OnStateEnter(Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
      // The float.MaxValue time is paired with the finish callback, which is the only thing that
      // ends this state.
      Character.CharacterNode.LoadForegroundAnimation(LedgeClimbAni, 0f, 0.1f, LedgeClimbFinishedDel, float.MaxValue);
      Character.CharacterNode.LoadBackgroundAnimation(IdleAni, 0f, false);

      //face character against the wall
      WallDirection.SetValue(Fr33Character.WallNormal);
      WallDirection.Negate();
      Character.CharacterNode.SetFacingDirection_AniThread(WallDirection);
      // Freezing and EmptyOverride keep physics from moving the character while it is snapped into
      // place; OnStateExit turns both back.
      Character.CharacterNode.PhysicsBody.Freeze();
      Character.CharacterNode.PhysicsBody.EmptyOverride = true;

      //Snap player so he is touching the side of the wall.
      xz_offset = 0f;
      // These statics are reset on every entry. A zero XZ offset leaves the character touching the
      // wall, and the Y offset lifts it 1.8 above the ledge top.
      y_offset = 1.8f;
      float dist_to_backup = xz_offset;
      // The plane passes through the wall contact point with its normal pointing into the wall.
      WallPlane.SetFromPointNormal(Fr33Character.WallPoint, WallDirection);
      Fr33Character.CharacterNode.GetPosition(tempV);
      // The distance is measured at the height of the wall point.
      tempV.Y = Fr33Character.WallPoint.Y;
      // The character's position is then moved along WallDirection by xz_offset minus this
      // distance.
      dist_to_backup -= WallPlane.PointDistance(tempV);
      tempV.SetAs_Multiply(WallDirection, ref dist_to_backup);
      // tempV has been overwritten with the offset, so the base here is the node's current
      // position.
      tempV.SetAs_Add(Fr33Character.CharacterNode.Position, tempV);
      //force Y to be equal to the IV top
      tempV.Y = LedgeIV.Volume.PhysicsBody.AABB_max.Y + y_offset;
      Character.CharacterNode.SetPosition(tempV);

    }

    public override void OnStateExit()
    {
      base.OnStateExit();
      Character.CharacterNode.PhysicsBody.UnFreeze();
      Character.CharacterNode.PhysicsBody.EmptyOverride = false;
    }

    private void OnLedgeClimbFinished()
    {
      stateTransition = IdleState.Instance;
      stateFinished = true;
    }

    /// <summary>
    /// Nothing to do per frame; the animation callback decides when this state ends.
    /// </summary>
    public override void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
    {
      base.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
    }

    protected override void SetInitialValues()
    {
      base.SetInitialValues();

      LedgeClimbAni = new AnimationInfo(new EntityNameStruct("jump_hang2_noheight", @"fr33_test\Used"), 0.6f, 0f, 1f);
      IdleAni = new AnimationInfo(new EntityNameStruct("idle_0", @"fr33_test\Used"), 0f, 0f, 1f);
      LedgeClimbFinishedDel = new AnimationTimeDelegateF(OnLedgeClimbFinished);
    }

  }
}
