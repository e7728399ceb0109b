/*
 * Extends a visible physics entity with named collision primitives and their offsets, named damage
 * spheres, an optional visible-area body and a billboard flag. The binary constructor and Write
 * read and write these in the same fixed order after the base data. Removal methods rebuild the
 * parallel arrays through lists so names and offsets stay aligned with their bodies. Visibility
 * tests use the visible-area body's bounding box when one exists. A render-world matrix and a hide
 * flag pass from the animation side to the render side in two steps: SwitchRenderState_Ani copies
 * into a swap slot, and SwitchRenderState_Render copies from it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base3DWrappers;
using DrawLevel = MadMan3D.Definitions.MadShaders.DrawOrder;
using GameObjects.Connections;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadShaders;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using Utilities;
namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body
{
    public abstract class GameBody : GameVisiblePhysicsEntity
    {
        /// <summary>
        /// Parallel arrays: DamageSpheres[a] is named by DamageSphereNames[a], and
        /// CollisionPrimitives[a] pairs with CollisionPrimitiveNames[a] and CollisionOffsets[a].
        /// All start empty, so loops over them run zero times before loading.
        /// </summary>
        protected MadMan3DPhysics.Body[] DamageSpheres = new MadMan3DPhysics.Body[0];
        protected Primitive[] CollisionPrimitives = new Primitive[0];
        protected Vector3Class[] CollisionOffsets = new Vector3Class[0];
        protected String[] CollisionPrimitiveNames = new String[0];
        protected String[] DamageSphereNames = new String[0];
        protected MadMan3DPhysics.Body VisibleArea;
        public Boolean Billboarded;
        /// <summary>
        /// Matches by reference identity rather than by value, returning the paired name, or null
        /// when PB is not one of this body's damage spheres.
        /// </summary>
        public String MatchDamageSphere(MadMan3DPhysics.Body PB)
        {
            //return the name of the damage sphere, if it matches the input
            for (Int32 a = 0; a < DamageSpheres.Length; a++)
            {
                if (ReferenceEquals(DamageSpheres[a], PB))
                {
                    return DamageSphereNames[a];
                }
            }
            return null;
        }
        /// <summary>
        /// Every sphere is drawn in the same Color, and only the one at index SelectedSphere gets
        /// the extra true argument; an index outside the array, such as -1, leaves none marked.
        /// </summary>
        public void DrawDamageSpheres(int SelectedSphere, ColorClass Color)
        {
            Int32 cnt = 0;
            tempC.SetAs_Blue();
            foreach (var body in DamageSpheres)
            {
                if (cnt == SelectedSphere)
                {
                    body.DebugDraw(GameInstance.RenderController, Color, true);
                }
                else
                {
                    body.DebugDraw(GameInstance.RenderController, Color);
                }
                cnt++;
            }
        }
        public void DrawCollisionPrimitives(int SelectedSphere, ColorClass Color)
        {
            Int32 cnt = 0;
            foreach (var body in CollisionPrimitives)
            {
                if (cnt == SelectedSphere)
                {
                    body.DebugDraw(GameInstance.RenderController, Color, true);
                }
                else
                {
                    body.DebugDraw(GameInstance.RenderController, Color);
                }
                cnt++;
            }
        }
        public void DrawViewArea(ColorClass Color, Boolean Wireframe)
        {
            if (VisibleArea == null)
            {
                return;
            }
            // The last argument is true only when Color is partly transparent, that is, when its
            // alpha is below 255.
            VisibleArea.DebugDraw(GameInstance.RenderController, Color, Wireframe, Color.A < 255);
        }
        public override void Dispose()
        {
            // Base disposal runs first; after that, each damage sphere, each collision primitive
            // and the visible area are disposed against the render controller.
            base.Dispose();
            if (DamageSpheres != null)
            {
                foreach (var body in DamageSpheres)
                {
                    body.Dispose(GameInstance.RenderController);
                }
            }
            foreach (var primitive in CollisionPrimitives)
            {
                primitive.Dispose(GameInstance.RenderController);
            }
            if (VisibleArea != null)
            {
                VisibleArea.Dispose(GameInstance.RenderController);
            }
        }
        /// <summary>
        /// True only when Body is the same object as one of the damage spheres.
        /// </summary>
        public Boolean SphereCheck(MadMan3DPhysics.Body Body)
        {
            foreach (var sphere in DamageSpheres)
            {
                if (ReferenceEquals(sphere, Body))
                {
                    return true;
                }
            }
            return false;
        }
        public virtual void RemoveDamageSphere(int Index)
        {
            // An out-of-range Index throws from the list indexer on the next line, before anything
            // is disposed or removed.
            List<MadMan3DPhysics.Body> Spheres = new List<MadMan3DPhysics.Body>(DamageSpheres);
            List<String> Names = new List<String>(DamageSphereNames);
            Spheres[Index].Dispose(GameInstance.RenderController);
            Spheres.RemoveAt(Index);
            // Names are removed at the same index as spheres so the two arrays stay paired.
            Names.RemoveAt(Index);
            DamageSpheres = Spheres.ToArray();
            DamageSphereNames = Names.ToArray();
        }
        public virtual void RemoveConnection(int Index)
        {
            List<ConnectionSphere> Connections = new List<ConnectionSphere>(ConnectionSpheres);
            Connections[Index].Dispose(GameInstance.RenderController);
            Connections.RemoveAt(Index);
            ConnectionSpheres = Connections.ToArray();
        }
        /// <summary>
        /// Removes one entry from all three parallel arrays and then hands the shortened primitive
        /// array back to the physics body, so the removed primitive stops being used for collision
        /// there.
        /// </summary>
        public virtual void RemoveCollisionPrimitive(int Index)
        {
            List<Primitive> Primitives = new List<Primitive>(CollisionPrimitives);
            List<String> Names = new List<String>(CollisionPrimitiveNames);
            List<Vector3Class> Offsets = new List<Vector3Class>(CollisionOffsets);
            Primitives[Index].Dispose(GameInstance.RenderController);
            Primitives.RemoveAt(Index);
            Names.RemoveAt(Index);
            Offsets.RemoveAt(Index);
            CollisionPrimitives = Primitives.ToArray();
            CollisionPrimitiveNames = Names.ToArray();
            CollisionOffsets = Offsets.ToArray();
            PhysicsBody.SetCollisionOnlyPrimitives(CollisionPrimitives);
        }
        protected GameBody(GameInstance GameInstance) : base(GameInstance) { }
        /// <summary>
        /// The arrays and the visible-area body are assigned by reference, so the new entity shares
        /// these objects with BaseEntity instead of getting copies.
        /// </summary>
        public GameBody(GameBody BaseEntity) : base(BaseEntity)
        {
            Billboarded = BaseEntity.Billboarded;
            DamageSpheres = BaseEntity.DamageSpheres;
            DamageSphereNames = BaseEntity.DamageSphereNames;
            VisibleArea = BaseEntity.VisibleArea;
            CollisionPrimitives = BaseEntity.CollisionPrimitives;
            CollisionPrimitiveNames = BaseEntity.CollisionPrimitiveNames;
            CollisionOffsets = BaseEntity.CollisionOffsets;
        }
        /// <summary>
        /// Layout after the base data: primitive count, then for each primitive its data, name and
        /// offset; damage sphere count, then for each sphere its body data and name; the billboard
        /// flag; a flag for whether a visible area exists, followed by its body data only when that
        /// flag is true. Write must produce exactly this order.
        /// </summary>
        public GameBody(GameInstance GameInstance , BinaryReader breader , EntityNameStruct ItemName) : base(GameInstance , breader , ItemName)
        {
            CollisionPrimitives = new Primitive[breader.ReadInt32()];
            CollisionPrimitiveNames = new String[CollisionPrimitives.Length];
            CollisionOffsets = new Vector3Class[CollisionPrimitives.Length];
            for (Int32 a = 0; a < CollisionPrimitives.Length; a++)
            {
                CollisionPrimitives[a] = MadMan3DPhysics.Primitives.Primitive.Read(breader , GameInstance.RenderController);
                CollisionPrimitiveNames[a] = breader.ReadString();
                CollisionOffsets[a] = breader.ReadVector3();
            }
            // The physics body is given the full primitive array only after all of them have been
            // read.
            PhysicsBody.SetCollisionOnlyPrimitives(CollisionPrimitives);
            DamageSpheres = new MadMan3DPhysics.Body[breader.ReadInt32()];
            DamageSphereNames = new String[DamageSpheres.Length];
            for (Int32 a = 0 ; a < DamageSpheres.Length ; a++)
            {
                DamageSpheres[a] = new MadMan3DPhysics.Body(GameInstance.PhysicsWorld,this,breader , GameInstance.RenderController);
                // Damage spheres are set up with zero mass, neither pushing nor being pushed by
                // other bodies, as the Immunity body type, and able to collide only with Capsule
                // bodies.
                DamageSpheres[a].SetMass(0);
                DamageSpheres[a].AffectOtherBodies = false;
                DamageSpheres[a].AffectedByOtherBodies = false;
                DamageSpheres[a].SetBodyType(BodyTypes.Immunity);
                DamageSpheres[a].CollidableBodyTypes.Clear();
                DamageSpheres[a].CollidableBodyTypes.Add((Int32)BodyTypes.Capsule);
                DamageSphereNames[a] = breader.ReadString();
            }
            Billboarded = breader.ReadBoolean();
            VisibleArea = null;
            Boolean HasVisibleArea = breader.ReadBoolean();
            if (HasVisibleArea)
            {
                VisibleArea = new MadMan3DPhysics.Body(GameInstance.PhysicsWorld, this, breader , GameInstance.RenderController);
            }
        }
        /// <summary>
        /// Mirrors the binary constructor field for field, so any change here needs the same change
        /// there.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(CollisionPrimitives.Length);
            for (Int32 a = 0; a < CollisionPrimitives.Length; a++)
            {
                CollisionPrimitives[a].Write(bwriter);
                bwriter.Write(CollisionPrimitiveNames[a]);
                bwriter.Write(CollisionOffsets[a]);
            }
            bwriter.Write(DamageSpheres.Length);
            for (Int32 a = 0 ; a < DamageSpheres.Length ; a++)
            {
                DamageSpheres[a].Write(bwriter);
                DamageSpheres[a].ParentObject=this;
                bwriter.Write(DamageSphereNames[a]);
            }
            bwriter.Write(Billboarded);
            // Without a visible area only the false marker is written and no body data follows,
            // which matches the reader's HasVisibleArea check.
            if (VisibleArea == null)
            {
                bwriter.Write(false);
                return;
            }
            bwriter.Write(true);
            VisibleArea.Write(bwriter);
        }
        public float Mass { get { return PhysicsBody.Mass; } }
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            // Enabling or disabling the body also applies to every non-null damage sphere.
            set
            {
                base.Enabled = value;
                for (Int32 a = 0 ; a < DamageSpheres.Length ; a++)
                {
                    if (DamageSpheres[a] != null)
                    {
                        DamageSpheres[a].Enabled = value;
                    }
                }
            }
        }
        /// <summary>
        /// Transforms the local +X axis by the physics body's current rotation, so an identity
        /// rotation gives (1, 0, 0).
        /// </summary>
        public void GetFacingDirection(Vector3Class Result)
        {
            Result.SetValue(1, 0, 0);
            PhysicsBody.GetRotation(tempM);
            Result.SetAs_TransformNormal(Result, tempM);
        }
        private Vector3Class facingDirection = Vector3Class.Create();
        /// <summary>
        /// Returns the same vector instance on every get and overwrites it each time, so a caller
        /// that needs to keep the value must copy it.
        /// </summary>
        public Vector3Class FacingDirection
        {
            get
            {
                GetFacingDirection(facingDirection);
                return facingDirection;
            }
        }
        /// <summary>
        /// Static, so one instance is shared by all bodies; it is reset to (0, 1, 0) before each
        /// use.
        /// </summary>
        static Vector3Class UpVector = Vector3Class.Create(0, 1, 0);
        public void SetFacingDirection_AniThread(Vector3Class Value)
        {
            //set the facing direction at an angle where the y axis is straight up
            UpVector.SetValue(0, 1, 0);
            SetFacingDirection_AniThread(UpVector, Value);
        }
        /// <summary>
        /// Builds a ground frame from GroundNormal: a Z rotation from its vertical angle minus π/2,
        /// then a Y rotation from its horizontal angle. Direction is moved into that frame through
        /// the inverse, flattened onto the ground by zeroing Y and normalized. Its own Z and Y
        /// rotations are then combined with the ground frame and set as the physics rotation. This
        /// uses the animation thread's shared temporaries, so it belongs on that thread.
        /// </summary>
        public void SetFacingDirection_AniThread(Vector3Class GroundNormal, Vector3Class Direction)
        {
            if (Direction.IsEmpty())
            {
                throw new Exception("Set Facing Direction : Direction Is Empty");
            }
            if (GroundNormal.IsEmpty())
            {
                throw new Exception("Set Facing Direction : Direction Is Empty");
            }
            MatrixClass Ground = GlobalTempValues.AnimateThread.TempMatrix_1;
            MatrixClass GroundInv = GlobalTempValues.AnimateThread.TempMatrix_2;
            MatrixClass Object = GlobalTempValues.AnimateThread.TempMatrix_3;
            Vector3Class GroundLocalDirection = GlobalTempValues.AnimateThread.TempVector3_1;
            float tempZ = Rotation.Vertical_Rotation(GroundNormal, tempV);
            tempZ -= FloatMath.PI / 2;
            tempM.SetAs_RotationZ(tempZ);
            float tempY = Rotation.Horizantal_Rotation(GroundNormal);
            Ground.SetAs_RotationY(tempY);
            Ground.SetAs_Multiply(tempM, Ground);
            //Ground is now a local to world matrix
            GroundInv.SetAs_Inverse(Ground);
            //GroundInv is now a world to local matrix
            GroundLocalDirection.SetAs_TransformNormal(Direction, GroundInv);
            // Dropping the Y component keeps the facing in the ground plane; a Direction parallel
            // to GroundNormal leaves a zero-length vector here before Normalize.
            GroundLocalDirection.Y = 0;
            GroundLocalDirection.Normalize();
            tempZ = Rotation.Vertical_Rotation(GroundLocalDirection, tempV);
            tempM.SetAs_RotationZ(tempZ);
            tempY = Rotation.Horizantal_Rotation(GroundLocalDirection);
            Object.SetAs_RotationY(tempY);
            Object.SetAs_Multiply(tempM, Object);
            tempM.SetAs_Multiply(Object, Ground);
            PhysicsBody.SetRotation(tempM);
        }
        /// <summary>
        /// Uses no ground frame, only a Z rotation from Value's vertical angle and a Y rotation
        /// from its horizontal angle. Scratch objects are borrowed from ThreadSafeResourceQueue and
        /// each is released after use.
        /// </summary>
        public void SetFacingDirection_Loading(Vector3Class Value)
        {
            Vector3Class Direction = ThreadSafeResourceQueue.Instance.GetVector3();
            MatrixClass Ground = ThreadSafeResourceQueue.Instance.GetMatrix();
            MatrixClass Object = ThreadSafeResourceQueue.Instance.GetMatrix();
            float tempZ = Rotation.Vertical_Rotation(Value, Direction);
            Ground.SetAs_RotationZ(tempZ);
            float tempY = Rotation.Horizantal_Rotation(Value);
            Object.SetAs_RotationY(tempY);
            tempM.SetAs_Multiply(Ground, Object);
            PhysicsBody.SetRotation(tempM);
            ThreadSafeResourceQueue.Instance.Release(Direction);
            ThreadSafeResourceQueue.Instance.Release(Ground);
            ThreadSafeResourceQueue.Instance.Release(Object);
        }
        private MatrixClass tempIsVisibleByCamera = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Without a visible area the base test decides. Otherwise the base bounding-box test must
        /// pass first. The visible area's transform is then synced to NonScaledTransform if the two
        /// differ, and its AABB is tested against the render controller's camera. The method throws
        /// if any clip plane is active when that test passes.
        /// </summary>
        public override bool IsVisibleByCamera()
        {
            if (VisibleArea == null)
            {
                return base.IsVisibleByCamera();
            }
            //check bounding box
            if (!IsVisibleByCamera_Base)
            {
                return false;
            }
            VisibleArea.GetNonScaledTransform(tempIsVisibleByCamera);
            if (tempIsVisibleByCamera != NonScaledTransform)
            {
                VisibleArea.SetNonScaledTransform(NonScaledTransform);
            }
            if (GameInstance.RenderController.Camera.IsVisibleByCamera(VisibleArea.AABB_min, VisibleArea.AABB_max))
            {
                if (GameInstance.RenderController.ClipPlanes.Count > 0)
                {
                    throw new Exception("not thread safe");
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Same steps as the parameterless overload, but tests against the given Camera instead of
        /// the render controller's camera; the clip-plane check still reads the render controller.
        /// </summary>
        public override bool IsVisibleByCamera(CameraInfo Camera)
        {
            //called from animation thread
            if (VisibleArea == null)
            {
                return base.IsVisibleByCamera(Camera);
            }
            //check bounding box
            if (!IsVisibleByCamera_Base)
            {
                return false;
            }
            VisibleArea.GetNonScaledTransform(tempIsVisibleByCamera);
            if (tempIsVisibleByCamera != NonScaledTransform)
            {
                VisibleArea.SetNonScaledTransform(NonScaledTransform);
            }
            if (Camera.IsVisibleByCamera(VisibleArea.AABB_min, VisibleArea.AABB_max))
            {
                if (GameInstance.RenderController.ClipPlanes.Count > 0)
                {
                    throw new Exception("not thread safe");
                }
                return true;
            }
            return false;
        }
        public override void Animate(Single SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
        }
        //to switch rendering state
        protected MatrixClass RenderWorld_Ani = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// The animation side writes RenderWorld_Ani, SwitchRenderState_Ani copies it here, and
        /// SwitchRenderState_Render copies it on to RenderWorld_Render, so the render side reads a
        /// value fixed at the last switch.
        /// </summary>
        private MatrixClass RenderWorld_Swap = MatrixClass.CreateFromIdentity();
        protected MatrixClass RenderWorld_Render = MatrixClass.CreateFromIdentity();
        private Boolean HideUntilRenderSwitch_Initial;
        private Boolean HideUntilRenderSwitch_AniSwap;
        private Boolean HideUntilRenderSwitch_RenderSwap;
        /// <summary>
        /// Setting true only raises the Initial stage, and setting false clears all three stages.
        /// Trace after setting true: first Ani switch moves Initial to AniSwap, the following
        /// Render switch changes nothing, the second Ani switch moves AniSwap to RenderSwap, and
        /// the second Render switch clears it, so the body reports hidden through two full switch
        /// cycles.
        /// </summary>
        public Boolean HideUntilRenderSwitch
        {
            get
            {
                return HideUntilRenderSwitch_Initial || HideUntilRenderSwitch_AniSwap || HideUntilRenderSwitch_RenderSwap;
            }
            set
            {
                if (value)
                {
                    HideUntilRenderSwitch_Initial = true;
                    return;
                }
                HideUntilRenderSwitch_Initial = false;
                HideUntilRenderSwitch_AniSwap = false;
                HideUntilRenderSwitch_RenderSwap = false;
            }
        }
        public override void SwitchRenderState_Ani()
        {
            //swap the object running the animation to a temp location so it is safe
            base.SwitchRenderState_Ani();
            //store positioning info
            RenderWorld_Swap.SetValue(RenderWorld_Ani);
            //store show info
            if (HideUntilRenderSwitch_Initial)
            {
                HideUntilRenderSwitch_AniSwap = true;
                HideUntilRenderSwitch_Initial = false;
                return;
            }
            if (HideUntilRenderSwitch_AniSwap)
            {
                HideUntilRenderSwitch_RenderSwap = true;
                HideUntilRenderSwitch_AniSwap = false;
            }
        }
        public override void SwitchRenderState_Render()
        {
            base.SwitchRenderState_Render();
            //store positioning info
            RenderWorld_Render.SetValue(RenderWorld_Swap);
            if (HideUntilRenderSwitch_RenderSwap)
            {
                HideUntilRenderSwitch_RenderSwap = false;
            }
        }
        /// <summary>
        /// Returns false and changes nothing when both the animation and render matrices already
        /// compare equal to Value. In single-threaded mode the render matrix is updated at once as
        /// well.
        /// </summary>
        protected virtual Boolean SetRenderWorldAni(MatrixClass Value)
        {
            if (RenderWorld_Ani == Value && RenderWorld_Render == Value)
            {
                return false;
            }
            RenderWorld_Ani.SetValue(Value);
            if (!GameInstance.IsMultiThreaded)
            {
                RenderWorld_Render.SetValue(Value);
            }
            return true;
        }

        /// <summary>
        /// Bodies with their own shaders (rigid and animated) switch them to the image warp pass;
        /// a body without one draws nothing to warp.
        /// </summary>
        public virtual void SetAsImageWarp(float Warp, float Blend, float Brightness)
        {
        }
    }
}
