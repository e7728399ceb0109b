/*
 * Defines an abstract base class for the game's main-loop stages, its shared static state, and
 * three stages built on it. The shared state includes the controller-to-character map, camera
 * spots, running characters, the shadow centre and bounded avatar queues. TrialTimer draws a
 * 60-second countdown overlay, and SignInCheck_Component shows a yes/no prompt for one controller
 * until a choice sets Result. AvatarsWalkIn_Component steps physics and the scene and runs the
 * full render pipeline until every running character has finished entering. Each stage keeps the
 * GameInstance given to Init and draws through it, so Init has to run before Render, and Begin
 * resets the per-use state that Animate and Finished read.
 */
using System;
using System.Collections.Generic;
using GameObjects;
using GameObjectCollections.CharacterController;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using MadMan3DPhysics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Base3DWrappers;
using Utilities;
using GameObjectCollections;
using GameObjectCollections.Level;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;


namespace GameMainLoop
{
    /// <summary>
    /// Subclasses implement the per-stage hooks; the statics here are shared by every stage, so a
    /// value set by one stage is seen by the next.
    /// </summary>
    public abstract class MainLoopComponent
    {
        public static InitializationInterface Initialization;
        /// <summary>
        /// Keys into CameraSpots; each key maps to a list of spots.
        /// </summary>
        public enum CameraSpotTypes
        {
            MainMenu,
            StageCenter,
            CraneCam,
            GroundCam,
            WideCam,
            Guitar1,
            Guitar2,
            Bass,
            Drums,
            Help,
            RUSure
        }

        public const string FriendMessage = "Have you played Avatar's Rock? It lets you and up to three friends create a rock band with your custom Xbox 360 Avatars! It's compatible with Guitar Hero and Rock Band controllers too! It's in the Indie Games section of the game marketplace.";
        public static bool TimeProbe = false;
        public static bool DebugContinuousLevelMode = false;
        protected GameInstance GameInstance;
        public static Random Random = new Random();
        protected static ColorClass WhiteColor = ColorClass.CreateAs_White();
        protected static ColorClass BlackColor = ColorClass.CreateAs_Black();
        protected static Vector3Class EmptyVector = Vector3Class.Create(0, 0, 0);
        protected static MatrixClass FullScreenTransform = MatrixClass.CreateAsScaling(2, 2, 1);
        /// <summary>
        /// Must be filled before AvatarsWalkIn_Component.Begin, which reads the first entry of the
        /// StageCenter list and throws if that key or entry is absent.
        /// </summary>
        public static Dictionary<CameraSpotTypes, List<CameraSpot>> CameraSpots;
        /// <summary>
        /// Set from the active camera spot in AvatarsWalkIn_Component.Begin and used as the centre
        /// of the shadow-map pass in its Render.
        /// </summary>
        public static Vector3Class CurrentShadowCenter = Vector3Class.Create();
        public static List<GameParticleMachine> PyroPMs = new List<GameParticleMachine>();
        public static Dictionary<String, LightGroup> LightGroupings;

        /// <summary>
        /// Indexed by controller index; each value is an index into Running_Players, or -1 when
        /// that controller has no character. The four entries match PlayerCount.
        /// </summary>
        public static int[] ControllerPlayerMap = new int[] { -1, -1, -1, -1 };

        public abstract MainLoopStates MainLoopState { get; }
        public abstract void Begin();
        public abstract bool Finished { get; }
        public abstract void End();
        public abstract void Dispose();
        public abstract void Animate(float SecondsElapsed);
        public abstract void AnimateController(int ControllerIndex, float SecondsElapsed, Base3DWrappers.Vector2Class AnalogueStick_L, Base3DWrappers.Vector2Class AnalogueStick_R, float LTrigger, float RTrigger);
        public abstract void Render(float SecondsElapsed);
        public abstract void ButtonDown(int ControllerIndex, UserInputButtons Button);
        public abstract void ButtonUp(int ControllerIndex, UserInputButtons Button);
        public abstract void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info);


        public static Dictionary<RockAvatarTypes, Vector3Class> CharacterStartPositions = new Dictionary<RockAvatarTypes, Vector3Class>();

