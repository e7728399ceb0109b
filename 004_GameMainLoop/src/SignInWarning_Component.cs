/*
 * Shows a centered, textured warning quad that only the controller passed to Begin(int) can
 * answer. Back closes it, and Accept asks Initialization to sign in that controller's gamer before
 * closing it. Init must run first, because it builds the unlit, alpha-blended quad shader and
 * loads the "sign_in_warning" texture that Render draws. Finished starts true and Begin(int)
 * clears it, so the warning reports finished until it is opened. The size, position and world
 * matrix are static, so all instances share them.
 */
using GameMainLoop;
using Base3DWrappers;
using GameObjectCollections.CharacterController;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using MadMan3DPhysics;
using Utilities;

namespace GameMainLoop
{
    public class SignInWarning_Component : GameMainLoop.MainLoopComponent
    {

        public SignInWarning_Component()
            : base()
        {

        }
        /// <summary>
        /// Stores the owning controller and lays out the quad before input is accepted.
        /// </summary>
        public void Begin(int ControllerIndex)
        {
            this.ControllerIndex = ControllerIndex;

            SetMenuPositions();

            finished = false;
        }
        public override void End()
        {
        }
        public override bool Finished
        {
            get
            {
                return this.finished;
            }
        }
        /// <summary>
        /// The layout is recomputed every frame from fixed numbers, so it stays the same.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            SetMenuPositions();
        }
        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick_L, Vector2Class AnalogueStick_R, float LTrigger, float RTrigger)
        {
        }
        /// <summary>
        /// These are static and overwritten on every draw, so instances share one world matrix and
        /// one layout.
        /// </summary>
        private static MatrixClass RenderWorld = MatrixClass.Create();
        private static Vector2Class MenuBaseSize = new Vector2Class();
        private static Vector2Class MenuPosition = new Vector2Class();
        public override void Render(float SecondsElapsed)
        {
            // Uses the render thread's shared temporary matrices, so building the
            // scale-then-translate world matrix allocates nothing per frame.
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(MenuBaseSize.X, MenuBaseSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(MenuPosition.X, MenuPosition.Y, 0);
            RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
            this.MiniMenuShader.BaseTextureID = this.BaseTextureID;
            this.GameInstance.RenderController.Render(MiniMenuShader, RenderWorld);
        }

        public override void ButtonDown(int ControllerIndex, UserInputButtons Button)
        {
            // Presses from any other controller are ignored.
            if (ControllerIndex != this.ControllerIndex)
            {
                return;
            }
            switch (Button)
            {
                case UserInputButtons.Back:
                    this.finished = true;
                    break;
                case UserInputButtons.Accept:
                    // The sign-in request is made for the controller that opened the warning,
                    // since only its presses get this far.
                    Initialization.SignInGamer(ControllerIndex);
                    this.finished = true;
                    break;
            }
        }

        public override void ButtonUp(int ControllerIndex, UserInputButtons Button)
        {
        }

        /// <summary>
        /// The warning is opened inside the main menu through Begin(int) and lives as long as the
        /// menu, so the main loop's state members do not apply to it.
        /// </summary>
        public override void Begin()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Dispose, OnCollisionBegin and MainLoopState also throw, so whatever drives this warning
        /// must avoid the base state calls.
        /// </summary>
        public override void Dispose()
        {
            throw new System.NotSupportedException();
        }

        public override void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info)
        {
            throw new System.NotSupportedException();
        }

        public override MainLoopStates MainLoopState
        {
            get { throw new System.NotSupportedException(); }
        }
        public override void Init(GameObjects.GameInstance GameInstance)
        {
            base.Init(GameInstance);

            // Builds a back-face-culled, unlit, white, alpha-blended quad that Render textures and
            // places.
            this.MiniMenuShader = new MadMan3D.Definitions.MadShaders.ShaderInfo();

            this.MiniMenuShader.CullMode = MadMan3D.Definitions.MadShaders.CullMode.Back;
            this.MiniMenuShader.Effect = MadMan3D.Definitions.MadShaders.StandardShaders.Colored;
            this.MiniMenuShader.LightingOn = false;
            this.MiniMenuShader.MaterialStruct.Diffuse.SetAs_White();
            this.MiniMenuShader.MeshPrimitive = MadMan3D.Definitions.MadMesh.MadPrimitives.Quad;
            this.MiniMenuShader.Pass = 0;
            this.MiniMenuShader.ZBuffer = MadMan3D.Definitions.MadShaders.ZBuffer.Default;
            this.MiniMenuShader.AlphaTest = 0f;
            this.MiniMenuShader.Alpha = 1f;
            this.MiniMenuShader.AlphaBlend = true;
            this.MiniMenuShader.Initialize(this.GameInstance.RenderController);
            // The texture ID stays -1 until this load runs.
            this.BaseTextureID = this.GameInstance.RenderController.LoadStandardTexture("sign_in_warning", 1);
        }

        private static void SetMenuPositions()
        {
            MenuPosition.SetValue(0, 0);

            float MenuBaseSizeY = 1;

            // Worked values: the width is 0.4 and the height is 0.24 × 16 / 9 ≈ 0.427, with the
            // quad centered at the origin.
            MenuBaseSize.SetValue(MenuBaseSizeY * 0.4f, MenuBaseSizeY * 0.24f * 16f / 9f);
        }
        private int ControllerIndex;
        /// <summary>
        /// Starts true, so the warning counts as finished until Begin(int) opens it.
        /// </summary>
        private bool finished = true;
        private int BaseTextureID = -1;
        private ShaderInfo MiniMenuShader;
    }
}
