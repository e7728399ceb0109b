/*
 * Moves a game camera toward goal view settings and hands the result to the render controller's
 * camera. Callers set a goal with SetInstantInfo or SetInfo_Continuous, which can be guarded by a
 * Guid returned from Lock. Animate then moves the working CameraInfo toward TargetCameraInfo in
 * one of three modes: a physics sphere pushed by forces, a per-frame copy, or a smoothstep/slerp
 * interpolation over Timed_TotalTime. A sine sway and a shake offset are layered on after the mode
 * step. The view is then published directly, or in multithreaded games through a snapshot taken in
 * SwitchRenderState_Ani and applied in SwitchRenderState_Render. Most tuning fields are static, so
 * every instance shares them.
 */
using System;

using Base3DWrappers;
using GameObjects.Entity;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadShaders;
using MadMan3DPhysics;
using Microsoft.Xna.Framework;
using Utilities;


namespace GameObjects.Camera
{

    public class CameraContainer : GameObject
    {
        /// <summary>
        /// Timed has the same value as TimedMove, so either name selects the interpolated mode.
        /// </summary>
        public enum CameraInfoMotionTypes { PhysicsMove, InstantMove, TimedMove, Timed = TimedMove }

        /// <summary>
        /// Maximum change per second that UpdateTimedStats applies to FOV, far plane, near plane
        /// and aspect ratio; for example, FOVPerSecond 1 with a 0.5 s frame moves FOV by at most
        /// 0.5.
        /// </summary>
        public static float FOVPerSecond = 1.0f;
        public static float ZFarPerSecond = 100f;
        public static float ZNearPerSecond = 1f;
        public static float AspectRatioPerSecond = 0.1f;

        public static Random Random = new Random();

        /// <summary>
        /// Countdown in seconds during which the physics mode holds that rotation axis still while
        /// still reporting the angle left.
        /// </summary>
        public static float RotationStep_Horizantal_PreTimer = 0.0f;
        public static float RotationStep_Vertical_PreTimer = 0.0f;


        /// <summary>
        /// Angular speed per second used by the physics mode; when SetRotFromVel is true,
        /// SetInfo_Continuous recomputes both values so the turn lasts as long as the trip at
        /// MaxSpeed.
        /// </summary>
        public static float RotationStep_Horizantal = 3f;
        public static float RotationStep_Vertical = 3f;
        /// <summary>
        /// When AccTime is above float.Epsilon, the horizontal step ramps up, growing each frame by
        /// at most RotationStep_Horizantal * dt² / AccTime over RotationStep_Horizantal_Last.
        /// </summary>
        public static float RotationStep_Horizantal_AccTime = 0f;
        public static float RotationStep_Horizantal_Last = 0f;
        /// <summary>
        /// MaxSpeed caps the physics goal velocity, AccelerationTime divides the force that
        /// corrects the velocity error, and MaxSpeed * DecelerationTime is the distance at which
        /// braking starts.
        /// </summary>
        public static float MaxSpeed = float.MaxValue;
        public static float AccelerationTime = 1.0f;
        public static float DecelerationTime = 1.0f;
        public static bool SetRotFromVel = false;
        const float MaxDistance = 3.0f;
        const float MaxForce = 20.0f;
        MadMan3DPhysics.Body physicsBody;
        bool Active = false; // If false the camera is not animated.
        /// <summary>
        /// Elapsed seconds of the timed move; -1 means no move is running, so Animate_Timed holds
        /// the end pose.
        /// </summary>
        private float Timed_CurrentTime = -1;
        /// <summary>
        /// Length of the timed move; zero or below makes Animate_Timed use fraction 1 and jump to
        /// the end pose.
        /// </summary>
        public float Timed_TotalTime = -1;
        /// <summary>
        /// Sine sway added to position each frame when enabled: period in seconds, amplitude per
        /// axis, and a shared phase timer.
        /// </summary>
        public static float NaturalCameraMovement_Period = 0f;
        public static Vector3Class NaturalCameraMovement_Amplitude = Vector3Class.Create();
        /// <summary>
        /// Endpoints of the timed interpolation: SetInfo_Continuous sets them to the current and
        /// goal poses, and SetInstantInfo sets both to the current pose.
        /// </summary>
        private Vector3Class Timed_Position_0 = Vector3Class.Create();
        private Vector3Class Timed_Position_1 = Vector3Class.Create();
        private QuaternionClass Timed_Direction_0 = new QuaternionClass();
        private QuaternionClass Timed_Direction_1 = new QuaternionClass();
        public static float NaturalCameraMovement_Timer = 0.0f;
        public static bool NaturalCameraMovement_Enabled = false;
        GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.GameAnimatedBody TargetBody;
        private RenderCameraManager GlobalCameraInfo { get { return this.GameInstance.RenderController.Camera; } }

