/*
 * Drives and draws a small per-controller overlay menu: a panel with a face texture for the
 * current item and a controller number, plus volume and pan knobs for one band member or a live
 * avatar preview when an item is activated. Init builds one alpha-blended quad shader and loads
 * every texture, and Begin binds the menu to a controller and to the avatar of the player mapped
 * to it. Stick input through AnimateController and button presses through ButtonDown both go
 * through UpdateCurrentItem, which either moves the selection or adjusts the activated item.
 * Render reads that same selection, active flag and VolumeMode state, and builds each quad's world
 * matrix from static layout vectors that SetMenuPositions refreshes. The menu reports Finished
 * once Result leaves None, and the avatar renderer is swapped under a lock shared with
 * RenderAvatar.
 */
using System;
using System.Collections.Generic;
using System.Linq;



using MadMan3D.Definitions.MadShaders;
using MadShaders = MadMan3D.Definitions.MadShaders;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Base3DWrappers;

namespace GameMainLoop
{
    /// <summary>
    /// Lifecycle: Init once to build the shader and textures, then Begin(int) each time a
    /// controller opens the menu, then the Animate, AnimateController, ButtonDown and Render
    /// overrides. Finished turns true once ButtonDown sets Result. The parameterless Begin,
    /// Dispose, collision and MainLoopState members throw instead of taking part.
    /// </summary>
    public class MiniMenu : MainLoopComponent
    {

        #region initialization



        public MiniMenu()
        {



        }


        /// <summary>
        /// Texture handles stay -1 until Init loads them, and Render binds them to the shared
        /// shader, so Init must run before Render.
        /// </summary>
        int BaseTextureID = -1;
        int VolumeBGTextureID = -1;

        /// <summary>
        /// Each knob has an enabled and a disabled texture; RenderVolume uses VolumeMode to pick
        /// which knob shows as enabled, matching the knob the input currently adjusts.
        /// </summary>
        int VolumeKnobEnabledTextureID = -1;
        int VolumeKnobDisabledTextureID = -1;

        int PanKnobEnabledTextureID = -1;
        int PanKnobDisabledTextureID = -1;

        int AvatarBGTextureID = -1;



        /// <summary>
        /// Equals the number of MenuSelections values (0 to 7), and UpdateCurrentItem wraps the
        /// selection modulo this count, so adding a menu item needs both changed.
        /// </summary>
        const int MaxSelection = 8;


        /// <summary>
        /// The layout vectors are static, so every MiniMenu instance shares them. SetMenuPositions
        /// overwrites them on each Begin and Animate, and the render code only reads them.
        /// </summary>
        static Vector2Class MenuBaseSize = new Vector2Class();
        /// <summary>
        /// Panel centres are filled by RockAvatarTypes values but read by ControllerIndex in Render
        /// and CreateAvatarRender, so ControllerIndex must stay within these four entries.
        /// </summary>
        static Vector2Class[] MenuPositions = new Vector2Class[]{

            new Vector2Class(),
            new Vector2Class(),
            new Vector2Class(),
            new Vector2Class() };

        /// <summary>
        /// Each offset is added to the panel centre from MenuPositions, so every sub-quad moves
        /// with its panel.
        /// </summary>
        static Vector2Class FaceSize = new Vector2Class();
        static Vector2Class FaceOffset = new Vector2Class();


        static Vector2Class VolumeBGSize = new Vector2Class();
        static Vector2Class VolumeBGOffset = new Vector2Class();
        static Vector2Class VolumeKnobSize = new Vector2Class();
        static Vector2Class VolumeKnobOffset = new Vector2Class();
        static Vector2Class PanKnobSize = new Vector2Class();
        static Vector2Class PanKnobOffset = new Vector2Class();

        static Vector2Class AvatarBGSize = new Vector2Class();
        static Vector2Class AvatarBGOffset = new Vector2Class();

        static Vector2Class ControllerIDSize = new Vector2Class();
        static Vector2Class ControllerIDOffset = new Vector2Class();

        /// <summary>
        /// Index into every Face_*TextureIDs array; CreateTestTextures builds one-element arrays,
        /// so only 0 is in range.
        /// </summary>
        static int CurrentFaceStyle = 0;


        /// <summary>
        /// One shader object is reused for every quad: each draw sets BaseTextureID, and briefly
        /// TextureVelocity_X, before calling RenderController.Render.
        /// </summary>
        MadShaders.ShaderInfo MiniMenuShader;
        int[] Face_BassVolumeTextureIDs;
        int[] Face_DrumVolumeTextureIDs;
        int[] Face_GuitarVolumeTextureIDs;
        int[] Face_Guitar2VolumeTextureIDs;
        int[] Face_AvatarSelectTextureIDs;
        int[] Face_LogoutTextureIDs;
        int[] Face_MainMenuTextureIDs;
        int[] Face_ResumeTextureIDs;
        int[] ControllerTextureIDs;

