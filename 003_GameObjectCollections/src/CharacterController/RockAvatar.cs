/*
 * Drives a band-member avatar that plays guitar, bass or drum sounds and animations in time with a
 * shared loop clock. The constructors build the riff and animation data either from arguments or
 * from a binary stream, and Write emits the same fields in the same order. Init then preloads
 * animations, prepares sounds, and registers OnLoop with AvatarLoopMachine. Each bar, OnLoop plays
 * a background riff from a letter progression while no player is active. Button presses map to
 * fret combinations that PlayNote turns into foreground riffs and face expressions. Animate picks
 * idle animations based on how many notes were played in the previous bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity;
using GameObjects;
using Base3DWrappers;
using GameObjects.Connections;
using System.IO;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity;
using MadMan3D.Definitions;
using Utilities;

namespace GameObjectCollections.CharacterController
{
    /// <summary>
    /// A character with per-instrument setup. Background looping riffs are suppressed while
    /// HasActivePlayer is set, and the player's notes are then played as foreground riffs.
    /// </summary>
    public class RockAvatar : UserCharacter
    {
        /// <summary>
        /// Shared by all avatars. When true, idle animation choice switches to the high-intensity
        /// set for avatars with no player or with a busy player.
        /// </summary>
        public static bool PlayEnabled = false;
        /// <summary>
        /// The numeric values are used as keys in ForegroundFretInfo and are serialized as single
        /// bytes, so renumbering breaks saved data.
        /// </summary>
        public enum Frets
        {
            EMPTY = 0,
            G = 1, R = 2, Y = 3, B = 4, O = 5,
            PAIR_GR = 6, PAIR_RY = 7, PAIR_YB = 8, PAIR_BO = 9,
            SKIP1_GY = 10, SKIP1_RB = 11, SKIP1_YO = 12,
            TRI_GRY = 13, TRI_RYB = 14, TRI_YBO = 15,
            QUAD_GRYB = 16, QUAD_RYBO = 17
        };
        /// <summary>
        /// Must equal the number of Frets values (0 through 17). InitForegroundSounds and
        /// DisposeForegroundSounds loop over exactly this many keys.
        /// </summary>
        public const int FretCount = 18;

        /// <summary>
        /// One generator shared by every avatar, used for idle animation choice and random
        /// expressions.
        /// </summary>
        protected static Random Random = new Random();

        /////////////// Volume Marker

        ShaderInfo VolumeMarkerShader;
        /// <summary>
        /// Draw-list entry for this avatar at the AlwaysPresentTransition level. Its presence makes
        /// Draw get called at that level, where the marker is rendered.
        /// </summary>
        AlphaMeshClass VolumeMarkerAMC;
        /// <summary>
        /// Must be set again before every frame in which the marker should show, because
        /// RenderVolumeMarker clears it after drawing.
        /// </summary>
        public bool VolumeMarkerVisible = false;
        /// <summary>
        /// Static, so all avatars share one world matrix. Each render overwrites it.
        /// </summary>
        static MatrixClass VolumeMarkerRenderWorld = MatrixClass.Create();

        /// <summary>
        /// Sets up an unlit, alpha-blended, animated rectangle with the depth buffer off, so the
        /// icon draws over scene geometry. Called last in Init.
        /// </summary>
        void InitVolumeMarker()
        {
            VolumeMarkerShader = new ShaderInfo();
            VolumeMarkerShader.CullMode = MadMan3D.Definitions.MadShaders.CullMode.CullCounterClockwise;
            VolumeMarkerShader.Effect = StandardShaders.Basic;
            VolumeMarkerShader.LightingOn = false;
            VolumeMarkerShader.MaterialStruct.Diffuse.SetAs_White();
            VolumeMarkerShader.MeshPrimitive = MadPrimitives.PRIMITIVE_RECTANGLE_PIECE;
            VolumeMarkerShader.Pass = 0;

            VolumeMarkerShader.ZBuffer = MadMan3D.Definitions.MadShaders.ZBuffer.Off;
            VolumeMarkerShader.AlphaTest = 0.0f;
            VolumeMarkerShader.Alpha = 1.0f;
            VolumeMarkerShader.AlphaBlend = true;
            VolumeMarkerShader.AnimatedTextureName = "vol_icon";
            VolumeMarkerShader.frameRate = 0.2f;

            VolumeMarkerShader.Initialize(GameInstance.RenderController);

            VolumeMarkerAMC = new AlphaMeshClass(this, float.MaxValue);
        }

        /// <summary>
        /// Builds the marker's world matrix from scratch values on the render thread. These scratch
        /// values are overwritten here, so callers must not hold values in them across this call.
        /// </summary>
        public void RenderVolumeMarker()
        {
            // First fills VolumeMarkerRenderWorld with a camera-facing billboard at the head; the
            // temporaries passed here are only scratch space.
            Utilities3D.Billboard(GameInstance.RenderController.Camera, HeadConnection.Position,
                VolumeMarkerRenderWorld, GlobalTempValues.RenderThread.TempMatrix_1,
                GlobalTempValues.RenderThread.TempMatrix_2, GlobalTempValues.RenderThread.TempVector3_1);

            // The temporaries are then reused as scale (0.3 wide and high), a half-turn about Y,
            // and a translation 0.8 units above the head.
            GlobalTempValues.RenderThread.TempMatrix_1.SetAs_Scaling(0.3f, 0.3f, 1.0f);
            GlobalTempValues.RenderThread.TempMatrix_2.SetAs_RotationY( FloatMath.PI );
            GlobalTempValues.RenderThread.TempVector3_1.SetValue(HeadConnection.Position);
            GlobalTempValues.RenderThread.TempVector3_1.Y += 0.8f;
            GlobalTempValues.RenderThread.TempMatrix_3.SetAs_Translation(GlobalTempValues.RenderThread.TempVector3_1);
            // Scale, then flip, then billboard orientation, then lift above the head. The
            // billboard matrix is an input here and also receives the result.
            VolumeMarkerRenderWorld.SetAs_Multiply(GlobalTempValues.RenderThread.TempMatrix_1, 
                GlobalTempValues.RenderThread.TempMatrix_2, VolumeMarkerRenderWorld, GlobalTempValues.RenderThread.TempMatrix_3);

            GameInstance.RenderController.Render(VolumeMarkerShader, VolumeMarkerRenderWorld);

            // One-shot flag: the marker stays hidden on later frames unless VolumeMarkerVisible is
            // set again.
            VolumeMarkerVisible = false;
        }
        ////////
        public ConnectionSphere HeadConnection;

        /// <summary>
        /// Adds the marker entry after the base drawables, so the renderer calls Draw with
        /// AlwaysPresentTransition for this avatar.
        /// </summary>
        public override void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels)
        {
            base.GetDrawableObjects(MeshLevels);
            MeshLevels[(int)DrawOrder.AlwaysPresentTransition].Add(VolumeMarkerAMC);
        }

        /// <summary>
        /// All levels except AlwaysPresentTransition go to the base. At that level only the marker
        /// is drawn, and the base is not called.
        /// </summary>
        public override void Draw(DrawOrder Level)
        {
            if (Level != DrawOrder.AlwaysPresentTransition)
            {
                base.Draw(Level);
                return;
            }

            if(VolumeMarkerVisible )
                RenderVolumeMarker();
        }

        /// <summary>
        /// Shared final setup for both constructors. It requires AniBody or deserialized data to be
        /// in place already, because CharacterNode, the sound lists and the animation lists are
        /// read here.
        /// </summary>
        void Init()
        {
            // OnLoop receives bar ticks and ResetLoop is the stop callback. Both check Disposed,
            // because the registration is not undone in Dispose.
            AvatarLoopMachine.Instance.RegisterForLoop(OnLoop, ResetLoop);
            HeadConnection = CharacterNode.GetConnection("Head");
	    
            // Preloads every valid animation so that later foreground switches do not have to load
            // them at play time.
            if (EnterAnimation.IsValid(GameInstance))
                CharacterNode.LoadAnimationIntoMemory(EnterAnimation.Animation);

            for (int c = 0; c < IdleAnimations_HighIntensity.Count; c++)
            {
                if (IdleAnimations_HighIntensity[c].IsValid(GameInstance))
                    CharacterNode.LoadAnimationIntoMemory(IdleAnimations_HighIntensity[c].Animation);
            }

            for (int c = 0; c < IdleAnimations_LowIntensity.Count; c++)
            {
                if (IdleAnimations_LowIntensity[c].IsValid(GameInstance))
                    CharacterNode.LoadAnimationIntoMemory(IdleAnimations_LowIntensity[c].Animation);
            }

            if ( testAni != null )
                CharacterNode.LoadAnimationIntoMemory(testAni.Animation);

            InitLoopingSounds();
            InitForegroundSounds();
            InitAnimations();

            // Mesh 0 is hidden and chosen as the render mesh for every type. Each known type also
            // hides mesh 2.
            CharacterNode.AvatarHideMeshes.Add(0);
            CharacterNode.AvatarRenderMesh = 0;

            // Drums measure height from the model and take one-button-per-pad input. The other
            // types measure from the connections. Any other enum value throws and stops
            // construction.
            switch (RockAvatarType)
            {
                case RockAvatarTypes.Drums:
                    CharacterNode.AvatarHeightMode = GameAnimatedBody.AvatarHeightModes.ModelHeight;
                    CharacterNode.AvatarHideMeshes.Add(2);
                    DrumStyleButton = true;
                    break;
                case RockAvatarTypes.Guitar:
                    CharacterNode.AvatarHeightMode = GameAnimatedBody.AvatarHeightModes.ConnectsHeight;
                    CharacterNode.AvatarHideMeshes.Add(2);
                    break;
		case RockAvatarTypes.Guitar2:
                    CharacterNode.AvatarHeightMode = GameAnimatedBody.AvatarHeightModes.ConnectsHeight;
                    CharacterNode.AvatarHideMeshes.Add(2);
                    break;
                case RockAvatarTypes.Bass:
                    CharacterNode.AvatarHeightMode = GameAnimatedBody.AvatarHeightModes.ConnectsHeight;
                    CharacterNode.AvatarHideMeshes.Add(2);
                    break;
                default:
                    throw new Exception("RockAvatar logic error kushe987");
            }

            InitVolumeMarker();
        }

        ////// FOREGROUND ANIMATION INFO
        
        public List<Dictionary<int,RiffInfo>> ForegroundFretInfo = new List<Dictionary<int, RiffInfo>>(); // key of frets enum

        ////// LOOPING INFO

        public List<RiffInfo> LoopingSoundInfo = new List<RiffInfo>();
        /// <summary>
        /// One string per song. Each character is a bar, decoded by ResetProgressions into an index
        /// into LoopingSoundInfo.
        /// </summary>
        public List<string> LoopingSoundProgressionStrings = new List<string>();

        ////// ANIMATION INFO

	float EnterOffset
	{
		// Start offset passed to LoadForegroundAnimation for the enter animation, chosen per
		// instrument. An unknown type throws.
		get
		{
		     	switch(RockAvatarType)
		     	{
		            case RockAvatarTypes.Guitar:
				    return 0;
			    case RockAvatarTypes.Drums:
				    return 2;
			    case RockAvatarTypes.Bass:
				    return 3;
		            case RockAvatarTypes.Guitar2:
				    return 0;
			    default:
				    throw new Exception("Bad Rock Avatar Type xhi9-90");
			}
		}
	}

        public AnimationInfo BGAnimation = new AnimationInfo();
        public AnimationInfo EnterAnimation = new AnimationInfo();
        public List<AnimationInfo> IdleAnimations_LowIntensity = new List<AnimationInfo>();
        public List<AnimationInfo> IdleAnimations_HighIntensity = new List<AnimationInfo>();

        /// <summary>
        /// Starts the looping background animation and, if present, the enter animation as
        /// foreground. With no collection nodes it does nothing.
        /// </summary>
        protected void InitAnimations()
        {
            if (CollectionNodes.Length < 1)
                return;

            if (BGAnimation.IsValid(GameInstance))
                CharacterNode.LoadBackgroundAnimation(BGAnimation, 0.0f, true);

            if (EnterAnimation.IsValid(GameInstance))
            {
                CharacterNode.LoadForegroundAnimation(EnterAnimation, EnterOffset, 0.2f);
                // Poses the bones at the start of the enter animation right away, so the first
                // frame does not show the default pose before blending.
                CharacterNode.SetBonesFromAnimation(EnterAnimation, 0);
            }
        }

        /// <summary>
        /// Chooses an idle animation only while nothing else owns the foreground: not while a test
        /// animation is set and not during a foreground clip such as the enter animation.
        /// </summary>
        protected void AnimateAnimations(float SecondsElapsed)
        {
            if (CollectionNodes.Length < 1)
                return;

            if (testAni != null)
                return;

            if (CharacterNode.HasForegroundAni)
                return;

            // With play on and no player, prob 1.0 starts a high-intensity idle on every call that
            // reaches here. With a busy player (more than one note last bar) or otherwise, prob is
            // the frame time. For example, 0.016 s gives a 1.6% chance per frame, about one start
            // per second.
            if (PlayEnabled && !HasActivePlayer)
                AnimateAnimations(SecondsElapsed, IdleAnimations_HighIntensity, 1.0f);
            else if (PlayEnabled && PlayFrequency > 0.2f)
                AnimateAnimations(SecondsElapsed, IdleAnimations_HighIntensity, SecondsElapsed);
            else AnimateAnimations(SecondsElapsed, IdleAnimations_LowIntensity, SecondsElapsed);
        }

        /// <summary>
        /// NextDouble is below 1, so prob of 1 or more always passes. The pick is uniform over the
        /// list, and invalid entries just skip this frame.
        /// </summary>
        protected void AnimateAnimations(float SecondsElapsed, List<AnimationInfo> IdleAnimations, float prob)
        {
            if (IdleAnimations.Count == 0)
                return;

            if (Random.NextDouble() > prob)
                return;

            AnimationInfo anifo = IdleAnimations[Random.Next(IdleAnimations.Count)];

            if( anifo.IsValid(GameInstance) )
                CharacterNode.LoadForegroundAnimation( anifo, 0.2f, 0.2f );
        }

        ///// MEMBER FIELDS

        float volume = 0.9f;
        int currentLoopRiffID = -1;
        bool loopEnabled = true;
        public RockAvatarTypes RockAvatarType;
        /// <summary>
        /// The switch timer limits expression changes to one per 2 seconds. The reset timer returns
        /// the face to Normal 3 seconds after the last change.
        /// </summary>
        protected float ResetExpressionTimer = 0, SwitchExpressionTimer = 0; protected const float ResetExpressionTime = 3, SwitchExpressionTime = 2;
        AnimationInfo testAni = null;
        /// <summary>
        /// Pool for random expressions in PlayNote. It includes Normal, so a note can leave the
        /// face unchanged.
        /// </summary>
        protected AvatarExpressions[] RockAvatarExpressions = new AvatarExpressions[]
        {
            AvatarExpressions.Normal,
            AvatarExpressions.Joy1, AvatarExpressions.PWND, AvatarExpressions.Relax, AvatarExpressions.Teeth,
            AvatarExpressions.XTend, AvatarExpressions.Snarl1, AvatarExpressions.Snarl2, AvatarExpressions.Snarl3, AvatarExpressions.Snarl4
        };
        public bool DrumStyleButton;
        /// <summary>
        /// Decoded per-song bar lists. Entries are riff indices or one of the negative codes below,
        /// and are rebuilt from the strings by ResetProgressions.
        /// </summary>
        protected int[][] LoopProgressions;
        /// <summary>
        /// -1 means a silent bar, -2 means restart the song from bar 0, and -3 means the song has
        /// ended.
        /// </summary>
        protected const int ProgressionEmptyInt = -1, ProgressionResetInt = -2, ProgressionSongOverInt = -3;
        protected RiffInfo CurrentFGRiff;
        protected int CurrentFretSet;
        /// <summary>
        /// NotesCurrentBar counts PlayNote calls and is moved into NotesLastBar at each bar start
        /// by OnLoop. PlayFrequency reads the previous bar's value.
        /// </summary>
        int NotesLastBar = 0;
        int NotesCurrentBar = 0;

        public float Pan = 0.0f;

        public bool HasActivePlayer = false;

        /// <summary>
        /// Builds a new avatar around an animated body. One empty fret set is added so that index 0
        /// exists for PlayNote; InitForegroundSounds fills it with blank riffs.
        /// </summary>
        public RockAvatar(GameInstance GameInstance, GameAnimatedBody AniBody, RockAvatarTypes RockAvatarType)
            : base(GameInstance)
        {
            this.RockAvatarType = RockAvatarType;

            ForegroundFretInfo.Add(new Dictionary<int, RiffInfo>());

            AddObject(AniBody);

            Init();
        }
        /// <summary>
        /// Reads fields in exactly the order Write emits them, after the base data. The three
        /// trailing booleans are read and discarded.
        /// </summary>
        public RockAvatar(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            RockAvatarType = (RockAvatarTypes)breader.ReadByte();
            Pan = breader.ReadSingle();

            int count = breader.ReadInt32();
            for (int groupIt = 0; groupIt < count; groupIt++)
            {
                ForegroundFretInfo.Add(new Dictionary<int, RiffInfo>());
                int count2 = breader.ReadInt32();
                for (int c = 0; c < count2; c++)
                {
                    Frets fret = (Frets)breader.ReadByte();
                    // Frets come in as bytes. A fret repeated within a set replaces the earlier
                    // entry instead of throwing.
                    ForegroundFretInfo[groupIt][(int)fret] = new RiffInfo(GameInstance, breader);
                }
            }
            count = breader.ReadInt32();
            for (int c = 0; c < count; c++)
            {
                LoopingSoundInfo.Add(new RiffInfo(GameInstance, breader));
            }
            count = breader.ReadInt32();
            for (int c = 0; c < count; c++)
            {
                LoopingSoundProgressionStrings.Add(breader.ReadString());
            }
            BGAnimation = new AnimationInfo(GameInstance, breader);
            EnterAnimation = new AnimationInfo(GameInstance, breader);
            count = breader.ReadInt32();
            for (int c = 0; c < count; c++)
            {
                IdleAnimations_LowIntensity.Add(new AnimationInfo(GameInstance, breader));
            }
            count = breader.ReadInt32();
            for (int c = 0; c < count; c++)
            {
                IdleAnimations_HighIntensity.Add(new AnimationInfo(GameInstance, breader));
            }
            DrumStyleButton = breader.ReadBoolean();
            breader.ReadBoolean();
            breader.ReadBoolean();
            breader.ReadBoolean();
            Init();
        }
        /// <summary>
        /// Mirror of the reading constructor: any change to the order or types here must be made
        /// there too, or old and new data will misparse.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write((byte)RockAvatarType);
            bwriter.Write(Pan);
            bwriter.Write(ForegroundFretInfo.Count);

            for (int groupIt = 0; groupIt < ForegroundFretInfo.Count; groupIt++)
            {
                bwriter.Write(ForegroundFretInfo[groupIt].Count);
                // Fret keys are stored as one byte each, which holds because every key is a Frets
                // value below 18.
                foreach (int fret in ForegroundFretInfo[groupIt].Keys)
                {
                    bwriter.Write((byte)fret);
                    ForegroundFretInfo[groupIt][fret].Write(bwriter);
                }
            }
            bwriter.Write(LoopingSoundInfo.Count);
            for (int c = 0; c < LoopingSoundInfo.Count; c++)
            {
                LoopingSoundInfo[c].Write(bwriter);
            }
            bwriter.Write(LoopingSoundProgressionStrings.Count);
            for (int c = 0; c < LoopingSoundProgressionStrings.Count; c++)
            {
                bwriter.Write(LoopingSoundProgressionStrings[c]);
            }
            BGAnimation.Write(bwriter);
            EnterAnimation.Write(bwriter);
            bwriter.Write(IdleAnimations_LowIntensity.Count);
            for (int c = 0; c < IdleAnimations_LowIntensity.Count; c++)
            {
                IdleAnimations_LowIntensity[c].Write(bwriter);
            }
            bwriter.Write(IdleAnimations_HighIntensity.Count);
            for (int c = 0; c < IdleAnimations_HighIntensity.Count; c++)
            {
                IdleAnimations_HighIntensity[c].Write(bwriter);
            }
            bwriter.Write(DrumStyleButton);
            // Three placeholder false values, kept so the stream layout matches what the reading
            // constructor skips.
            bwriter.Write(false);
            bwriter.Write(false);
            bwriter.Write(false);
        }

        /// <summary>
        /// True whenever the enter animation is not the current animation, including when it was
        /// never loaded.
        /// </summary>
        public bool EnterAnimationFinished
        {
            get { return !CharacterNode.IsCurrentAnimation(EnterAnimation); }
        }

        /// <summary>
        /// Notes in the previous bar divided by 5, capped at 1. For example, 3 notes gives 0.6 and
        /// 7 notes gives 1.0.
        /// </summary>
        public float PlayFrequency
        {
            get { return Math.Min(1.0f, NotesLastBar / 5.0f); }
        }

        /// <summary>
        /// Boost of 0.1 added while a player is active.
        /// </summary>
        float VolumeOffset
        {
            get
            {
                if (HasActivePlayer)
                    return 0.1f;
                return 0;
            }
        }

        /// <summary>
        /// The getter adds the active-player boost and the setter removes it, so a value that was
        /// set reads back unchanged unless clamped. With a player, setting 0.5 stores 0.4 and reads
        /// 0.5. Setting 0.05 stores 0 and reads 0.1.
        /// </summary>
        public float Volume
        {
            get { return Math.Min(1.0f,volume+VolumeOffset); }
            set
            {
                volume = Math.Max(0.0f,value-VolumeOffset);
                // Pushes the new level to whichever loop and foreground riffs are currently
                // assigned, so the change is heard right away.
                if (currentLoopRiffID >= 0)
                {
                    LoopingSoundInfo[currentLoopRiffID].UpdateVolume(GameInstance, Volume);
                }
                if (CurrentFGRiff != null)
                {
                    CurrentFGRiff.UpdateVolume(GameInstance, Volume);
                }
            }
        }

        /// <summary>
        /// Base disposal runs first, then every loop riff and every foreground riff is stopped or
        /// released.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            DisposeLoopingSounds();
            DisposeForegroundSounds();
        }

        /// <summary>
        /// Installs a new override and returns the one it replaced (or null). Background looping
        /// stops if a player is active, and held buttons are cleared so stale frets do not carry
        /// over.
        /// </summary>
        public AvatarInterface AvatarOverride(AvatarInterface Avatar)
        {
            AvatarInterface ret = null;
            if (CharacterNode.AvatarOverride != null)
                ret = CharacterNode.AvatarOverride;
            CharacterNode.AvatarOverride = Avatar;
            
            if (HasActivePlayer)
                StopLoopingSound();
            
            if (testAni != null && RockAvatarType != RockAvatarTypes.Drums)
                CharacterNode.LoadBackgroundAnimation(testAni, 0, true);
            ClearButtons();
            return ret;
        }

        /// <summary>
        /// Counts down both expression timers. When the reset timer expires, the switch timer is
        /// zeroed too, so the next note can change the expression immediately.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            AnimateAnimations(SecondsElapsed);
            
            if (SwitchExpressionTimer > 0)
                SwitchExpressionTimer -= SecondsElapsed;
            if (ResetExpressionTimer > 0)
            {
                ResetExpressionTimer -= SecondsElapsed;
                if (ResetExpressionTimer <= 0)
                {
                    SwitchExpressionTimer = 0;
                    ResetExpression();
                }
            }
        }
        /// <summary>
        /// Each loop riff is initialized with 1, and foreground riffs use 2 in
        /// InitForegroundSounds. The progressions are then decoded against the final riff count.
        /// </summary>
        protected void InitLoopingSounds()
        {
            for (int c = 0; c < LoopingSoundInfo.Count; c++)
            {
                LoopingSoundInfo[c].Init(GameInstance, this, 1);
            }
            ResetProgressions();
        }
        /// <summary>
        /// Decodes each character as its offset from 'A' in ASCII. 'Y' is reset and 'Z' is song
        /// end, and letters past the last loop riff become silent. With 3 riffs, "ABDY" becomes 0,
        /// 1, -1, -2.
        /// </summary>
        public void ResetProgressions()
        {
            LoopProgressions = new int[LoopingSoundProgressionStrings.Count][];
            for (int prog = 0; prog < LoopingSoundProgressionStrings.Count; prog++)
            {
                LoopProgressions[prog] = new int[LoopingSoundProgressionStrings[prog].Length];
                for (int barIt = 0; barIt < LoopingSoundProgressionStrings[prog].Length; barIt++)
                {
                    int val = LoopingSoundProgressionStrings[prog][barIt] - 65;

                    if (LoopingSoundProgressionStrings[prog][barIt] == 'Y')
                        val = ProgressionResetInt;
                    else if (LoopingSoundProgressionStrings[prog][barIt] == 'Z')
                        val = ProgressionSongOverInt;
                    else if (val > LoopingSoundInfo.Count - 1)
                        val = ProgressionEmptyInt;

                    LoopProgressions[prog][barIt] = val;
                }
            }
        }

        /// <summary>
        /// Called through the loop machine registration. It is ignored once disposed, so late
        /// callbacks do nothing.
        /// </summary>
        protected void ResetLoop()
        {
            if (Disposed)
                return;
            StopLoopingSound();
        }

        protected void DisposeLoopingSounds()
        {
            StopLoopingSound();
            for (int c = 0; c < LoopingSoundInfo.Count; c++)
            {
                LoopingSoundInfo[c].Dispose(GameInstance);
            }
        }

        /// <summary>
        /// Reads false when the volume is effectively zero, even if looping was enabled. Setting
        /// false also stops the loop that is playing.
        /// </summary>
        public bool LoopEnabled
        {
            get { return loopEnabled && this.Volume > float.Epsilon; }
            set
            {
                loopEnabled = value;
                if (!loopEnabled)
                    StopLoopingSound();
            }
        }

        /// <summary>
        /// Shared by all avatars. When set, bars still advance and report results, but no loop riff
        /// is played.
        /// </summary>
        public static bool GlobalLoopMute = false;

        /// <summary>
        /// Works only on the first quarter of a bar. It moves the note count into NotesLastBar,
        /// looks up this bar's riff, and returns End past the progression or on a song-over code. A
        /// reset code returns Reset and plays bar 0's riff instead. Playback is skipped when the
        /// call is update-only, when loops are globally muted, when a player is active, or when
        /// looping is off.
        /// </summary>
        protected AvatarLoopMachine.LoopResults OnLoop(int Song, int Bar, int Quarter, float Overlap, bool Upd8Only)
        {
            if (Disposed)
                return AvatarLoopMachine.LoopResults.Disposed;

            if (Quarter > 0)
                return AvatarLoopMachine.LoopResults.None;

            // Song must index a decoded progression. Anything else throws.
            if (Song < 0 || Song >= LoopProgressions.Length )
                throw new Exception("Rock Avatar Loop Logic Error kjhsdi7");

            NotesLastBar = NotesCurrentBar;
            NotesCurrentBar = 0;

            if (Bar >= LoopProgressions[Song].Length)
                return AvatarLoopMachine.LoopResults.End;
            // This is stored even when the bar is later skipped, so StopLoopingSound will still
            // stop that riff.
            currentLoopRiffID = LoopProgressions[Song][Bar];
            AvatarLoopMachine.LoopResults ret = AvatarLoopMachine.LoopResults.None;

            if (currentLoopRiffID == ProgressionResetInt)
            {
                ret = AvatarLoopMachine.LoopResults.Reset;
                currentLoopRiffID = LoopProgressions[Song][0];
            }
            else if (currentLoopRiffID == ProgressionSongOverInt)
                return AvatarLoopMachine.LoopResults.End;

            if (Upd8Only)
                return ret;

            if (GlobalLoopMute)
                return ret;

            if (HasActivePlayer)
                return ret;

            if (!LoopEnabled)
                return ret;

            if (currentLoopRiffID >= 0 && currentLoopRiffID < LoopingSoundInfo.Count)
            {
                LoopingSoundInfo[currentLoopRiffID].Play(GameInstance, this);
            }

            return ret;
        }
        /// <summary>
        /// Stops the riff of the last bar, if it was a real riff index, and marks no loop as
        /// current.
        /// </summary>
        protected void StopLoopingSound()
        {
            if(currentLoopRiffID >= 0)
                LoopingSoundInfo[currentLoopRiffID].Stop(GameInstance);
            currentLoopRiffID = -1;
        }
        ////////// FOREGROUND NOTE STYLES
        public void SetFretSet(int Index)
        {
            // Clamps into the range of existing sets. With 3 sets, 5 becomes 2 and -1 becomes 0.
            CurrentFretSet = Math.Max(0, Math.Min(ForegroundFretInfo.Count - 1, Index));
        }

        protected void InitForegroundSounds()
        {

            // Fills every missing fret key with a blank RiffInfo, so PlayNote lookups and
            // DisposeForegroundSounds indexing always find an entry.
            for (int groupIt = 0; groupIt < ForegroundFretInfo.Count; groupIt++)
            {
                for (int fret = 0; fret < FretCount; fret++)
                {
                    if ( ! ForegroundFretInfo[groupIt].ContainsKey(fret))
                        ForegroundFretInfo[groupIt][fret] = new RiffInfo();

                    ForegroundFretInfo[groupIt][fret].Init(GameInstance, this, 2);
                }
            }
        }

        protected void DisposeForegroundSounds()
        {
            for (int groupIt = 0; groupIt < ForegroundFretInfo.Count; groupIt++)
            {
                for (int fret = 0; fret < FretCount; fret++)
                {
                    ForegroundFretInfo[groupIt][fret].Dispose(GameInstance);
                }
            }
        }

        /// <summary>
        /// Counts the note, then plays the riff for this fret in the current set. In guitar-style
        /// mode the previous different riff is cut off first; drum style lets hits overlap. If an
        /// override exists and the switch timer has run out, it picks a random expression and
        /// restarts both timers.
        /// </summary>
        public void PlayNote(Frets Fret)
        {
            NotesCurrentBar++;

            RiffInfo riffo = ForegroundFretInfo[CurrentFretSet][(int)Fret];
            if(CurrentFGRiff != null && CurrentFGRiff != riffo && ! (DrumStyleButton) )
                CurrentFGRiff.Stop(GameInstance);
            
            riffo.Play(GameInstance, this);
            CurrentFGRiff = riffo;

            if (CharacterNode.AvatarOverride != null && SwitchExpressionTimer <= 0)
            {
                CharacterNode.AvatarOverride.SetExpression(RockAvatarExpressions[Random.Next(RockAvatarExpressions.Length)]);
                SwitchExpressionTimer = SwitchExpressionTime;
                ResetExpressionTimer = ResetExpressionTime;
            }
        }

        protected void ResetExpression()
        {
            if (CharacterNode.AvatarOverride != null)
                CharacterNode.AvatarOverride.SetExpression(AvatarExpressions.Normal);
        }
        /// <summary>
        /// Maps held buttons (A, B, Y, X, LB as G, R, Y, B, O) to the first match in the order
        /// quads, triples, skips, pairs, singles. All five held gives QUAD_GRYB. G with B only
        /// matches no combination and gives G.
        /// </summary>
        protected Frets GetFretButtonIndex()
        {
            bool G = ButtonIsDown(UserInputButtons.A);
            bool R = ButtonIsDown(UserInputButtons.B);
            bool Y = ButtonIsDown(UserInputButtons.Y);
            bool B = ButtonIsDown(UserInputButtons.X);
            bool O = ButtonIsDown(UserInputButtons.LB);

            if (G)
            {
                if (R)
                    if (Y)
                        if (B)
                            return Frets.QUAD_GRYB;
            }
            if (R)
                if (Y)
                    if (B)
                        if (O)
                            return Frets.QUAD_RYBO;

            if (G)
                if (R)
                    if (Y)
                        return Frets.TRI_GRY;
            if (R)
                if (Y)
                    if (B)
                        return Frets.TRI_RYB;
            if (Y)
                if (B)
                    if (O)
                        return Frets.TRI_YBO;

            if (G)
                if (Y)
                    return Frets.SKIP1_GY;
            if (R)
                if (B)
                    return Frets.SKIP1_RB;
            if (Y)
                if (O)
                    return Frets.SKIP1_YO;

            if (G)
                if (R)
                    return Frets.PAIR_GR;
            if (R)
                if (Y)
                    return Frets.PAIR_RY;
            if (Y)
                if (B)
                    return Frets.PAIR_YB;
            if (B)
                if (O)
                    return Frets.PAIR_BO;

            if (G)
                return Frets.G;
            if (R)
                return Frets.R;
            if (Y)
                return Frets.Y;
            if (B)
                return Frets.B;
            if (O)
                return Frets.O;

            return Frets.EMPTY;
        }
        /// <summary>
        /// Subclasses can override this to stop strums from playing notes while the strum buttons
        /// are still consumed.
        /// </summary>
        protected virtual bool UseStrum
        {
            get { return true; }
        }
        /// <summary>
        /// Drum-style avatars get one note per button press. Others play on strum, using whichever
        /// frets are held.
        /// </summary>
        public override bool ButtonDown(UserInputButtons Button)
        {
            if (DrumStyleButton)
                return this.ButtonDown_Drums(Button);

            return this.ButtonDown_Std(Button);
        }

        /// <summary>
        /// The base handler always runs first. A strum on DPad up or down returns true even when no
        /// note is played; other buttons return the base result.
        /// </summary>
        bool ButtonDown_Std(UserInputButtons Button)
        {
            bool ret = base.ButtonDown(Button);
            Frets fret;
            switch (Button)
            {
                case UserInputButtons.DPadUp:
                case UserInputButtons.DPadDown:
                    if (UseStrum)
                    {
                        fret = GetFretButtonIndex();
                        // Frets values are never negative, so a strum with no fret held still
                        // plays the EMPTY entry.
                        if ((int)fret >= 0)
                            PlayNote(fret);
                    }
                    return true;
                default:
                    return ret;
            }
        }

        /// <summary>
        /// Each face button or LB plays its single fret and DPad up or down plays PAIR_GR; these
        /// return true. Any other button keeps -1 and falls back to the base result.
        /// </summary>
        bool ButtonDown_Drums(UserInputButtons Button)
        {
            bool ret = base.ButtonDown(Button);
            Frets fret = (Frets)(-1);
            switch (Button)
            {
                case UserInputButtons.A:
                    fret = Frets.G;
                    break;
                case UserInputButtons.B:
                    fret = Frets.R;
                    break;
                case UserInputButtons.Y:
                    fret = Frets.Y;
                    break;
                case UserInputButtons.X:
                    fret = Frets.B;
                    break;
                case UserInputButtons.LB:
                    fret = Frets.O;
                    break;
                case UserInputButtons.DPadUp:
                case UserInputButtons.DPadDown:
                    fret = Frets.PAIR_GR;
                    break;
                default:
                    break;
            }
            if ((int)fret >= 0)
            {
                PlayNote(fret);
                return true;
            }
            return ret;
        }
    }
}
