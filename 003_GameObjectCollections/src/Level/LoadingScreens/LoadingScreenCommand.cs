/*
 * Draws one texture as a timed loading-screen layer on a flat mesh. Size, position and opacity
 * move from initial to final values, with optional spin and shake, and a sound plays on
 * activation. All commands share one static shader, which is reference counted: each constructor's
 * Init creates it if needed and counts a user, and Dispose frees the command's texture and frees
 * the shader when the count reaches zero. Callers call Activate, then Animate and Render until
 * IsDone.
 */
using System;
using System.IO;
using MadMan3D.Definitions.MadShaders;
using MadMan3D.Definitions.MadMesh;

using Utilities;

using Base3DWrappers;

using GameObjects;

namespace GameObjectCollections.Level.LoadingScreens
{
    public class LoadingScreenCommand
    {
        /// <summary>
        /// All durations are in the same units as the elapsed time passed to Animate.
        /// </summary>
        public float TotalDuration = 2.0f;
        public float MoveDuration;
        public float SizeDuration;
        public float FadeInDuration = 0.5f;
        public float SpinDuration;
        public float SpinSpeed = 1.0f;
        public float ShakeDuration;
        /// <summary>
        /// Cycle values scale Timer inside a sine and amplitudes scale the resulting offset. The
        /// horizontal amplitude defaults to 0, so only vertical shake happens unless it is set.
        /// </summary>
        public float Shake_Cycle_Vertical = 60.0f;
        public float Shake_Amplitude_Vertical = 0.010f;
        public float Shake_Cycle_Horizantal = 50.0f;
        public float Shake_Amplitude_Horizantal;
        public bool MainSoundOn = true;

        public bool GlobalLoadLock;

        public Vector2Class InitialLocation = new Vector2Class(0.0f, 0.0f);
        public Vector2Class InitialSize = new Vector2Class(1.0f, 1.0f);

        public Vector2Class FinalLocation = new Vector2Class(0.0f, 0.0f);
        public Vector2Class FinalSize = new Vector2Class(1.0f, 1.0f);

        public bool Blocking = true;
        public bool ClearOtherLayers = true;

        public string TextureName;

        public SoundWrapper Sound;
        private int TextureID = -1;
        
        protected GameInstance GameInstance;
        static protected ShaderInfo RenderShader;
        /// <summary>
        /// Counts commands that have run Init but not yet Dispose; the shared shader exists while
        /// this is positive.
        /// </summary>
        static private int RenderShaderUsers;
        static protected MatrixClass RenderMatrix = MatrixClass.Create();
        /// <summary>
        /// Shared scratch values that every Render call overwrites; they are not per-command state.
        /// </summary>
        static public Vector2Class RenderLocation = new Vector2Class();
        static public Vector2Class RenderSize = new Vector2Class();

        public LoadingScreenCommand(GameInstance GameInstance, string TextureName)
        {
            this.GameInstance = GameInstance;
            this.TextureName = TextureName;
            this.Sound = new SoundWrapper(GameInstance, new EntityNameStruct());

            Init();
        }

        private float Timer;

        /// <summary>
        /// Creates the shared shader only on first use; later commands reuse it and just increment
        /// the user count. TextureName is passed by ref, so the render controller can change it.
        /// </summary>
        private void Init()
        {
            if (RenderShader == null)
            {
                RenderShader = new ShaderInfo();
                RenderShader.CullMode = CullMode.None;
                RenderShader.Effect = StandardShaders.Basic;
                RenderShader.LightingOn = false;
                RenderShader.MaterialStruct.Diffuse = ColorClass.CreateAs_White();
                RenderShader.MeshPrimitive = MadPrimitives.Flatmesh;
                RenderShader.ZBuffer = ZBuffer.None;
                RenderShader.Initialize(GameInstance.RenderController);
            }
            RenderShaderUsers++;

            TextureID = GameInstance.RenderController.LoadStandardTexture(ref TextureName, 1);
        }

        /// <summary>
        /// Must be called once per constructed command to keep RenderShaderUsers balanced.
        /// </summary>
        public void Dispose()
        {
            GameInstance.RenderController.FreeTexture(TextureID);

            // Disposing the last command in use frees the shared shader; the next Init recreates it.
            RenderShaderUsers--;
            if (RenderShader != null && RenderShaderUsers <= 0)
            {
                RenderShaderUsers = 0;
                RenderShader.BaseTextureID = -1;
                RenderShader.Dispose(GameInstance.RenderController);
                RenderShader = null;
            }

            this.Sound.Dispose();
        }

        /// <summary>
        /// Field order here must mirror the streaming constructor exactly. The sound is embedded
        /// between the spin fields and the shake fields.
        /// </summary>
        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(TotalDuration);
            bwriter.Write(MoveDuration);
            bwriter.Write(SizeDuration);
            bwriter.Write(FadeInDuration);

            SerialUtilities.Write(bwriter, InitialLocation);
            SerialUtilities.Write(bwriter, InitialSize);
            SerialUtilities.Write(bwriter, FinalLocation);
            SerialUtilities.Write(bwriter, FinalSize);

            bwriter.Write(TextureName);

            bwriter.Write(this.Blocking);
            bwriter.Write(this.ClearOtherLayers);

            bwriter.Write(this.SpinDuration);
            bwriter.Write(this.SpinSpeed);

            this.Sound.Write(bwriter);

            bwriter.Write(this.ShakeDuration);
            bwriter.Write(this.Shake_Cycle_Vertical);
            bwriter.Write(this.Shake_Amplitude_Vertical);
            bwriter.Write(this.Shake_Cycle_Horizantal);
            bwriter.Write(this.Shake_Amplitude_Horizantal);

            bwriter.Write(this.MainSoundOn);
            bwriter.Write(this.GlobalLoadLock);
        }