        /// <summary>
        /// Sets all shader state before Initialize, then loads each texture through the render
        /// controller. ControllerTextureIDs is filled in the order Render indexes by
        /// ControllerIndex, 0 to 3.
        /// </summary>
        public override void Init(GameObjects.GameInstance GameInstance)
        {
            base.Init(GameInstance);

            MiniMenuShader = new MadShaders.ShaderInfo();

            MiniMenuShader.CullMode = MadShaders.CullMode.ClockWise;
            MiniMenuShader.Effect = MadShaders.StandardShaders.Textured_Colored_Lit;
            MiniMenuShader.LightingOn = false;
            MiniMenuShader.MaterialStruct.Diffuse.SetAs_White();
            MiniMenuShader.MeshPrimitive = MadMan3D.Definitions.MadMesh.MadPrimitives.Quad;
            MiniMenuShader.Pass = 0;
            MiniMenuShader.ZBuffer = MadShaders.ZBuffer.ReadWrite;
            MiniMenuShader.AlphaTest = 0;
            MiniMenuShader.Alpha = 1;
            MiniMenuShader.AlphaBlend = true;

            MiniMenuShader.Initialize(GameInstance.RenderController);

            BaseTextureID = GameInstance.RenderController.LoadStandardTexture("MMD_Base", 1);
            VolumeBGTextureID = GameInstance.RenderController.LoadStandardTexture("MMD_VolumeBG", 1);

            VolumeKnobEnabledTextureID = GameInstance.RenderController.LoadStandardTexture("MMD_VolumeKnob_Enabled", 1);
            VolumeKnobDisabledTextureID = GameInstance.RenderController.LoadStandardTexture("MMD_VolumeKnob_Disabled", 1);


            PanKnobEnabledTextureID = GameInstance.RenderController.LoadStandardTexture("MMD_PanKnob_Enabled", 1);
            PanKnobDisabledTextureID = GameInstance.RenderController.LoadStandardTexture("MMD_PanKnob_Disabled", 1);

            AvatarBGTextureID = GameInstance.RenderController.LoadStandardTexture("MMD_AvatarBG", 1);

            Face_ResumeTextureIDs = CreateTestTextures("MMD_Face_Resume");
            Face_BassVolumeTextureIDs = CreateTestTextures("MMD_Face_BassVolume");
            Face_DrumVolumeTextureIDs = CreateTestTextures("MMD_Face_DrumsVolume");
            Face_GuitarVolumeTextureIDs = CreateTestTextures("MMD_Face_GuitarVolume");
            Face_Guitar2VolumeTextureIDs = CreateTestTextures("MMD_Face_Guitar2Volume");
            Face_AvatarSelectTextureIDs = CreateTestTextures("MMD_Face_AvatarSelect");
            Face_LogoutTextureIDs = CreateTestTextures("MMD_Face_Logout");
            Face_MainMenuTextureIDs = CreateTestTextures("MMD_Face_MainMenu");

            ControllerTextureIDs = new int[]{

                GameInstance.RenderController.LoadStandardTexture("MMD_Controller1", 1),
               GameInstance.RenderController.LoadStandardTexture("MMD_Controller2", 1),
              GameInstance.RenderController.LoadStandardTexture("MMD_Controller3", 1),
              GameInstance.RenderController.LoadStandardTexture("MMD_Controller4", 1)};



        }

        /// <summary>
        /// Loads one texture under the given name with a fixed suffix and wraps it in an array, so
        /// the face can be indexed by CurrentFaceStyle.
        /// </summary>
        int[] CreateTestTextures(string name)
        {
            return new int[] { 

                GameInstance.RenderController.LoadStandardTexture(name + "_dig7", 1) };
        }

        /// <summary>
        /// Recomputes every layout vector from constants. Each height is multiplied by 16/9 so the
        /// quads keep their proportions on a widescreen aspect; for example MenuBaseSize becomes
        /// .38 by .208 × 16/9 ≈ .370. LevelRunningAvatarScaling is set back to 1 before each group,
        /// so each size comes down to its constants.
        /// </summary>
        static void SetMenuPositions()
        {
            float YLoc = -0.5f;
            // The four panel slots share the row at Y -0.5 and spread from X -0.7 to 0.7.
            MenuPositions[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Vocals].SetValue(-.7f, YLoc);
            MenuPositions[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Drums].SetValue(-0.25f, YLoc);
            MenuPositions[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Bass].SetValue(.25f, YLoc);
            MenuPositions[(int)GameObjectCollections.CharacterController.RockAvatarTypes.GuitarAndBass2].SetValue(.7f, YLoc);



            float LevelRunningAvatarScaling = 1;
            MenuBaseSize.SetValue(LevelRunningAvatarScaling * .38f, LevelRunningAvatarScaling * .208f * 16f / 9f);

            LevelRunningAvatarScaling = 1;
            FaceSize.SetValue(LevelRunningAvatarScaling * .228f, LevelRunningAvatarScaling * .088f * 16f / 9f);
            FaceOffset.SetValue(0, -.01f);

            LevelRunningAvatarScaling = 1;
            VolumeBGSize.SetValue(LevelRunningAvatarScaling * .332f, LevelRunningAvatarScaling * .408f * 16f / 9f);
            VolumeBGOffset.SetValue(0, LevelRunningAvatarScaling * .32f * 16f / 9f);

            LevelRunningAvatarScaling = 1;
            VolumeKnobSize.SetValue(LevelRunningAvatarScaling * .14f, LevelRunningAvatarScaling * .148f * 16f / 9f);
            // Knob offsets are plain constants, not scaled like the sizes around them; the volume
            // knob sits above the pan knob (.66 against .37 above the panel centre).
            VolumeKnobOffset.SetValue(-.005f, .66f);

            PanKnobSize.SetValue(LevelRunningAvatarScaling * .14f, LevelRunningAvatarScaling * .148f * 16f / 9f);
            PanKnobOffset.SetValue(-.005f, .37f);

            LevelRunningAvatarScaling = 1;
            AvatarBGSize.SetValue(LevelRunningAvatarScaling * .38f, LevelRunningAvatarScaling * .6f * 16f / 9f);
            AvatarBGOffset.SetValue(0, LevelRunningAvatarScaling * .4f * 16f / 9f);

            LevelRunningAvatarScaling = 1;
            ControllerIDSize.SetValue(LevelRunningAvatarScaling * .092f, LevelRunningAvatarScaling * .02f * 16f / 9f);
            ControllerIDOffset.SetValue(0, -LevelRunningAvatarScaling * .09f * 16f / 9f);
        }