        /// <summary>
        /// CameraInfo is the working view that is animated and published; TargetCameraInfo is the
        /// goal it is moved toward.
        /// </summary>
        protected CameraInfo CameraInfo = new CameraInfo();

        protected CameraInfo TargetCameraInfo = new CameraInfo();

        /// <summary>
        /// Progress that callers can read: squared distance and angles still to go, which are zero
        /// on arrival.
        /// </summary>
        public float DistanceToTargetSqrd;
        public float AngleToTarget_Vertical;
        public float AngleToTarget_Horizantal;

        public void GetDirection(Vector3Class Result)
        {
            Result.SetValue(CameraInfo.DirectionVector);
        }

        /// <summary>
        /// Update makes Animate_Instant place the body once. LockID of Guid.Empty means unlocked,
        /// and setters given another ID do nothing.
        /// </summary>
        protected bool Update = true;
        protected Guid LockID = Guid.Empty;
        protected bool use_FinalTarget = false;
        Vector3Class PosOffset = Vector3Class.Create();
        Vector3Class TargetOffset = Vector3Class.Create();
        Vector3Class FinalTarget = Vector3Class.Create(0, 0, 0);


        CameraShakeClass CurrentCameraShake = new CameraShakeClass();
        /// <summary>
        /// Adds the frame time to the timer and turns elapsed/total into a fraction from 0 to 1.
        /// Position follows a smoothstep curve; direction is slerped by a smoothstepped factor.
        /// Example: total 2 s, elapsed 0.5 s gives fraction 0.25 and slerp factor 3·0.25² − 2·0.25³
        /// = 0.15625. The body is then frozen at the new position, so physics mode resumes from
        /// there.
        /// </summary>
        private void Animate_Timed(float SecondsElapsed)
        {
            this.UpdateTimedStats(SecondsElapsed);

            float FinalStepValue = 1.0f;
            // Once elapsed time reaches the total, the timer becomes -1, and later frames stay at
            // fraction 1.
            if ((Timed_TotalTime > 0f) && (Timed_CurrentTime >= 0f))
            {
                Timed_CurrentTime += SecondsElapsed;
                if (Timed_CurrentTime >= Timed_TotalTime)
                {
                    Timed_CurrentTime = -1;
                }
                else
                {
                    FinalStepValue = Timed_CurrentTime / Timed_TotalTime;
                }
            }

            //position
            tempV.SetAs_SmoothStep(Timed_Position_0, Timed_Position_1, FinalStepValue);
            CameraInfo.SetPosition(tempV);

            float B = Microsoft.Xna.Framework.MathHelper.SmoothStep(0, 1, FinalStepValue);

            tempQ.SetAs_SLerp(Timed_Direction_0, Timed_Direction_1, B);
            tempQ.GetRotationMatrix(tempM);
            Utilities.Rotation.GetDirectionVector(tempM, tempV);
            CameraInfo.SetDirectionVector(tempV);

            // Squared distances below 0.0001 count as zero, so callers see arrival despite float
            // error.
            float temp = 0;
            Vector3Class.DistanceSq(CameraInfo.Position, Timed_Position_1, out temp);
            if (temp < 0.0001f) temp = 0;
            DistanceToTargetSqrd = temp;


            ((RigidBody)PhysicsBody).Freeze();
            ((RigidBody)PhysicsBody).SetPosition(CameraInfo.Position);
        }

        /// <summary>
        /// Overloads without an ID pass Guid.Empty, so they only take effect while the camera is
        /// unlocked.
        /// </summary>
        public void SetInstantInfo(CameraInfo NewCameraInfo)
        {
            SetInstantInfo(NewCameraInfo, Guid.Empty);
        }

        private QuaternionClass tempQ = new QuaternionClass();
        MatrixClass tempM2 = MatrixClass.Create();

