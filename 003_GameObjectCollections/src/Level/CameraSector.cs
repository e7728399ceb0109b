/*
 * Holds one camera sector's settings, reads and writes them in a fixed binary order, and turns a
 * player's position, facing and velocity into a camera destination and target. EnableSector pushes
 * the sector's depth blur, fog, shadow map and depth planes to the renderer and camera.
 * InstantUp8Camera and AnimateCamera both run UpdateOffsets, FindDestination and FindTarget in
 * that order, because the last two read the offsets the first computes. The results go into the
 * static Destination and Target vectors, which every sector shares. They are then passed to the
 * scene's camera container, either as an instant placement or as a continuous update that also
 * gets a filtered velocity.
 */
namespace GameObjectCollections.Level
{
    using System;
    using Base3DWrappers;
    using MadMan3D.Definitions;
    using GameObjectCollections.CharacterController;
    using Utilities;
    using System.IO;

    public class CameraSector
    {
        #region Enums

        public enum CameraPositionModes
        {
            Fixed,
            Move2D,
            Follow,
        }

        public enum CameraTargetModes
        {
            Fixed,
            Follow,
        }

        public enum LockAxis
        {
            X,
            Y,
            Z,
        }

        #endregion

        public CameraPositionModes CameraPositionMode = CameraPositionModes.Move2D;

        public CameraTargetModes CameraTargetMode = CameraTargetModes.Follow;

        // Values in Character space
        public Vector3Class MinCharacterVelPositionOffset = Vector3Class.Create(0, 3, 10); // at start of velocity < Buffer
        public Vector3Class MinCharacterVelTargetOffset = Vector3Class.Create(0, 1, 0); // at start of velocity < Buffer
        /// <summary>
        /// UpdateOffsets blends between each min and max pair using the squared ratio of the
        /// player's speed to MaxCharacterVelocity.
        /// </summary>
        public Vector3Class MaxCharacterVelPositionOffset = Vector3Class.Create(0, 0, 0); // at Max character velocity
        public Vector3Class MaxCharacterVelTargetOffset = Vector3Class.Create(0, 0, 0); // at Max character velocity
        public Vector3Class DirectionalVelPositionOffset = Vector3Class.Create(0, 0, 0); // at Max character velocity
        public Vector3Class DirectionalVelTargetOffset = Vector3Class.Create(0, 0, 0); // at Max character velocity
        /// <summary>
        /// Zero or less, as in the default -1, turns off speed scaling; UpdateOffsets then uses
        /// only the min offsets and ignores the directional ones.
        /// </summary>
        public float MaxCharacterVelocity = -1;
        /// <summary>
        /// Indexed by LockAxis, so each array needs at least three entries; arrays read from a
        /// stream take their length from the data. A locked axis takes that coordinate straight
        /// from the offset and, for position, also zeroes that velocity component in AnimateCamera.
        /// </summary>
        public bool[] PositionLockAxis = new bool[3]; // For fixed types
        public bool[] TargetLockAxis = new bool[3]; // For fixed types

        public MadMan3D.Definitions.MadFog.FogInfo FogInfo;
        public MadMan3D.Definitions.MadDepthBlur.DepthBlur DepthBlur;

        public float CameraZNearPlane = 1;
        public float CameraZFarPlane = 1000;

        public Vector3Class ShadowLightPosition = Vector3Class.Create(0, 100, 0);
        public Vector3Class ShadowMapDimensions = Vector3Class.Create(30, 20, 30);

        /// <summary>
        /// When the player's speed is below CharacterVelocityBuffer, AnimateCamera passes a zero
        /// velocity; zero or less turns this check off.
        /// </summary>
        public float CharacterVelocityBuffer;
        public float CharacterPositionBuffer;

        public int PreviousSector = -1;

        public Vector3Class InitialHitVector;

