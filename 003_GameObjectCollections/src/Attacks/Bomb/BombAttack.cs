/*
 * Runs a thrown bomb as a collection of six node slots: a rigid body that flies, an attack sphere
 * that deals damage, and optional fuse and blast particle machines, a blast light and a splatter.
 * Launch places the body, sets it moving and starts a fuse timer. When that timer expires,
 * OnBlastBegin hides the body, turns on the attack sphere, light, particles and splatter, and
 * schedules OnBlastEnd and OnLightsOff. Deactivate cancels a pending blast through a flag rather
 * than by removing timers, and Animate sets LaunchReady again once the blast window is over and
 * its particles are done. Contacts with other rigid bodies trigger a ground reaction once per
 * launch, and the tuning fields round-trip through the binary reader constructor and Write in one
 * fixed order.
 */
using System.Linq;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.SplatterEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light;
using Base3DWrappers;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;
using Utilities;

namespace GameObjectCollections.Attacks.Bomb
{
    public class BombAttack : BaseCollection, AttackInterface
    {
        #region Internal Indicies


        /// <summary>
        /// Slot positions in the base NodeIndices array; each slot holds an index into
        /// CollectionNodes.
        /// </summary>
        private const int NodeIndex_Splatter = 0;
        private const int NodeIndex_FusePM = 1;
        private const int NodeIndex_BlastPM = 2;
        private const int NodeIndex_BlastLight = 3;
        private const int NodeIndex_AttackSphere = 4;
        private const int NodeIndex_RigidObj = 5;
        #endregion

        #region Accessors

        /// <summary>
        /// Scaled power, truncated toward zero by the int cast: attackPower 3 with PowerMultiplyer
        /// 1.5 gives 4.5, returned as 4.
        /// </summary>
        public int AttackPower { get { return (int)(attackPower * PowerMultiplyer); } }
        /// <summary>
        /// Six slots, one per NodeIndex_ constant, numbered 0 to 5.
        /// </summary>
        protected override int NodeCount { get { return 6; } }

        #region Internal indicies accessors


        /// <summary>
        /// Each accessor returns the CollectionNodes index stored in its slot; the typed properties
        /// below treat a negative value as an absent node.
        /// </summary>
        private int RigidObjIndex { get { return NodeIndices[NodeIndex_RigidObj]; } }
        private int SplatterIndex { get { return NodeIndices[NodeIndex_Splatter]; } }
        private int FusePMIndex { get { return NodeIndices[NodeIndex_FusePM]; } }
        private int BlastPMIndex { get { return NodeIndices[NodeIndex_BlastPM]; } }
        private int BlastLightIndex { get { return NodeIndices[NodeIndex_BlastLight]; } }
        private int AttackSphereIndex { get { return NodeIndices[NodeIndex_AttackSphere]; } }

        /// <summary>
        /// The typed node accessors return null when the slot index is negative, which is why the
        /// optional nodes are null-checked wherever they are used; AttackSphere and RigidObj are
        /// used without checks, and the constructor fills both of their slots.
        /// </summary>
        protected GameEmptyPhysicsVolume AttackSphere { get { if (AttackSphereIndex < 0) { return null; } return (GameEmptyPhysicsVolume)CollectionNodes[AttackSphereIndex]; } }

        protected GameRigidBody RigidObj { get { if (RigidObjIndex < 0) { return null; } return (GameRigidBody)CollectionNodes[RigidObjIndex]; } }
        protected GameParticleMachine FuseParticleMachine { get { if (FusePMIndex < 0) { return null; } return (GameParticleMachine)CollectionNodes[FusePMIndex]; } }

        protected GameSplatterEntity Splatter { get { if (SplatterIndex < 0) { return null; } return (GameSplatterEntity)CollectionNodes[SplatterIndex]; } }
        protected GameLight BlastLight { get { if (BlastLightIndex < 0) { return null; } return (GameLight)CollectionNodes[BlastLightIndex]; } }
        protected GameParticleMachine BlastParticleMachine { get { if (BlastPMIndex < 0) { return null; } return (GameParticleMachine)CollectionNodes[BlastPMIndex]; } }
        #endregion

        #endregion

        #region Fields
        #region Public