        #endregion


        #region animation

        /// <summary>
        /// Binds the menu to one controller and must run before Animate or Render, which read
        /// ControllerIndex, AvatarAnimation and AvatarRenderer. Only the active flag is reset here,
        /// so CurrentSelection and VolumeMode keep their values from the previous opening.
        /// </summary>
        public void Begin(int ControllerIndex)
        {
            this.ControllerIndex = ControllerIndex;
            // Must come before CreateAvatarRender, which reads MenuPositions[ControllerIndex].
            SetMenuPositions();

            // Clearing Result makes Finished false again for this opening.
            Result = Results.None;
            // Reads through RunningPlayer, so the player mapped to this controller must already
            // have a CharacterNode.AvatarOverride carrying a description; a null description
            // throws just below.
            AvatarDescription = RunningPlayer.CharacterNode.AvatarOverride.AvatarDescription;

            if (AvatarDescription == null)
            {
                throw new Exception("Mini menu logic error kuhsd798");
            }

            // A fresh expression and a Celebrate animation for the preview; Animate advances the
            // animation, and RenderAvatar draws with its bone transforms.
            AvatarExpression = new AvatarExpression();
            AvatarAnimation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
            AvatarRenderer = CreateAvatarRender(ControllerIndex, AvatarDescription);


            CurrentSelection_IsActive = false;
        }

        /// <summary>
        /// Stays None while the menu is open. ButtonDown sets MenuRequest, LogoffRequest or Done,
        /// and Finished turns true as soon as it is anything else.
        /// </summary>
        public Results Result;


        /// <summary>
        /// Replaced by SetRenderAvatar and read by RenderAvatar, each under a lock on the renderer
        /// instance.
        /// </summary>
        AvatarRenderer AvatarRenderer;
        /// <summary>
        /// The avatar shown in the preview. It becomes the player's own only when Start commits it
        /// through SwitchAvatarDescription.
        /// </summary>
        AvatarDescription AvatarDescription;
        AvatarAnimation AvatarAnimation;
        AvatarExpression AvatarExpression;
        int ControllerIndex;

        /// <summary>
        /// Builds a preview renderer lit only by white ambient light, with a camera at z = -1
        /// looking at the origin and a 16:9 projection. With that camera looking along +Z, world -X
        /// shows on the right of the screen, so the panel X is negated to undo the mirror. The
        /// avatar is scaled to 0.2 and lifted 0.05.
        /// </summary>
        static AvatarRenderer CreateAvatarRender(int ControllerIndex, AvatarDescription AvatarDescription)
        {




            AvatarRenderer AvatarRenderer = new AvatarRenderer(AvatarDescription, true);
            AvatarRenderer.AmbientLightColor = new Vector3(1, 1, 1);
            AvatarRenderer.LightColor = new Vector3(0, 0, 0);
            AvatarRenderer.View = Matrix.CreateLookAt(new Vector3(0, 0, -1), new Vector3(0, 0, 0), new Vector3(0, 1, 0));
            AvatarRenderer.Projection = Matrix.CreatePerspectiveFieldOfView(1, 16.0f / 9.0f, MainLoopComponent.LevelRunningMaxTimeStep, 10);

            // Uses the AnimateThread temp matrices, keeping them apart from the RenderThread set
            // that Render and RenderAvatar write.
            GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Scaling(0.2f, 0.2f, 0.2f);
            GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_Translation(-MenuPositions[ControllerIndex].X, .05f, 0);
            GlobalTempValues.AnimateThread.TempMatrix_3.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, GlobalTempValues.AnimateThread.TempMatrix_2);
            AvatarRenderer.World = GlobalTempValues.AnimateThread.TempMatrix_3.BaseMatrix;

            return AvatarRenderer;
        }

        public override void End()
        {

        }

        /// <summary>
        /// A reused buffer that each IncrementAvatar call clears and rebuilds.
        /// </summary>
        List<AvatarDescription> LoadedAvatars = new List<AvatarDescription>();