        /// <summary>
        /// Shared by all sectors and overwritten on each update, so their contents come from
        /// whichever sector computed last.
        /// </summary>
        public static Vector3Class Destination = Vector3Class.Create();
        public static Vector3Class Target = Vector3Class.Create();
        public static Vector3Class LastDestination = Vector3Class.Create();
        public static Vector3Class LastTarget = Vector3Class.Create();

        /// <summary>
        /// Static scratch vectors shared by all instances. PositionOffset and TargetOffset belong
        /// to each sector and hold the latest UpdateOffsets result.
        /// </summary>
        static Vector3Class tempV = Vector3Class.Create();
        static Vector3Class tempV2 = Vector3Class.Create();
        Vector3Class PositionOffset = Vector3Class.Create();
        Vector3Class TargetOffset = Vector3Class.Create();


        /// <summary>
        /// The read order must match Write exactly; the trailing boolean is read and discarded so
        /// the reader ends where Write's output ends.
        /// </summary>
        public CameraSector(System.IO.BinaryReader breader)
        {
            FogInfo = new MadMan3D.Definitions.MadFog.FogInfo(breader);
            DepthBlur = new MadMan3D.Definitions.MadDepthBlur.DepthBlur(breader);

            ShadowLightPosition = SerialUtilities.ReadVector3(breader);
            ShadowMapDimensions = SerialUtilities.ReadVector3(breader);

            CameraZNearPlane = breader.ReadSingle();
            CameraZFarPlane = breader.ReadSingle();

            // Mode bytes are cast straight to the enums; a value outside them reaches the default
            // branch of FindDestination or FindTarget and throws NotImplementedException.
            CameraPositionMode = (CameraPositionModes)breader.ReadByte();
            CameraTargetMode = (CameraTargetModes)breader.ReadByte();

            SerialUtilities.ReadVector3(breader, MinCharacterVelPositionOffset);
            SerialUtilities.ReadVector3(breader, MinCharacterVelTargetOffset);
            SerialUtilities.ReadVector3(breader, MaxCharacterVelPositionOffset);
            SerialUtilities.ReadVector3(breader, MaxCharacterVelTargetOffset);
            SerialUtilities.ReadVector3(breader, DirectionalVelPositionOffset);
            SerialUtilities.ReadVector3(breader, DirectionalVelTargetOffset);

            MaxCharacterVelocity = breader.ReadSingle();
            PositionLockAxis = SerialUtilities.ReadBoolArray(breader);
            TargetLockAxis = SerialUtilities.ReadBoolArray(breader);

            CharacterVelocityBuffer = breader.ReadSingle();
            CharacterPositionBuffer = breader.ReadSingle();

            breader.ReadBoolean();
        }

        public void Write(System.IO.BinaryWriter bwriter)
        {
            FogInfo.Write(bwriter);
            DepthBlur.Write(bwriter);

            SerialUtilities.Write(bwriter, ShadowLightPosition);
            SerialUtilities.Write(bwriter, ShadowMapDimensions);
            bwriter.Write(CameraZNearPlane);
            bwriter.Write(CameraZFarPlane);

            bwriter.Write((byte)CameraPositionMode);
            bwriter.Write((byte)CameraTargetMode);

            SerialUtilities.Write(bwriter, MinCharacterVelPositionOffset);
            SerialUtilities.Write(bwriter, MinCharacterVelTargetOffset);
            SerialUtilities.Write(bwriter, MaxCharacterVelPositionOffset);
            SerialUtilities.Write(bwriter, MaxCharacterVelTargetOffset);
            SerialUtilities.Write(bwriter, DirectionalVelPositionOffset);
            SerialUtilities.Write(bwriter, DirectionalVelTargetOffset);

            bwriter.Write(MaxCharacterVelocity);
            SerialUtilities.Write(bwriter, PositionLockAxis);
            SerialUtilities.Write(bwriter, TargetLockAxis);

            bwriter.Write(CharacterVelocityBuffer);
            bwriter.Write(CharacterPositionBuffer);

            // Written as a constant false to fill the boolean the constructor skips.
            bwriter.Write(false);
        }

