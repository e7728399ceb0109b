/*
 * Drives one player-controlled or AI-controlled bug that plays against bubbles on a field split at
 * Z = 0. The constructor builds the particle machines as child collection nodes and keeps only
 * their indices, so every effect accessor looks up CollectionNodes by index. Each frame, Animate
 * runs the AI and the victory walk before base.Animate, then latches BallInPlay and resets an
 * off-screen bug to its last reset position. AI modes pick the nearest live bubble and press
 * buttons or set the analogue stick through the same calls a player's input uses. SetBubbles must
 * be called before the first Animate. The network read and write methods must keep the same field
 * order.
 */
using System;
using System.Collections.Generic;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using Utilities;
using MadMan3DPhysics;
using Base3DWrappers;
using GameObjects.Connections;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjectCollections.PM;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.CharacterController.BugBallStates;

namespace GameObjectCollections.CharacterController
{
    public class Bug : UserCharacter
    {
        /// <summary>
        /// Stays -1 until InitFart stores the index returned by AddObject, and the accessor below
        /// reads CollectionNodes at that index, so these accessors work only after the constructor
        /// has run InitFart. The same holds for every other *Index field.
        /// </summary>
        private int FartParticlesIndex = -1;
        /// <summary>
        /// Cast to PMGroup, not read through AsParticleMachine, because InitFart adds a PMGroup at
        /// this index rather than a single particle machine.
        /// </summary>
        private GameObjectCollections.PM.PMGroup FartParticles { get { return (GameObjectCollections.PM.PMGroup)CollectionNodes[FartParticlesIndex]; } }
        /// <summary>
        /// Rewritten on every Fart call from the current facing angle, so its initial contents are
        /// never used for placement.
        /// </summary>
        private MatrixClass FartOffset = MatrixClass.Create();
        private ConnectionSphere FartConnection;

        private int BurpParticlesIndex = -1;
        private GameParticleMachine BurpParticles { get { return CollectionNodes[BurpParticlesIndex].AsParticleMachine; } }
        private MatrixClass BurpOffset = MatrixClass.Create();
        private ConnectionSphere BurpConnection;

        private int EnergizeParticlesIndex = -1;
        private GameParticleMachine EnergizeParticles { get { return CollectionNodes[EnergizeParticlesIndex].AsParticleMachine; } }
        private MatrixClass EnergizeOffset = MatrixClass.Create();
        private ConnectionSphere EnergizeConnection;

        private int EnergizedParticlesIndex = -1;
        private GameParticleMachine EnergizedParticles { get { return CollectionNodes[EnergizedParticlesIndex].AsParticleMachine; } }
        /// <summary>
        /// Created as identity and set to identity again in InitFart and on each energize, so the
        /// energized effect sits exactly on the global connection sphere.
        /// </summary>
        private MatrixClass EnergizedOffset = MatrixClass.CreateFromIdentity();
        private ConnectionSphere EnergizedConnection;
        /// <summary>
        /// Set by OnPoint and cleared by EndVictory. While set, AnimateVictory steers the bug and
        /// AnimateAI does nothing.
        /// </summary>
        public bool VictoryActive;
        /// <summary>
        /// Becomes true once AnimateVictory has forced VictoryState. After that AnimateVictory
        /// stops steering, and EndVictory waits for the state to finish.
        /// </summary>
        public bool VictoryIsGo;

        /// <summary>
        /// Creates every particle machine except the walk ones, in an order the accessors depend
        /// on: each index is stored before its accessor is touched. Each machine starts disabled
        /// with FlushParticlesOnNotVisible off, so later Enabled toggles and Reset calls decide
        /// when it shows. Named connections come from CharacterNode, so this must run after the
        /// base constructor has built the node.
        /// </summary>
        private void InitFart()
        {
            HoverParticlesIndex = AddObject(GameObject.Create(GameInstance, GameItemTypes.ParticleMachine, new EntityNameStruct("Hover", "Bugs")));
            HoverParticles.Enabled = false;
            HoverParticles.FlushParticlesOnNotVisible = false;

            JumpParticlesIndex = AddObject(GameObject.Create(GameInstance, GameItemTypes.ParticleMachine,new EntityNameStruct("Jump", "Bugs")));
            JumpParticles.Enabled = false;
            JumpParticles.FlushParticlesOnNotVisible = false;

            SuperJumpParticlesIndex = AddObject(GameObject.Create(GameInstance, GameItemTypes.ParticleMachine, new EntityNameStruct("spikejump", "Bugs")));
            SuperJumpParticles.Enabled = false;
            SuperJumpParticles.FlushParticlesOnNotVisible = false;

            EnergizedSuperJumpParticlesIndex = AddObject(GameObject.Create(GameInstance, GameItemTypes.ParticleMachine,new EntityNameStruct("spikejump_energized", "Bugs")));
            EnergizedSuperJumpParticles.Enabled = false;
            EnergizedSuperJumpParticles.FlushParticlesOnNotVisible = false;

            SpikeParticlesIndex = AddObject(GameObject.Create(GameInstance, GameItemTypes.ParticleMachine,new EntityNameStruct("Spike", "Bugs")));
            SpikeParticles.Enabled = false;
            SpikeParticles.FlushParticlesOnNotVisible = false;

            EnergizedSpikeParticlesIndex = AddObject(GameObject.Create(GameInstance,
                GameItemTypes.ParticleMachine,new EntityNameStruct("Spike_energized", "Bugs")));
            EnergizedSpikeParticles.Enabled = false;
            EnergizedSpikeParticles.FlushParticlesOnNotVisible = false;


            // Unlike the other effects, this group is not disabled here. Fart drives it with a
            // single IncrResetEnableConnect call.
            FartParticlesIndex = AddObject(new PMGroup(GameInstance, new EntityNameStruct("Dash", "Bugs"),
                3));
            // Fart attaches to this named connection. Burp uses "Nose", and the two energize
            // effects use the node's global sphere instead of a named point.
            FartConnection = CharacterNode.GetConnection("Butt");

            BurpParticlesIndex = AddObject( GameObject.Create(GameInstance, GameItemTypes.ParticleMachine,
                new EntityNameStruct("Burp", "Bugs")));
            BurpParticles.Enabled = false;

            BurpConnection = CharacterNode.GetConnection("Nose");
            BurpOffset.SetAs_Identity();
            BurpParticles.FlushParticlesOnNotVisible = false;

            EnergizeParticlesIndex = AddObject(GameObject.Create(GameInstance,
                GameItemTypes.ParticleMachine,new EntityNameStruct("Energize2", "Bugs")));
            EnergizeParticles.Enabled = false;
            EnergizeConnection = CharacterNode.GlobalConnectionSphere;
            EnergizeOffset.SetAs_Identity();
            EnergizeParticles.FlushParticlesOnNotVisible = false;

            EnergizedParticlesIndex = AddObject(GameObject.Create(GameInstance,
                GameItemTypes.ParticleMachine,new EntityNameStruct("Energized", "Bugs")));
            EnergizedParticles.Enabled = false;
            EnergizedConnection = CharacterNode.GlobalConnectionSphere;
            EnergizedOffset.SetAs_Identity();
            EnergizedParticles.FlushParticlesOnNotVisible = false;
        }