        /// <summary>
        /// Reverse lookup of ControllerPlayerMap that returns the first controller mapped to
        /// PlayerIndex, or -1. For example, with the map {-1, 2, -1, -1}, GetController(2) returns
        /// 1. Passing -1 returns the first controller with no character.
        /// </summary>
        public static int GetController(int PlayerIndex)
        {
            for (int f = 0; f < MainLoopComponent.ControllerPlayerMap.Length; f++)
                if (MainLoopComponent.ControllerPlayerMap[f] == PlayerIndex)
                    return f;

            return -1;
        }

        public static bool DemoVersion = true;

        /// <summary>
        /// Used as the walk-in stage's MaxTimeStep, which is lower than the base default of 0.5.
        /// </summary>
        protected const float LevelRunningMaxTimeStep = 0.1f;
        /// <summary>
        /// Seconds between repeated selection moves while an analogue stick is held.
        /// </summary>
        protected const float AnalogueStickSampleInterval = .5f;
        /// <summary>
        /// Dead zone: stick totals whose magnitude is below 0.3 do not move a menu selection.
        /// </summary>
        protected const float AnaloguStickMin = .3f;

        public const int PlayerCount = 4;

        /// <summary>
        /// Indexed by character index; must be assigned before FindOpenCharacter or the walk-in
        /// stage is used.
        /// </summary>
        public static RockAvatar[] Running_Players;

        public virtual void Init(GameInstance GameInstance)
        {
            this.GameInstance = GameInstance;
        }

        public virtual float MaxTimeStep
        {
            get
            {
                return 0.5f;
            }
        }

        /// <summary>
        /// Searches forward, one slot at a time.
        /// </summary>
        public static int FindOpenCharacter(int CurrentCharacterIndex)
        {
            return MainLoopComponent.FindOpenCharacter(CurrentCharacterIndex, 1);
        }

        /// <summary>
        /// Visits each slot once, starting with the neighbour in the given direction and wrapping
        /// around, with the current slot checked last. It returns the first slot with no active
        /// player, or -1 if all are taken. For example, with 4 slots, current 0 and Direction -1,
        /// the order is 3, 2, 1 and then 0. An empty array skips the loop and returns -1.
        /// </summary>
        public static int FindOpenCharacter(int CurrentCharacterIndex, int Direction)
        {
            for (int f = 0; f < MainLoopComponent.Running_Players.Length; f++)
            {
                int IndexToCheck = (Direction * (f + 1)) + CurrentCharacterIndex;

                // C# remainder keeps the sign of the left operand (-1 % 4 is -1), so negatives are
                // first raised into range.
                while (IndexToCheck < 0)
                    IndexToCheck += MainLoopComponent.Running_Players.Length;

                IndexToCheck %= MainLoopComponent.Running_Players.Length;

                if (!MainLoopComponent.Running_Players[IndexToCheck].HasActivePlayer)
                    return IndexToCheck;
            }

            return -1;
        }

        public virtual void OnControllerSignedIn(int ControllerIndex)
        {
        }


        /// <summary>
        /// Bounded to the 11 most recent entries: only when the count reaches 11 is the oldest
        /// removed before the add.
        /// </summary>
        protected static List<AvatarDescription> LoadedRandomAvatars = new List<AvatarDescription>();
        protected static void AddRandomAvatar(AvatarDescription avd)
        {
            if (LoadedRandomAvatars.Count > 10)
                LoadedRandomAvatars.RemoveAt(0);

            LoadedRandomAvatars.Add(avd);
        }

        /// <summary>
        /// Avatars passed to DisposeAvatar are held here and disposed only once they are the oldest
        /// of more than ten queued.
        /// </summary>
        private static List<Avatar> DisposingAvatars = new List<Avatar>();