        /// <summary>
        /// Leaves the field defaults: Move2D position, Follow target, three unlocked axes per lock
        /// array, and FogInfo and DepthBlur at their type defaults.
        /// </summary>
        public CameraSector()
        {
        }

        /// <summary>
        /// Applies the sector's rendering settings and depth planes; the camera's position is left
        /// to the two camera methods below.
        /// </summary>
        public void EnableSector(GameObjects.GameInstance GameInstance)
        {
            GameInstance.RenderController.SetDepthBlur(this.DepthBlur, .3f);
            GameInstance.RenderController.SetFog(this.FogInfo, .3f);
            GameInstance.RenderController.SetShadowMap(this.ShadowLightPosition, this.ShadowMapDimensions);

            GameInstance.Scene.CameraContainer.UpdateZPlanes(this.CameraZNearPlane, this.CameraZFarPlane);
        }

        /// <summary>
        /// Places the camera at once at the computed destination and target, then runs one camera
        /// animation step with zero elapsed time.
        /// </summary>
        public void InstantUp8Camera(GameObjects.GameInstance GameInstance, UserCharacter Running_Player1, Guid CameraID)
        {
            UpdateOffsets(Running_Player1);
            FindDestination(Running_Player1);
            FindTarget(Running_Player1);

            tempV.SetValue(0, 0, 0);
            GameInstance.Scene.CameraContainer.SetInstantInfo(Destination, Target, CameraID);
            GameInstance.Scene.CameraContainer.Animate(0f);
        }

        /// <summary>
        /// Computes destination and target as InstantUp8Camera does, then passes the player's
        /// velocity through three filters. The velocity is zeroed when its length is under
        /// CharacterVelocityBuffer; with a buffer of 2, a speed of 1.5 gives 2.25 &lt; 4. Locked
        /// position axes lose their component, and Fixed position mode zeroes it entirely.
        /// </summary>
        internal void AnimateCamera(GameObjects.GameInstance GameInstance, UserCharacter Running_Player1, float CameraDistance, float SecondsElapsed, Guid CameraID)
        {
            UpdateOffsets(Running_Player1);
            FindDestination(Running_Player1);
            FindTarget(Running_Player1);

            Running_Player1.CharacterNode.GetVelocity(tempV);

            float LenSq;

            if (CharacterVelocityBuffer > 0)
            {
                Base3DWrappers.Vector3Class.LengthSq(tempV, out LenSq);
                if (LenSq < CharacterVelocityBuffer * CharacterVelocityBuffer)
                    tempV.SetValue(0, 0, 0);
            }

            if (PositionLockAxis[(int)LockAxis.X])
                tempV.X = 0;
            if (PositionLockAxis[(int)LockAxis.Y])
                tempV.Y = 0;
            if (PositionLockAxis[(int)LockAxis.Z])
                tempV.Z = 0;

            switch (CameraPositionMode)
            {
                case CameraPositionModes.Fixed:
                    tempV.SetValue(0, 0, 0);
                    break;
            }

            GameInstance.Scene.CameraContainer.SetInfo_Continuous(Destination, Target, tempV, CameraID, false);
        }

