/*
 * Drives a physics item back and forth between the position captured by StoreTransformForReset and
 * that point offset by MoveDirection times MoveMagnitude, optionally spinning it as well. Reset
 * derives the end point, per-leg average speeds and clamped easing windows. Animate then runs a
 * four-mode cycle: out, hold, back, hold. While travelling, MovingRoutine eases the speed in and
 * out, and SetGoalVelocity turns that speed into a force on the rigid body. An external trigger,
 * delivered through SetTrigger, can gate or reverse the cycle depending on TriggerStyle; the
 * binary constructor and Write must keep the same field order.
 */
using System;
using System.Linq;
using Base3DWrappers;
using GameObjects;
using Utilities;

namespace GameObjectCollections.InteractiveObjects
{
    public class Moving : ComplexItem
    {
        /// <summary>
        /// Ease-in and ease-out durations in seconds for each leg; Reset clamps each to half of its
        /// leg's time.
        /// </summary>
        public float MoveToPreBuffer;
        public float MoveToPostBuffer;
        public float MoveBackPreBuffer;
        public float MoveBackPostBuffer;
        /// <summary>
        /// Decides how TriggerActive gates or reverses the cycle in Animate.
        /// </summary>
        public TriggerStyles TriggerStyle;

        /// <summary>
        /// Seconds spent in the current mode. It returns to 0 on each mode change, or is mirrored
        /// when a leg reverses midway.
        /// </summary>
        private float MoveTimer;

        public Vector3Class MoveDirection = Vector3Class.Create(1, 0, 0);
        /// <summary>
        /// Travel distance along MoveDirection. Any value at or below zero turns movement off, and
        /// Reset forces it to −1 when the body cannot be driven.
        /// </summary>
        public float MoveMagnitude = -1;
        /// <summary>
        /// Durations in seconds of the outward leg, the hold at the end, the return leg and the
        /// hold at the start.
        /// </summary>
        public float MoveToTime = 3;
        public float MoveHoldToTime = 3;
        public float MoveBackTime = 3;
        public float MoveHoldBackTime = 3;

        public Vector3Class RotationDirection = Vector3Class.Create();
        /// <summary>
        /// When positive, the spin speed applied along RotationDirection every frame, independent
        /// of movement.
        /// </summary>
        public float RotationPower = -1;

        /// <summary>
        /// Index matched in SetTrigger. A negative value means no trigger, and Reset then treats
        /// the trigger as always active.
        /// </summary>
        public int TriggerIndex = -1;
        private float MoveToVelocity;
        private float MoveBackVelocity;

        private Vector3Class InitialPosition = Vector3Class.Create();
        private Vector3Class FinalPosition = Vector3Class.Create();
        private Vector3Class tempV = Vector3Class.Create();
        private Vector3Class tempV2 = Vector3Class.Create();
        private Vector3Class UnitDirection = Vector3Class.Create();

        private bool TriggerActive;
        private bool MoveStarted;

        /// <summary>
        /// Cycle order is To, HoldTo, From, HoldFrom, then To again.
        /// </summary>
        private enum MoveModes { To, HoldTo, From, HoldFrom };
        private MoveModes MoveMode;

        public enum TriggerStyles { StartMoveOnTrigger, MoveOnlyOnTrigger, TriggerOffReturn, TriggerOffReturnOnly };

        public Moving(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index) 
            : base(GameInstance, ComplexCollection, Index) { }
        /// <summary>
        /// Fields follow the base data in exactly the order Write emits them; Reset then derives
        /// the run-time values from them.
        /// </summary>
        public Moving(GameInstance GameInstance, ComplexCollection ComplexCollection, int Index, System.IO.BinaryReader breader) 
            : base(GameInstance, ComplexCollection, Index, breader)
        { 
            // Read
            SerialUtilities.ReadVector3(breader, MoveDirection);
            MoveMagnitude = breader.ReadSingle();
            MoveToTime = breader.ReadSingle();
            MoveHoldToTime = breader.ReadSingle();
            MoveBackTime = breader.ReadSingle();
            MoveHoldBackTime = breader.ReadSingle();
            MoveToPreBuffer = breader.ReadSingle();
            MoveToPostBuffer = breader.ReadSingle();
            MoveBackPreBuffer = breader.ReadSingle();
            MoveBackPostBuffer = breader.ReadSingle();

            TriggerIndex = breader.ReadInt32();
            TriggerStyle = (TriggerStyles)breader.ReadByte();

            SerialUtilities.ReadVector3(breader, RotationDirection);
            RotationPower = breader.ReadSingle();

            Reset();
        }
        /// <summary>
        /// Fields are read back by position, so any change to this order must be mirrored in the
        /// reading constructor; TriggerStyle is stored as a single byte.
        /// </summary>
        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);

