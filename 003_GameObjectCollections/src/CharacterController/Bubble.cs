/*
 * Runs one physics ball inside a collection: the ball's body is node 0, and it has pop and split
 * particle machines, a contact particle group and five hit sounds. Collisions pick a sound and a
 * shake or pop effect, and a pop on the ground can report a score. Release and QuickRelease put
 * the ball back at a spawn point; Release grows it in over two seconds at zero mass, frozen, and
 * EndRelease then restores it. The server streams body state and the enabled flag, and a client
 * replays pops, releases and splits from that flag. Glow raises node 0's brightness until a
 * contact or release restores it.
 */
using System;


using GameObjects;

using GameObjects.Entity;


using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;

using GameObjectCollections.PM;


using Base3DWrappers;
using MadMan3DPhysics;
using Utilities;
using System.IO;

namespace GameObjectCollections.CharacterController
{
    public class Bubble : BaseCollection
    {
        public bool RemoteControl;

        /// <summary>
        /// BubbleBody reads CollectionNodes[0], so BubbleWarp is added before any other node. Asset
        /// names come from the inherited item name when that is valid, else the body's own name;
        /// for a ball named "x" this gives "pop_x" and "contact_x".
        /// </summary>
        public Bubble(GameInstance GameInstance, GameObject BubbleWarp, bool Server, int MyIndex)
            : base(GameInstance)
        {
            this.MyIndex = MyIndex;
            AddObject(BubbleWarp);
            string BallName = BubbleBody.ItemName.Name;
            if (BubbleBody.InheritedItemName.IsValid(GameInstance, BubbleBody.ItemType))
            {
                BallName = BubbleBody.InheritedItemName.Name;
            }

            // The pop and split machines load the same "pop_" entity but are separate nodes, each
            // with its own index.
            BallPopPMIndex = AddObject(GameItemTypes.ParticleMachine, new EntityNameStruct("pop_" + BallName, "bugs"));
            BallSplitPMIndex = AddObject(GameItemTypes.ParticleMachine, new EntityNameStruct("pop_" + BallName, "bugs"));
            BallContactPMIndex = AddObject(new PMGroup(GameInstance, new EntityNameStruct("contact_" + BallName, "bugs"), 3));

            // Init runs after the nodes are added because it configures the pop and split machines
            // through their indices.
            Init(BallName);

            RemoteControl = !Server;

            if (BubbleBody.ItemType == GameItemTypes.AnimatedBody)
            {
                BubbleBody.AsAnimatedBody.LoadAnimationIntoMemory(ShakeAni.Animation);
            }

            BubbleBody.PhysicsBody.NetUpdate_PositionTimeInSeconds = .1f;
        }

        public override void Dispose()
        {
            base.Dispose();
            Sound_BallHitGround.Dispose();
            Sound_BallHitWall.Dispose();
            Sound_BallHitBug.Dispose();
            Sound_BallHitThorn.Dispose();
            Sound_BallHitBall.Dispose();
        }

        public override CollectionTypes CollectionType
        {
            get
            {
                return CollectionTypes.Bubble;
            }
        }
        /// <summary>
        /// Saves the body's mass and mesh transform, which EndRelease restores after a release
        /// changes them.
        /// </summary>
        private void Init(string ballName)
        {
            CurrentReleasingBubble_Mass = BubbleBody.PhysicsBody.Mass;

            tempV.SetValue(0.0f, 0.0f, 1.0f);
            BubbleBody.PhysicsBody.SetXZConstraint(tempV);

            BubbleBody.PhysicsBody.ReportCollisions = true;

            ReleasingBubbleMeshTransform.SetValue(BubbleBody.MeshTransform);

            // The ground and thorn sounds load the same "ball_pop_" asset as separate wrappers.
            Sound_BallHitGround = new SoundWrapper(GameInstance, new EntityNameStruct("ball_pop_" + ballName, "Bugs"));
            Sound_BallHitWall = new SoundWrapper(GameInstance, new EntityNameStruct("ball_wall_" + ballName, "Bugs"));
            Sound_BallHitBug = new SoundWrapper(GameInstance, new EntityNameStruct("ball_bug_" + ballName, "Bugs"));
            Sound_BallHitThorn = new SoundWrapper(GameInstance, new EntityNameStruct("ball_pop_" + ballName, "Bugs"));
            Sound_BallHitBall = new SoundWrapper(GameInstance, new EntityNameStruct("ball_ball_" + ballName, "Bugs"));

            // Both effects start off and are enabled only by Pop or OnSplit; the pop effect keeps
            // animating and keeps its particles when off screen.
            BallPopPM.FlushParticlesOnNotVisible = false;
            BallPopPM.AnimateIfNotVisible = true;
            BallPopPM.Enabled = false;

            BallSplitPM.FlushParticlesOnNotVisible = false;
            BallSplitPM.Enabled = false;
        }