        public LoadingScreenCommand(GameInstance GameInstance, BinaryReader breader)
        {
            this.GameInstance = GameInstance;
            
            this.TotalDuration = breader.ReadSingle();
            this.MoveDuration = breader.ReadSingle();
            this.SizeDuration = breader.ReadSingle();
            this.FadeInDuration = breader.ReadSingle();

            this.InitialLocation = SerialUtilities.ReadVector2(breader);
            this.InitialSize = SerialUtilities.ReadVector2(breader);
            this.FinalLocation = SerialUtilities.ReadVector2(breader);
            this.FinalSize = SerialUtilities.ReadVector2(breader);

            this.TextureName = breader.ReadString();

            this.Blocking = breader.ReadBoolean();
            this.ClearOtherLayers = breader.ReadBoolean();

            this.SpinDuration = breader.ReadSingle();
            this.SpinSpeed = breader.ReadSingle();

            this.Sound = new SoundWrapper(breader, GameInstance);

            this.ShakeDuration = breader.ReadSingle();
            this.Shake_Cycle_Vertical = breader.ReadSingle();
            this.Shake_Amplitude_Vertical = breader.ReadSingle();
            this.Shake_Cycle_Horizantal = breader.ReadSingle();
            this.Shake_Amplitude_Horizantal = breader.ReadSingle();

            this.MainSoundOn = breader.ReadBoolean();

            this.GlobalLoadLock = breader.ReadBoolean();

            Init();
        }

        /// <summary>
        /// Restarts the timer and caps the fade, move and size durations at TotalDuration so each
        /// of those phases ends by the finish. Example: TotalDuration 2 with FadeInDuration 3
        /// becomes 2. Spin and shake durations are not capped.
        /// </summary>
        public void Activate()
        {
            Timer = 0;

            FadeInDuration = System.Math.Min(TotalDuration, FadeInDuration);
            MoveDuration = System.Math.Min(TotalDuration, MoveDuration);
            SizeDuration = System.Math.Min(TotalDuration, SizeDuration);

            this.Sound.Play(false);
        }

        public void Animate(float SecondsElapsed)
        {
            if (IsDone)
                return;
            // Timer stops at TotalDuration, which is what makes IsDone true.
            Timer = System.Math.Min(TotalDuration, Timer + SecondsElapsed);
        }

        public void Render()
        {
            // The shader is shared, so its texture and alpha are set on every Render before
            // drawing.
            RenderShader.BaseTextureID = TextureID;
            RenderShader.AlphaTest = 0;

            float time_A;
            // A zero or negative duration counts as a finished phase and avoids dividing by zero.
            // Example: SizeDuration 1 and Timer 0.25 give a size one quarter of the way from
            // initial to final.
            if (SizeDuration > 0)
                time_A = FloatMath.Clamp(Timer / SizeDuration, 0, 1);
            else
                time_A = 1.0f;
            RenderSize.X = FloatMath.Lerp(InitialSize.X, FinalSize.X, time_A);
            RenderSize.Y = FloatMath.Lerp(InitialSize.Y, FinalSize.Y, time_A);


            if (MoveDuration > 0)
                time_A = FloatMath.Clamp(Timer / MoveDuration, 0, 1);
            else
                time_A = 1.0f;
            RenderLocation.X = FloatMath.Lerp(InitialLocation.X, FinalLocation.X, time_A);
            RenderLocation.Y = FloatMath.Lerp(InitialLocation.Y, FinalLocation.Y, time_A);


            if (FadeInDuration > 0)
                time_A = FloatMath.Clamp(Timer / FadeInDuration, 0, 1);
            else
                time_A = 1.0f;
            RenderShader.Alpha = time_A;


            float time_S;
            // The angle grows with time up to SpinSpeed × SpinDuration and then holds there.
            // Example: SpinSpeed 1, SpinDuration 2 and Timer 1 give an angle of 1.
            if (SpinDuration > 0)
                time_S = SpinSpeed * SpinDuration * FloatMath.Clamp(Timer / SpinDuration, 0, 1);
            else
                time_S = 0;


            // Shake is added on top of the interpolated location, but only while Timer is below
            // ShakeDuration.
            if (ShakeDuration > Timer)
            {
                RenderLocation.X += Shake_Amplitude_Horizantal * FloatMath.Sin(Shake_Cycle_Horizantal * Timer);
                RenderLocation.Y += Shake_Amplitude_Vertical * FloatMath.Sin(Shake_Cycle_Vertical * Timer);
            }


            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(RenderSize.X, RenderSize.Y, 1);

            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_RotationZ(time_S);

            GlobalTempValues.RenderThread.TempMatrix_3.SetAs_Translation(RenderLocation.X, RenderLocation.Y, 0);

            // The transform is the product of the scaling, the Z rotation and the translation,
            // passed in that order.
            RenderMatrix.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1,
                    GlobalTempValues.RenderThread.TempMatrix_2,
                    GlobalTempValues.RenderThread.TempMatrix_3);

            GameInstance.RenderController.Render(RenderShader, RenderMatrix);
        }

        /// <summary>
        /// Blocks only while Blocking is set and the total duration has not yet elapsed.
        /// </summary>
        public bool IsBlocking { get { return Blocking && !IsDone; } }
        public bool IsDone { get { return Timer >= TotalDuration; } }
        /// <summary>
        /// True while Timer is below any of the phase durations. It can become false before IsDone
        /// when every phase ends before TotalDuration.
        /// </summary>
        public bool IsActive { get { return !(
                        Timer >= SizeDuration 
                        && Timer >= MoveDuration
                        && Timer >= SizeDuration
                        && Timer >= FadeInDuration
                        && Timer >= SpinDuration
                        && Timer >= ShakeDuration); } }
    }
}