        /// <summary>
        /// Orients the effect from the horizontal facing angle minus a quarter turn. Burp adds a
        /// quarter turn instead, so the two effects point half a turn apart. Example: a facing
        /// angle of π gives a rotation of π/2 here and 3π/2 in Burp.
        /// </summary>
        public void Fart()
        {
            float DirAngle = Rotation.Horizantal_Rotation(CharacterNode.FacingDirection);
            FartOffset.SetAs_RotationY(DirAngle - 0.5f * FloatMath.PI);
            // Both Fart and Burp set TranslationOnly before attaching, and the direction comes
            // from the offset computed above.
            FartConnection.TranslationOnly = true;
            FartParticles.IncrResetEnableConnect(FartConnection, FartOffset);
        }
        public void Burp()
        {
            // Same angle source as Fart, but with +π/2. The connection, reset and enable steps are
            // separate calls here because this is a single particle machine, not a PMGroup.
            float DirAngle = Rotation.Horizantal_Rotation(CharacterNode.FacingDirection);
            BurpOffset.SetAs_RotationY(DirAngle + 0.5f * FloatMath.PI);
            BurpConnection.TranslationOnly = true;
            BurpParticles.Connect(BurpConnection, BurpOffset);
            BurpParticles.Reset();
            BurpParticles.Enabled = true;
        }
        /// <summary>
        /// Composes a quarter turn about Y with a 0.6 downward translation into EnergizeOffset. It
        /// uses the shared scratch matrix tempM, so nothing else may rely on tempM across this
        /// call.
        /// </summary>
        public void EnergizeBegin()
        {
            EnergizeOffset.SetAs_RotationY(FloatMath.PI * 0.5f);
            tempM.SetAs_Translation(0, -0.6f, 0);
            EnergizeOffset.SetAs_Multiply(EnergizeOffset, tempM);
            EnergizeParticles.Connect(EnergizeConnection, EnergizeOffset);
            EnergizeParticles.Reset();
            EnergizeParticles.Enabled = true;
        }
        /// <summary>
        /// Only stops emission. The machine stays enabled until OnPoint or Reset disables it.
        /// </summary>
        public void EnergizeEnd()
        {
            EnergizeParticles.StopEmitting();
        }

        /// <summary>
        /// Energizing is allowed only while no energize is active and a bubble has been put into
        /// play.
        /// </summary>
        public bool CanEnergize { get { return !Energized && BallInPlay; } }
        private bool energized = false;
        /// <summary>
        /// The setter acts only on a real change: true reconnects, resets and enables the energized
        /// effect, and false only stops emission. Repeated assignments, such as Reset setting false
        /// on an already un-energized bug, do nothing.
        /// </summary>
        public bool Energized
        {
            get { return energized; }
            set
            {
                if (energized != value)
                {
                    energized = value;
                    if (energized)
                    {
                        EnergizedOffset.SetAs_Identity();
                        EnergizedParticles.Connect(EnergizedConnection, EnergizedOffset);
                        EnergizedParticles.Reset();
                        EnergizedParticles.Enabled = true;
                    }
                    else
                    {
                        EnergizedParticles.StopEmitting();
                    }
                }
            }
        }
        /// <summary>
        /// Created in the constructor, restarted and played by Energize, and released in Dispose.
        /// </summary>
        private SoundWrapper EnergizedSound;


        /// <summary>
        /// Places the effect on the ground plane under the bug by zeroing Y. Example: a bug at (0,
        /// 3.2, 5) spawns the effect at (0, 0, 5), whatever its height. The position is set once,
        /// so the effect does not follow the bug.
        /// </summary>
        public void JumpPM()
        {
            CharacterNode.GetPosition(tempV);
            tempV.Y = 0;
            JumpParticles.SetPosition(tempV);
            JumpParticles.Reset();
            JumpParticles.Enabled = true;
        }
        private int HoverParticlesIndex = -1;
        /// <summary>
        /// Chooses the energized variant by the current Energized flag. Both variants spawn at Y =
        /// 0 under the bug.
        /// </summary>
        public void SuperJumpPM()
        {
            CharacterNode.GetPosition(tempV);
            tempV.Y = 0;
            if (Energized)
            {
                EnergizedSuperJumpParticles.SetPosition(tempV);
                EnergizedSuperJumpParticles.Reset();
                EnergizedSuperJumpParticles.Enabled = true;
            }
            else
            {
                SuperJumpParticles.SetPosition(tempV);
                SuperJumpParticles.Reset();
                SuperJumpParticles.Enabled = true;
            }
        }
        /// <summary>
        /// Uses StartEmitting rather than Reset, so emission runs until EndHoverPM. The ground
        /// position is taken only at the start.
        /// </summary>
        public void BeginHoverPM()
        {
            CharacterNode.GetPosition(tempV);
            tempV.Y = 0;
            HoverParticles.SetPosition(tempV);
            HoverParticles.StartEmitting();
            HoverParticles.Enabled = true;
        }
        public void EndHoverPM()
        {
            HoverParticles.StopEmitting();
        }
        /// <summary>
        /// Always uses the plain spike effect. SuperSpikePM always uses the energized one, whatever
        /// Energized holds, so the caller chooses between them.
        /// </summary>
        public void SpikePM()
        {
            CharacterNode.GetPosition(tempV);
            tempV.Y = 0;
            SpikeParticles.SetPosition(tempV);
            SpikeParticles.Reset();
            SpikeParticles.Enabled = true;


        }
        public void SuperSpikePM()
        {
            CharacterNode.GetPosition(tempV);
            tempV.Y = 0;
            EnergizedSpikeParticles.SetPosition(tempV);
            EnergizedSpikeParticles.Reset();
            EnergizedSpikeParticles.Enabled = true;
        }

        private GameParticleMachine HoverParticles { get { return CollectionNodes[HoverParticlesIndex].AsParticleMachine; } }

        private int JumpParticlesIndex = -1;
        private GameParticleMachine JumpParticles { get { return CollectionNodes[JumpParticlesIndex].AsParticleMachine; } }

        private int SuperJumpParticlesIndex = -1;
        private GameParticleMachine SuperJumpParticles { get { return CollectionNodes[SuperJumpParticlesIndex].AsParticleMachine; } }

        private int EnergizedSuperJumpParticlesIndex = -1;
        private GameParticleMachine EnergizedSuperJumpParticles { get { return CollectionNodes[EnergizedSuperJumpParticlesIndex].AsParticleMachine; } }

        private int SpikeParticlesIndex = -1;
        private GameParticleMachine SpikeParticles { get { return CollectionNodes[SpikeParticlesIndex].AsParticleMachine; } }

        private int EnergizedSpikeParticlesIndex = -1;
        private GameParticleMachine EnergizedSpikeParticles { get { return CollectionNodes[EnergizedSpikeParticlesIndex].AsParticleMachine; } }