        // serialized
        public int attackPower = 1;
        /// <summary>
        /// Seconds from Launch until the blast begins.
        /// </summary>
        public float FuseTime = 3;
        /// <summary>
        /// Seconds the attack sphere stays enabled after the blast begins.
        /// </summary>
        public float BlastDuration = 2;
        /// <summary>
        /// Seconds the blast light stays on after the blast begins.
        /// </summary>
        public float BlastLightDuaration = 0.2f;

        /// <summary>
        /// Offsets relative to the bomb: the attack sphere and blast particle positions are the
        /// bomb position transformed by these matrices, while the fuse particles and the light pass
        /// theirs to Connect.
        /// </summary>
        public MatrixClass AttackSphereOffset = MatrixClass.CreateFromIdentity();
        public MatrixClass FuseParticleOffset = MatrixClass.CreateFromIdentity();
        public MatrixClass BlastParticleOffset = MatrixClass.CreateFromIdentity();
        public MatrixClass BlastLightOffset = MatrixClass.CreateFromIdentity();

        /// <summary>
        /// The first constructor creates these with empty names, so the unconditional Reset, Play,
        /// Stop and Dispose calls on them always have an object to act on.
        /// </summary>
        public SoundWrapper FuseSound;
        public GameObjects.SoundWrapper BlastSound;
        public GameObjects.SoundWrapper GroundCollideSound;

        /// <summary>
        /// Optional feedback effects; each is null when absent, is checked before use, and is
        /// serialized behind a presence flag.
        /// </summary>
        public GameObjects.VibroClass GroundCollideVibrate;
        public GameObjects.VibroClass BlastVibrate;
        public GameObjects.CameraShakeClass BlastCameraShake;
        public GameObjects.CameraShakeClass GroundCollideCameraShake;
        // end serialized

        public bool LaunchReady = true;
        /// <summary>
        /// Multiplies attackPower in AttackPower; it is not serialized.
        /// </summary>
        public float PowerMultiplyer = 1;
        #endregion

        #region Private

        /// <summary>
        /// Scratch vector for the blast particle position, reused on every blast instead of
        /// creating a new one.
        /// </summary>
        private Vector3Class tempV2 = Vector3Class.Create();

        /// <summary>
        /// Set by Deactivate and cleared by Launch; a fuse timer that fires while it is set does
        /// nothing.
        /// </summary>
        private bool Deactivated;
        /// <summary>
        /// Incremented on each Launch; a fuse callback fires the blast only if its captured id
        /// still equals this value, so a relaunch before the old fuse runs out supersedes it.
        /// </summary>
        private int launchId;
        /// <summary>
        /// True when no blast is in progress; it starts true so a fresh bomb counts as finished,
        /// Launch clears it and OnBlastEnd sets it.
        /// </summary>
        private bool BlastFinished = true;
        /// <summary>
        /// Limits the ground-collision effects to one per launch; Launch clears it.
        /// </summary>
        private bool GroundCollide;

        #endregion


        #region Delegates

        private EventTimer.EventTimerElapsedDelegateF OnLightsOffDel;
        private EventTimer.EventTimerElapsedDelegateF OnBlastEndDel;

        #endregion

        #endregion

        /// <summary>
        /// Creates the attack sphere from the given primitive and the rigid body from the given
        /// entity name, and stores their CollectionNodes indices in their slots; only these two
        /// slots are filled here.
        /// </summary>
        public BombAttack(GameInstance GameInstance, EntityNameStruct RigidBody, Primitive AttackP)
            : base(GameInstance)
        {

            NodeIndices[NodeIndex_AttackSphere] = AddObject(AttackUtilities.CreateAttackSphere(GameInstance, AttackP));
            NodeIndices[NodeIndex_RigidObj] = AddObject(GameObject.Create(GameInstance, GameItemTypes.RigidEntity, RigidBody));

            FuseSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            BlastSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            GroundCollideSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            // Init runs after the nodes exist because it disables them through the accessors.
            Init();
        }