        /// <summary>
        /// A plain or animated body in node 0 is returned as it is, and an image warp yields the
        /// body it wraps. Any other node type throws, so every member that uses BubbleBody needs
        /// one of these three.
        /// </summary>
        public GameBody BubbleBody
        {
            get
            {
                if (CollectionNodes[0].ItemType == GameItemTypes.Body)
                {
                    return (GameBody)CollectionNodes[0];
                }
                else if (CollectionNodes[0].ItemType == GameItemTypes.AnimatedBody)
                {
                    return (GameBody)CollectionNodes[0];
                }
                else if (CollectionNodes[0] is ImageWarp.GameImageWarp)
                {
                    return ((ImageWarp.GameImageWarp)(CollectionNodes[0])).WarpObject;
                }
                else
                {
                    throw (new Exception("Bad Bubble Body Type"));
                }
            }
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                // Acts only on a real change; turning the collection on switches off pop and split
                // effects left from before.
                if (Enabled != value)
                {
                    base.Enabled = value;
                    if (value)
                    {
                        BallPopPM.Enabled = false;
                        BallSplitPM.Enabled = false;
                    }
                }
            }
        }

        public override MatrixClass NonScaledTransform
        {
            get
            {
                return BubbleBody.NonScaledTransform;
            }
        }

        /// <summary>
        /// Branch order decides the reaction. A massless rigid body is static scenery: "GroundOut"
        /// pops the ball and scores, but only on the controlling side; on a remote copy it gets the
        /// wall sound and shake. Other balls are recognised by a BubbleCollection top-level parent.
        /// Thorns act only locally, so on a remote copy a thorn contact falls through to the later
        /// checks. Any other animated body counts as a bug unless it is the glow bug's character.
        /// Only the first contact point, Info[0], is used.
        /// </summary>
        public override void OnCollisionBegin(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);