        /// <summary>
        /// Copies the view into both the working and goal views, then moves and freezes the body
        /// and zeroes progress. It also cancels any timed move and sets both timed endpoints to the
        /// current pose, so a timed step afterwards holds still.
        /// </summary>
        public void SetInstantInfo(CameraInfo NewCameraInfo, Guid ID)
        {
            if (
                (ID != LockID)
                ) return;
            CameraInfo.CloneFrom(NewCameraInfo);
            TargetCameraInfo.CloneFrom(NewCameraInfo);
            ((RigidBody)PhysicsBody).SetPosition(NewCameraInfo.Position);
            ((RigidBody)PhysicsBody).Freeze();
            DistanceToTargetSqrd = 0f;
            AngleToTarget_Horizantal = 0f;
            AngleToTarget_Vertical = 0f;

            Timed_TotalTime = -1;
            // Both rotations are built from the same direction, so slerping between them gives
            // back the current direction.
            Rotation.GetRotationMatrix(CameraInfo.DirectionVector, tempV, tempM, tempM2);
            Timed_Direction_0.SetAs_RotationMatrix(tempM2);
            Rotation.GetRotationMatrix(CameraInfo.DirectionVector, tempV, tempM, tempM2);
            Timed_Direction_1.SetAs_RotationMatrix(tempM2);
            Timed_Position_0.SetValue(CameraInfo.Position);
            Timed_Position_1.SetValue(CameraInfo.Position);
            Update = true;
        }

        public void SetInstantInfo(Vector3Class Destination, Vector3Class Target)
        {
            SetInstantInfo(Destination, Target, Guid.Empty);
        }

        /// <summary>
        /// Like the CameraInfo overload, but only position and look-at point change; FOV, planes
        /// and aspect ratio keep their values.
        /// </summary>
        public void SetInstantInfo(Vector3Class Destination, Vector3Class Target, Guid ID)
        {
            if (
                (ID != LockID)
                ) return;

            CameraInfo.SetPosition(Destination);
            CameraInfo.SetTarget(Target);
            TargetCameraInfo.SetPosition(Destination);
            TargetCameraInfo.SetTarget(Target);
            ((RigidBody)PhysicsBody).SetPosition(Destination);
            ((RigidBody)PhysicsBody).Freeze();
            DistanceToTargetSqrd = 0f;
            AngleToTarget_Horizantal = 0f;
            AngleToTarget_Vertical = 0f;

            Timed_TotalTime = -1;
            Rotation.GetRotationMatrix(CameraInfo.DirectionVector, tempV, tempM, tempM2);
            Timed_Direction_0.SetAs_RotationMatrix(tempM2);
            Rotation.GetRotationMatrix(CameraInfo.DirectionVector, tempV, tempM, tempM2);
            Timed_Direction_1.SetAs_RotationMatrix(tempM2);
            Timed_Position_0.SetValue(CameraInfo.Position);
            Timed_Position_1.SetValue(CameraInfo.Position);
            Update = true;
        }

        Vector3Class GoalVelocity = Vector3Class.Create();
        Vector3Class GoalVelocityDelta = Vector3Class.Create();

        Vector3Class tempV2 = Vector3Class.Create();

        public void SetInfo_Continuous(CameraInfo NewCameraInfo, Vector3Class GoalVelocity, bool HoldDirection)
        {
            SetInfo_Continuous(NewCameraInfo, Guid.Empty, GoalVelocity, HoldDirection);
        }