        /// <summary>
        /// Runs once per frame while a victory is pending and not yet started. It walks the bug to
        /// its side's spawn spot, turns it toward Z = 0, and forces VictoryState once the bug is on
        /// the ground. Example: on the positive side with a partner at larger Z, the goal is Z =
        /// 0.5·20 − 3.6 = 6.4 and the partner's is 13.6.
        /// </summary>
        private void AnimateVictory(float SecondsElapsed)
        {
            if (!VictoryActive)
                return;

            if (VictoryIsGo)
                return;

            // go to the spawning position
            float Sign = 1;
            if (PositionType == PositionTypes.Negative)
                Sign = -Sign;
            // Sign is always ±1 here, so Math.Sign(Sign) equals Sign and the base goal is ±10 with
            // the default field length.
            AI_GoalPosition.SetValue(0, 0, 0.5f * AI_FieldLength * Math.Sign(Sign));
            if (Partner != null && Partner.Enabled)
            {
                // Splits the two partners along Z. The bug with the smaller Z moves 3.6 further
                // toward Z = 0 and the other moves 3.6 away. Equal Z gives Math.Sign 0, which
                // means no offset.
                float Offset = -0.18f * AI_FieldLength * Math.Sign(Partner.CharacterNode.Position.Z - CharacterNode.Position.Z);
                AI_GoalPosition.Z += Offset;
            }
            // The Z error itself is used as the stick value. It is clamped below.
            float AnalogueLR = (AI_GoalPosition.Z - CharacterNode.Position.Z) / 1f;

            // Within 0.1 units the bug stops. If it still faces away from Z = 0, a stick push of
            // −Sign turns it around. A facing Z of exactly 0 gives Math.Sign 0, which counts as
            // already turned.
            if (Math.Abs(AnalogueLR) < 0.1f)
            {
                AIAnalogue.SetValue(0, 0); // stand still
                if (Math.Sign(CharacterNode.FacingDirection.Z) == Sign)
                {
                    AIAnalogue.SetValue(-Sign, 0); // turn around
                }
                else if (isOnGround)
                {
                    // victory go
                    VictoryIsGo = true;
                    StateMachine.ForceTransition(VictoryState);
                }
            }
            else
            {
                // Clamps the magnitude to [0.5, 1] so a small error still moves the bug. Examples:
                // 3.0 → 1, 0.2 → 0.5, −0.3 → −0.5.
                if (Math.Abs(AnalogueLR) > 1)
                    AnalogueLR = Math.Sign(AnalogueLR);

                if (Math.Abs(AnalogueLR) < 0.5f)
                    AnalogueLR = 0.5f * Math.Sign(AnalogueLR);
                AIAnalogue.SetValue(AnalogueLR, 0);
            }

            // OnPoint switched analogue input off. It is turned on only around this AnalogueStick
            // call and back off afterwards, so player stick input stays blocked during the victory
            // walk.
            AnalogueActive = true;
            GlobalTempValues.AnimateThread.TempVector2_1.SetValue(0, 0);
            AnalogueStick(AIAnalogue, GlobalTempValues.AnimateThread.TempVector2_1, 0, 0);
            AnalogueActive = false;
        }
        private BugBallStates.VictoryState VictoryState;
        public BugBallVictoryTypes VictoryType;
        /// <summary>
        /// Set to RestingBallTime on each bubble contact and counted down in Animate. The ball-hit
        /// vibration fires only when the timer is below zero at contact. Animate stops decrementing
        /// at or below zero, so the value ends at most one frame's step below zero.
        /// </summary>
        private float RestingBallTimer = 0;
        /// <summary>
        /// Copied from UserDirection_L at the end of each Animate. Network_WritePacketData sends
        /// this copy.
        /// </summary>
        private Vector2Class LastUserDirection_L = new Vector2Class();
        /// <summary>
        /// Last position passed to Reset. It is reused when the bug is re-enabled or leaves view
        /// during play.
        /// </summary>
        private Vector3Class ResetPosition = Vector3Class.Create();
        public bool BallInPlay = false;
        /// <summary>
        /// Set by Reset from the sign of the reset Z. Every AI and victory routine derives its Sign
        /// from it.
        /// </summary>
        public PositionTypes PositionType = PositionTypes.None;
        private MatrixClass WalkOffset = MatrixClass.Create();
        /// <summary>
        /// Parallel to WalkConnections by index. Entries 0–3 pair with the feet FL, FR, BL and BR.
        /// </summary>
        private int[] WalkParticlesIndices;
        private GameObjects.Connections.ConnectionSphere[] WalkConnections;
        /// <summary>
        /// Written and read with each network packet.
        /// </summary>
        public float SpinTimer = 0;
        public AIModes AIMode = AIModes.None;
        /// <summary>
        /// Used by the AI and the victory walk to split positions and to skip bubbles the partner
        /// is nearer to. Only an enabled partner counts.
        /// </summary>
        public Bug Partner;
        /// <summary>
        /// Set only through SetBubbles. Animate and both AI routines index it without a null check.
        /// </summary>
        private BubbleCollection Bubbles;


        // AI
        private Vector2Class AIAnalogue = new Vector2Class();
        private Vector3Class AI_GoalPosition = Vector3Class.Create();
        private Vector3Class AI_BubblePosition = Vector3Class.Create();
        private Vector3Class AI_BubbleVelocity = Vector3Class.Create();
        /// <summary>
        /// Static, so every bug shares it. Spawn spots sit at ±AI_FieldLength/2, and DashCheck
        /// clamps predicted positions to [0, AI_FieldLength] on the bug's side.
        /// </summary>
        public static float AI_FieldLength = 20f;
        /// <summary>
        /// Refreshed from the target bubble's bounding radius before any check runs.
        /// BubbleTimeToYPoint uses it to measure from the bubble's bottom.
        /// </summary>
        private float AI_BubbleRadius = 0;
        private float AI_BugWidth { get { return 2.5f; } }
        private float AI_BugHeight { get { return 0.6f; } }
        private float AI_JumpHeight_Max { get { return 8; } }
        private float AI_JumpHeight_Min { get { return 1; } }

        public enum AIModes
        {
            None = 0,
            Easy = 1,
            Hard = 2
        }

        public MatrixClass BkpMeshTransform = MatrixClass.Create();

        /// <summary>
        /// Which side of Z = 0 the bug was last reset on. None holds only before the first Reset.
        /// </summary>
        public enum PositionTypes
        {
            Positive = 0,
            Negative = 1,
            None = 2,
        }

        /// <summary>
        /// The setup order matters. Initialize runs before InitFart and InitWalk, which read
        /// connections from CharacterNode. The mesh transform is backed up only after those steps,
        /// and Reset restores it. Vibrations start unbound (controller −1) until ControllerIndex is
        /// assigned.
        /// </summary>
        public Bug(GameInstance GameInstance, GameAnimatedBody AniBody)
            : base(GameInstance, AniBody)
        {
            tempV.SetValue(0, 0, 1);
            CharacterNode.PhysicsBody.SetXZConstraint(tempV);
            CharacterNode.PhysicsBody.SetBodyType(BodyTypes.Misc);
            CharacterNode.PhysicsBody.ReportCollisions = true;

            Initialize();
            InitFart();
            InitWalk();

            BkpMeshTransform.SetValue(CharacterNode.MeshTransform);
            EnergizedSound = new SoundWrapper(GameInstance,new EntityNameStruct("Bug_Burp", "Bugs"));

            ServeMarkerIndex = AddObject(GameItemTypes.VisiblePhysicsEntity, new EntityNameStruct("serve_marker","bugsball"));
            ServeMarker.Enabled = false;

            InitShakesAndVibes(-1);

            CharacterNode.PhysicsBody.NetUpdate_PositionTimeInSeconds = 0.1f;
        }

        /// <summary>
        /// Disposes the base collection first, then the sound this class created itself.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            EnergizedSound.Dispose();
            
        }

        private float RestingBallTime { get { return 0.1f; } }

        /// <summary>
        /// For an AI bug, any contact with a body that has positive mass releases the held A, RT
        /// and X buttons, so a held jump or dash ends on impact. For a controller-bound bug,
        /// contact with any part of the bubble collection may vibrate the pad and restarts
        /// RestingBallTimer.
        /// </summary>
        public override void OnCollisionBegin(MadMan3DPhysics.Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);
            if (AIActive)
            {
                if ((GameObject.ItemType == GameItemTypes.PhysicsEntity ||
                    GameObject.ItemType == GameItemTypes.VisiblePhysicsEntity) &&
                    GameObject.AsBody.PhysicsBody.Mass > 0)
                {
                    if (ButtonIsDown(UserInputButtons.A))
                        ButtonUp(UserInputButtons.A);
                    if (ButtonIsDown(UserInputButtons.RT))
                        ButtonUp(UserInputButtons.RT);
                    if (ButtonIsDown(UserInputButtons.X))
                        ButtonUp(UserInputButtons.X);
                }
            }