        private void Init()
        {
            // Every node starts disabled, so nothing shows or collides until Launch.
            AttackSphere.Enabled = false;
            RigidObj.Enabled = false;
            if (FuseParticleMachine != null)
                FuseParticleMachine.Enabled = false;
            if (BlastParticleMachine != null)
                BlastParticleMachine.Enabled = false;
            if (BlastLight != null)
                BlastLight.Enabled = false;
            if (Splatter != null)
                Splatter.Enabled = false;
            // The handlers are stored once in fields, so the blast and light timer registrations
            // reuse the same delegate instances.
            OnBlastEndDel = OnBlastEnd;
            OnLightsOffDel = OnLightsOff;

        }
        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.BombAttack; }
        }

        public BombAttack Clone()
        {
            // Builds a new instance through the base Create factory using this item's name, then
            // disables its nodes with Init.
            BombAttack NewObject = (BombAttack)Create(GameInstance, base.ItemName, CollectionTypes.BombAttack);

            NewObject.Init();
            return NewObject;
        }


        public override void Reset()
        {

            // After the base reset, Deactivate disables the body, the fuse effects and the attack
            // sphere, and blocks any pending fuse timer.
            base.Reset();
            Deactivate();
        }


        /// <summary>
        /// Launches the bomb with the specified position and velocity
        /// </summary>
        public void Launch(Vector3Class Position, Vector3Class Velocity)
        {
            // Forwards with EmptyVector as the XZ constraint.
            Launch(Position, Velocity, EmptyVector);
        }

        /// <summary>
        /// Launches the bomb with the specified position and velocity
        /// </summary>
        public void Launch(Vector3Class Position, Vector3Class Velocity, Vector3Class XZConstraint)
        {
            // Clearing these flags rearms the ground reaction and lets the fuse timer act; it also
            // keeps Animate from reporting ready until this launch's blast has finished.
            GroundCollide = false;
            Deactivated = false;
            LaunchReady = false;
            BlastFinished = false;

             
            // The explosion happens FuseTime seconds from now, and the timer is not removed by
            // Deactivate. Cancelling works through the Deactivated check in OnBlastBegin, and a
            // timer from an earlier launch is ignored because its launch id no longer matches.
            int thisLaunch = ++launchId;
            EventTimer.EventTimerElapsedDelegateF fuseDel = () => { if (thisLaunch == launchId) OnBlastBegin(); };
            GameInstance.EventTimer.AddEvent(fuseDel, FuseTime);
            

            // set the bomb's position 
            RigidObj.SetPosition(Position);

            // make the bomb enabled
            RigidObj.Enabled = true;

            // Skips collisions with bodies under the same top-level parent, in line with the
            // same-parent check in OnCollisionBegin.
            RigidObj.PhysicsBody.DontCollideWithSameTopLevelParent = true;
            // make the bomb a moving body so we can apply velocity
            // and it moves.
            RigidObj.PhysicsBody.SetBodyType(BodyTypes.Bullet);
            RigidObj.PhysicsBody.UnFreeze();

            // Keeps the physics body from going to sleep while the fuse burns.
            RigidObj.PhysicsBody.canSleep = false;
            // set the initial velocity
            RigidObj.PhysicsBody.SetVelocity(Velocity);

            // make the fuse particle machine enabled and 
            // connected with our rigid body
            if (FuseParticleMachine != null)
            {
                FuseParticleMachine.Enabled = true;
                // The machine is reset on every launch and then attached to the body's connection
                // sphere at FuseParticleOffset.
                FuseParticleMachine.Reset();
                FuseParticleMachine.Connect(RigidObj.GlobalConnectionSphere,
                    FuseParticleOffset);
            }

            // play the fuse sound
            FuseSound.Reset();
            FuseSound.Play(true);
        }

        /// <summary>
        /// Deactivates the bomb
        /// </summary>
        public void Deactivate()
        {
            // The flag is set first so a fuse timer that is still pending will return early; the
            // two handlers are then run directly to disable the body, the fuse effects and the
            // attack sphere, and to mark the blast finished.
            Deactivated = true;
            OnFuseEnd();
            OnBlastEnd();
        }

        #region Events

        /// <summary>
        /// Called when its time for the bomb to explode
        /// </summary>
        private void OnFuseEnd()
        {
            // Hides the bomb body; both the blast path and Deactivate pass through here.
            RigidObj.Enabled = false;

            // stop the fuse sound
            FuseSound.Stop();

            // if the fuse is enabled
            if (FuseParticleMachine != null)
                // disable it
                FuseParticleMachine.Enabled = false;
        }

        /// <summary>
        /// Explode the bomb
        /// </summary>
        private void OnBlastBegin()
        {

            // A deactivated bomb ignores its fuse timer; see Deactivate.
            if (Deactivated)
                return;

            // The body, fuse sound and fuse particles are switched off before the blast effects
            // are switched on.
            OnFuseEnd();

            // if we have a vibration
            if (BlastVibrate != null)
                // vibrate
                GameInstance.Scene.Vibrate(BlastVibrate);

            // if we have a camera shake
            if (BlastCameraShake != null)
                // shake
                GameInstance.Scene.CameraShake(BlastCameraShake);

            // if we have a light
            if (BlastLight != null)
            {
                // attach it to the bomb and switch it on.
                BlastLight.Connect(RigidObj.GlobalConnectionSphere, BlastLightOffset);
                BlastLight.Enabled = true;
                // The light is switched off after BlastLightDuaration seconds through the delegate
                // cached in Init.
                GameInstance.EventTimer.AddEvent(OnLightsOffDel, BlastLightDuaration);
            }

            ParentObject = null;
            // set the attack sphere
            tempV.SetAs_TransformCoordinate(RigidObj.Position, AttackSphereOffset);
            // The attack sphere is placed at the bomb's last position transformed by
            // AttackSphereOffset, and it stays enabled until OnBlastEnd runs BlastDuration seconds
            // later.
            AttackSphere.SetPosition(tempV);
            AttackSphere.Enabled = true;


            // if we have a blast particle machine
            if (BlastParticleMachine != null)
            {
                tempV2.SetAs_TransformCoordinate(RigidObj.Position, BlastParticleOffset);
                BlastParticleMachine.SetPosition(tempV2);
                // enable it
                BlastParticleMachine.Enabled = true;

                // reset it
                BlastParticleMachine.Reset();

            }
         

            // set the blast timer
            GameInstance.EventTimer.AddEvent(OnBlastEndDel, BlastDuration);

            // play the blast
            BlastSound.Reset();
            BlastSound.Play(false);

            if (Splatter != null)
            {
                // The splatter is moved and reset only if it is off or not currently visible, so a
                // splatter from an earlier blast that is still on screen stays where it is.
                if (!Splatter.Enabled || !Splatter.VisibleCheckResult)
                {
                    Splatter.SetPosition(RigidObj.Position);
                    Splatter.Reset();
                    Splatter.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Turns out the lights at the end of the explosion flash
        /// </summary>
        private void OnLightsOff()
        {

            // Runs from the timer set in OnBlastBegin.
            BlastLight.Enabled = false;

        }

        private void OnCollideWithGround()
        {

            // Only the first qualifying contact after a launch produces the sound, vibration and
            // shake.
            if (GroundCollide)
                return;

            GroundCollide = true;
            // vibrate
            if (GroundCollideVibrate != null)
                GameInstance.Scene.Vibrate(GroundCollideVibrate);

            // camera shake
            if (GroundCollideCameraShake != null)
                GameInstance.Scene.CameraShake(GroundCollideCameraShake);

            GroundCollideSound.Reset();
            GroundCollideSound.Play();
        }

        /// <summary>
        /// Finishes the attack sphere.
        /// </summary>
        private void OnBlastEnd()
        {
            // Deactivate also runs this directly; setting BlastFinished lets Animate make the bomb
            // launchable again.
            AttackSphere.Enabled = false;
            BlastFinished = true;
        }

        #endregion
        #region Main Loop

        /// <summary>
        /// Animate the bomb.  This method's called from the parent's animate
        /// method.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            // LaunchReady returns only after the blast window has ended and the blast particles
            // are absent, off or dead, so callers that check LaunchReady also wait for the
            // particles.
            base.Animate(SecondsElapsed);


            // if we don't have a launch ready
            if (LaunchReady == false)
            {
                // if the blast is finished and we don't have a blast particle machine,
                // or it is disabled, or it's all dead
                if (BlastFinished == true)
                    if (BlastParticleMachine == null || BlastParticleMachine.Enabled == false
                        || BlastParticleMachine.IsDead == true)
                        LaunchReady = true;


            }
        }

        #endregion

        #region Collisions
        public override void HitPhysicsBoundary()
        {
            // Leaving the physics boundary disables the whole collection.
            Enabled = false;
        }

        public override void OnCollisionBegin(MadMan3DPhysics.Body HitBody,
            GameObject GameObject,
            ExtendableArray<MadMan3DPhysics.ContactInfo> Info)
        {

            // if we're disposed, we should just leave, don't want to do anything bad
            if (Disposed == true)
                return;

            // if we hit something from the same team/top level parent
            if (GameObject.TopLevelParent == TopLevelParent)
                return;

            // if they are a rigid body.
            if (GameObject.ItemType == GameItemTypes.RigidEntity
                && GameObject.AsRigidBody.PhysicsBody.AffectOtherBodies == true)
            {
                // A zero-mass body is treated as immovable, so the bomb's velocity is zeroed and
                // it stops on that body; any other qualifying rigid body still triggers the ground
                // reaction.
                if (GameObject.AsRigidBody.PhysicsBody.Mass == 0)
                {
                    RigidObj.PhysicsBody.SetVelocity(EmptyVector);
                }
                OnCollideWithGround();
            }

        }
        #endregion
        #region Disposing
        // just disposes the bomb.
        public override void Dispose()
        {
            base.Dispose();
            // The three sound wrappers belong to this collection and are disposed after the base.
            FuseSound.Dispose();
            BlastSound.Dispose();
            GroundCollideSound.Dispose();

        }

        #endregion

        #region Attack Interface

        /// <summary>
        /// Bombs belong to no team; hits on the bomb's own side are filtered by top-level parent
        /// instead.
        /// </summary>
        public AttackTeams AttackTeam { get { return AttackTeams.None; } }

        #endregion
        #region Read/Write
        /// <summary>
        /// Reads the fields in exactly the order Write emits them after the base data; any change
        /// to one side must be mirrored in the other.
        /// </summary>
        public BombAttack(GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {

            FuseTime = breader.ReadSingle();
            BlastDuration = breader.ReadSingle();

            Utilities.SerialUtilities.ReadMatrix(breader, AttackSphereOffset);
            Utilities.SerialUtilities.ReadMatrix(breader, FuseParticleOffset);
            Utilities.SerialUtilities.ReadMatrix(breader, BlastParticleOffset);

            attackPower = breader.ReadInt32();

            FuseSound = new SoundWrapper(breader, GameInstance);
            FuseSound.DebugLoopTest();
            BlastSound = new SoundWrapper(breader, GameInstance);

            if (breader.ReadBoolean())
                BlastVibrate = new VibroClass(breader);

            if (breader.ReadBoolean())
                BlastCameraShake = new CameraShakeClass(breader);

            // The light offset and duration are stored only when a blast light node exists, so the
            // node layout the base reads must match the layout that wrote the data.
            if (BlastLightIndex >= 0)
            {
                BlastLightOffset = SerialUtilities.ReadMatrix(breader);
                BlastLightDuaration = breader.ReadSingle();
            }
            GroundCollideSound = new SoundWrapper(breader, GameInstance);

            if (breader.ReadBoolean())
                GroundCollideVibrate = new VibroClass(breader);

            if (breader.ReadBoolean())
                GroundCollideCameraShake = new CameraShakeClass(breader);

            // Init disables the nodes and caches the timer delegates, as in the other constructor.
            Init();
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);

            bwriter.Write(FuseTime);
            bwriter.Write(BlastDuration);

            Utilities.SerialUtilities.Write(bwriter , AttackSphereOffset);
            Utilities.SerialUtilities.Write(bwriter , FuseParticleOffset);
            Utilities.SerialUtilities.Write(bwriter , BlastParticleOffset);

            bwriter.Write(attackPower);

            FuseSound.Write(bwriter);
            BlastSound.Write(bwriter);

            // Each optional value is written as a bool presence flag followed by its data,
            // matching the ReadBoolean checks in the reader.
            if (BlastVibrate == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                BlastVibrate.Write(bwriter);
            }

            if (BlastCameraShake == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                BlastCameraShake.Write(bwriter);
            }

            // Same condition as the reader: without a blast light node, these two values are not
            // written.
            if (BlastLightIndex >= 0)
            {
                SerialUtilities.Write(bwriter, BlastLightOffset);
                bwriter.Write(BlastLightDuaration);
            }
            // A null ground sound is replaced with an empty one, so the reader, which always
            // expects a sound record here, stays in step.
            if (GroundCollideSound == null)
                GroundCollideSound = new SoundWrapper(GameInstance, new EntityNameStruct());

            GroundCollideSound.Write(bwriter);
            if (GroundCollideVibrate == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                GroundCollideVibrate.Write(bwriter);
            }


            if (GroundCollideCameraShake == null)
                bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                GroundCollideCameraShake.Write(bwriter);
            }

        }

        #endregion
    }
}