        /// <summary>
        /// Sets a goal and starts a new timed move from the current pose at timer 0. It stores
        /// GoalVelocity, which the physics mode adds to its approach velocity every frame.
        /// </summary>
        public void SetInfo_Continuous(CameraInfo NewCameraInfo, Guid ID, Vector3Class GoalVelocity, bool HoldDirection)
        {
            if (
                (ID != LockID)
                ) return;
            // View settings go only into the goal; UpdateTimedStats then eases the working values
            // toward them at their per-second rates.
            TargetCameraInfo.FOV = NewCameraInfo.FOV;
            TargetCameraInfo.ZFarPlane = NewCameraInfo.ZFarPlane;
            TargetCameraInfo.ZNearPlane = NewCameraInfo.ZNearPlane;
            TargetCameraInfo.AspectRatio = NewCameraInfo.AspectRatio;
            TargetCameraInfo.Position.SetValue(NewCameraInfo.Position);
            use_FinalTarget = false;
            // Without HoldDirection, the goal direction points from the camera's current position,
            // not from the destination, toward the new target; with it, the goal view's target
            // point is set instead.
            if (!HoldDirection)
            {
                tempV.SetAs_Subtract(NewCameraInfo.Target, CameraInfo.Position);
                TargetCameraInfo.SetDirectionVector(tempV);
            }
            else
            {
                TargetCameraInfo.SetTarget(NewCameraInfo.Target);
            }
            this.GoalVelocity.SetValue(GoalVelocity);

            // Progress is marked as not arrived until an animation step measures it again.
            DistanceToTargetSqrd = 1.7014117e+38f;
            AngleToTarget_Horizantal = Utilities.FloatMath.PI;
            AngleToTarget_Vertical = Utilities.FloatMath.PI;
            RotationStep_Horizantal_Last = 0f;
            float temp = 0, temp2;
            // Distance divided by MaxSpeed gives the travel time, and each rotation speed is the
            // angle over that time; for example, 10 units at MaxSpeed 5 takes 2 s, so a 1 rad turn
            // runs at 0.5 rad/s.
            if (SetRotFromVel)
            {
                Vector3Class.Distance(CameraInfo.Position, TargetCameraInfo.Position, out temp);
                temp2 = temp / MaxSpeed;
                RotationStep_Horizantal = Utilities.Rotation.FindMinimumDifference(TargetCameraInfo.RotationHorizantal, CameraInfo.RotationHorizantal) / temp2;
                RotationStep_Vertical = Utilities.Rotation.FindMinimumDifference(TargetCameraInfo.RotationVertical, CameraInfo.RotationVertical) / temp2;
            }
            // The timer starts at 0 but only advances in Animate_Timed while Timed_TotalTime is
            // above zero.
            Timed_CurrentTime = 0f;
            Rotation.GetRotationMatrix(CameraInfo.DirectionVector, tempV, tempM, tempM2);
            Timed_Direction_0.SetAs_RotationMatrix(tempM2);
            Rotation.GetRotationMatrix(TargetCameraInfo.DirectionVector, tempV, tempM, tempM2);
            Timed_Direction_1.SetAs_RotationMatrix(tempM2);
            Timed_Position_0.SetValue(CameraInfo.Position);
            Timed_Position_1.SetValue(TargetCameraInfo.Position);
            Update = true;
        }

        CameraInfo ContinuousInfo = new CameraInfo();

        /// <summary>
        /// Same as the CameraInfo overload, but sets only position and look-at target; view
        /// settings such as FOV keep their goal values.
        /// </summary>
        public void SetInfo_Continuous(Vector3Class Destination, Vector3Class Target, Vector3Class GoalVelocity, Guid ID, bool HoldDirection)
        {
            // ContinuousInfo is a reused field, so each call overwrites the previous call's
            // values.
            ContinuousInfo.CloneFrom(TargetCameraInfo);
            ContinuousInfo.SetPosition(Destination);
            ContinuousInfo.SetTarget(Target);
            SetInfo_Continuous(ContinuousInfo, ID, GoalVelocity, HoldDirection);
        }

        public bool IsActive
        {
            get
            {
                return Active;
            }
        }

        public void GetCameraInfo(CameraInfo Result)
        {
            Result.CloneFrom(CameraInfo);
        }

        /// <summary>
        /// Builds a dynamic sphere body sized by MinDist with mass 1. The body doesn't rotate or
        /// sleep and neither pushes nor is pushed by other bodies, but it reports collisions. The
        /// camera starts from a copy of the global camera's view.
        /// </summary>
        public CameraContainer(GameInstance GameInstance, float MinDist) : base(GameInstance)
        {

            this.GameInstance = GameInstance;
            physicsBody = new MadMan3DPhysics.Body(GameInstance.PhysicsWorld, this, new MadMan3DPhysics.Primitives.Sphere_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), MinDist), 1f);

