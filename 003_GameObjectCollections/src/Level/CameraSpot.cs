/*
 * Holds a named camera setup with its fog, depth blur, shadow map and natural camera movement
 * settings, and can read, write and apply it. The BinaryReader constructor and Write use the same
 * field order, so any new field must be added to both in the same position. Activate pushes the
 * camera info to the scene's camera container, fog and blur to the render controller, and the
 * movement settings to static CameraContainer fields, then applies the shadow map.
 */
using System;
using System.IO;
using Base3DWrappers;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadFog;
using MadMan3D.Definitions.MadDepthBlur;
using Utilities;
using GameObjects;


namespace GameObjectCollections.Level
{
    public class CameraSpot
    {
        /// <summary>
        /// Static, so all spots share it as scratch space for the zero vector passed in Activate.
        /// </summary>
        private static Vector3Class tempV = Vector3Class.Create(0, 0, 0);

        public String Name = "";
        public CameraInfo CameraInfo = new CameraInfo();
        public DepthBlur DepthBlur = new DepthBlur();
        public FogInfo FogInfo = new FogInfo();
        public Vector3Class ShadowCenter = Vector3Class.Create();
        public Vector3Class ShadowSize = Vector3Class.Create();
        public Vector3Class ShadowLightPosition = Vector3Class.Create();
        public Vector3Class NaturalCameraMovement_Amplitude = Vector3Class.Create();
        public float NaturalCameraMovement_Period;
        public bool NaturalCameraMovement_Enabled;

        public CameraSpot(GameInstance GameInstance)
        {
            // Passes the shadow vectors to GetShadowMap, the counterpart of the SetShadowMap call
            // in ActivateShadowMap.
            GameInstance.RenderController.GetShadowMap(ShadowLightPosition, ShadowSize);
        }

        public void SetFromInfo(CameraInfo CloneInfo)
        {
            CameraInfo.CloneFrom(CloneInfo);
        }

        public CameraSpot(GameInstance GameInstance, BinaryReader breader)
        {
            Name = breader.ReadString();
            CameraInfo = new CameraInfo(breader);
            DepthBlur = new DepthBlur(breader);
            FogInfo = new FogInfo(breader);
            // Whatever focus point DepthBlur read from the stream is replaced by the camera
            // position.
            DepthBlur.FocusPoint.SetValue(CameraInfo.Position);

            // The order must match Write: centre, then light position, then size.
            SerialUtilities.ReadVector3(breader, ShadowCenter);
            SerialUtilities.ReadVector3(breader, ShadowLightPosition);
            SerialUtilities.ReadVector3(breader, ShadowSize);

            NaturalCameraMovement_Period = breader.ReadSingle();
            SerialUtilities.ReadVector3(breader, NaturalCameraMovement_Amplitude);
            NaturalCameraMovement_Enabled = breader.ReadBoolean();
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(Name);
            CameraInfo.Write(bwriter);
            DepthBlur.Write(bwriter);
            FogInfo.Write(bwriter);
            SerialUtilities.Write(bwriter, ShadowCenter);
            SerialUtilities.Write(bwriter, ShadowLightPosition);
            SerialUtilities.Write(bwriter, ShadowSize);

            bwriter.Write(NaturalCameraMovement_Period);
            SerialUtilities.Write(bwriter, NaturalCameraMovement_Amplitude);
            bwriter.Write(NaturalCameraMovement_Enabled);
        }

        public void Activate(GameInstance GameInstance, bool Instant)
        {
            // Instant activation merges fog and blur in 0 s; otherwise both blend over 0.3 s.
            if (Instant == true)
                Activate(GameInstance, Instant, 0f, 0f);
            else
                Activate(GameInstance, Instant, 0.3f, 0.3f);
        }

        public void Activate(GameInstance GameInstance, bool Instant, float FogMergeTime, float DepthBlurMergeTime)
        {
            if (Instant == true)
                GameInstance.Scene.CameraContainer.SetInstantInfo(CameraInfo);
            else
            {
                tempV.SetValue(0f, 0f, 0f);
                // A non-instant switch goes through SetInfo_Continuous with an empty Guid and a
                // zero vector.
                GameInstance.Scene.CameraContainer.SetInfo_Continuous(CameraInfo, Guid.Empty, tempV, true);
            }
            GameInstance.RenderController.SetFog(FogInfo, FogMergeTime);
            GameInstance.RenderController.SetDepthBlur(DepthBlur, DepthBlurMergeTime);


            // These settings are static on CameraContainer, so the most recently activated spot
            // sets them class-wide.
            GameObjects.Camera.CameraContainer.NaturalCameraMovement_Enabled = NaturalCameraMovement_Enabled;
            GameObjects.Camera.CameraContainer.NaturalCameraMovement_Period = NaturalCameraMovement_Period;
            GameObjects.Camera.CameraContainer.NaturalCameraMovement_Amplitude.SetValue(NaturalCameraMovement_Amplitude);

            ActivateShadowMap(GameInstance);
        }

        public void ActivateShadowMap(GameInstance GameInstance)
        {
            GameInstance.RenderController.SetShadowMap(ShadowLightPosition, ShadowSize);
        }

    }
}