            // TopLevelParent is tested so that touching any sub-object of the bubble collection
            // counts as a bubble hit.
            if (ControllerIndex >= 0 && GameObject.TopLevelParent is BubbleCollection)
            {
                if (RestingBallTimer < 0)
                    GameInstance.Scene.Vibrate(BallHitVibrate);
                RestingBallTimer = RestingBallTime;
            }
        }
        public override void OnCollisionActive(MadMan3DPhysics.Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionActive(HitBody, GameObject, Info);
        }
        public override void OnCollisionEnd(MadMan3DPhysics.Body HitBody, GameObject GameObject)
        {
            base.OnCollisionEnd(HitBody, GameObject);
        }

        private int ConnectedBubbleIndex = -1;
        private int ServeMarkerIndex = -1;
        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody.GameRigidBody ServeMarker { get { return CollectionNodes[ServeMarkerIndex].AsRigidBody; } }

        /// <summary>
        /// The bubble is kept as an index into Bubbles, not as a reference, so it can be sent over
        /// the network as an int. The getter maps −1 to null.
        /// </summary>
        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody ConnectedBubble
        {
            get
            {
                if (ConnectedBubbleIndex < 0)
                    return null;
                return Bubbles.GetBubble(ConnectedBubbleIndex).BubbleBody;
            }
            set
            {
                if (value == null)
                {
                    ConnectedBubbleIndex = -1;
                    return;
                }
                // Walks up ParentObject until it reaches a Bubble, so the value must be the body
                // of a Bubble or one of its descendants. The resulting IndexOf value becomes the
                // stored index.
                GameObjects.Entity.GameObject GO = (GameObjects.Entity.GameObject)value;
                while (!(GO is Bubble))
                {
                    GO = GO.ParentObject;
                }
                Bubble B = (Bubble)GO;
                ConnectedBubbleIndex = Bubbles.IndexOf(B);
            }
        }

        private int controllerIndex = -1;
        /// <summary>
        /// Rebinds every vibration to the new controller only when the value changes. Animate also
        /// re-applies the binding every frame.
        /// </summary>
        public int ControllerIndex
        {
            get { return controllerIndex; }
            set
            {
                if (controllerIndex != value)
                {
                    controllerIndex = value;
                    InitShakesAndVibes(controllerIndex);
                }
            }
        }

        public bool HoverLock = true;

        /// <summary>
        /// AI and victory run before base.Animate, so the buttons and stick values they set are
        /// already in place when base.Animate runs this frame. InitShakesAndVibes runs each frame,
        /// which restores the default durations that the Begin*Vibrate methods overwrite.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            if (!Enabled)
                return;

            InitShakesAndVibes(ControllerIndex);

            AnimateAI(SecondsElapsed);
            AnimateVictory(SecondsElapsed);
            if (RestingBallTimer > 0)
                RestingBallTimer -= SecondsElapsed;
            base.Animate(SecondsElapsed);
            #region check state not visible, reset

            // BallInPlay latches true once any bubble is enabled with positive mass. Only OnPoint
            // clears it, so this scan stops once a ball is in play.
            if (!BallInPlay)
            {
                for (int i = 0; i < Bubbles.BubbleCount; i++)
                {
                    Bubble B = Bubbles.GetBubble(i);
                    if (B.BubbleBody.Enabled && B.BubbleBody.Mass > 0)
                    {
                        BallInPlay = true;
                        break;
                    }
                }
            }

            // During play, a bug that fails the visibility check is put back at its last reset
            // position.
            if (BallInPlay)
            {
                if (!CharacterNode.VisibleCheckResult)
                {
                    Reset(ResetPosition);
                }
            }
            // The serve marker hides itself as soon as the bubble collection reports active.
            if (ServeMarker.Enabled)
            {
                if (Bubbles.Active)
                    ServeMarker.Enabled = false;
            }
            #endregion
            LastUserDirection_L.SetValue(UserDirection_L);
        }

        /// <summary>
        /// Does nothing if the marker is already shown. Otherwise it attaches the marker to the
        /// bug's global sphere with zero offset and sets HideUntilRenderSwitch before enabling.
        /// </summary>
        public void EnableServeMarker()
        {
            if (ServeMarker.Enabled)
                return;
            tempM.SetAs_Translation(0, 0, 0);
            ServeMarker.Connect(CharacterNode.GlobalConnectionSphere, tempM, true);
            ServeMarker.HideUntilRenderSwitch = true;
            
            ServeMarker.Enabled = true;
        }

        public override bool ButtonDown(UserInputButtons Button)
        {
            return base.ButtonDown(Button);
        }

        public override bool ButtonUp(UserInputButtons Button)
        {
            return base.ButtonUp(Button);
        }

        protected override void IveBeenHit(string DamageName, int Power, ContactInfo CI, GameObject AttackSphere)
        {
            base.IveBeenHit(DamageName, Power, CI, AttackSphere);
        }

        /// <summary>
        /// Always reports top level. Assignments are ignored.
        /// </summary>
        public override bool TopLevel { get { return true; } set { } }

        public void OnServe()
        {
        }
        /// <summary>
        /// Starts the victory sequence. It blocks player buttons and stick, releases a held X, and
        /// ends play. Clearing Energized only stops that effect's emission through its setter, so
        /// the four lingering effects are then switched off outright.
        /// </summary>
        public void OnPoint(BugBallVictoryTypes VictoryType)
        {
            this.VictoryType = VictoryType;
            VictoryActive = true;
            VictoryIsGo = false;
            ButtonsActive = false;
            AnalogueActive = false;
            if (ButtonIsDown(UserInputButtons.X))
                ButtonUp(UserInputButtons.X);
            BallInPlay = false;
            Energized = false;

            FartParticles.Enabled = false;
            BurpParticles.Enabled = false;
            EnergizedParticles.Enabled = false;
            EnergizeParticles.Enabled = false;
        }

        /// <summary>
        /// Acts only on a change. base.Enabled is set before Reset because Reset returns early for
        /// a disabled bug without unfreezing its physics body.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                if (Enabled == value)
                    return;
                base.Enabled = value;
                if (value)
                    Reset(ResetPosition);
            }
        }

        /// <summary>
        /// Always clears VictoryActive. It returns true and restores input when VictoryState has
        /// finished or was never forced. Otherwise it returns false and input stays blocked until a
        /// later call returns true.
        /// </summary>
        public bool EndVictory()
        {
            VictoryActive = false;
            if (VictoryState.StateFinished || !VictoryIsGo)
            {
                ButtonsActive = true;
                AnalogueActive = true;
                return true;
            }
            return false;
        }

        public string AniName
        {
            get
            {
                // Prefers the inherited item name when it resolves to a physics entity, and
                // otherwise uses the node's own item name.
                if (CharacterNode.InheritedItemName.IsValid(GameInstance, GameItemTypes.PhysicsEntity))
                    return CharacterNode.InheritedItemName.Name;
                return CharacterNode.ItemName.Name;
            }
        }

        /// <summary>
        /// Builds the 14 states, with IdleState as the initial state, and keeps VictoryState in a
        /// field for AnimateVictory and EndVictory. The loop then files each state at its own
        /// StateIndex in one shared array and gives that array to every state. Network reads use
        /// the array to force transitions by index.
        /// </summary>
        protected override void InitStateMachine()
        {
            List<CharacterState> States = new List<CharacterState>();
            IdleState InitialState = new IdleState(GameInstance, this);
            States.Add(InitialState);
            States.Add(new WalkState(GameInstance, this));
            States.Add(new JumpState(GameInstance, this));
            States.Add(new FallingState(GameInstance, this));
            States.Add(new DashState(GameInstance, this));
            States.Add(new ReverseDashState(GameInstance, this));
            States.Add(new EnergizeState(GameInstance, this));
            States.Add(new TurnState(GameInstance, this));
            States.Add(new SuperJumpState(GameInstance, this));
            States.Add(new BallSpinState(GameInstance, this));
            States.Add(new SuperBallSpinState(GameInstance, this));
            States.Add(new HoverState(GameInstance, this));
            States.Add(new ReverseSpikeState(GameInstance, this));
            VictoryState = new VictoryState(GameInstance, this);
            States.Add(VictoryState);

            StateMachine=new CharacterStateMachine(GameInstance, this, States, InitialState.StateName);

            #region Set Bug StateIndex Values
            // Sized for exactly the 14 states added above. A StateIndex outside 0–13 throws on
            // indexing, and two states sharing an index throw the explicit exception.
            BaseState[] BugStates = new BaseState[14];
            for (int i = 0; i < States.Count; i++)
            {
                int I = ((BaseState)States[i]).StateIndex;
                if (BugStates[I] != null)
                    throw new Exception("Double Bug State Index Usage szdetw4");
                BugStates[I] = (BaseState)States[i];
                ((BaseState)States[i]).States = BugStates;
            }
            #endregion
        }

        /// <summary>
        /// Freezes the body before moving it, so it is teleported rather than simulated. It then
        /// turns the bug toward Z = 0 and silences every effect. Example: Reset((0, 0, −10)) faces
        /// +Z and sets Negative. Z = 0 throws after the body has already been moved.
        /// </summary>
        public void Reset(Vector3Class position)
        {
            base.Reset();
            ResetPosition.SetValue(position);

            CharacterNode.PhysicsBody.Freeze();
            tempM.SetAs_Translation(position);
            CharacterNode.SetNonScaledTransform(tempM);
            Energized = false;

            CharacterNode.MeshTransform.SetValue(BkpMeshTransform);

            tempV.SetValue(0, 0, 1);
            // A positive Z flips the facing to −Z, so on either side the bug faces the line Z = 0.
            if (position.Z > 0)
                tempV.Negate();
            CharacterNode.SetFacingDirection_AniThread(tempV);

            for (int i = 0; i < WalkParticlesIndices.Length; i++)
            {
                WalkParticles(i).StopEmitting();
            }

            FartParticles.Enabled = false;
            BurpParticles.Enabled = false;
            EnergizedParticles.Enabled = false;
            EnergizeParticles.Enabled = false;
            HoverParticles.Enabled = false;
            JumpParticles.Enabled = false;
            SuperJumpParticles.Enabled = false;
            EnergizedSuperJumpParticles.Enabled = false;
            SpikeParticles.Enabled = false;
            EnergizedSpikeParticles.Enabled = false;

            if (position.Z > 0)
                PositionType = PositionTypes.Positive;
            else if (position.Z < 0)
                PositionType = PositionTypes.Negative;
            else
                throw new Exception("bug position z error iuhs987");

            // A disabled bug stays frozen with its position stored. Enabling it later runs Reset
            // again through the Enabled setter, which unfreezes it.
            if (!Enabled)
                return;

            CharacterNode.PhysicsBody.EmptyOverride = false;
            CharacterNode.Enabled = true;
            CharacterNode.PhysicsBody.UnFreeze();

            ServeMarker.Enabled = false;
        }

        /// <summary>
        /// Sets the flag first, which starts the particle effect through the setter, then restarts
        /// and plays the sound from its beginning.
        /// </summary>
        public void Energize()
        {
            Energized = true;
            EnergizedSound.Reset();
            EnergizedSound.Play(false);
        }

        #region Walk Functions

        private GameParticleMachine WalkParticles(int Index)
        {
            return CollectionNodes[WalkParticlesIndices[Index]].AsParticleMachine;
        }

        /// <summary>
        /// Creates four separate machines from the same "Walk" entity, one per foot, each starting
        /// disabled.
        /// </summary>
        private void InitWalk()
        {
            WalkParticlesIndices = new int[4];
            for (int i = 0; i < WalkParticlesIndices.Length; i++)
            {
                
                WalkParticlesIndices[i] = AddObject(GameObject.Create(GameInstance, GameItemTypes.ParticleMachine,new EntityNameStruct("Walk", "Bugs")));
                WalkParticles(i).Enabled = false;
            }

            WalkConnections = new ConnectionSphere[4];
            WalkConnections[0] = CharacterNode.GetConnection("Foot_FL");
            WalkConnections[1] = CharacterNode.GetConnection("Foot_FR");
            WalkConnections[2] = CharacterNode.GetConnection("Foot_BL");
            WalkConnections[3] = CharacterNode.GetConnection("Foot_BR");

            WalkOffset.SetAs_Identity();
        }

        /// <summary>
        /// Lifts each foot effect 0.1 above its foot connection. Each call reconnects, enables and
        /// starts emitting all four machines.
        /// </summary>
        public void BeginWalkPM()
        {
            WalkOffset.SetAs_Translation(0, 0.1f, 0);
            for (int i = 0; i < WalkParticlesIndices.Length; i++)
            {
                WalkConnections[i].TranslationOnly = true;
                WalkParticles(i).Connect(WalkConnections[i], WalkOffset);
                WalkParticles(i).Enabled = true;
                WalkParticles(i).StartEmitting();
            }
        }

        public void EndWalkPM()
        {
            for (int i = 0; i < WalkParticlesIndices.Length; i++)
            {
                WalkParticles(i).StopEmitting();
            }
        }

        #endregion Walk Functions

        /// <summary>
        /// Reads fields in exactly the order Network_WritePacketData writes them: Enabled, AIMode,
        /// button count and codes, direction, physics data, bubble index, Energized, SpinTimer,
        /// state index. Any change to one side must be mirrored in the other. Setting RemoteControl
        /// makes AnimateAI skip local AI for this bug.
        /// </summary>
        public void Network_ReadPacketData(System.IO.BinaryReader breader, float Lag)
        {
            RemoteControl = true;
            bool EnabledB = breader.ReadBoolean();
            if (Enabled != EnabledB)
                Enabled = EnabledB;

            AIMode = (AIModes)breader.ReadByte();
            // The held-button set is replaced with the received list rather than merged with it.
            int BC = breader.ReadInt32();
            DownButtons.Clear();
            for (int i = 0; i < BC; i++)
            {
                DownButtons.Add((int)breader.ReadByte());
            }
            {
                SerialUtilities.ReadVector2(breader, UserDirection_L);
            }
            CharacterNode.PhysicsBody.NetUpdate(breader, Lag);
            int B = breader.ReadInt32();
            // Only an in-range index is applied. A negative or out-of-range value leaves
            // ConnectedBubbleIndex unchanged.
            if (B >= 0 && Bubbles != null && B < Bubbles.BubbleCount)
                ConnectedBubbleIndex = B;
            Energized = breader.ReadBoolean();
            SpinTimer = breader.ReadSingle();
            {
                byte BSI = breader.ReadByte();
                BaseState CurrentBugState = (BaseState)StateMachine.CurrentState;
                // Forces a transition only when the state table exists, the received index names a
                // real state and that state differs from the current one. A matching state is left
                // running.
                if (CurrentBugState.States != null &&
                    BSI < CurrentBugState.States.Length &&
                    CurrentBugState.States[BSI] != null &&
                    CurrentBugState.StateIndex != BSI)
                    CurrentBugState.ForceTransition(BSI);
            }
        }

        /// <summary>
        /// Clearing RemoteControl marks this bug as locally driven, so its AI may run. The
        /// direction sent is the copy taken at the end of the last Animate.
        /// </summary>
        public void Network_WritePacketData(System.IO.BinaryWriter bwriter)
        {
            RemoteControl = false;
            bwriter.Write(Enabled);
            bwriter.Write((byte)AIMode);
            bwriter.Write(DownButtons.Count);
            for (int i = 0; i < DownButtons.Count; i++)
            {
                bwriter.Write((byte)DownButtons[i]);
            }
            {
                SerialUtilities.Write(bwriter, LastUserDirection_L);
            }
            CharacterNode.PhysicsBody.NetWrite(bwriter);
            bwriter.Write(ConnectedBubbleIndex);
            bwriter.Write(Energized);
            bwriter.Write(SpinTimer);
            bwriter.Write((byte)((BaseState)StateMachine.CurrentState).StateIndex);
        }

        public bool AIActive { get { return AIMode != AIModes.None; } }

        public void SetBubbles(BubbleCollection Bubbles)
        {
            this.Bubbles = Bubbles;
        }

        /// <summary>
        /// Skips AI during a victory walk and for bugs whose input comes from the network.
        /// </summary>
        private void AnimateAI(float SecondsElapsed)
        {
            if (!AIActive)
                return;
            if (VictoryActive)
                return;

            if (RemoteControl)
                return;

            switch (AIMode)
            {
                case AIModes.None: break;
                case AIModes.Hard:
                    AnimateAI_Hard(SecondsElapsed);
                    break;
                case AIModes.Easy:
                    AnimateAI_Easy(SecondsElapsed);
                    break;
            }
        }

        /// <summary>
        /// Targets the nearest enabled bubble with positive mass, skipping any bubble an enabled
        /// partner is strictly nearer to. On a tie the bubble stays this bug's target. It then goes
        /// home, super-jumps, jumps, dashes or tracks the bubble, and finally steers the stick
        /// toward AI_GoalPosition.
        /// </summary>
        private void AnimateAI_Hard(float SecondsElapsed)
        {
            float Temp = 0;
            bool AmIClosest = true;
            Bubble TargetBubble = null;
            float GoalDistance = float.MaxValue;
            for (int i = 0; i < Bubbles.BubbleCount; i++)
            {
                Bubble B = Bubbles.GetBubble(i);
                if (!B.BubbleBody.Enabled)
                    continue;
                if (B.BubbleBody.Mass <= 0)
                    continue;
                Vector3Class.DistanceSq(CharacterNode.Position, B.BubbleBody.Position, out Temp);
                if (Temp < GoalDistance)
                {
                    float PartnerDistance = float.MaxValue;
                    if (Partner != null && Partner.Enabled)
                    {
                        Vector3Class.DistanceSq(Partner.CharacterNode.Position, B.BubbleBody.Position, out PartnerDistance);
                    }
                    else
                    {
                        // With an enabled partner, AmIClosest stays true. Without one, it turns
                        // false when a nearer bubble follows an earlier candidate within 20 units.
                        // Example: squared distances 225 then 100 → 225 < 400, so false, and super
                        // jumps are skipped.
                        if (GoalDistance < AI_FieldLength * AI_FieldLength)
                            AmIClosest = false;
                        //no partner;
                    }
                    if (PartnerDistance >= Temp)
                    {
                        GoalDistance = Temp;
                        TargetBubble = B;
                    }
                }
            }

            float Sign = 1;
            if (PositionType == PositionTypes.Negative)
                Sign = -Sign;
            // No target, or a target on the other side of Z = 0, sends the bug home. A bubble at
            // exactly Z = 0 has Math.Sign 0 and also counts as the other side.
            if (TargetBubble == null || Math.Sign(TargetBubble.BubbleBody.Position.Z) != Math.Sign(Sign))
            {
                #region go to the spawning position
                AI_GoalPosition.SetValue(0, 0, 0.5f * AI_FieldLength * Math.Sign(Sign));
                if (Partner != null && Partner.Enabled)
                {
                    float Offset = -0.18f * AI_FieldLength * Math.Sign(Partner.CharacterNode.Position.Z - CharacterNode.Position.Z);
                    AI_GoalPosition.Z += Offset;
                }
                #endregion
                // Writes to the inherited temp field, not the local Temp. Within 0.7 of home, a
                // bug facing away from Z = 0 has its goal moved 0.7 inward so it turns around.
                // Example: goal 10, bug at 9.8 facing +Z → goal 9.3. A bug already facing inward
                // targets its own position and stands still.
                Vector3Class.DistanceSq(AI_GoalPosition, CharacterNode.Position, out temp);
                float Proximity = 0.7f;
                if (temp < Proximity * Proximity)
                {
                    if (CharacterNode.FacingDirection.Z * Sign > 0)
                    {
                        tempV.SetValue(0, 0, -Proximity * Sign);
                        AI_GoalPosition.SetAs_Add(AI_GoalPosition,tempV);
                    }
                    else
                    {
                        AI_GoalPosition.SetValue(CharacterNode.Position);
                    }
                }
            }
            else
            {
                TargetBubble.BubbleBody.GetVelocity(AI_BubbleVelocity);
                TargetBubble.BubbleBody.GetPosition(AI_BubblePosition);
                AI_BubbleRadius = TargetBubble.BubbleBody.PhysicsBody.BoundingRadius;
                int DashResult;
                // Actions go in priority order: super jump (B), then jump (A), then dash. Only
                // when none applies are the held buttons released and the bubble tracked.
                if (AmIClosest && SuperJumpCheck(Sign, Position, AI_BubblePosition, AI_BubbleVelocity))
                {
                    ButtonDown(UserInputButtons.B);
                }
                else if (JumpCheck(Sign, Position, AI_BubblePosition, AI_BubbleVelocity))
                {
                    ButtonDown(UserInputButtons.A);
                }
                else if ((DashResult = DashCheck(Sign, Position, AI_BubblePosition, AI_BubbleVelocity)) >= 0)
                {
                    switch (DashResult)
                    {
                        case 0: ButtonDown(UserInputButtons.RT); break;
                        case 1: ButtonDown(UserInputButtons.X); break;
                    }
                }
                else
                {
                    #region reset
                    if (ButtonIsDown(UserInputButtons.RT))
                        ButtonUp(UserInputButtons.RT);
                    if (ButtonIsDown(UserInputButtons.X))
                        ButtonUp(UserInputButtons.X);
                    if (ButtonIsDown(UserInputButtons.B))
                        ButtonUp(UserInputButtons.B);
                    // A held jump is kept while the bubble centre is 1.2 or more above the bug's Y
                    // (2 × AI_BugHeight). Below that it is released.
                    if (ButtonIsDown(UserInputButtons.A) &&
                        AI_BubblePosition.Y - AI_BugHeight < CharacterNode.Position.Y + AI_BugHeight)
                        ButtonUp(UserInputButtons.A);
                    #endregion
                    float TimeToGoal;
                    #region AnalogLR
                    // For a falling bubble, predicts when its bottom reaches the top of a maximum
                    // jump, then of a minimum jump, then the bug's top, using the first
                    // non-negative time. Example: bubble bottom at 10, bug top at 0.6, vy −2 →
                    // target 8.6 → time 0.7 s. A rising bubble uses 0.1 s.
                    TimeToGoal = 0.1f;
                    if (AI_BubbleVelocity.Y < 0)
                    {
                        TimeToGoal = BubbleTimeToYPoint(CharacterNode.Position.Y + AI_BugHeight + AI_JumpHeight_Max, AI_BubblePosition, AI_BubbleVelocity);
                        if (TimeToGoal < 0)
                        {
                            TimeToGoal = BubbleTimeToYPoint(CharacterNode.Position.Y + AI_BugHeight + AI_JumpHeight_Min, AI_BubblePosition, AI_BubbleVelocity);
                            if (TimeToGoal < 0)
                            {
                                TimeToGoal = BubbleTimeToYPoint(CharacterNode.Position.Y + AI_BugHeight + 0, AI_BubblePosition, AI_BubbleVelocity);
                                if (TimeToGoal < 0)
                                    TimeToGoal = 0;
                            }
                        }
                    }
                    // Extrapolates linearly, with no gravity term, then shifts the goal 1.0 (0.4 ×
                    // 2.5) toward the bug's own back line so the bug stands behind the bubble.
                    tempV.SetAs_Multiply(AI_BubbleVelocity, ref TimeToGoal);
                    tempV.SetAs_Add(AI_BubblePosition,tempV);
                    AI_GoalPosition.SetValue(tempV);
                    AI_GoalPosition.Z += 0.4f * AI_BugWidth * Sign;
                    #endregion
                }
            }

            {
                #region go to the counter spiking position
                // The stick takes the Z error clamped to [−1, 1]. Unlike the victory walk there is
                // no 0.5 minimum, so the bug slows as it nears the goal.
                Temp = (AI_GoalPosition.Z - CharacterNode.Position.Z) / 1f;
                if (Math.Abs(Temp) > 1)
                    Temp = Math.Sign(Temp);
                AIAnalogue.SetValue(Temp, 0);
                GlobalTempValues.AnimateThread.TempVector2_1.SetValue(0, 0);
                AnalogueStick(AIAnalogue, GlobalTempValues.AnimateThread.TempVector2_1, 0, 0);
                #endregion
            }
        }

        /// <summary>
        /// Time for the bubble's bottom to reach YPoint at constant vertical speed. A negative
        /// result means it has already passed that height. Every caller calls it only for a falling
        /// bubble, so Y velocity is never zero here.
        /// </summary>
        private float BubbleTimeToYPoint(float YPoint, Vector3Class Bubble_Position, Vector3Class Bubble_Velocity)
        {
            return (YPoint - (Bubble_Position.Y - AI_BubbleRadius)) / Bubble_Velocity.Y;
        }

        /// <summary>
        /// 0 = RT, 1 = X, negative = No Dash
        /// </summary>
        private int DashCheck(float BugSign, Vector3Class Bug_Position, Vector3Class Bubble_Position, Vector3Class Bubble_Velocity)
        {
            #region Determine gotopos
            if (!isOnGround)
                return -1;
            if ( Bubble_Velocity.Y> 0)
                return -1;
            float Result;
            float TimeToGoal=5f;
            if (Bubble_Velocity.Y < -float.Epsilon)
            {
                TimeToGoal = 1.1f * BubbleTimeToYPoint(Bug_Position.Y + AI_BugHeight, Bubble_Position, Bubble_Velocity);
            }
            if (TimeToGoal < 0)
                TimeToGoal = 0;
            tempV.SetAs_Multiply(Bubble_Velocity, ref TimeToGoal);
            tempV.SetAs_Add(tempV, Bubble_Position);
            if (BugSign * tempV.Z > AI_FieldLength)
            {
                tempV.Z = BugSign * AI_FieldLength;
            }
            else if (BugSign * tempV.Z < 0)
            {
                tempV.Z = 0;
            }
            Result = Math.Abs(tempV.Z - Bug_Position.Z);
            if (Result < 0.4f * AI_BugWidth)
                return -1;
            float GoalTime=0;
            if (Bubble_Position.Y - AI_BubbleRadius > Bug_Position.Y + AI_BugHeight + AI_JumpHeight_Min)
            {
                GoalTime = 0.1f + Result / WalkState.ActualMaxSpeed;
                if (GoalTime < TimeToGoal)
                    return -1;
            }
            else if (Result < 0.8f * AI_BugWidth)
                return -1;
            #endregion
            #region Check to see if Bug is getting in position to dash
            // The bug must already face the bubble's current Z, and the bubble must not be moving
            // back toward it along Z. Otherwise the dash waits.
            Result = (Bubble_Position.Z - Bug_Position.Z) * CharacterNode.FacingDirection.Z;
            if (Result < 0)
                return -1;
            #endregion
            if (Bubble_Velocity.Z * CharacterNode.FacingDirection.Z < 0)
                // must be going in same direction or stopped
                return -1;
            return 0;
        }

        /// <summary>
        /// Jumps only from the ground, when the bubble centre is 2.2 to 9.2 above the bug's Y.
        /// GoalTime divides the vertical gap by the closing speed, JumpSpeed minus the bubble's
        /// vertical velocity.
        /// </summary>
        private bool JumpCheck(float BugSign, Vector3Class Bug_Position, Vector3Class Bubble_Position, Vector3Class Bubble_Velocity)
        {
            if (!isOnGround)
                return false;
            if (Bubble_Position.Y - AI_BugHeight > AI_JumpHeight_Max + Bug_Position.Y + AI_BugHeight ||
                Bubble_Position.Y - AI_BugHeight < AI_JumpHeight_Min + Bug_Position.Y + AI_BugHeight)
                return false;
            float GoalTime = (Bubble_Position.Y - AI_BubbleRadius - (Bug_Position.Y + AI_BugHeight)) / (JumpState.JumpSpeed - Bubble_Velocity.Y);
            tempV.SetAs_Multiply(Bubble_Velocity, ref GoalTime);
            tempV.SetAs_Add(Bubble_Position, tempV);
            // D is the predicted offset measured toward this bug's back line. The window is wider
            // toward Z = 0. Example with radius 0.5: −1.75 < D < 1.25.
            float D = BugSign * (tempV.Z - Bug_Position.Z);
            if (-(0.5f * AI_BugWidth + AI_BubbleRadius) < D && D < 0.3f * AI_BugWidth + AI_BubbleRadius)
                return true;
            return false;
        }

        /// <summary>
        /// Needs the ground, a bubble centre at least 2.2 above the bug's Y with no upper limit,
        /// and a speed of at most 18. It also uses a narrower symmetric window: ±(0.5 + radius).
        /// </summary>
        private bool SuperJumpCheck(float BugSign, Vector3Class Bug_Position, Vector3Class Bubble_Position, Vector3Class Bubble_Velocity)
        {
            if (!isOnGround)
                return false;
            // NextDouble is in [0, 1), so each call continues with a 40% chance. Called every
            // frame, this spreads super jumps out instead of firing them whenever the geometry
            // allows.
            if (GlobalTempValues.Random.NextDouble() < 0.6f)
                return false;
            if (Bubble_Position.Y - AI_BugHeight < AI_JumpHeight_Min + Bug_Position.Y + AI_BugHeight)
                return false;
            Vector3Class.LengthSq(Bubble_Velocity, out temp);
            const float MaxSpeed = 18;
            if (temp > MaxSpeed * MaxSpeed)
                return false;
            float GoalTime = (Bubble_Position.Y - AI_BubbleRadius - (Bug_Position.Y + AI_BugHeight)) / (JumpState.JumpSpeed - Bubble_Velocity.Y);
            tempV.SetAs_Multiply(Bubble_Velocity, ref GoalTime);
            tempV.SetAs_Add(Bubble_Position, tempV);
            float D = BugSign * (tempV.Z - Bug_Position.Z);
            if (-(0.2f * AI_BugWidth + AI_BubbleRadius) < D && D < 0.2f * AI_BugWidth + AI_BubbleRadius)
                return true;
            return false;
        }
        /// <summary>
        /// Scene handles for a running hover or energize vibration. −1 means none, and the End
        /// methods test for it.
        /// </summary>
        int HoverVibroIndex = -1;
        int EnergizeVibroIndex = -1;
        public CameraShakeClass SpikeShake = new CameraShakeClass();
        public VibroClass SpikeVibrate = new VibroClass();
        public VibroClass EnergizedSpikeVibrate = new VibroClass();
        public VibroClass BallHitVibrate = new VibroClass();
        public VibroClass HoverVibrate = new VibroClass();
        public VibroClass EnergizeVibrate = new VibroClass();

        /// <summary>
        /// Re-applies fixed settings to every vibration and binds them to ControllerIndex. It runs
        /// from the constructor with −1, on each controller change and every frame, so any field
        /// changed elsewhere reverts by the next Animate. SpikeShake has no controller binding.
        /// </summary>
        private void InitShakesAndVibes(int ControllerIndex)
        {
            SpikeShake.Duration = 0.25f;
            SpikeShake.Cycle_Vertical = 60f;
            SpikeShake.Amplitude_Vertical = 0.01f;
            SpikeShake.Cycle_Horizantal = 60f;
            SpikeShake.Amplitude_Horizantal = 0f;

            SpikeVibrate.ControllerIndex = ControllerIndex;
            SpikeVibrate.Duration = 0.2f;
            SpikeVibrate.Priority = VibroPriority.Spike;
            SpikeVibrate.Low = 0.6f;
            SpikeVibrate.High = 0.6f;

            EnergizedSpikeVibrate.ControllerIndex = ControllerIndex;
            EnergizedSpikeVibrate.Duration = 0.4f;
            EnergizedSpikeVibrate.Priority = VibroPriority.Spike;
            EnergizedSpikeVibrate.Low = 1f;
            EnergizedSpikeVibrate.High = 1f;

            BallHitVibrate.ControllerIndex = ControllerIndex;
            BallHitVibrate.Duration = 0.2f;
            BallHitVibrate.Priority = VibroPriority.BallHit;
            BallHitVibrate.Low = 0.3f;
            BallHitVibrate.High = 0.3f;

            HoverVibrate.ControllerIndex = ControllerIndex;
            HoverVibrate.Duration = 0.3f;
            HoverVibrate.Priority = VibroPriority.Spike;
            HoverVibrate.Low = 0.15f;
            HoverVibrate.High = 0.15f;

            EnergizeVibrate.ControllerIndex = ControllerIndex;
            EnergizeVibrate.Duration = 0.3f;
            EnergizeVibrate.Priority = VibroPriority.Spike;
            EnergizeVibrate.Low = 0.2f;
            EnergizeVibrate.High = 0.2f;
        }

        /// <summary>
        /// Only a controller-bound bug vibrates. MaxDuration replaces the default length only until
        /// the next InitShakesAndVibes, and the returned handle is kept for EndHoverVibrate.
        /// </summary>
        public void BeginHoverVibrate(float MaxDuration)
        {
            if (ControllerIndex < 0)
                return;
            HoverVibrate.Duration = MaxDuration;
            HoverVibroIndex = GameInstance.Scene.Vibrate(HoverVibrate);

        }
        /// <summary>
        /// Kills the vibration by its stored handle and then marks it gone, so a second call
        /// returns early.
        /// </summary>
        public void EndHoverVibrate()
        {
            if (HoverVibroIndex < 0)
                return;
            GameInstance.Scene.KillVibration(HoverVibroIndex);
            HoverVibroIndex = -1;
        }

        /// <summary>
        /// Same pattern as hover: skipped without a controller, duration overridden, handle kept
        /// for EndEnergizeVibrate.
        /// </summary>
        public void BeginEnergizeVibrate(float MaxDuration)
        {
            if (ControllerIndex < 0)
                return;
            EnergizeVibrate.Duration = MaxDuration;
            EnergizeVibroIndex = GameInstance.Scene.Vibrate(EnergizeVibrate);
        }

        public void EndEnergizeVibrate()
        {
            if (EnergizeVibroIndex < 0)
                return;
            GameInstance.Scene.KillVibration(EnergizeVibroIndex);
            EnergizeVibroIndex = -1;
        }

        /// <summary>
        /// A reduced version of AnimateAI_Hard. It uses the same target choice and homing, but its
        /// only action is a plain jump, with no super jump, no dash and no AmIClosest test. When
        /// not jumping, it releases buttons and tracks the predicted bubble position the same way.
        /// </summary>
        private void AnimateAI_Easy(float SecondsElapsed)
        {
            Bubble TargetBubble = null;
            float GoalDistance = float.MaxValue;
            for (int i = 0; i < Bubbles.BubbleCount; i++)
            {
                Bubble B = Bubbles.GetBubble(i);
                if (!B.BubbleBody.Enabled)
                    continue;
                if (B.BubbleBody.Mass <= 0)
                    continue;
                float Temp = 0;
                Vector3Class.DistanceSq(CharacterNode.Position, B.BubbleBody.Position, out Temp);
                if (Temp < GoalDistance)
                {
                    float PartnerDistance = float.MaxValue;
                    if (Partner != null && Partner.Enabled)
                    {
                        Vector3Class.DistanceSq(Partner.CharacterNode.Position, B.BubbleBody.Position, out PartnerDistance);
                    }
                    if (PartnerDistance >= Temp)
                    {
                        GoalDistance = Temp;
                        TargetBubble = B;
                    }
                }
            }

            float Sign = 1;
            if (PositionType == PositionTypes.Negative)
                Sign = -Sign;
            if (TargetBubble == null || Math.Sign(TargetBubble.BubbleBody.Position.Z) != Math.Sign(Sign))
            {
                #region go to the spawning position
                AI_GoalPosition.SetValue(0, 0, 0.5f * AI_FieldLength * Math.Sign(Sign));
                if (Partner != null && Partner.Enabled)
                {
                    float Offset = -0.18f * AI_FieldLength * Math.Sign(Partner.CharacterNode.Position.Z - CharacterNode.Position.Z);
                    AI_GoalPosition.Z += Offset;
                }
                #endregion
                Vector3Class.DistanceSq(AI_GoalPosition, CharacterNode.Position, out temp);

                float Proximity = 0.7f;
                if (temp < Proximity * Proximity)
                {
                    // As in the hard mode, a bug facing away from Z = 0 near home has its goal
                    // moved 0.7 inward. Otherwise only the goal's Z is pinned to the bug's own Z,
                    // which stops the stick.
                    if (CharacterNode.FacingDirection.Z * Sign > 0)
                    {
                        tempV.SetValue(0, 0, -Proximity * Sign);
                        AI_GoalPosition.SetAs_Add(AI_GoalPosition, tempV);
                    }
                    else if (temp < Proximity * Proximity)
                    {
                        AI_GoalPosition.Z = CharacterNode.Position.Z;
                    }
                }
            }
            else
            {
                TargetBubble.BubbleBody.GetVelocity(AI_BubbleVelocity);
                TargetBubble.BubbleBody.GetPosition(AI_BubblePosition);
                AI_BubbleRadius = TargetBubble.BubbleBody.PhysicsBody.BoundingRadius;
                if (JumpCheck(Sign, Position, AI_BubblePosition, AI_BubbleVelocity))
                {
                    ButtonDown(UserInputButtons.A);
                }
                else
                {
                    #region reset
                    if (ButtonIsDown(UserInputButtons.RT))
                        ButtonUp(UserInputButtons.RT);
                    if (ButtonIsDown(UserInputButtons.X))
                        ButtonUp(UserInputButtons.X);
                    if (ButtonIsDown(UserInputButtons.B))
                        ButtonUp(UserInputButtons.B);
                    if (ButtonIsDown(UserInputButtons.A) &&
                        AI_BubblePosition.Y - AI_BugHeight < CharacterNode.Position.Y + AI_BugHeight)
                        ButtonUp(UserInputButtons.A);
                    #endregion
                    float TimeToGoal;
                    #region AnalogLR
                    TimeToGoal = 0.1f;
                    if (AI_BubbleVelocity.Y < 0)
                    {
                        TimeToGoal = BubbleTimeToYPoint(CharacterNode.Position.Y + AI_BugHeight + AI_JumpHeight_Max, AI_BubblePosition, AI_BubbleVelocity);
                        if (TimeToGoal < 0)
                        {
                            TimeToGoal = BubbleTimeToYPoint(CharacterNode.Position.Y + AI_BugHeight + AI_JumpHeight_Min, AI_BubblePosition, AI_BubbleVelocity);
                            if (TimeToGoal < 0)
                            {
                                TimeToGoal = BubbleTimeToYPoint(CharacterNode.Position.Y + AI_BugHeight + 0, AI_BubblePosition, AI_BubbleVelocity);
                                if (TimeToGoal < 0)
                                    TimeToGoal = 0;
                            }
                        }
                    }
                    tempV.SetAs_Multiply(AI_BubbleVelocity, ref TimeToGoal);
                    tempV.SetAs_Add(AI_BubblePosition,tempV);
                    AI_GoalPosition.SetValue(tempV);
                    AI_GoalPosition.Z += 0.4f * AI_BugWidth * Sign;
                    #endregion
                }
            }

            {
                #region go to the counter spiking position
                float Temp = (AI_GoalPosition.Z - CharacterNode.Position.Z) / 1f;
                if (Math.Abs(Temp) > 1)
                    Temp = Math.Sign(Temp);
                AIAnalogue.SetValue(Temp, 0);
                GlobalTempValues.AnimateThread.TempVector2_1.SetValue(0, 0);
                AnalogueStick(AIAnalogue, GlobalTempValues.AnimateThread.TempVector2_1, 0, 0);
                #endregion
            }
        }
    }
}