            PhysicsBody.EmptyOverride = true;
            PhysicsBody.ReportCollisions = true;
            PhysicsBody.AffectedByOtherBodies = false;
            PhysicsBody.AffectOtherBodies = false;
            PhysicsBody.SetBodyType(BodyTypes.Dynamic);
            ((RigidBody)PhysicsBody).DisableRotation = true;
            ((RigidBody)PhysicsBody).canSleep = false;
            CameraInfo = GlobalCameraInfo.CloneCameraInfo();
            ((RigidBody)PhysicsBody).SetPosition(CameraInfo.Position);
            TargetCameraInfo.SetPosition(CameraInfo.Position);
            TargetCameraInfo.SetTarget(CameraInfo.Target);
            // The enum field already defaults to PhysicsMove, so this setter returns early and
            // leaves the body as configured above.
            MotionType = CameraInfoMotionTypes.PhysicsMove;
        }

        private CameraInfo CameraInfo_Swap = new CameraInfo();
        /// <summary>
        /// Copies the view on the animation side so the render side applies one fixed snapshot in
        /// SwitchRenderState_Render.
        /// </summary>
        public override void SwitchRenderState_Ani()
        {
            base.SwitchRenderState_Ani();
            CameraInfo_Swap.CloneFrom(CameraInfo);
        }

        public override void SwitchRenderState_Render()
        {
            base.SwitchRenderState_Render();
            GlobalCameraInfo.SetCamera(CameraInfo_Swap);
        }

        /// <summary>
        /// Sets FOV on both views, so the change is immediate rather than eased.
        /// </summary>
        public void UpdateFOV(float FOV)
        {
            TargetCameraInfo.FOV = FOV;
            CameraInfo.FOV = FOV;
        }

        /// <summary>
        /// Steps currentVal toward targetVal by at most Step and lands exactly on the target when
        /// it is within reach; for example, target 60, current 50 and step 4 give 54, while target
        /// 52 gives 52.
        /// </summary>
        private float DiffOMatic(float targetVal, float currentVal, float Step)
        {
            float D = (targetVal - currentVal);

            if (System.Math.Abs(D) <= Step) return targetVal;

            return currentVal + Step * System.Math.Sign(D);

        }

        private void UpdateTimedStats(float SecondsElapsed)
        {
            CameraInfo.FOV = DiffOMatic(TargetCameraInfo.FOV, CameraInfo.FOV, SecondsElapsed * FOVPerSecond);

            CameraInfo.ZFarPlane = DiffOMatic(TargetCameraInfo.ZFarPlane, CameraInfo.ZFarPlane, SecondsElapsed * ZFarPerSecond);

            CameraInfo.ZNearPlane = DiffOMatic(TargetCameraInfo.ZNearPlane, CameraInfo.ZNearPlane, SecondsElapsed * ZNearPerSecond);

            CameraInfo.AspectRatio = DiffOMatic(TargetCameraInfo.AspectRatio, CameraInfo.AspectRatio, SecondsElapsed * AspectRatioPerSecond);


        }

        /// <summary>
        /// Reads the body position and builds a desired velocity toward the goal: full MaxSpeed
        /// when far off, scaled down linearly inside the braking distance. It adds GoalVelocity,
        /// clamps the total to MaxSpeed and pushes the body by the gap between desired and current
        /// velocity. It then turns the horizontal and vertical angles toward the goal in bounded
        /// steps.
        /// </summary>
        private void Animate_Physics(float SecondsElapsed)
        {
            UpdateTimedStats(SecondsElapsed);

            ((RigidBody)PhysicsBody).GetPosition(tempV);
            CameraInfo.SetPosition(tempV);

            float VScaleVal = 1.0f / AccelerationTime;

            GoalVelocityDelta.SetAs_Subtract(TargetCameraInfo.Position, CameraInfo.Position);
            float Vvel = 0;
            float temp2 = 0;
            Vector3Class.LengthSq(GoalVelocityDelta, out temp2);
            GoalVelocityDelta.Normalize();
            ((RigidBody)physicsBody).GetVelocity(tempV);

            float dotSpeed = 0;

            Vector3Class.Dot(tempV, GoalVelocityDelta, out dotSpeed);


            // When within 0.01 units (0.0001 squared), or when the current speed toward the goal
            // would pass it this frame, the approach part is zeroed and only GoalVelocity remains.
            if (temp2 < 0.0001f || dotSpeed * SecondsElapsed > Utilities.FloatMath.Sqrt(temp2))
            {
                GoalVelocityDelta.SetValue(0, 0, 0);
                DistanceToTargetSqrd = 0;
                ((RigidBody)PhysicsBody).Freeze();
            }
            else
            {
                DistanceToTargetSqrd = temp2;
                // Braking example: MaxSpeed 10 and DecelerationTime 1 give a braking distance of
                // 10; at distance 4 the desired speed is 4, and VScaleVal becomes 1/dt so the
                // force aims to reach it within one frame.
                float TestSpeed = MaxSpeed * DecelerationTime;
                if (DistanceToTargetSqrd < TestSpeed * TestSpeed)
                {
                    Vvel = MaxSpeed * (Utilities.FloatMath.Sqrt(DistanceToTargetSqrd) / TestSpeed);
                    VScaleVal = 1f / SecondsElapsed;
                }
                else
                {
                    Vvel = MaxSpeed;
                }
                GoalVelocityDelta.SetAs_Multiply(GoalVelocityDelta, ref Vvel);
            }
            // Clamp example with MaxSpeed 10: (8,0,0) plus (0,8,0) has length about 11.3, so it is
            // rescaled to length 10.
            GoalVelocityDelta.SetAs_Add(GoalVelocityDelta, GoalVelocity);
            Vector3Class.LengthSq(GoalVelocityDelta, out Vvel);
            if (Vvel > MaxSpeed * MaxSpeed)
            {
                GoalVelocityDelta.Normalize();
                GoalVelocityDelta.SetAs_Multiply(GoalVelocityDelta, ref MaxSpeed);
            }
            ((RigidBody)physicsBody).GetVelocity(tempV);

            GoalVelocityDelta.SetAs_Subtract(GoalVelocityDelta, tempV);


            ((RigidBody)PhysicsBody).UnFreeze();
            // Force is mass × velocity error / AccelerationTime, or × 1/dt while braking, which
            // aims to close the error over that time.
            Vvel = VScaleVal * ((RigidBody)PhysicsBody).Mass;
            tempV.SetAs_Multiply(GoalVelocityDelta, ref Vvel);

            ((RigidBody)PhysicsBody).AddForce(tempV);



            float RotStep = RotationStep_Horizantal * SecondsElapsed;
            Vvel = Rotation.FindMinimumDifference(TargetCameraInfo.RotationHorizantal, CameraInfo.RotationHorizantal);

            if (RotationStep_Horizantal_PreTimer > 0f)
            {
                RotationStep_Horizantal_PreTimer -= SecondsElapsed;
                AngleToTarget_Horizantal = Vvel;
                RotationStep_Horizantal_Last = 0;
            }
            else if (Vvel > 0.01f)
            {


                // Ramp example: step rate 3, dt 0.1, AccTime 1 and last step 0 cap this step at
                // 0.03 instead of 0.3; the next frame allows 0.06.
                if (RotationStep_Horizantal_AccTime > float.Epsilon)
                {
                    RotStep = Math.Min(RotStep, RotationStep_Horizantal_Last + RotationStep_Horizantal * SecondsElapsed * SecondsElapsed / RotationStep_Horizantal_AccTime);
                }
                RotationStep_Horizantal_Last = RotStep;
                AngleToTarget_Horizantal = Vvel;



                // A normalised difference above PI means the shorter way is negative, so the step
                // is negated and the angle left becomes 2PI minus it; for example, 5.8 rad turns
                // backwards with about 0.48 rad to go.
                float tempAng = Utilities.Rotation.NormalizeAngle(TargetCameraInfo.RotationHorizantal - CameraInfo.RotationHorizantal);
                if (tempAng > Utilities.FloatMath.PI)
                {
                    RotStep = -RotStep;
                    tempAng = Utilities.FloatMath.PI * 2f - tempAng;
                }

                // A step larger than the angle left snaps the angle exactly to the goal instead of
                // overshooting.
                if (Math.Abs(RotStep) > tempAng)
                {
                    CameraInfo.RotationHorizantal = TargetCameraInfo.RotationHorizantal;
                }
                else
                {
                    CameraInfo.RotationHorizantal += RotStep;
                }
            }
            else
            {
                AngleToTarget_Horizantal = 0f;
                RotationStep_Horizantal_Last = 0;
            }


            // Vertical rotation follows the same rules as horizontal, but without the acceleration
            // ramp.
            RotStep = RotationStep_Vertical * SecondsElapsed;
            Vvel = Rotation.FindMinimumDifference(TargetCameraInfo.RotationVertical, CameraInfo.RotationVertical);

            if (RotationStep_Vertical_PreTimer > 0f)
            {
                RotationStep_Vertical_PreTimer -= SecondsElapsed;
                AngleToTarget_Vertical = Vvel;
            }
            else if (Vvel > 0.01f)
            {
                AngleToTarget_Vertical = Vvel;
                float tempAng2 = Utilities.Rotation.NormalizeAngle(TargetCameraInfo.RotationVertical - CameraInfo.RotationVertical);
                if (tempAng2 > Utilities.FloatMath.PI)
                {
                    RotStep = -RotStep;
                    tempAng2 = Utilities.FloatMath.PI * 2f - tempAng2;
                }
                if (Math.Abs(RotStep) > tempAng2)
                {
                    CameraInfo.RotationVertical = TargetCameraInfo.RotationVertical;
                }
                else
                {
                    CameraInfo.RotationVertical += RotStep;
                }

            }
            else
            {
                AngleToTarget_Vertical = 0f;
            }

        }


        /// <summary>
        /// Animate returns at once while inactive, so the view stays frozen until Activate.
        /// </summary>
        public void Deactivate()
        {
            Active = false;
            ((RigidBody)PhysicsBody).Freeze();
            PhysicsBody.Enabled = false;
        }

        /// <summary>
        /// Publishes the current view at once; the body is re-enabled only in physics mode, because
        /// the other modes keep it frozen and disabled.
        /// </summary>
        public void Activate()
        {
            GlobalCameraInfo.SetCamera(CameraInfo);
            Active = true;
            if (CameraInfoMotionType == CameraInfoMotionTypes.PhysicsMove)
            {
                ((RigidBody)PhysicsBody).Frozen = false;
                PhysicsBody.Enabled = true;
            }
        }
        CameraInfoMotionTypes CameraInfoMotionType;

        public CameraInfoMotionTypes MotionType
        {
            get
            {
                return CameraInfoMotionType;
            }
            // Physics mode enables the body; instant and timed modes freeze and disable it, so
            // physics doesn't fight the mode driving the camera. Setting the current value does
            // nothing.
            set
            {
                if (CameraInfoMotionType == value) return;
            
                CameraInfoMotionType = value;
                switch (CameraInfoMotionType)
                {
                    case CameraInfoMotionTypes.PhysicsMove:
                        
                        ((RigidBody)PhysicsBody).Frozen = false;
                        PhysicsBody.Enabled = true;
                        break;
                    case CameraInfoMotionTypes.InstantMove:
                    case CameraInfoMotionTypes.TimedMove:
                        ((RigidBody)PhysicsBody).Freeze();
                        PhysicsBody.Enabled = false;
                        break;
                    default:
                        throw new Exception("Bad CameraInfo Motion : " + CameraInfoMotionType);
                }
            }
        }
        /// <summary>
        /// Order matters: the mode step rewrites the base pose first, then sway and shake are added
        /// on top, and the view is published last.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            if (!Active) return;

            switch (CameraInfoMotionType)
            {
                case CameraContainer.CameraInfoMotionTypes.PhysicsMove:
                    Animate_Physics(SecondsElapsed);
                    break;
                case CameraContainer.CameraInfoMotionTypes.InstantMove:
                    Animate_Instant(SecondsElapsed);
                    break;
                case CameraContainer.CameraInfoMotionTypes.TimedMove:
                    Animate_Timed(SecondsElapsed);
                    break;
                default:
                    throw new Exception("Bad CameraInfo Motion : " + CameraInfoMotionType);
            }
            AnimateNaturalMovememnt(SecondsElapsed);
            AnimateShake(SecondsElapsed);

            // Multithreaded games publish through the SwitchRenderState pair instead.
            if (!GameInstance.IsMultiThreaded)
                GlobalCameraInfo.SetCamera(CameraInfo);
        }

        public void UpdateAspectRatio(float Ratio)
        {
            CameraInfo.AspectRatio = Ratio;
            TargetCameraInfo.AspectRatio = Ratio;
        }

        /// <summary>
        /// Only one holder at a time: a second Lock throws until UnLock is called with the matching
        /// ID.
        /// </summary>
        public Guid Lock()
        {
            if (LockID != Guid.Empty) throw new Exception("Double Lock On Camera");

            LockID = Guid.NewGuid();
            return LockID;
        }

        /// <summary>
        /// A wrong ID is ignored silently, so the lock stays held.
        /// </summary>
        public void UnLock(Guid ID)
        {
            if (ID != LockID) return;

            LockID = Guid.Empty;
        }
        MatrixClass nonScaledTransform = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Returns the same matrix object each time, refilled from the body on every read.
        /// </summary>
        public override MatrixClass NonScaledTransform
        {
            get { ((RigidBody)PhysicsBody).GetNonScaledTransform(nonScaledTransform); return nonScaledTransform; }
        }

        public override void SetNonScaledTransform(MatrixClass Value)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        /// <summary>
        /// The camera never counts as visible and adds no meshes to draw.
        /// </summary>
        public override bool IsVisibleByCamera()
        {
            return false;
        }

        public override bool IsVisibleByCamera(CameraInfo Camera)
        {
            return false;
        }

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.Camera; }
        }

        public override void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {
        }

        public override void Draw(DrawOrder Level)
        {
            throw new Exception("The method or operation is not implemented.");
        }

        public override void HitPhysicsBoundary()
        {

        }
        public MadMan3DPhysics.Body PhysicsBody
        {
            get
            {
                return physicsBody;
            }
        }

        /// <summary>
        /// Only the working view changes here, so in physics and timed modes UpdateTimedStats eases
        /// the planes back toward the goal values.
        /// </summary>
        public void UpdateZPlanes(float ZNearPlane, float ZFarPlane)
        {
            CameraInfo.ZNearPlane = ZNearPlane;
            CameraInfo.ZFarPlane = ZFarPlane;
        }

        /// <summary>
        /// The timer wraps into the period by subtraction, and each axis moves by amplitude ×
        /// sin(2π·timer/period) in phase; for example, period 4 and timer 1 give full amplitude.
        /// Each mode step rewrites position before this runs, so the offset doesn't build up over
        /// frames.
        /// </summary>
        private void AnimateNaturalMovememnt(float SecondsElapsed)
        {
            if (!NaturalCameraMovement_Enabled) return;

            NaturalCameraMovement_Timer += SecondsElapsed;
            while (NaturalCameraMovement_Timer > NaturalCameraMovement_Period)
            {
                NaturalCameraMovement_Timer -= NaturalCameraMovement_Period;
            }

            tempV.X = NaturalCameraMovement_Amplitude.X * Utilities.FloatMath.Sin(Utilities.FloatMath.PI * 2f * NaturalCameraMovement_Timer / NaturalCameraMovement_Period);
            tempV.Y = NaturalCameraMovement_Amplitude.Y * Utilities.FloatMath.Sin(Utilities.FloatMath.PI * 2f * NaturalCameraMovement_Timer / NaturalCameraMovement_Period);
            tempV.Z = NaturalCameraMovement_Amplitude.Z * Utilities.FloatMath.Sin(Utilities.FloatMath.PI * 2f * NaturalCameraMovement_Timer / NaturalCameraMovement_Period);
            tempV.SetAs_Add(tempV, CameraInfo.Position);

            CameraInfo.SetPosition(tempV);
        }

        /// <summary>
        /// Runs while Duration is zero or more, counting it down. It moves the look-at target
        /// rather than the position: vertical offset goes on Y and horizontal offset along the
        /// goal's tangent vector. Both are scaled by the camera-to-target distance, so the shake
        /// angle stays the same at any distance.
        /// </summary>
        private void AnimateShake(float SecondsElapsed)
        {
            if (CurrentCameraShake.Duration < 0) return;

            CurrentCameraShake.Duration -= SecondsElapsed;
            float verticalOffset = 0;
            if (CurrentCameraShake.Amplitude_Vertical > 0)
            {
                verticalOffset = CurrentCameraShake.Amplitude_Vertical * Utilities.FloatMath.Sin(CurrentCameraShake.Cycle_Vertical * CurrentCameraShake.Duration);
            }
            tempV.SetValue(0, 0, 0);

            if (CurrentCameraShake.Amplitude_Horizantal > 0)
            {
                temp = CurrentCameraShake.Amplitude_Horizantal * Utilities.FloatMath.Sin(CurrentCameraShake.Cycle_Horizantal * CurrentCameraShake.Duration);
                tempV.SetAs_Multiply(TargetCameraInfo.TangentVector, ref temp);
            }
            tempV.Y += verticalOffset;
            float t2 = 0;

            Vector3Class.Distance(CameraInfo.Position, CameraInfo.Target, out t2);
            tempV.SetAs_Multiply(tempV, ref t2);
            tempV.SetAs_Add(tempV, CameraInfo.Target);
            CameraInfo.SetTarget(tempV);
        }

        /// <summary>
        /// A new shake replaces the current one unless the current one is still running with a
        /// strictly higher priority.
        /// </summary>
        public void SetShake(CameraShakeClass CameraShakeClass)
        {
            if (CurrentCameraShake.Duration > 0 && CurrentCameraShake.Priority > CameraShakeClass.Priority) return;

            CurrentCameraShake.Copy(CameraShakeClass);
        }

        /// <summary>
        /// Re-applies the stored position and target every frame; the body is placed only once
        /// after each SetInstantInfo, until Update is set again.
        /// </summary>
        private void Animate_Instant(float SecondsElapsed)
        {
            // Copying the goal every frame wipes out the sway and shake offsets added after the
            // previous step.
            CameraInfo.SetPosition(TargetCameraInfo.Position);
            CameraInfo.SetTarget(TargetCameraInfo.Target);

            if (!Update) return;
            Update = false;

            ((RigidBody)PhysicsBody).SetPosition(TargetCameraInfo.Position);
        }
    }
}