        /// <summary>
        /// Null is ignored. Any other argument must be an Avatar, or the cast throws
        /// InvalidCastException after the oldest queued avatar may already have been disposed.
        /// </summary>
        protected static void DisposeAvatar(AvatarInterface AV)
        {
            if (AV == null)
                return;

            // With 11 queued, the oldest is disposed and dropped before the new one is added, so
            // at most 11 stay undisposed.
            if (DisposingAvatars.Count > 10)
            {
                DisposingAvatars[0].Dispose();
                DisposingAvatars.RemoveAt(0);
            }

            DisposingAvatars.Add((Avatar)AV);
        }

        /// <summary>
        /// Does nothing for a controller mapped to -1.
        /// </summary>
        public void PlayerLogOff(int ControllerIndex)
        {
            if (ControllerPlayerMap[ControllerIndex] >= 0)
                DeactivateCharacter(ControllerIndex, ControllerPlayerMap[ControllerIndex]);
        }

        /// <summary>
        /// The controller is unmapped first; clearing HasActivePlayer then makes the slot
        /// selectable again by FindOpenCharacter. CharacterIndex is not checked against the map.
        /// </summary>
        public virtual void DeactivateCharacter(int ControllerIndex, int CharacterIndex)
        {
            ControllerPlayerMap[ControllerIndex] = -1;
            Running_Players[CharacterIndex].AvatarOverride(null);
            Running_Players[CharacterIndex].HasActivePlayer = false;
        }
    }

    /// <summary>
    /// Countdown overlay that starts at 60 seconds and draws a background panel with the remaining
    /// whole seconds. It stops drawing once Finished is true. Dispose, OnCollisionBegin and
    /// MainLoopState throw NotSupportedException, so the owner must not call them on this stage.
    /// </summary>
    public class TrialTimer : MainLoopComponent
    {
        MadMan3D.Definitions.MadShaders.ShaderInfo TrialShader;
        int[] NumeralTextureIDs;

        int BaseTextureID = -1;
        string BaseTexture = "TrialTex";
        /// <summary>
        /// Position matches digit value: NumeralTextureIDs[d] is the texture drawn for digit d.
        /// </summary>
        string[] NumeralTextures = new string[] { "Numeral_000", "Numeral_001", "Numeral_002", "Numeral_003", "Numeral_004", "Numeral_005", "Numeral_006", "Numeral_007", "Numeral_008", "Numeral_009" };

        /// <summary>
        /// Sets up one unlit, alpha-blended, textured plane shader that ignores the depth buffer
        /// and is reused for every quad. It also loads the background and the ten digit textures;
        /// Render depends on all of these.
        /// </summary>
        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);

            TrialShader = new MadMan3D.Definitions.MadShaders.ShaderInfo();
            TrialShader.CullMode = CullMode.None;
            TrialShader.Effect = StandardShaders.Textured;
            TrialShader.LightingOn = false;
            TrialShader.MaterialStruct.Diffuse.SetAs_White();
            TrialShader.MeshPrimitive = MadPrimitives.Plane;
            TrialShader.Pass = 0;
            TrialShader.ZBuffer = ZBuffer.Ignore;
            TrialShader.AlphaTest = 0;
            TrialShader.Alpha = 1;
            TrialShader.AlphaBlend = true;
            TrialShader.Initialize(GameInstance.RenderController);

            BaseTextureID = GameInstance.RenderController.LoadStandardTexture(BaseTexture, 1);

            NumeralTextureIDs = new int[NumeralTextures.Length];
            for (int f = 0; f < NumeralTextures.Length; f++)
                NumeralTextureIDs[f] = GameInstance.RenderController.LoadStandardTexture(NumeralTextures[f], 1);
        }

        private static Vector2Class BGSize = new Vector2Class();
        private static Vector2Class BGOffset = new Vector2Class();
        private static Vector2Class NumeralSize = new Vector2Class();
        private static Vector2Class NumeralOffset = new Vector2Class();
        /// <summary>
        /// Static layout shared by every TrialTimer, recomputed in Begin and each Animate. Heights
        /// carry a 16/9 factor. BGSize is (0.8, about 0.249), NumeralSize is (0.08, about 0.228),
        /// and the digits sit at Y 0.5, which is 0.2 below the panel offset of 0.7.
        /// </summary>
        private static void SetValues()
        {
            float Scale = 1;
            BGSize.SetValue(Scale * .8f, Scale * .14f * 16f / 9f);
            BGOffset.SetValue(0, .7f);
            NumeralSize.SetValue(Scale * .08f, Scale * .128f * 16f / 9f);
            NumeralOffset.SetValue(0, BGOffset.Y - .2f);
        }

        /// <summary>
        /// Instance scratch state reused by every DrawNumber call.
        /// </summary>
        Vector2Class NumeralLocation = new Vector2Class();
        MatrixClass NumeralMatrix = MatrixClass.Create();
        ExtendableArray<int> NumeralInts = new ExtendableArray<int>(10);
        /// <summary>
        /// Splits Number into digits with the least significant first, then draws the first digit
        /// at ULLocation and each later one one letter-width further left, so the number's last
        /// digit sits at ULLocation. For example, 42 yields [2, 4]: 2 is drawn at X and 4 at X -
        /// 0.08. Negative input draws nothing, and 0 draws a single "0" because the do-while runs
        /// once.
        /// </summary>
        private void DrawNumber(int Number, Vector2Class ULLocation, Vector2Class LetterSize)
        {
            if (Number < 0)
                return;

            this.NumeralInts.Clear();
            do
            {
                // Remainder without %: for 42, Number becomes 4 and Ints_Index becomes 42 - 40 =
                // 2.
                int Ints_Index = Number;
                Number /= 10;
                Ints_Index -= Number * 10;
                this.NumeralInts.Add(Ints_Index);
            } while (Number > 0);

            NumeralLocation.X = ULLocation.X;
            NumeralLocation.Y = ULLocation.Y;

            for (int f = 0; f < this.NumeralInts.Count; f++)
            {
                // Combines the per-digit scaling with its translation into NumeralMatrix before
                // drawing.
                GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(LetterSize.X, LetterSize.Y, 1);
                NumeralMatrix.SetAs_Translation(NumeralLocation.X, NumeralLocation.Y, 0);
                NumeralMatrix.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, NumeralMatrix);


                // The shared shader's texture is switched per quad, so this must be set before
                // each Render call.
                TrialShader.BaseTextureID = NumeralTextureIDs[this.NumeralInts[f]];
                GameInstance.RenderController.Render(TrialShader, NumeralMatrix);

                NumeralLocation.X -= LetterSize.X;
            }
        }

        public TrialTimer()
        {
        }

        private bool finished;
        float Timer;
        /// <summary>
        /// Each use restarts the full 60 seconds.
        /// </summary>
        public override void Begin()
        {
            finished = false;
            Timer = 60;
            SetValues();
        }

        public override void End()
        {
        }

        public override bool Finished
        {
            get
            {
                return finished;
            }
        }

        /// <summary>
        /// Once Timer goes below zero the stage finishes and later calls return early.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            if (finished)
                return;

            Timer -= SecondsElapsed;
            if (Timer < 0)
            {
                finished = true;
            }

            SetValues();
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Base3DWrappers.Vector2Class AnalogueStick_L, Base3DWrappers.Vector2Class AnalogueStick_R, float LTrigger, float RTrigger)
        {
        }


        private static MatrixClass RenderWorld = MatrixClass.Create();
        /// <summary>
        /// Draws the background panel scaled and moved to BGOffset, then the seconds value over it.
        /// </summary>
        public override void Render(float SecondsElapsed)
        {
            if (finished)
                return;

            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(BGSize.X, BGSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(BGOffset.X, BGOffset.Y, 0);
            RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);

            TrialShader.BaseTextureID = BaseTextureID;
            GameInstance.RenderController.Render(TrialShader, RenderWorld);

            // The cast truncates, so 59.5 seconds shows 59 and 0.3 shows 0; the first frame after
            // Begin shows 60.
            DrawNumber((int)Timer, NumeralOffset, NumeralSize);

        }

        public override void ButtonDown(int ControllerIndex, UserInputButtons Button)
        {
            
        }

        public override void ButtonUp(int ControllerIndex, UserInputButtons Button)
        {
            
        }

        /// <summary>
        /// Calling this throws.
        /// </summary>
        public override void Dispose()
        {
            throw new NotSupportedException();
        }

        public override void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info)
        {
            throw new NotSupportedException();
        }

        public override MainLoopStates MainLoopState
        {
            get { throw new NotSupportedException(); }
        }
    }



    /// <summary>
    /// Yes/no prompt for one controller, drawn at one of four horizontal slots chosen by that
    /// controller's index, with the controller's label. Stick, d-pad and analogue input toggle the
    /// highlighted option, A confirms it and LeftFaceButton2 answers No. Finished is true once
    /// Result leaves None. It must be started with Begin(int); the parameterless Begin throws.
    /// </summary>
    public class SignInCheck_Component : MainLoopComponent
    {
        public enum Results
        {
            None,
            Yes,
            No
        }
        enum MenuSelections
        {
            Yes,
            No,
        }
        /// <summary>
        /// Count of MenuSelections values, used as the modulus when stepping the selection.
        /// </summary>
        const int MaxSelection = 2;

        MadMan3D.Definitions.MadShaders.ShaderInfo MiniMenuShader;
        int[] ControllerTextureIDs;

        public SignInCheck_Component.Results Result;
        int ControllerIndex;
        MenuSelections CurrentSelection;
        int YesBaseTextureID = -1;
        int NoBaseTextureID = -1;
        /// <summary>
        /// Texture for the prompt with the current option highlighted.
        /// </summary>
        private int BaseTextureID
        {
            get
            {
                switch (CurrentSelection)
                {
                    case MenuSelections.No:
                        return NoBaseTextureID;
                    case MenuSelections.Yes:
                        return YesBaseTextureID;
                    default:
                        throw new Exception("SignInCheck logic error kbjusd89");
                }
            }
        }


        public override void Init(GameInstance GameInstance)
        {
            base.Init(GameInstance);
            MiniMenuShader = new MadMan3D.Definitions.MadShaders.ShaderInfo();
            MiniMenuShader.CullMode = CullMode.None;
            MiniMenuShader.Effect = StandardShaders.Textured;
            MiniMenuShader.LightingOn = false;
            MiniMenuShader.MaterialStruct.Diffuse.SetAs_White();
            MiniMenuShader.MeshPrimitive = MadPrimitives.Plane;
            MiniMenuShader.Pass = 0;
            MiniMenuShader.ZBuffer = ZBuffer.Ignore;
            MiniMenuShader.AlphaTest = 0;
            MiniMenuShader.Alpha = 1;
            MiniMenuShader.AlphaBlend = true;
            MiniMenuShader.Initialize(GameInstance.RenderController);

            YesBaseTextureID = GameInstance.RenderController.LoadStandardTexture("SignInCheckYes", 1);
            NoBaseTextureID = GameInstance.RenderController.LoadStandardTexture("SignInCheckNo", 1);

            ControllerTextureIDs = new int[] {
                GameInstance.RenderController.LoadStandardTexture("MMD_Controller1", 1),
                GameInstance.RenderController.LoadStandardTexture("MMD_Controller2", 1),
                GameInstance.RenderController.LoadStandardTexture("MMD_Controller3", 1),
                GameInstance.RenderController.LoadStandardTexture("MMD_Controller4", 1) };
        }

        private static Vector2Class MenuBaseSize = new Vector2Class();
        /// <summary>
        /// One position per controller; ControllerIndex indexes this array and
        /// ControllerTextureIDs, so it must be 0 to 3.
        /// </summary>
        private static Vector2Class[] MenuPositions = new Vector2Class[] { new Vector2Class(), new Vector2Class(), new Vector2Class(), new Vector2Class() };
        private static Vector2Class ControllerIDSize = new Vector2Class();
        private static Vector2Class ControllerIDOffset = new Vector2Class();
        /// <summary>
        /// Slots at X -0.7, -0.25, 0.25 and 0.7, all at Y 0. The panel is (0.412, about 1.067), and
        /// the controller label is (0.144, about 0.044), offset about 0.444 on Y from its panel.
        /// </summary>
        private static void SetMenuPositions()
        {
            float Y = 0;
            MenuPositions[0].SetValue(-.7f, Y);
            MenuPositions[1].SetValue(-.25f, Y);
            MenuPositions[2].SetValue(.25f, Y);
            MenuPositions[3].SetValue(.7f, Y);


            float Scale = 1f;
            MenuBaseSize.SetValue(Scale * .412f, Scale * .6f * 16f / 9f);

            Scale = 1;
            ControllerIDSize.SetValue(Scale * .144f, Scale * .025f * 16f / 9f);
            ControllerIDOffset.SetValue(0, Scale * .25f * 16f / 9f);
        }

        public SignInCheck_Component()
        {
        }

        public override void Begin()
        {
            throw new NotSupportedException();
        }
        /// <summary>
        /// Clears Result but not CurrentSelection, so the highlight from a previous use carries
        /// over; the field starts at Yes.
        /// </summary>
        public void Begin(int ControllerIndex)
        {
            this.ControllerIndex = ControllerIndex;
            SignInCheck_Component.SetMenuPositions();
            this.Result = SignInCheck_Component.Results.None;
        }

        public override void End()
        {
        }

        public override bool Finished { get
            {
                return (Result != Results.None);
            }
        }

        /// <summary>
        /// With two options any step of ±1 toggles. Yes + 1 gives 1 % 2 = No, No + 1 gives 0 = Yes,
        /// No - 1 gives 0 = Yes, and Yes - 1 gives -1 % 2 = -1, which the check turns into No.
        /// </summary>
        private void UpdateCurrentItem(int Direction)
        {
            CurrentSelection = (MenuSelections)(((int)CurrentSelection + Direction) % MaxSelection);
            if ((int)CurrentSelection < 0)
                CurrentSelection = MenuSelections.No;
        }
        /// <summary>
        /// Counts the stick timer down, and if no stick input was seen since the last Animate, pins
        /// it to 0. That value fails the &lt; 0 test in AnimateController until the next Animate
        /// lowers it. AnalogueActive is cleared so later AnimateController calls must set it again.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            SignInCheck_Component.SetMenuPositions();
            AnaloguStickTimer -= SecondsElapsed;
            if (!AnalogueActive)
                AnaloguStickTimer = 0;
            AnalogueActive = false;
        }

        float AnaloguStickTimer = 0;
        bool AnalogueActive = false;
        /// <summary>
        /// The ControllerIndex argument is not used here or in ButtonDown, so input from any
        /// controller passed in moves this prompt. Holding the stick repeats the move about every
        /// 0.5 seconds through the shared timer.
        /// </summary>
        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Base3DWrappers.Vector2Class AnalogueStick_L, Base3DWrappers.Vector2Class AnalogueStick_R, float LTrigger, float RTrigger)
        {
            // Up or right adds positively. X 0.4 with Y 0 gives 0.4, above 0.3, so the selection
            // steps by -1, while a diagonal of X -0.5 and Y 0.5 sums to 0 and does nothing.
            float LeftTotal = AnalogueStick_L.Y + AnalogueStick_L.X;
            if (AnaloguStickTimer < 0)
            {
                if (LeftTotal > SignInCheck_Component.AnaloguStickMin)
                {
                    this.UpdateCurrentItem(-1);
                    AnaloguStickTimer = MainLoopComponent.AnalogueStickSampleInterval;
                    AnalogueActive = true;
                }
                else if (LeftTotal < -SignInCheck_Component.AnaloguStickMin)
                {
                    this.UpdateCurrentItem(1);
                    AnaloguStickTimer = MainLoopComponent.AnalogueStickSampleInterval;
                    AnalogueActive = true;
                }
            }
            else
                if (Math.Abs(LeftTotal) >= SignInCheck_Component.AnaloguStickMin)
                    AnalogueActive = true;

        }
        private static MatrixClass RenderWorld = MatrixClass.Create();
        /// <summary>
        /// Draws the panel at this controller's slot, then the controller label offset from it,
        /// reusing the shader with a different texture each time.
        /// </summary>
        public override void Render(float SecondsElapsed)
        {
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(MenuBaseSize.X, MenuBaseSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(MenuPositions[ControllerIndex].X, MenuPositions[ControllerIndex].Y, 0);
            RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);

            MiniMenuShader.BaseTextureID = BaseTextureID;
            GameInstance.RenderController.Render(MiniMenuShader, SignInCheck_Component.RenderWorld);


            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(ControllerIDSize.X, ControllerIDSize.Y, 1);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_Translation(MenuPositions[ControllerIndex].X + ControllerIDOffset.X, MenuPositions[ControllerIndex].Y + ControllerIDOffset.Y, 0);
            RenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, GlobalTempValues.RenderThread.TempMatrix_2);

            MiniMenuShader.BaseTextureID = ControllerTextureIDs[ControllerIndex];
            GameInstance.RenderController.Render(MiniMenuShader, SignInCheck_Component.RenderWorld);


        }

        /// <summary>
        /// A commits the highlighted option and LeftFaceButton2 answers No directly; left and right
        /// step the selection, and other buttons are ignored.
        /// </summary>
        public override void ButtonDown(int ControllerIndex, UserInputButtons Button)
        {
            switch (Button)
            {
                case UserInputButtons.A:
                    switch (this.CurrentSelection)
                    {
                        case MenuSelections.Yes:
                            Result = Results.Yes;
                            break;
                        case MenuSelections.No:
                            Result = Results.No;
                            break;
                    }
                    break;
                case UserInputButtons.LeftStickLeft:
                case UserInputButtons.DpadLeft:
                    UpdateCurrentItem(-1);
                    break;
                case UserInputButtons.LeftStickRight:
                case UserInputButtons.DpadRight:
                    UpdateCurrentItem(1);
                    break;
                case UserInputButtons.LeftFaceButton2:
                    Result = Results.No;
                    break;
            }
        }

        public override void ButtonUp(int ControllerIndex, UserInputButtons Button)
        {
        }

        public override void Dispose()
        {
            throw new NotSupportedException();
        }

        public override void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info)
        {
            throw new NotSupportedException();
        }

        public override MainLoopStates MainLoopState
        {
            get { throw new NotSupportedException(); }
        }
    }

    /// <summary>
    /// Stage where the characters walk on. Begin unpauses the scene, picks the stage-centre camera
    /// and shadow centre, and starts the walk-in sound and one random applause clip. Animate steps
    /// physics and the scene until every running character's entry animation is done, and End
    /// pauses the scene again.
    /// </summary>
    public class AvatarsWalkIn_Component : MainLoopComponent
    {
        private bool finished;
        GameObjects.SoundWrapper WalkInSound;
        protected SoundWrapper[] Applauses;
        public override void Init(GameObjects.GameInstance GameInstance)
        {
            base.Init(GameInstance);
            WalkInSound = new SoundWrapper(GameInstance, new EntityNameStruct("avatars_walk", "avatarsrocksounds"));
            Applauses = new SoundWrapper[] {
                     new SoundWrapper(GameInstance, new EntityNameStruct("Applause_001", "avatarsrocksounds")),
                     new SoundWrapper(GameInstance, new EntityNameStruct("Applause_002", "avatarsrocksounds")),
                     new SoundWrapper(GameInstance, new EntityNameStruct("Applause_003", "avatarsrocksounds"))
                };
            
        }

        public override void Begin()
        {
            this.finished = false;

            GCUtilities.UnPauseScene(GameInstance);
            // Every Running_Players entry must be a GameCharacter or the cast throws.
            for(int f = 0; f < MainLoopComponent.Running_Players.Length; f++)
                ((GameCharacter)MainLoopComponent.Running_Players[f]).ClearButtons();

            // The shadow centre is copied from the same spot so Render's shadow pass follows this
            // camera.
            MainLoopComponent.CameraSpots[CameraSpotTypes.StageCenter][0].Activate(GameInstance, false);
            MainLoopComponent.CurrentShadowCenter.SetValue(MainLoopComponent.CameraSpots[CameraSpotTypes.StageCenter][0].ShadowCenter);

            WalkInSound.Play(false);
            // Next(3) returns 0, 1 or 2, choosing one of the three applause clips.
            int chosenApplause = MainLoopComponent.Random.Next(Applauses.Length);
            Applauses[chosenApplause].Reset();
            Applauses[chosenApplause].Play(false);

        }

        public override void End()
        {
            GCUtilities.PauseScene(GameInstance);
        }

        public override void Dispose()
        {
            WalkInSound.Dispose();
        }

        /// <summary>
        /// An empty Running_Players leaves allEntered true, so the stage finishes on its first
        /// Animate. The flag is computed before this frame's physics and scene step.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            bool allEntered = true;
            for (int f = 0; f < MainLoopComponent.Running_Players.Length; f++)
            {
                if (!MainLoopComponent.Running_Players[f].EnterAnimationFinished)
                    allEntered = false;
            }
            finished = allEntered;
            
            // Collision release and post-release events run before the physics step, the scene
            // animates after physics with the same elapsed time, and pre-release events run last.
            this.GameInstance.Scene.ReleaseCollisions();
            this.GameInstance.Scene.PostReleaseEvents();
            this.GameInstance.PhysicsWorld.Animate(SecondsElapsed);
            this.GameInstance.Scene.Animate(SecondsElapsed);
            this.GameInstance.Scene.PreReleaseEvents();
        }

        public override void AnimateController(int ControllerIndex, float SecondsElapsed, Base3DWrappers.Vector2Class AnalogueStick_L, Base3DWrappers.Vector2Class AnalogueStick_R, float LTrigger, float RTrigger)
        {
        }

        /// <summary>
        /// Each RenderController stage call is followed by the matching Scene draw call, in the
        /// order 0, 0b, 1 to 7. The shadow stage uses CurrentShadowCenter, and BlackColor is passed
        /// to the scene stage.
        /// </summary>
        public override void Render(float SecondsElapsed)
        {

            this.GameInstance.RenderController.BeginRender_0_ShadowMap(MainLoopComponent.CurrentShadowCenter);
            this.GameInstance.Scene.Draw_0_Shadows();
            this.GameInstance.RenderController.BeginRender_0b_Reflections();
            this.GameInstance.Scene.Draw_0b_Reflections();
            this.GameInstance.RenderController.BeginRender_1_Scene(MainLoopComponent.BlackColor);
            this.GameInstance.Scene.Draw_1_Initial(SecondsElapsed);
            this.GameInstance.RenderController.BeginRender_2_SceneRedraw();
            this.GameInstance.Scene.Draw_2_RedrawInitial(SecondsElapsed);
            this.GameInstance.RenderController.BeginRender_3_Lighting();
            this.GameInstance.Scene.Draw_3_Lighting();
            this.GameInstance.RenderController.BeginRender_4_Splatter();
            this.GameInstance.Scene.Draw_4_Splatter();
            this.GameInstance.RenderController.BeginRender_5_AlphaBlendedScene();
            this.GameInstance.Scene.Draw_5_AlphaBlended();
            this.GameInstance.RenderController.BeginRender_6_FinalImageWarping();
            this.GameInstance.Scene.Draw_6_Warp();
            this.GameInstance.RenderController.BeginRender_7_PostRendering();
            this.GameInstance.Scene.Draw_7_Post();
        }

        public override void ButtonDown(int ControllerIndex, UserInputButtons Button)
        {
            
        }

        public override void ButtonUp(int ControllerIndex, UserInputButtons Button)
        {
        }

        public override void OnCollisionBegin(Body Body1, Body Body2, ExtendableArray<ContactInfo> Info)
        {

        }

        public override bool Finished
        {
            get
            {
                return this.finished;
            }
        }

        public override MainLoopStates MainLoopState
        {
            get
            {
                return MainLoopStates.AvatarsWalkIn;
            }
        }

        /// <summary>
        /// Uses the 0.1 level cap instead of the base 0.5.
        /// </summary>
        public override float MaxTimeStep
        {
            get
            {
                return MainLoopComponent.LevelRunningMaxTimeStep;
            }
        }
    }
}