            SerialUtilities.Write(bwriter, MoveDirection);
            bwriter.Write(MoveMagnitude);
            bwriter.Write(MoveToTime);
            bwriter.Write(MoveHoldToTime);
            bwriter.Write(MoveBackTime);
            bwriter.Write(MoveHoldBackTime);
            bwriter.Write(MoveToPreBuffer);
            bwriter.Write(MoveToPostBuffer);
            bwriter.Write(MoveBackPreBuffer);
            bwriter.Write(MoveBackPostBuffer);

            bwriter.Write(TriggerIndex);
            bwriter.Write((byte)TriggerStyle);

            SerialUtilities.Write(bwriter, RotationDirection);
            bwriter.Write(RotationPower);
        }

        public override ComplexItem.ComplexTypes ComplexType
        {
            get { return ComplexTypes.Moving; }
        }



        /// <summary>
        /// The captured position is the start of the travel and the point that Reset and Deactivate
        /// return to.
        /// </summary>
        public override void StoreTransformForReset()
        {
            InitialPosition.SetValue(GameObject.Position);
        }

        public override void Deactivate()
        {
            base.Deactivate();
            GameObject.SetPosition(InitialPosition);
            ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();
        }

        public override void Reset()
        {
            ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();

            // With no trigger assigned, TriggerActive never holds movement back.
            TriggerActive = TriggerIndex<0;
            MoveStarted = false;

            if (MoveMagnitude > 0)
            {
                GameObject.SetPosition(InitialPosition);

                tempV.SetAs_Multiply(MoveDirection, ref MoveMagnitude);
                FinalPosition.SetAs_Add(InitialPosition, tempV);

                MoveMode = MoveModes.To;

                // A body without positive mass, or a zero direction, cannot be driven. Movement is
                // then switched off by setting MoveMagnitude to −1, which later Reset calls see
                // and Write stores.
                if (((MadMan3DPhysics.RigidBody)PhysicsBody).Mass <= 0 || MoveDirection.IsEmpty())
                {
                    MoveMagnitude = -1;
                    Console.WriteLine("Move Error 8h");
                }
                else
                {
                    // The item moves only by the forces from SetGoalVelocity: other bodies cannot
                    // push it, and its gravity is zeroed.
                    PhysicsBody.AffectedByOtherBodies = false;
                    tempV.SetValue(0, 0, 0);
                    ((MadMan3DPhysics.RigidBody)PhysicsBody).SetGravityVector(tempV);
                    MoveTimer = 0;

                    // Average speed for each leg, e.g. a travel of 6 over 3 seconds gives 2 units
                    // per second.
                    float travel; Vector3Class.Distance(InitialPosition, FinalPosition, out travel);
                    // For example, the same travel of 6 with MoveBackTime 1.5 returns at 4 units
                    // per second.
                    MoveToVelocity = travel / MoveToTime;
                    MoveBackVelocity = travel / MoveBackTime;

                    // A unit copy is taken after the end point is computed; later distance checks
                    // project onto this unit vector.
                    UnitDirection.SetValue(MoveDirection);
                    UnitDirection.Normalize();
                }

                // Clamping to half a leg keeps the ease-in and ease-out windows from overlapping;
                // e.g. MoveToTime 3 with a pre-buffer of 2 gives 1.5.
                MoveToPreBuffer = Math.Min(MoveToPreBuffer, MoveToTime / 2f);
                MoveToPostBuffer = Math.Min(MoveToPostBuffer, MoveToTime / 2f);
                MoveBackPreBuffer = Math.Min(MoveBackPreBuffer, MoveBackTime / 2f);
                MoveBackPostBuffer = Math.Min(MoveBackPostBuffer, MoveBackTime / 2f);
            }


        }

        public override void Animate(float SecondsElapsed)
        {
            // Spin runs before the movement check, so an item with no travel can still rotate. The
            // angular velocity is set directly each frame rather than built up.
            if (RotationPower > 0)
            {
                ((MadMan3DPhysics.RigidBody)PhysicsBody).UnFreeze();
                float torqueMagnitude = RotationPower;
                tempV.SetAs_Multiply(RotationDirection, ref torqueMagnitude);
                ((MadMan3DPhysics.RigidBody)PhysicsBody).SetAngularVelocity(tempV);
            }

            // Without positive travel, only the spin above applies.
            if (MoveMagnitude <= 0)
                return;

            // Decide if Moving
            if (TriggerStyle == TriggerStyles.MoveOnlyOnTrigger && !TriggerActive)
            {
                ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();
                // MoveOnlyOnTrigger pauses in place while the trigger is off and keeps MoveTimer,
                // so the leg resumes where it stopped. StartMoveOnTrigger waits only for the first
                // activation; after that MoveStarted latches and the trigger no longer stops it.
                return;
            }
            else if (TriggerStyle == TriggerStyles.StartMoveOnTrigger && !MoveStarted && !TriggerActive)
                return;
            else
                MoveStarted = true;

            // Apply Forces
            switch (MoveMode)
            {
                // While travelling out, the return styles reverse as soon as the trigger goes off.
                case MoveModes.To:
                    // Check for Return Triggers
                    if (TriggerStyle == Moving.TriggerStyles.TriggerOffReturn || TriggerStyle == TriggerStyles.TriggerOffReturnOnly)
                        if (!TriggerActive)
                        {
                            ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();
                            // Elapsed time is mirrored into the return leg so its time limit
                            // matches the distance already covered; e.g. with both legs 3 s,
                            // reversing 1 s in starts the return at 2 s, leaving 1 s before
                            // MovingRoutine stops it.
                            MoveTimer = MoveBackTime - MoveTimer;
                            MoveMode = MoveModes.From;
                            break;
                        }

                    MovingRoutine(SecondsElapsed, FinalPosition, 1, MoveModes.HoldTo, MoveToVelocity, MoveToTime, 
                        MoveToPreBuffer, MoveToPostBuffer);
                    break;

                case MoveModes.From:
                    // Check for Return Triggers
                    if (TriggerStyle == TriggerStyles.TriggerOffReturnOnly && TriggerActive)
                    {
                        ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();
                        // Only TriggerOffReturnOnly turns back out when the trigger comes on
                        // midway through the return; the timer is mirrored in the same way.
                        MoveTimer = MoveToTime - MoveTimer;
                        MoveMode = MoveModes.To;
                        break;
                    }


                    MovingRoutine(SecondsElapsed, InitialPosition, -1, MoveModes.HoldFrom, MoveBackVelocity, MoveBackTime,
                        MoveBackPreBuffer, MoveBackPostBuffer);
                    break;

                // At the start point the return styles stay put while the trigger is off. With
                // TriggerOffReturnOnly, an active trigger restarts the outward leg at once and
                // skips the hold; the other styles wait MoveHoldBackTime.
                case MoveModes.HoldFrom:
                    if (!((MadMan3DPhysics.RigidBody)PhysicsBody).Frozen)
                        ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();
                    if (TriggerStyle == TriggerStyles.TriggerOffReturn || TriggerStyle == TriggerStyles.TriggerOffReturnOnly)
                        if (!TriggerActive)
                            break;

                    if (TriggerStyle == TriggerStyles.TriggerOffReturnOnly && TriggerActive)
                    {
                        ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();
                        MoveTimer = 0;
                        MoveMode = MoveModes.To;
                        break;
                    }

                    MoveTimer += SecondsElapsed;
                    if (MoveTimer > MoveHoldBackTime)
                    {
                        MoveMode = MoveModes.To;
                        MoveTimer = 0;
                    }
                    break;

                // At the end point the return styles head back as soon as the trigger goes off,
                // and TriggerOffReturnOnly stays here for as long as the trigger stays on. The
                // others leave after MoveHoldToTime.
                case MoveModes.HoldTo:
                    if (!((MadMan3DPhysics.RigidBody)PhysicsBody).Frozen)
                        ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();

                    if (TriggerStyle == TriggerStyles.TriggerOffReturn || TriggerStyle == TriggerStyles.TriggerOffReturnOnly)
                        if (!TriggerActive)
                        {
                            MoveMode = MoveModes.From;
                            MoveTimer = 0;
                            break;
                        }

                    if (TriggerStyle == TriggerStyles.TriggerOffReturnOnly && TriggerActive)
                        break;

                    MoveTimer += SecondsElapsed;
                    if (MoveTimer > MoveHoldToTime)
                    {
                        MoveMode = MoveModes.From;
                        MoveTimer = 0;
                    }
                    break;
            }



        }

        /// <summary>
        /// Advances one leg toward GoalPosition. MoveSign is 1 on the outward leg and −1 on the
        /// return, so a non-positive signed projection of the remaining offset onto UnitDirection
        /// means the goal has been reached or passed.
        /// </summary>
        private void MovingRoutine(float SecondsElapsed, Vector3Class GoalPosition, int MoveSign, MoveModes NextMode, 
            float GoalVelocity, float GoalTime, float PreBuffer, float PostBuffer)
        {
            MoveTimer += SecondsElapsed;

            tempV.SetAs_Subtract(GoalPosition, GameObject.Position);
            float distanceToGoal; Vector3Class.Dot(tempV, UnitDirection, out distanceToGoal);
            if (distanceToGoal * MoveSign <= 0)
            {
                ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();
                MoveMode = NextMode;
                MoveTimer = 0;
            }
            else
            {
                float velocityToUse = GoalVelocity;

                // Ease-in: speed rises with the square of elapsed time over PreBuffer; e.g.
                // PreBuffer 1 at 0.5 s gives a quarter of GoalVelocity. distanceToGoal is reused
                // here as the easing factor.
                if (MoveTimer < PreBuffer)
                {
                    distanceToGoal = MoveTimer / PreBuffer;
                    velocityToUse = velocityToUse * distanceToGoal * distanceToGoal;
                }
                else if (MoveTimer > GoalTime)
                {
                    ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();
                    MoveMode = NextMode;
                    MoveTimer = 0;
                    return;
                }
                else if (MoveTimer > GoalTime - PostBuffer)
                {
                    // Ease-out mirrors the ease-in; e.g. GoalTime 3 and PostBuffer 1 at 2.5 s give
                    // a factor of 0.5 squared, a quarter of full speed.
                    float comp = GoalTime - PostBuffer;
                    distanceToGoal = 1 - (MoveTimer - comp) / PostBuffer;
                    velocityToUse *= distanceToGoal * distanceToGoal;
                }

                // tempV still holds the offset to the goal, so the push aims straight at the goal
                // point.
                tempV.Normalize();
                SetGoalVelocity(tempV, velocityToUse);
            }
        }

        /// <summary>
        /// Steers the body toward a target velocity with a force proportional to the difference.
        /// Multiplying by mass makes the resulting acceleration 30 times the velocity error
        /// whatever the mass; e.g. a gap of 2 gives 60.
        /// </summary>
        private void SetGoalVelocity(Vector3Class Direction, float Speed)
        {
            if (((MadMan3DPhysics.RigidBody)PhysicsBody).Frozen)
                ((MadMan3DPhysics.RigidBody)PhysicsBody).UnFreeze();

            tempV.SetAs_Multiply(Direction, ref Speed);
            ((MadMan3DPhysics.RigidBody)PhysicsBody).GetVelocity(tempV2);
            tempV.SetAs_Subtract(tempV, tempV2);
            float dt = 30 * ((MadMan3DPhysics.RigidBody)PhysicsBody).Mass;
            tempV.SetAs_Multiply(tempV, ref dt);

            ((MadMan3DPhysics.RigidBody)PhysicsBody).AddForce(tempV);
        }



        public override void OnVisibleCheckResultChanged(bool VisibleCheckResult)
        {
            // Freezes a moving item when it stops being visible; SetGoalVelocity unfreezes the
            // body when travel next resumes.
            if (!VisibleCheckResult && MoveMagnitude > 0)
            {
                ((MadMan3DPhysics.RigidBody)PhysicsBody).Freeze();
            }
        }

        public override void AxisAlignedBoundingBox(Vector3Class Min, Vector3Class Max)
        {
            GameObject.AxisAlignedBoundingBox(Min, Max);

            // The box grows by the full travel offset on both sides of every axis, so it covers
            // both ends of the path from any point along it; e.g. an offset of (−4, 0, 2) widens X
            // by 4 and Z by 2 each way.
            if (MoveMagnitude > 0)
            {
                tempV.SetAs_Multiply(MoveDirection, ref MoveMagnitude);

                Min.X -= Math.Abs(tempV.X);
                Min.Y -= Math.Abs(tempV.Y);
                Min.Z -= Math.Abs(tempV.Z);
                Max.X += Math.Abs(tempV.X);
                Max.Y += Math.Abs(tempV.Y);
                Max.Z += Math.Abs(tempV.Z);
            }
        }



        public override void SetTrigger(int TriggerIndex, bool IsActive)
        {
            // Calls for other trigger indexes are ignored.
            if (TriggerIndex == this.TriggerIndex)
                TriggerActive = IsActive;
        }
    }
}