        /// <summary>
        /// Steps the preview through the controller's own loaded avatars followed by the shared
        /// random ones, wrapping at both ends. The current avatar is found by reference; if it is
        /// missing, Index stays -1, so Direction 1 lands on entry 0. Example with 3 entries: index
        /// 2 plus 1 gives 3 % 3 = 0, and index 0 minus 1 gives -1, which becomes 2.
        /// </summary>
        void IncrementAvatar(int Direction)
        {



            int Index = -1;

            LoadedAvatars.Clear();
            LoadedAvatars.AddRange(MainLoopComponent.Initialization.GetLoadedAvatars(ControllerIndex));
            // Entries below this count are the player's own avatars, and SetRenderAvatar is told
            // whether the chosen index falls in that range.
            int InitAvatars = LoadedAvatars.Count;
            LoadedAvatars.AddRange(MainLoopComponent.LoadedRandomAvatars);
            for (int i = 0; i < LoadedAvatars.Count; i++)
            {
                if (LoadedAvatars[i] == AvatarDescription)
                {
                    Index = i;
                    break;
                }
            }

            Index += Direction;

            if (Index < 0)
            {
                Index = LoadedAvatars.Count - 1;
            }
            else
            {
                // An empty combined list makes this modulo divide by zero and throw.
                Index %= LoadedAvatars.Count;

            }



            SetRenderAvatar(LoadedAvatars[Index], Index < InitAvatars);
        }

        /// <summary>
        /// Chooses what the activated volume item adjusts: true drives volume and false drives pan.
        /// Start sets it to true, and A toggles it.
        /// </summary>
        bool VolumeMode;

        /// <summary>
        /// Creates the replacement renderer before taking the lock, so the lock only covers the
        /// field swap. The lock is on the outgoing instance, the same object RenderAvatar locks
        /// while drawing, so the swap waits for a draw that is in progress. The old renderer is
        /// disposed only after the lock is released, when the field already points at the new one.
        /// </summary>
        void SetRenderAvatar(AvatarDescription NewAvatarDescription, bool CurrentAvatarIsPlayers)
        {
            AvatarRenderer CurrentAvatarRenderer = AvatarRenderer;
            AvatarRenderer NewAvatarRenderer = CreateAvatarRender(ControllerIndex, NewAvatarDescription);

            lock (CurrentAvatarRenderer)
            {
                AvatarRenderer = NewAvatarRenderer;

            }

            CurrentAvatarRenderer.Dispose();

            AvatarDescription = NewAvatarDescription;
        }
        /// <summary>
        /// Writes the previewed avatar into the player's own avatar override. It is called only
        /// when Start leaves an active avatar selection.
        /// </summary>
        void SwitchAvatarDescription()
        {
            RunningPlayer.CharacterNode.AvatarOverride.AvatarDescription = AvatarDescription;

        }




        public override bool Finished
        {
            get { return !(Result == Results.None); }
        }

        MenuSelections CurrentSelection;

        /// <summary>
        /// With no item active, moves the selection and wraps it. C# % keeps the sign, so Resume
        /// (0) with Direction -1 gives -1, which is mapped to MainMenu (7), while MainMenu plus 1
        /// gives 8 % 8 = 0, which is Resume. With an item active, the same direction instead cycles
        /// avatars or nudges the selected band member's volume or pan.
        /// </summary>
        void UpdateCurrentItem(int Direction)
        {
            if (!CurrentSelection_IsActive)
            {
                CurrentSelection = (MenuSelections)(((int)CurrentSelection + Direction) % MaxSelection);
                if ((int)CurrentSelection < 0)
                {
                    CurrentSelection = MenuSelections.MainMenu;
                }
            }
            else
            {
                switch (CurrentSelection)
                {
                    case MenuSelections.AvatarSelect:
                        IncrementAvatar(Direction);

                        break;


                    case MenuSelections.GuitarVolume:
                    case MenuSelections.Guitar2Volume:
                    case MenuSelections.BassVolume:
                    case MenuSelections.DrumsVolume:

                        if (VolumeMode)
                        {
                            // Volume gets the reversed direction, so the input that moves the
                            // selection back (-1) raises the volume.
                            UpdateVolume(-Direction);
                        }
                        else
                        {
                            UpdatePan(Direction);
                        }

                        break;
                }
            }
        }

        bool CurrentSelection_IsActive;

        /// <summary>
        /// MaxSelection and the wrap in UpdateCurrentItem depend on the values 0 to 7, and the
        /// selection steps through the items in this order.
        /// </summary>
        enum MenuSelections { Resume = 0, AvatarSelect = 1, GuitarVolume = 2, Guitar2Volume = 3, BassVolume = 4, DrumsVolume = 5, Logout = 6, MainMenu = 7 }
        enum ItemModes { Playing, LoopOn, LoopOff }
        public enum Results { None = 0, MenuRequest = 1, SwitchRequest = 2, LogoffRequest = 3, Done = 4 }

        /// <summary>
        /// Looks the player up through ControllerPlayerMap on every access, so it follows the
        /// current mapping for ControllerIndex.
        /// </summary>
        GameObjectCollections.CharacterController.RockAvatar RunningPlayer
        {
            get { return MainLoopComponent.Running_Players[MainLoopComponent.ControllerPlayerMap[ControllerIndex]]; }
        }

        /// <summary>
        /// Seconds left before the stick may move the selection again. AnalogueActive records
        /// whether the stick was held since the last Animate.
        /// </summary>
        float AnaloguStickTimer = 0;
        bool AnalogueActive = false;

        /// <summary>
        /// Refreshes the layout, advances the preview animation, then runs the stick repeat timer.
        /// If no stick input set AnalogueActive since the last Animate, the timer is zeroed so a
        /// released stick keeps no pending delay. The flag is then cleared for the next round.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            SetMenuPositions();