        /// <summary>
        /// Uses t = (speed / MaxCharacterVelocity) squared, capped at 1, taken from the squared
        /// length of the velocity. With a maximum of 10 and a speed of 5, t is 0.25, so the offsets
        /// move a quarter of the way from the min values to the max values.
        /// </summary>
        private void UpdateOffsets(UserCharacter Running_Player1)
        {
            if (MaxCharacterVelocity <= 0)
            {
                PositionOffset.SetValue(MinCharacterVelPositionOffset);
                TargetOffset.SetValue(MinCharacterVelTargetOffset);
                return;
            }

            Running_Player1.CharacterNode.GetVelocity(tempV);

            float LenSq;
            Base3DWrappers.Vector3Class.LengthSq(tempV, out LenSq);
            LenSq = Math.Min(LenSq / (MaxCharacterVelocity * MaxCharacterVelocity), 1);

            PositionOffset.SetAs_Lerp(MinCharacterVelPositionOffset, MaxCharacterVelPositionOffset, LenSq);
            TargetOffset.SetAs_Lerp(MinCharacterVelTargetOffset, MaxCharacterVelTargetOffset, LenSq);

            // The directional offsets are scaled per axis by t and by the unit direction of
            // motion, then added on; moving along -X with t = 1 and a directional X of 4 adds -4
            // to the offset's X.
            tempV.Normalize();

            // Now handle direction vectors
            tempV2.X = LenSq * tempV.X * DirectionalVelPositionOffset.X;
            tempV2.Y = LenSq * tempV.Y * DirectionalVelPositionOffset.Y;
            tempV2.Z = LenSq * tempV.Z * DirectionalVelPositionOffset.Z;
            PositionOffset.SetAs_Add(PositionOffset, tempV2);

            tempV2.X = LenSq * tempV.X * DirectionalVelTargetOffset.X;
            tempV2.Y = LenSq * tempV.Y * DirectionalVelTargetOffset.Y;
            tempV2.Z = LenSq * tempV.Z * DirectionalVelTargetOffset.Z;
            TargetOffset.SetAs_Add(TargetOffset, tempV2);
        }

        /// <summary>
        /// Fixed uses the offset as a world position, and Move2D adds it to the player's position.
        /// Follow places the camera PositionOffset.X units along the facing direction, with the
        /// facing's Y replaced by PositionOffset.Y, so it sits that high above the player's
        /// position.
        /// </summary>
        private void FindDestination(UserCharacter Running_Player1)
        {
            switch (CameraPositionMode)
            {
                case CameraPositionModes.Fixed:
                    Destination.SetValue(PositionOffset);
                    break;
                case CameraPositionModes.Move2D:
                    Running_Player1.CharacterNode.GetPosition(Destination);
                    Destination.SetAs_Add(Destination, PositionOffset);
                    break;
                case CameraPositionModes.Follow:
                    Running_Player1.CharacterNode.GetPosition(Destination);
                    Running_Player1.CharacterNode.GetFacingDirection(tempV);
                    float Distance = this.PositionOffset.X;
                    tempV.SetAs_Multiply(tempV, ref Distance);
                    tempV.Y = PositionOffset.Y;
                    Destination.SetAs_Add(Destination, tempV);
                    break;

                default:
                    throw new NotImplementedException(CameraPositionMode.ToString());
            }

            // A locked axis replaces that coordinate with the offset value itself, not with the
            // player's coordinate plus the offset.
            if (PositionLockAxis[(int)LockAxis.X])
                Destination.X = this.PositionOffset.X;
            if (PositionLockAxis[(int)LockAxis.Y])
                Destination.Y = this.PositionOffset.Y;
            if (PositionLockAxis[(int)LockAxis.Z])
                Destination.Z = this.PositionOffset.Z;
        }

        /// <summary>
        /// Fixed uses the target offset as a world point, and Follow adds it to the player's
        /// position; locked axes are then overwritten with the offset values, as in
        /// FindDestination.
        /// </summary>
        private void FindTarget(UserCharacter Running_Player1)
        {
            switch (this.CameraTargetMode)
            {
                case CameraTargetModes.Fixed:
                    Target.SetValue(TargetOffset);
                    break;

                case CameraTargetModes.Follow:
                    Running_Player1.CharacterNode.GetPosition(Target);
                    Target.SetAs_Add(Target, TargetOffset);
                    break;

                default:
                    throw new NotImplementedException(CameraTargetMode.ToString());
            }

            if (TargetLockAxis[(int)LockAxis.X])
                Target.X = this.TargetOffset.X;
            if (TargetLockAxis[(int)LockAxis.Y])
                Target.Y = this.TargetOffset.Y;
            if (TargetLockAxis[(int)LockAxis.Z])
                Target.Z = this.TargetOffset.Z;
        }
    }
}
