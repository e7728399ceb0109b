/*
 * Implements a scene light whose shape comes from its first physics debug primitive: a sphere
 * gives a non-directional light and a cone a directional one. Each Animate step advances a flash
 * timer to get an intensity. It then copies position, radius, direction and cone angles from the
 * primitive's scaling and transform into LightInfo, builds an animation-side world matrix, and
 * registers the light with the scene while it is lit. That matrix passes through Ani, Swap and
 * Render copies via the SwitchRenderState calls, so drawing reads a matrix from a finished animate
 * step. The stream constructor reads back the settings in the order Write writes them, and Clone
 * round-trips through that format.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using MadMan3DPhysics.Primitives;

using MadMan3D.Definitions;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadLights;
using MadMan3D.Definitions.MadCamera;

using Microsoft.Xna.Framework.Graphics;
using Base3DWrappers;
using Utilities;
using MadMan3D.Definitions;

namespace GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light
{
    public class GameLight : GamePhysicsEntity
    {
        /// <summary>
        /// Stored in the stream as a single byte.
        /// </summary>
        public enum FlashModes
        {
            None = 0,
            Timed = 1,
            TimedBlend = 2,
            SinBlend = 3,
        }

        /// <summary>
        /// Result of AnimateFlash in the range 0 to 1; it is passed to the renderer as
        /// LightInfo.ExtraMultiplier.
        /// </summary>
        float LightIntensity = 1.0f;
        /// <summary>
        /// The world matrix built in Animate, handed to Swap and then to Render so drawing never
        /// reads a half-built matrix.
        /// </summary>
        MatrixClass RenderWorld_Ani = MatrixClass.CreateFromIdentity();
        MatrixClass RenderWorld_Swap = MatrixClass.CreateFromIdentity();
        MatrixClass RenderWorld_Render = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Seconds into the current flash cycle, wrapped back into the cycle length on each step.
        /// </summary>
        float FlashTimer;
        /// <summary>
        /// Current spin angle about Rotation_Axis; it advances only for a cone light with a
        /// positive Rotation_Speed and is otherwise held at 0.
        /// </summary>
        float CurrentRot;

        public MadMan3D.Definitions.MadLights.LightClass LightInfo;
        public float AngleFadoutOffset = 1.0f; //fraction of the cone angle over which the light fades out

        public FlashModes FlashMode = FlashModes.None;
        public float OnTime = 1;
        public float OffTime = 1;
        public float On2OffBlendTime = 1;
        public float Off2OnBlendOffTime = 1;
        public float SinCycle = 1;

        public Vector3Class Rotation_Axis = Vector3Class.Create(0.0f, 1.0f, 0.0f);
        /// <summary>
        /// Any value of zero or below disables spinning, so the default of -1 means no spin.
        /// </summary>
        public float Rotation_Speed = -1.0f;

        /// <summary>
        /// -1 means no mesh is loaded; Init frees any previous mesh before loading a new one.
        /// </summary>
        int MeshID = -1;
        AlphaMeshClass AlphaMeshClass;

        /// <summary>
        /// Lights are queued only at the Lighting level, which is the only level Draw accepts.
        /// </summary>
        public override void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {
            MeshLevels[(byte)DrawOrder.Lighting].Add(AlphaMeshClass);
        }

        /// <summary>
        /// Example for TimedBlend with every time set to 1: the cycle is 4 seconds. A timer of 0.5
        /// gives 1, a timer of 1.5 gives 0.5 while fading out, a timer of 2.5 gives 0, and a timer
        /// of 3.5 gives 0.5 while fading back in.
        /// </summary>
        private void AnimateFlash(float SecondsElapsed)
        {
            FlashTimer += SecondsElapsed;

            float CycleLength;
            switch (FlashMode)
            {
                case FlashModes.None:
                    // Setting the cycle to the timer itself makes the wrap loop below do nothing
                    // in this mode.
                    CycleLength = FlashTimer;
                    break;
                case FlashModes.Timed:
                    CycleLength = OnTime + OffTime;
                    break;
                case FlashModes.TimedBlend:
                    CycleLength = OnTime + OffTime + On2OffBlendTime + Off2OnBlendOffTime;
                    break;
                case FlashModes.SinBlend:
                    CycleLength = SinCycle;
                    break;
                default:
                    throw new Exception("Unknown Flash Mode : " + FlashMode.ToString());
            }
            // Wraps by repeated subtraction, so cycle lengths must be positive for the loop to
            // end. Example for Timed with OnTime 1 and OffTime 1: a timer of 4.5 becomes 2.5 and
            // then 0.5.
            while (FlashTimer > CycleLength)
            {
                FlashTimer -= CycleLength;
            }


            switch (FlashMode)
            {
                case FlashModes.None:
                    LightIntensity = 1.0f;
                    break;
                case FlashModes.Timed:
                    if (FlashTimer < OnTime)
                    {
                        LightIntensity = 1.0f;
                    }
                    else
                    {
                        LightIntensity = 0.0f;
                    }
                    break;
                case FlashModes.TimedBlend:
                    if (FlashTimer < OnTime)
                    {
                        LightIntensity = 1.0f;
                    }
                    else if (FlashTimer < OnTime + On2OffBlendTime)
                    {
                        float Amount = (FlashTimer - OnTime) / On2OffBlendTime;
                        LightIntensity = FloatMath.Lerp(1.0f, 0.0f, Amount);
                    }
                    else if (FlashTimer > OnTime + On2OffBlendTime + OffTime)
                    {
                        float Amount = (FlashTimer - (OnTime + On2OffBlendTime + OffTime)) / Off2OnBlendOffTime;
                        LightIntensity = FloatMath.Lerp(0.0f, 1.0f, Amount);
                    }
                    else
                    {
                        LightIntensity = 0.0f;
                    }
                    break;
                case FlashModes.SinBlend:
                    // Starts at 0.5 when the timer is 0, peaks at 1 after a quarter of SinCycle
                    // and reaches 0 after three quarters.
                    LightIntensity = .5f + .5f * FloatMath.Sin(2 * FloatMath.PI * FlashTimer / SinCycle);
                    break;
                default:
                    throw new Exception("Unknown Flash Mode : " + FlashMode.ToString());
            }

            // Tiny intensities are snapped to zero so the light counts as off and is not
            // registered with the scene below.
            if (LightIntensity < .01f)
            {
                LightIntensity = 0.0f;
            }
        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            AnimateFlash(SecondsElapsed);

            // scaling is a static field, shared by every GameLight, and is refilled here on each
            // call.
            PhysicsBody.DebugPrimitives[0].GetScaling(scaling);
            switch (PhysicsBody.DebugPrimitives[0].Type)
            {
                case PrimitiveTypes.Sphere:
                    // A sphere light sits at the entity's position, and its reach equals the X
                    // scaling.
                    GetPosition(LightInfo.Position);
                    LightInfo.AreaRadius = scaling.X;
                    LightInfo.IsDirectional = false;
                    break;
                case PrimitiveTypes.Cone:
                    // The light origin is placed half the cone's Z scaling back along local -Z and
                    // transformed into world space.
                    tempV.SetValue(0.0f, 0.0f, -scaling.Z / 2.0f);
                    tempV.SetAs_TransformCoordinate(tempV, NonScaledTransform);
                    LightInfo.Position.SetValue(tempV);

                    // Example: Z scaling 4 and X scaling 6 give sqrt(16 + 9) = 5.
                    LightInfo.AreaRadius = FloatMath.Sqrt(scaling.Z * scaling.Z + scaling.X * scaling.X / 4);
                    // Created on first use because the light data may carry no direction.
                    if (LightInfo.Direction == null)
                    {
                        LightInfo.Direction = Vector3Class.Create();
                    }
                    // Local +Z is spun by the current angle when spinning, then turned into world
                    // space.
                    tempV.SetValue(0f, 0f, 1);
                    if (Rotation_Speed > 0)
                    {
                        tempM.SetAs_RotationAxis(Rotation_Axis, CurrentRot);
                        tempV.TransformNormal(tempM);
                    }
                    tempV.TransformNormal(NonScaledTransform);
                    LightInfo.Direction.SetValue(tempV);

                    // Half-angle from the Y and Z scaling; for example Y = Z gives pi/4. With the
                    // default AngleFadoutOffset of 1 AngleMin is 0, so the fade covers the whole
                    // cone, while 0.25 fades only the outer quarter.
                    LightInfo.AngleMax = FloatMath.Atan(scaling.Y / scaling.Z);
                    LightInfo.AngleMin = (1.0f - AngleFadoutOffset) * LightInfo.AngleMax;
                    LightInfo.IsDirectional = true;
                    break;
                default:
                    throw new System.Exception("bad primitive type " + PhysicsBody.DebugPrimitives[0].Type);
            }

            PhysicsBody.DebugPrimitives[0].GetScaling(tempV);
            // The render matrix starts as the primitive's scaling, then spin and placement are
            // multiplied onto it.
            RenderWorld_Ani.SetAs_Scaling(tempV);

            if (Rotation_Speed > 0 && PhysicsBody.DebugPrimitives[0].Type == PrimitiveTypes.Cone)
            {
                // The spin rotation sits between opposite one-unit Z translations, so its pivot is
                // moved one unit along local Z away from the origin.
                CurrentRot = Utilities.Rotation.NormalizeAngle(CurrentRot + Rotation_Speed * SecondsElapsed);

                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Translation(0, 0, 1);
                GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationAxis(Rotation_Axis, CurrentRot);
                GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_Translation(0, 0, -1);
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Multiply(
                    GlobalTempValues.AnimateThread.TempMatrix_1, 
                    GlobalTempValues.AnimateThread.TempMatrix_2,
                    GlobalTempValues.AnimateThread.TempMatrix_3);
                RenderWorld_Ani.SetAs_Multiply(RenderWorld_Ani, GlobalTempValues.AnimateThread.TempMatrix_1, NonScaledTransform);
            }
            else
            {
                // Holding the angle at 0 keeps the direction above and DrawLightMesh consistent
                // when no spin applies.
                CurrentRot = 0.0f;
                RenderWorld_Ani.SetAs_Multiply(RenderWorld_Ani, NonScaledTransform);
            }

            // Only lit lights are handed to the scene, carrying their intensity in
            // ExtraMultiplier.
            if (LightIntensity > 0.0f)
            {
                LightInfo.ExtraMultiplier = LightIntensity;
                GameInstance.Scene.AddActiveLight(this);
            }
        }

        public override void SwitchRenderState_Ani()
        {
            base.SwitchRenderState_Ani();
            // Called on the animate side; it publishes the finished animation matrix to the
            // hand-off copy.
            RenderWorld_Swap.SetValue(RenderWorld_Ani);
        }

        public override void SwitchRenderState_Render()
        {
            base.SwitchRenderState_Render();
            // Called on the render side; it takes the published matrix for use by DrawLighting.
            RenderWorld_Render.SetValue(RenderWorld_Swap);
        }

        /// <summary>
        /// Uses the render-side matrix and skips the render call entirely while the light is off.
        /// </summary>
        void DrawLighting()
        {
            LightInfo.ExtraMultiplier = LightIntensity;
            if (LightInfo.ExtraMultiplier > 0.0f)
            {
                GameInstance.RenderController.RenderLight(MeshID, LightInfo, RenderWorld_Render);
            }
        }

        static Vector3Class scaling = Vector3Class.Create();
        /// <summary>
        /// Draws an outline of the light's shape in the given color. It builds a new primitive with
        /// the same size as the physics primitive each call and places it by the light transform
        /// plus any spin. The combined matrix is split into translation and rotation because
        /// UpdateWorld takes them separately.
        /// </summary>
        public void DrawLightMesh(ColorClass Color)
        {
            if (Rotation_Speed > 0 && PhysicsBody.DebugPrimitives[0].Type == PrimitiveTypes.Cone)
            {
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Translation(0, 0, 1);
                GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_RotationAxis(Rotation_Axis, CurrentRot);
                GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_Translation(0, 0, -1);
                tempM.SetAs_Multiply(
                    GlobalTempValues.AnimateThread.TempMatrix_1,
                    GlobalTempValues.AnimateThread.TempMatrix_2,
                    GlobalTempValues.AnimateThread.TempMatrix_3,
                    NonScaledTransform);
            }
            else
            {
                tempM.SetValue(NonScaledTransform);
            }

            Primitive tempP=null;
            switch(PhysicsBody.DebugPrimitives[0].Type)
            {
                case PrimitiveTypes.Cone:
                    tempP = new Cone_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(),
                        ((Cone_Geometry)PhysicsBody.DebugPrimitives[0]).Radius, ((Cone_Geometry)PhysicsBody.DebugPrimitives[0]).Length);
                    break;
                case PrimitiveTypes.Sphere:
                    tempP = new Sphere_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(),
                        ((Sphere_Geometry)PhysicsBody.DebugPrimitives[0]).Radius);
                    break;
                default:
                    throw new Exception("gamelight lsijeoi9");
            }
            
            tempM.GetTranslation(tempV);
            tempM.RemoveTranslation();
            tempP.UpdateWorld(tempV, tempM);
            tempP.DebugDraw(GameInstance.RenderController, Color, true, false);
        }


        /// <summary>
        /// Any level other than Lighting throws, matching GetDrawableObjects, which queues the
        /// light only there.
        /// </summary>
        public override void Draw(DrawOrder Level)
        {
            if (Level != DrawOrder.Lighting)
            {
                throw new Exception();
            }
            DrawLighting();
        }

        /// <summary>
        /// Tests the physics body's bounding box against the given box; the body must be a
        /// RigidBody or the cast throws.
        /// </summary>
        public bool IntersectionTest(Vector3Class AABB_Min, Vector3Class AABB_Max)
        {
            return MadMan3DPhysics.CrazyMath.collideAABBs(((MadMan3DPhysics.RigidBody)PhysicsBody).AABB_min, ((MadMan3DPhysics.RigidBody)PhysicsBody).AABB_max, AABB_Min, AABB_Max);
        }

        /// <summary>
        /// Base entity data is read first, then the light settings in exactly the order Write emits
        /// them; stream lights are always marked local.
        /// </summary>
        public GameLight(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName) 
            :
            base(GameInstance, breader, ItemName)
        {
            LightInfo = new MadMan3D.Definitions.MadLights.LightClass(breader);
            AngleFadoutOffset = breader.ReadSingle();
            FlashMode = (FlashModes)breader.ReadByte();
            OnTime = breader.ReadSingle();
            OffTime = breader.ReadSingle();
            On2OffBlendTime = breader.ReadSingle();
            Off2OnBlendOffTime = breader.ReadSingle();
            SinCycle = breader.ReadSingle();
            SerialUtilities.ReadVector3(breader, Rotation_Axis);
            Rotation_Speed = breader.ReadSingle();

            LightInfo.IsLocal = true;
            Init();
        }

        /// <summary>
        /// Starts as a unit sphere with the default local light data.
        /// </summary>
        public GameLight(GameInstance GameInstance)
            :
            base(GameInstance, new Sphere_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), 1.0f))
        {
            LightInfo = MadMan3D.Definitions.MadLights.LightClass.DefaultLightLocal;
            Init();
        }

        /// <summary>
        /// Marks the physics body as empty, creates the sort entry with the largest distance, and
        /// frees any earlier mesh so a repeated Init does not keep two. It then loads the lighting
        /// mesh that matches the primitive type.
        /// </summary>
        public void Init()
        {
            PhysicsBody.EmptyOverride = true;
            AlphaMeshClass = new AlphaMeshClass(this, float.MaxValue);

            if (MeshID >= 0)
            {
                GameInstance.RenderController.FreeMesh(MeshID);
            }

            MadPrimitives TempPrim;
            switch (PhysicsBody.DebugPrimitives[0].Type)
            {
                case PrimitiveTypes.Cone:
                    TempPrim = MadPrimitives.Lighting_Cone;
                    break;
                case PrimitiveTypes.Sphere:
                    TempPrim = MadPrimitives.Lighting_Sphere;
                    break;
                default:
                    throw new Exception("Bad Light Primitive Type : " + PhysicsBody.DebugPrimitives[0].Type.ToString());
            }
            MeshID = GameInstance.RenderController.LoadMesh(TempPrim);
        }
        

        public override GameItemTypes ItemType
        {
            get { return GameItemTypes.Light; }
        }

        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            LightInfo.Write(bwriter);
            bwriter.Write(AngleFadoutOffset);
            bwriter.Write((byte)FlashMode);
            bwriter.Write(OnTime);
            bwriter.Write(OffTime);
            bwriter.Write(On2OffBlendTime);
            bwriter.Write(Off2OnBlendOffTime);
            bwriter.Write(SinCycle);
            SerialUtilities.Write(bwriter, Rotation_Axis);
            bwriter.Write(Rotation_Speed);
        }

        /// <summary>
        /// After changing the primitive's scaling, the rigid body is told to recompute from its
        /// primitives.
        /// </summary>
        public void DebugUpdateScaling(Vector3Class Scaling)
        {
            PhysicsBody.DebugPrimitives[0].SetScaling(Scaling);
            ((MadMan3DPhysics.RigidBody)PhysicsBody).OnUpdatePrimitives();
        }

        /// <summary>
        /// Deep copy by serializing into memory and reading the stream back; the name is copied
        /// into a new EntityNameStruct.
        /// </summary>
        public GameLight Clone()
        {
            MemoryStream memstream = new MemoryStream();
            BinaryWriter bwriter = new BinaryWriter(memstream);
            Write(bwriter);
            memstream.Position = 0;
            BinaryReader breader = new BinaryReader(memstream);
            return new GameLight(GameInstance, breader, new EntityNameStruct(ItemName.Name, ItemName.SubPath));
        }

        /// <summary>
        /// Only enabled lights are animated.
        /// </summary>
        public override bool DoAnimate
        {
            get { return Enabled; }
        }

        /// <summary>
        /// Restarts the flash cycle and recomputes the light data with zero elapsed time, so
        /// neither the timer nor the spin advances.
        /// </summary>
        public void ResetLight()
        {
            FlashTimer = 0;
            Animate(0);
        }
    }
}