            TimeSpan AnimationTimeElapsed = TimeSpan.FromMilliseconds(SecondsElapsed * 1000);
            AvatarAnimation.Update(AnimationTimeElapsed, true);

            AnaloguStickTimer -= SecondsElapsed;
            if (!AnalogueActive)
            {
                AnaloguStickTimer = 0;
            }

            AnalogueActive = false;

        }

        /// <summary>
        /// Sums the left stick axes into one level, so up or right both read as positive; X 0.4 and
        /// Y 0.3 give 0.7. Once the timer runs out, a level above AnaloguStickMin steps back (-1)
        /// and one below -0.3 steps forward (+1), each restarting a 0.5 second delay, so a held
        /// stick repeats every half second. While the delay runs, a level at or beyond
        /// AnaloguStickMin only marks the stick as active, which stops Animate from resetting the
        /// timer.
        /// </summary>
        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Vector2Class AnalogueStick_L, Vector2Class AnalogueStick_R, float LTrigger, float RTrigger)
        {
            float AnalogueLevel = (AnalogueStick_L.Y + AnalogueStick_L.X);

            // Strictly below zero: a timer that Animate set to 0 opens only after a later Animate
            // has subtracted elapsed time.
            if (AnaloguStickTimer < 0)
            {
                if (AnalogueLevel > AnaloguStickMin)
                {
                    UpdateCurrentItem(-1);
                    AnaloguStickTimer = .5f;
                    AnalogueActive = true;
                }
                else if (AnalogueLevel < -.3f)
                {

                    UpdateCurrentItem(1);
                    AnaloguStickTimer = .5f;
                    AnalogueActive = true;

                }
            }
            else
            {
                if (Math.Abs(AnalogueLevel) >= AnaloguStickMin)
                {
                    AnalogueActive = true;
                }
            }


        }




        #endregion

        #region rendering

        /// <summary>
        /// A shared static scratch matrix. Each quad's scale-then-translate product is written into
        /// it just before that quad is drawn.
        /// </summary>
        static MatrixClass RenderWorld = MatrixClass.Create();

        /// <summary>
        /// Draws in a fixed order: panel base, face for the current item, controller number, then
        /// the activated item's extra quads. Each is a unit quad scaled by a layout size and moved
        /// to the panel centre plus an offset. AlphaBlend is on, so later quads blend over earlier
        /// ones.
        /// </summary>
        public override void Render(float SecondsElapsed)
        {
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(MenuBaseSize.X, MenuBaseSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(MenuPositions[ControllerIndex].X, MenuPositions[ControllerIndex].Y, 0);
            RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
            MiniMenuShader.BaseTextureID = BaseTextureID;
            GameInstance.RenderController.Render(MiniMenuShader, RenderWorld);


            #region face material
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(FaceSize.X, FaceSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(
                MenuPositions[ControllerIndex].X + FaceOffset.X,
                MenuPositions[ControllerIndex].Y + FaceOffset.Y, 0);
            RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);

            switch (CurrentSelection)
            {
                case MenuSelections.Resume:
                    MiniMenuShader.BaseTextureID = Face_ResumeTextureIDs[CurrentFaceStyle];
                    break;
                case MenuSelections.GuitarVolume:
                    MiniMenuShader.BaseTextureID = Face_GuitarVolumeTextureIDs[CurrentFaceStyle];

                    break;
                case MenuSelections.Guitar2Volume:
                    MiniMenuShader.BaseTextureID = Face_Guitar2VolumeTextureIDs[CurrentFaceStyle];

                    break;
                case MenuSelections.BassVolume:
                    MiniMenuShader.BaseTextureID = Face_BassVolumeTextureIDs[CurrentFaceStyle];

                    break;
                case MenuSelections.DrumsVolume:
                    MiniMenuShader.BaseTextureID = Face_DrumVolumeTextureIDs[CurrentFaceStyle];

                    break;
                case MenuSelections.Logout:
                    MiniMenuShader.BaseTextureID = Face_LogoutTextureIDs[CurrentFaceStyle];

                    break;
                case MenuSelections.MainMenu:
                    MiniMenuShader.BaseTextureID = Face_MainMenuTextureIDs[CurrentFaceStyle];

                    break;
                case MenuSelections.AvatarSelect:
                    MiniMenuShader.BaseTextureID = Face_AvatarSelectTextureIDs[CurrentFaceStyle];
                    break;
                // Not reached while CurrentSelection holds one of the eight values that
                // UpdateCurrentItem produces.
                default:
                    throw new Exception("mini menu : bad mode olsihjo8");
            }

            // Picks whose volume marker is shown, by the same RockAvatarTypes lookups that
            // RenderVolume uses further down.
            switch (CurrentSelection)
            {
                case MenuSelections.BassVolume:
                    MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Bass].VolumeMarkerVisible = true;
                    break;
                case MenuSelections.DrumsVolume:
                    MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Drums].VolumeMarkerVisible = true;
                    break;
                case MenuSelections.Guitar2Volume:
                    MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.GuitarAndBass2].VolumeMarkerVisible = true;
                    break;
                case MenuSelections.GuitarVolume:
                    MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Guitar].VolumeMarkerVisible = true;
                    break;
            }

            // An active item scrolls the face texture sideways. The velocity is set back to 0
            // right after this draw, so no other quad scrolls.
            if (CurrentSelection_IsActive)
            {
                MiniMenuShader.TextureVelocity_X = 1;
            }

            GameInstance.RenderController.Render(MiniMenuShader, RenderWorld);
            MiniMenuShader.TextureVelocity_X = 0;




            #endregion



            #region controller - ID number
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(ControllerIDSize.X, ControllerIDSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(
                MenuPositions[ControllerIndex].X + ControllerIDOffset.X,
                MenuPositions[ControllerIndex].Y + ControllerIDOffset.Y, 0);
            RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
            // ControllerTextureIDs holds four entries, so this index needs ControllerIndex from 0
            // to 3.
            MiniMenuShader.BaseTextureID = ControllerTextureIDs[ControllerIndex];
            GameInstance.RenderController.Render(MiniMenuShader, RenderWorld);
            #endregion


            // Only an activated item adds its own quads: volume items show that band member's
            // knobs, and avatar selection shows the preview.
            if (CurrentSelection_IsActive)
            {
                switch (CurrentSelection)
                {
                    case MenuSelections.GuitarVolume:
                        RenderVolume(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Guitar]);
                        break;
                    case MenuSelections.Guitar2Volume:

                        RenderVolume(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.GuitarAndBass2]);

                        break;
                    case MenuSelections.BassVolume:
                        RenderVolume(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Bass]);

                        break;
                    case MenuSelections.DrumsVolume:
                        RenderVolume(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Drums]);

                        break;
                    case MenuSelections.AvatarSelect:
                        RenderAvatar();
                        break;
                }
            }






        }

        /// <summary>
        /// Draws the background, then two knobs rotated from the member's current Volume and Pan;
        /// the knob that VolumeMode selects uses its enabled texture.
        /// </summary>
        void RenderVolume(GameObjectCollections.CharacterController.RockAvatar RockAvatar)
        {

            #region VOLUME BG MODEL
            float Volume = RockAvatar.Volume;
            float Pan = RockAvatar.Pan;

            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(VolumeBGSize.X, VolumeBGSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(MenuPositions[ControllerIndex].X + VolumeBGOffset.X, MenuPositions[ControllerIndex].Y + VolumeBGOffset.Y, 0);
            RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
            MiniMenuShader.BaseTextureID = VolumeBGTextureID;
            GameInstance.RenderController.Render(MiniMenuShader, RenderWorld);
            #endregion





            #region VOLUME KNOB MODEL

            // Volume maps to a rotation of 1.75 + (2π - 0.5) × (1 - Volume) radians: Volume 1
            // gives 1.75, Volume 0.5 about 4.64, and Volume 0 about 7.53.
            float rangeStart = 1.75f;
            float rangeEnd = Utilities.FloatMath.PI * 2 - .5f;


            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Scaling(VolumeKnobSize.X, VolumeKnobSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_RotationZ(rangeStart + (rangeEnd) * (1 - Volume));
            GlobalTempValues.RenderThread.TempMatrix_3.SetAs_Translation(
                MenuPositions[ControllerIndex].X + VolumeKnobOffset.X,
                MenuPositions[ControllerIndex].Y + VolumeKnobOffset.Y, 0);

            // The rotation comes first in the product, ahead of the scale and translation the
            // other quads use, so the knob turns before it is sized and placed.
            RenderWorld.SetAs_Multiply(
                GlobalTempValues.RenderThread.TempMatrix_1,
                GlobalTempValues.RenderThread.TempMatrix_2,
                GlobalTempValues.RenderThread.TempMatrix_3);
            if (VolumeMode)//is enabled
            {
                MiniMenuShader.BaseTextureID = VolumeKnobEnabledTextureID;
            }
            else
            {
                MiniMenuShader.BaseTextureID = VolumeKnobDisabledTextureID;
            }

            GameInstance.RenderController.Render(MiniMenuShader, RenderWorld);

            #endregion


            #region PAN KNOB MODEL
            // Pan in -1..1 is first mapped to 0..1 by .5 + .5 × Pan, so the angle is -π/2 + π × (1
            // - that). Pan -1 gives π/2, Pan 0 gives 0, and Pan 1 gives -π/2.
            rangeEnd = Utilities.FloatMath.PI;//180
            rangeStart = -.5f * rangeEnd;


            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Scaling(PanKnobSize.X, PanKnobSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_RotationZ(rangeStart + (rangeEnd) * (1 - (.5f + .5f * Pan)));
            GlobalTempValues.RenderThread.TempMatrix_3.SetAs_Translation(
                MenuPositions[ControllerIndex].X + PanKnobOffset.X,
                MenuPositions[ControllerIndex].Y + PanKnobOffset.Y, 0);
            RenderWorld.SetAs_Multiply(
                GlobalTempValues.RenderThread.TempMatrix_1,
                GlobalTempValues.RenderThread.TempMatrix_2,
                GlobalTempValues.RenderThread.TempMatrix_3);

            if (!VolumeMode)//is enabled
            {
                MiniMenuShader.BaseTextureID = PanKnobEnabledTextureID;
            }
            else
            {
                MiniMenuShader.BaseTextureID = PanKnobDisabledTextureID;
            }

            GameInstance.RenderController.Render(MiniMenuShader, RenderWorld);

            #endregion
        }
        /// <summary>
        /// Sends the change to the band member that matches the current volume item; any other
        /// selection does nothing.
        /// </summary>
        void UpdateVolume(int Direction)
        {
            switch (CurrentSelection)
            {
                case MenuSelections.GuitarVolume:
                    UpdateVolume(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Guitar], Direction);
                    break;
                case MenuSelections.Guitar2Volume:
                    UpdateVolume(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.GuitarAndBass2], Direction);
                    break;
                case MenuSelections.BassVolume:
                    UpdateVolume(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Bass], Direction);
                    break;
                case MenuSelections.DrumsVolume:
                    UpdateVolume(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Drums], Direction);
                    break;
            }
        }
        /// <summary>
        /// Moves volume by LevelRunningMaxTimeStep per call in the given direction and clamps it to
        /// 0..1, so each stick repeat or button step changes it by that fixed amount, whatever the
        /// frame time.
        /// </summary>
        void UpdateVolume(GameObjectCollections.CharacterController.RockAvatar RockAvatar, int Direction)
        {
            float delta = LevelRunningMaxTimeStep;
            float Volume = RockAvatar.Volume;
            Volume += Direction * delta;

            Volume = Math.Max(0, Math.Min(1, Volume));
            RockAvatar.Volume = Volume;
        }
        /// <summary>
        /// Sends the change to the band member that matches the current volume item; any other
        /// selection does nothing.
        /// </summary>
        void UpdatePan(int Direction)
        {
            switch (CurrentSelection)
            {
                case MenuSelections.GuitarVolume:
                    UpdatePan(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Guitar], Direction);
                    break;
                case MenuSelections.Guitar2Volume:
                    UpdatePan(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.GuitarAndBass2], Direction);
                    break;
                case MenuSelections.BassVolume:
                    UpdatePan(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Bass], Direction);
                    break;
                case MenuSelections.DrumsVolume:
                    UpdatePan(MainLoopComponent.Running_Players[(int)GameObjectCollections.CharacterController.RockAvatarTypes.Drums], Direction);
                    break;
            }
        }
        /// <summary>
        /// Moves pan by 0.2 per call and clamps it to -1..1; for example 0.9 + 0.2 = 1.1 is stored
        /// as 1, and ten steps cover the full range.
        /// </summary>
        void UpdatePan(GameObjectCollections.CharacterController.RockAvatar RockAvatar, int Direction)
        {
            float delta = .2f;
            float Pan = RockAvatar.Pan;
            Pan += Direction * delta;

            Pan = Math.Max(-1, Math.Min(1, Pan));
            RockAvatar.Pan = Pan;
        }
        /// <summary>
        /// Draws the preview background, then the avatar under the renderer's lock, so
        /// SetRenderAvatar cannot swap it out while this draw holds the lock. Nothing is drawn
        /// until IsLoaded is true, and any exception from Draw is written to the console while the
        /// frame carries on.
        /// </summary>
        void RenderAvatar()
        {
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(AvatarBGSize.X, AvatarBGSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(MenuPositions[ControllerIndex].X + AvatarBGOffset.X, MenuPositions[ControllerIndex].Y + AvatarBGOffset.Y, 0);
            RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);
            MiniMenuShader.BaseTextureID = AvatarBGTextureID;
            GameInstance.RenderController.Render(MiniMenuShader, RenderWorld);


            lock (AvatarRenderer)
            {
                if (AvatarRenderer.IsLoaded)
                {
                    try
                    {
                        AvatarRenderer.Draw(AvatarAnimation.BoneTransforms, AvatarExpression);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }
            }

        }
        #endregion



        /// <summary>
        /// Start acts on the current item. Resume, Logout and MainMenu set Result and so close the
        /// menu; volume items toggle activation and always start in volume mode; avatar selection
        /// commits the preview when it leaves the active state. The other buttons back out, cycle,
        /// create or assign avatars, and most of them act only while an item is active.
        /// </summary>
        public override void ButtonDown(int ControllerIndex, GameObjectCollections.CharacterController.UserInputButtons Button)
        {
            switch (Button)
            {



                case GameObjectCollections.CharacterController.UserInputButtons.Start:

                    switch (CurrentSelection)
                    {
                        case MenuSelections.MainMenu:
                            Result = Results.MenuRequest;
                            break;
                        case MenuSelections.Logout:
                            Result = Results.LogoffRequest;

                            break;
                        case MenuSelections.Resume:
                            Result = Results.Done;
                            break;
                        case MenuSelections.GuitarVolume:
                        case MenuSelections.Guitar2Volume:
                        case MenuSelections.BassVolume:
                        case MenuSelections.DrumsVolume:
                            VolumeMode = true;
                            CurrentSelection_IsActive = !CurrentSelection_IsActive;
                            break;
                        case MenuSelections.AvatarSelect:
                            if (CurrentSelection_IsActive)
                            {
                                SwitchAvatarDescription();
                            }

                            CurrentSelection_IsActive = !CurrentSelection_IsActive;
                            break;
                    }


                    break;
                case GameObjectCollections.CharacterController.UserInputButtons.A:
                    switch (CurrentSelection)
                    {
                        case MenuSelections.AvatarSelect:
                            if (CurrentSelection_IsActive)
                            {
                                // Creates a random avatar, passes it to
                                // MainLoopComponent.AddRandomAvatar and previews it; it becomes
                                // the player's own only if Start then commits it.
                                AvatarDescription NewAvatarDescription = AvatarDescription.CreateRandom();
                                MainLoopComponent.AddRandomAvatar(NewAvatarDescription);
                                SetRenderAvatar(NewAvatarDescription, false);
                            }
                            break;
                        case MenuSelections.GuitarVolume:
                        case MenuSelections.Guitar2Volume:
                        case MenuSelections.BassVolume:
                        case MenuSelections.DrumsVolume:
                            if (CurrentSelection_IsActive)
                            {
                                VolumeMode = !VolumeMode;
                            }
                            break;
                    }

                    break;

                case GameObjectCollections.CharacterController.UserInputButtons.X:
                    switch (CurrentSelection)
                    {
                        case MenuSelections.AvatarSelect:
                            if (CurrentSelection_IsActive)
                            {
                                IncrementAvatar(1);
                            }
                            break;
                    }
                    break;

                // The first press leaves the active item, and a press with nothing active closes
                // the menu.
                case GameObjectCollections.CharacterController.UserInputButtons.LeftStickButton:
                    if (CurrentSelection_IsActive)
                    {
                        CurrentSelection_IsActive = false;
                    }
                    else
                    {
                        Result = Results.Done;
                    }
                    break;
                case GameObjectCollections.CharacterController.UserInputButtons.Up:
                    if (!CurrentSelection_IsActive)
                    {
                        Result = Results.Done;
                    }
                    break;

                // In active avatar selection, Left, Right, Down and RightStickButton assign the
                // preview to the Drums, GuitarAndBass2, Vocals and Bass slots; otherwise they move
                // the selection.
                case GameObjectCollections.CharacterController.UserInputButtons.Left:
                    if (CurrentSelection == MenuSelections.AvatarSelect && CurrentSelection_IsActive)
                    {
                        SetAvatarAsNPC(GameObjectCollections.CharacterController.RockAvatarTypes.Drums);

                    }
                    else
                    {
                        UpdateCurrentItem(-1);
                    }
                    break;

                case GameObjectCollections.CharacterController.UserInputButtons.Right:
                    if (CurrentSelection == MenuSelections.AvatarSelect && CurrentSelection_IsActive)
                    {
                        SetAvatarAsNPC(GameObjectCollections.CharacterController.RockAvatarTypes.GuitarAndBass2);
                    }
                    else
                    {
                        UpdateCurrentItem(-1);
                    }
                    break;

                case GameObjectCollections.CharacterController.UserInputButtons.Down:
                    if (CurrentSelection == MenuSelections.AvatarSelect && CurrentSelection_IsActive)
                    {
                        SetAvatarAsNPC(GameObjectCollections.CharacterController.RockAvatarTypes.Vocals);
                    }
                    else
                    {
                        UpdateCurrentItem(1);
                    }
                    break;

                case GameObjectCollections.CharacterController.UserInputButtons.RightStickButton:
                    if (CurrentSelection == MenuSelections.AvatarSelect && CurrentSelection_IsActive)
                    {
                        SetAvatarAsNPC(GameObjectCollections.CharacterController.RockAvatarTypes.Bass);
                    }
                    else
                    {
                        UpdateCurrentItem(1);
                    }
                    break;


            }
        }

        /// <summary>
        /// Puts the previewed avatar on another band slot. It does nothing when the preview is the
        /// controller's own avatar, or when a player is active in that slot. A slot that has an
        /// override gets its description replaced; otherwise a new Avatar goes to the slot's
        /// AvatarOverride, and whatever that returns is passed to DisposeAvatar.
        /// </summary>
        void SetAvatarAsNPC(GameObjectCollections.CharacterController.RockAvatarTypes RockAvatarType)
        {
            if (MainLoopComponent.Initialization.GetAvatar(ControllerIndex) == AvatarDescription)//player cannot replace itself
            {
                return;
            }

            if (MainLoopComponent.Running_Players[(int)RockAvatarType].HasActivePlayer)
            {
                return;
            }

            if (MainLoopComponent.Running_Players[(int)RockAvatarType].CharacterNode.AvatarOverride != null)
            {
                MainLoopComponent.Running_Players[(int)RockAvatarType].CharacterNode.AvatarOverride.AvatarDescription = AvatarDescription;
            }
            else
            {
                MainLoopComponent.DisposeAvatar(MainLoopComponent.Running_Players[(int)RockAvatarType].AvatarOverride(new Avatar(GameInstance, AvatarDescription)));

            }



        }

        /// <summary>
        /// Button releases are ignored; all menu input acts on press.
        /// </summary>
        public override void ButtonUp(int ControllerIndex, GameObjectCollections.CharacterController.UserInputButtons Button)
        {

        }

        /// <summary>
        /// The menu is opened per controller through Begin(int) and lives as long as its level, so
        /// the main loop's state members do not apply to it.
        /// </summary>
        public override void Begin()
        {
            throw new NotSupportedException();
        }

        public override void Dispose()
        {
            throw new NotSupportedException();
        }

        public override void OnCollisionBegin(MadMan3DPhysics.Body Body1, MadMan3DPhysics.Body Body2, Utilities.ExtendableArray<MadMan3DPhysics.ContactInfo> Info)
        {
            throw new NotSupportedException();
        }

        public override MainLoopStates MainLoopState
        {
            get { throw new NotSupportedException(); }
        }
    }
}