            if (GameObject.ItemType == GameItemTypes.RigidBody && GameObject.AsRigidBody.PhysicsBody.Mass <= 0)
            {
                if (GameObject.UniqueName == "GroundOut" && !RemoteControl)
                {
                    Pop();

                    Sound_BallHitGround.Reset();
                    Sound_BallHitGround.Play(false);

                    if (ScoreInterface != null)
                    {
                        ScoreInterface.OnScore(this);
                    }
                }
                else
                {
                    Sound_BallHitWall.Reset();
                    Sound_BallHitWall.Play(false);

                    StandardBallHit(Info[0]);
                }
            }
            else if (GameObject.TopLevelParent is BubbleCollection)
            {
                Sound_BallHitBall.Reset();
                Sound_BallHitBall.Play(false);

                StandardBallHit(Info[0]);
            }
            else if ((GameObject.TopLevelParent is Thorn || GameObject.TopLevelParent is ThornBug) && !RemoteControl)
            {
                Sound_BallHitThorn.Reset();
                Sound_BallHitThorn.Play(false);

                BallShakeBegin();
            }
            else if (GameObject.ItemType == GameItemTypes.AnimatedBody)
            {
                if (GlowBug == null || GameObject != GlowBug.CharacterNode)
                {
                    Sound_BallHitBug.Reset();
                    Sound_BallHitBug.Play(false);

                    EndGlow();

                    StandardBallHit(Info[0]);
                }
            }
        }
        /// <summary>
        /// Shakes the ball and starts the next contact particle effect at the contact point.
        /// </summary>
        private void StandardBallHit(ContactInfo Info)
        {
            BallShakeBegin();

            BallContactPMGroup.IncrResetEnableMove(Info.Pos);
        }

        private Vector3Class tempV1 = Vector3Class.Create();
        private Vector3Class tempV2 = Vector3Class.Create();
        private Vector3Class tempV3 = Vector3Class.Create();

        private AnimationInfo ShakeAni = new AnimationInfo(new EntityNameStruct("shake", "ball_bouncing"), 0.0f, 0.0f, 1.0f);
        /// <summary>
        /// Only animated bodies have the shake animation, which the constructor preloaded; other
        /// body types skip the shake.
        /// </summary>
        private void BallShakeBegin()
        {
            if (BubbleBody.ItemType != GameItemTypes.AnimatedBody)
            {
                return;
            }
            BubbleBody.AsAnimatedBody.LoadForegroundAnimation(ShakeAni, .05f, .05f, false);
        }
        private void BallShakeEnd()
        {
            if (BubbleBody.ItemType != GameItemTypes.AnimatedBody)
            {
                return;
            }
            BubbleBody.AsAnimatedBody.KillForegroundAnis();
        }

        /// <summary>
        /// Hides the body and plays the pop effect where the body was; the collection itself stays
        /// enabled.
        /// </summary>
        public void Pop()
        {
            BubbleBody.Enabled = false;

            BallPopPM.SetPosition(BubbleBody.Position);
            BallPopPM.Reset();
            BallPopPM.Enabled = true;
        }
        /// <summary>
        /// A release still in progress is finished first, so mass, mesh scale and freezing are
        /// restored before the split; newby adds the split effect at SplitPos.
        /// </summary>
        public void OnSplit(Vector3Class SplitPos, bool newby)
        {
            if (Releasing)
            {
                EndRelease();
            }
            if (newby)
            {
                BallSplitPM.SetPosition(SplitPos);
                BallSplitPM.Reset();
                BallSplitPM.Enabled = true;
            }
        }

        /// <summary>
        /// Reads fields in the order Network_WritePacketData writes them: physics state, then the
        /// enabled flag. Enabled locally but off in the packet pops the ball. Off locally but on in
        /// the packet applies the position at once, then either releases the ball, when the parent
        /// BubbleCollection is not Active, or enables it with a split effect. When both flags
        /// agree, nothing besides the physics update happens. ParentObject must be a
        /// BubbleCollection.
        /// </summary>
        public void Network_ReadPacketData(BinaryReader breader, float Lag)
        {
            RemoteControl = true;
            BubbleBody.PhysicsBody.NetUpdate(breader, Lag);
            bool enabled = breader.ReadBoolean();
            if (BubbleBody.Enabled && !enabled)
            {
                Pop();
            }
            else if (!BubbleBody.Enabled)
            {
                if (enabled)
                {
                    BubbleBody.PhysicsBody.NetUpdateImmediate();
                    if (!((BubbleCollection)ParentObject).Active)
                    {
                        Release(this.Position);
                    }
                    else
                    {
                        BubbleBody.Enabled = true;
                        OnSplit(this.Position, true);
                    }
                }
            }
        }

        /// <summary>
        /// Writing marks this side as the controlling one, which enables ground scoring and thorn
        /// reactions in OnCollisionBegin.
        /// </summary>
        public void Network_WritePacketData(BinaryWriter bwriter)
        {
            RemoteControl = false;
            BubbleBody.PhysicsBody.NetWrite(bwriter);
            bwriter.Write(BubbleBody.Enabled);
        }

        public bool IsReleasing
        {
            get
            {
                return Releasing && Enabled;
            }
        }

        private MatrixClass ReleasingBubbleMeshTransform = MatrixClass.Create();

        private float ReleasingBubbleSizeMin
        {
            get { return .0f; }
        }
        /// <summary>
        /// Length in seconds of the grow-in animation run by AnimateRelease.
        /// </summary>
        private float ReleasingBubbleSizeTime
        {
            get { return 2.0f; }
        }

        private Vector3Class ReleasePosition = Vector3Class.Create();
        /// <summary>
        /// Puts the ball at the spawn point at once, unfrozen and at full size, with no grow-in. It
        /// does nothing while a release is in progress. The closing EndRelease restores the saved
        /// mass and mesh transform.
        /// </summary>
        public void QuickRelease(Vector3Class ReleasePosition)
        {
            if (Releasing)
            {
                return;
            }
            BallShakeEnd();

            this.ReleasePosition.SetValue(ReleasePosition);

            BubbleBody.PhysicsBody.EmptyOverride = false;
            BubbleBody.HideUntilRenderSwitch = true;

            BubbleBody.PhysicsBody.SetPosition(ReleasePosition);

            EndGlow();

            BubbleBody.PhysicsBody.Elasticity = 1.0f;
            BubbleBody.PhysicsBody.UnFreeze();
            BubbleBody.Enabled = true;
            Enabled = true;
            EndRelease();
        }

        /// <summary>
        /// Set to the most recent bubble passed to Release, even when that call returns early.
        /// </summary>
        public static Bubble ReleasingBubbleTest = null;
        /// <summary>
        /// Starts a release: identity rotation, position set, body frozen and massless, timer at
        /// zero. AnimateRelease(0) applies the first frame, zero scale raised 3 units, before the
        /// body is enabled. A second call during a release only stops the shake and updates
        /// ReleasingBubbleTest.
        /// </summary>
        public void Release(Vector3Class ReleasePosition)
        {
            BallShakeEnd();
            ReleasingBubbleTest = this;
            if (Releasing)
            {
                return;
            }

            EndGlow();

            this.ReleasePosition.SetValue(ReleasePosition);

            Releasing = true;
            BubbleBody.HideUntilRenderSwitch = true;
            MatrixClass r = MatrixClass.Create();
            r.SetAs_Identity();

            BubbleBody.PhysicsBody.SetRotation(r);
            BubbleBody.PhysicsBody.SetPosition(ReleasePosition);
            BubbleBody.PhysicsBody.EmptyOverride = false;
            BubbleBody.PhysicsBody.Freeze();
            ReleasingBubbleSizeTimer = .0f;
            BubbleBody.PhysicsBody.Elasticity = 1.0f;

            BubbleBody.PhysicsBody.SetMass(0);

            AnimateRelease(.0f);

            BubbleBody.Enabled = true;

            Enabled = true;
        }

        private bool Releasing;

        private float CurrentReleasingBubble_Mass;
        private float ReleasingBubbleSizeTimer;
        /// <summary>
        /// When the body is enabled but fails its visibility check and is not waiting for a render
        /// switch, the ball is quick-released at the last release position. During a grow-in the
        /// QuickRelease call returns at once.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            AnimateRelease(SecondsElapsed);

            if (BubbleBody.Enabled && !BubbleBody.VisibleCheckResult && !BubbleBody.HideUntilRenderSwitch)
            {
                QuickRelease(ReleasePosition);
            }
        }
        /// <summary>
        /// Scale rises linearly from 0 to 1 and the upward offset falls from 3 to 0 over
        /// ReleasingBubbleSizeTime. At 0.5 s the scale is 0.25 and the offset is 3 × 0.75 = 2.25.
        /// The result is scaling × saved mesh transform × translation, built in the animate
        /// thread's shared temp matrices. Once the timer reaches 2 s, EndRelease puts the saved
        /// transform back.
        /// </summary>
        private void AnimateRelease(float SecondsElapsed)
        {
            if (!Releasing)
            {
                return;
            }
            ReleasingBubbleSizeTimer += SecondsElapsed;
            if (ReleasingBubbleSizeTimer < ReleasingBubbleSizeTime)
            {
                float scale = ReleasingBubbleSizeTimer / ReleasingBubbleSizeTime;
                GlobalTempValues.AnimateThread.TempMatrix_1.SetAs_Scaling(scale, scale, scale);
                scale = 3 * (1 - scale);
                GlobalTempValues.AnimateThread.TempMatrix_2.SetAs_Translation(0, scale, 0);
                BubbleBody.MeshTransform.SetAs_Multiply(GlobalTempValues.AnimateThread.TempMatrix_1, ReleasingBubbleMeshTransform, GlobalTempValues.AnimateThread.TempMatrix_2);
            }
            else
            {
                EndRelease();
            }
        }
        /// <summary>
        /// Undoes what Release changed and clears the flag, so IsReleasing turns false.
        /// </summary>
        private void EndRelease()
        {
            BubbleBody.PhysicsBody.SetMass(CurrentReleasingBubble_Mass);
            BubbleBody.MeshTransform.SetValue(ReleasingBubbleMeshTransform);
            BubbleBody.PhysicsBody.UnFreeze();
            Releasing = false;
        }

        private GameParticleMachine BallPopPM
        {
            get
            {
                return CollectionNodes[BallPopPMIndex].AsParticleMachine;
            }
        }
        private GameParticleMachine BallSplitPM
        {
            get
            {
                return CollectionNodes[BallSplitPMIndex].AsParticleMachine;
            }
        }
        private PMGroup BallContactPMGroup
        {
            get
            {
                return (PMGroup)(CollectionNodes[BallContactPMIndex]);
            }
        }

        /// <summary>
        /// Stores the bug in every case; a call while already glowing ends the glow instead. An
        /// image warp gets brightness 5 and is re-initialised to apply it; other bodies get
        /// emissive 5 on their debug shader. The previous value is kept for EndGlow.
        /// </summary>
        public void Glow(Bug GlowBug)
        {
            this.GlowBug = GlowBug;
            if (Glowing)
            {
                EndGlow();
                return;
            }
            if (CollectionNodes[0] is ImageWarp.GameImageWarp)
            {
                PreGlowBrightness = ((ImageWarp.GameImageWarp)CollectionNodes[0]).Brightness;
                ((ImageWarp.GameImageWarp)CollectionNodes[0]).Brightness = 5.0f;
                ((ImageWarp.GameImageWarp)CollectionNodes[0]).Init();
            }
            else
            {
                PreGlowBrightness = CollectionNodes[0].AsRigidBody.DebugShader.MaterialStruct.Emissive;

                CollectionNodes[0].AsRigidBody.DebugShader.MaterialStruct.Emissive = 5.0f;
                CollectionNodes[0].AsRigidBody.DebugShader.MaterialUpdate = true;
            }
            Glowing = true;
        }

        private bool Glowing;
        private float PreGlowBrightness;
        /// <summary>
        /// Kept after the glow ends, so contacts with this bug's character node stay silent until
        /// Glow names another bug.
        /// </summary>
        private Bug GlowBug;
        /// <summary>
        /// Does nothing unless a glow is active; otherwise puts back the brightness or emissive
        /// value saved by Glow.
        /// </summary>
        private void EndGlow()
        {
            if (!Glowing)
            {
                return;
            }
            if (CollectionNodes[0] is ImageWarp.GameImageWarp)
            {
                ((ImageWarp.GameImageWarp)CollectionNodes[0]).Brightness = PreGlowBrightness;
                ((ImageWarp.GameImageWarp)CollectionNodes[0]).Init();
            }
            else
            {
                CollectionNodes[0].AsRigidBody.DebugShader.MaterialStruct.Emissive = PreGlowBrightness;
                CollectionNodes[0].AsRigidBody.DebugShader.MaterialUpdate = true;
            }
            Glowing = false;
        }

        private SoundWrapper Sound_BallHitGround;
        private SoundWrapper Sound_BallHitWall;
        private SoundWrapper Sound_BallHitBug;
        private SoundWrapper Sound_BallHitBall;
        private SoundWrapper Sound_BallHitThorn;

        private int BallPopPMIndex = -1;
        private int BallSplitPMIndex = -1;

        private int BallContactPMIndex = -1;

        /// <summary>
        /// Notified when the ball pops on "GroundOut"; when null, nothing is notified.
        /// </summary>
        public ScoreInterface ScoreInterface = null;

        private int MyIndex = -1;
    }
}
