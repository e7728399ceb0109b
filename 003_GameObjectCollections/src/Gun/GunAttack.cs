/*
 * Drives a gun: a collection whose nodes hold an optional accessory model, a projectile, and
 * optional muzzle particles, flare, fire light, laser sight and overheat particles, with settings
 * loaded from and saved to a binary stream in one fixed order. Firing goes from the public Fire,
 * Fire_NoDir and BeginAutoFire/UpdateAutoFire/EndAutoFire calls into SubFire. SubFire places the
 * muzzle on the base body's connection, takes projectiles from a round-robin cache of clones and
 * launches them in a fan. Animate carries bursts and automatic fire on over later frames and heats
 * and cools the gun, while collision callbacks and PreEvents size the laser beam. ConnectGun must
 * run before any firing, because every position is read from the connected base body.
 */
using System;
using System.IO;
using GameObjects;
using GameObjects.Entity;
using GameObjectCollections;
using Utilities;
using Base3DWrappers;
using GameObjects.Connections;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using MadMan3DPhysics;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjectCollections.Accessory;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjectCollections.Attacks;
using GameObjectCollections.Attacks.Projectile;

namespace GameObjectCollections.Gun
{
    public class GunAttack : BaseCollection
    {
        /// <summary>
        /// Slots in NodeIndices; each holds the position of that part in CollectionNodes, and a
        /// negative value there means the gun lacks the part. NodeCount must stay equal to the
        /// number of slots.
        /// </summary>
        const int NodeIndex_GunAccessory = 0, NodeIndex_Projectile = 1, NodeIndex_ParticleMachine = 2, NodeIndex_Flare = 3, NodeIndex_FinalAttackSphere = 4, NodeIndex_LaserSight = 5, NodeIndex_Auto_OverHeatPM = 6, NodeIndex_FireLight = 7;
        protected override int NodeCount
        {
            get
            {
                return 8;
            }
        }
        private int GunAccessoryIndex
        {
            get
            {
                return NodeIndices[NodeIndex_GunAccessory];
            }
        }
        private int ProjectileIndex
        {
            get
            {
                return NodeIndices[NodeIndex_Projectile];
            }
        }
        private int ParticleMachineIndex
        {
            get
            {
                return NodeIndices[NodeIndex_ParticleMachine];
            }
        }
        private int FlareIndex
        {
            get
            {
                return NodeIndices[NodeIndex_Flare];
            }
        }
        private int FinalAttackSphereIndex
        {
            get
            {
                return NodeIndices[NodeIndex_FinalAttackSphere];
            }
        }
        private int LaserSight_Index
        {
            get
            {
                return NodeIndices[NodeIndex_LaserSight];
            }
        }
        private int Auto_OverHeatPMIndex
        {
            get
            {
                return NodeIndices[NodeIndex_Auto_OverHeatPM];
            }
        }
        private int FireLightIndex
        {
            get
            {
                return NodeIndices[NodeIndex_FireLight];
            }
        }
        /// <summary>
        /// Each part getter returns null when its slot index is negative, so optional parts need a
        /// null check before use.
        /// </summary>
        public GameAccessory GunAccessory
        {
            get
            {
                if (GunAccessoryIndex < 0) return null;
                return (GameAccessory)CollectionNodes[GunAccessoryIndex];
            }
        }
        protected GameRigidBody LaserSight
        {
            get
            {
                if (LaserSight_Index < 0) return null;
                return (GameRigidBody)CollectionNodes[LaserSight_Index];
            }
        }
        protected ProjectileAttack Projectile
        {
            get
            {
                if (ProjectileIndex < 0) return null;
                return (ProjectileAttack)CollectionNodes[ProjectileIndex];
            }
        }
        protected GameParticleMachine ParticleMachine
        {
            get
            {
                if (ParticleMachineIndex >= 0) return (GameParticleMachine)CollectionNodes[ParticleMachineIndex];
                return null;
            }
        }

        protected GameRigidBody FlareObj
        {
            get
            {
                if (FlareIndex >= 0) return (GameRigidBody)CollectionNodes[FlareIndex];
                return null;
            }
        }

        protected GameLight FireLight 
        {
            get 
            {
                if (FireLightIndex >= 0) return (GameLight)CollectionNodes[FireLightIndex];
                return null;
            }
        }

        /// <summary>
        /// Seconds the fire light stays on after a shot; it is read from the stream only when the
        /// gun has a fire light.
        /// </summary>
        public float FireLightDuaration=0.2F;
        /// <summary>
        /// Starts from the unit X axis, turns it by the FireDirectionOffset yaw/pitch/roll and then
        /// by the connection's transform. TransformNormal drops the translation, so Result is a
        /// direction only. Overwrites tempM.
        /// </summary>
        protected void GetFireDirection(Vector3Class Result)
        {
            Result.SetValue(1, 0, 0);
            Utilities.Rotation.GetYawPitchRollMatrix(FireDirectionOffset, tempM);
            tempM.SetAs_Multiply(tempM, BaseConnection.ConnectionTransform);
            Result.TransformNormal(tempM);
        }

        /// <summary>
        /// Fires along the barrel's own direction; when XZPath is non-empty, the direction is first
        /// turned in the XZ plane to follow it and renormalised. Each Fire variant fires one shot,
        /// after which BurstCheck may queue the rest of a burst for Animate.
        /// </summary>
        public void Fire_NoDir(Vector3Class XZPath,Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            GetFireDirection(dir);
            if (!XZPath.IsEmpty())
            {
                Utilities.Rotation.XZAlignVector(dir, XZPath, dir);
                dir.Normalize();
            }
            SubFire(dir,XZPathTangent, PathPoint);
            BurstCheck(dir,XZPathTangent, PathPoint);
        }

        public void Fire(Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            SubFire(Direction,XZPathTangent, PathPoint);
            BurstCheck(Direction,XZPathTangent, PathPoint);
        }

        /// <summary>
        /// Uses the given Position as the muzzle instead of the point derived from
        /// ProjectileOffset.
        /// </summary>
        public void Fire(Vector3Class Position, Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            SubFire(Position, Direction,XZPathTangent, PathPoint);
            BurstCheck(Direction,XZPathTangent, PathPoint);
        }

        /// <summary>
        /// Only a shot fired outside a running burst starts a new one, and only when
        /// SemiAutoBurstCount is above 1. burstcount starts at 1 because the shot just fired
        /// counts, and the aim is copied so Animate can fire the remaining shots later; e.g. a
        /// count of 3 gives this shot plus two more, each SemiAutoBurstDelay seconds apart.
        /// </summary>
        private void BurstCheck(Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            if (burst_firing) return;
            if (SemiAutoBurstCount > 1)
            {
                burst_firing = true;
                burstcount = 1;
                burstdelay = SemiAutoBurstDelay;
                auto_Direction.SetValue(Direction);
                auto_XZPathTangent.SetValue(XZPathTangent);
                auto_PathPoint.SetValue(PathPoint);

            }
        }
        /// <summary>
        /// Reads fields in exactly the order Write writes them, so any change here needs the same
        /// change in Write. The part getters are consulted after the base constructor has run, so
        /// which optional fields are read depends on the nodes it loaded.
        /// </summary>
        public GunAttack(GameInstance GameInstance, BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {

            ProjectileCacheSize = breader.ReadInt32();
            ProjectileConnection = breader.ReadString();
            SerialUtilities.ReadMatrix(breader, ProjectileOffset);
            // Present in the stream only when the gun has muzzle particles.
            if (ParticleMachine != null) ParticleOffset = SerialUtilities.ReadMatrix(breader);
            FireSound = new SoundWrapper(breader, GameInstance);
            SerialUtilities.ReadVector3(breader, FireDirectionOffset);
            Auto_FireRate = breader.ReadSingle();
            Auto_OverheatTime = breader.ReadSingle();
            Auto_CoolDownTime = breader.ReadSingle();
            Auto_InitialFireDelay = breader.ReadSingle();
            Auto_InitialFireRate = breader.ReadSingle();
			// A leading bool flags whether an overheat particle offset follows.
			if(breader.ReadBoolean())Auto_OverHeatPMOffset=SerialUtilities.ReadMatrix(breader);
            Auto_BGFireSound = new SoundWrapper(breader, GameInstance);
            Auto_BGFireSound.DebugLoopTest();
            Auto_EndSound = new SoundWrapper(breader, GameInstance);
            SimultaneousProjectileCount = breader.ReadInt32();
            SimultaneousProjectileAngle = breader.ReadSingle();
            SemiAutoBurstCount = breader.ReadInt32();
            SemiAutoBurstDelay = breader.ReadSingle();
            // Present only when the gun has a flare; the two objects after it are each preceded by
            // a presence flag.
            if (FlareObj != null) FlareOffset = SerialUtilities.ReadMatrix(breader);
            if (breader.ReadBoolean()) Vibrate = new VibroClass(breader);
            if (breader.ReadBoolean()) CameraShake = new CameraShakeClass(breader);
            if(FireLightIndex>=0)
            {
                FireLightOffset = SerialUtilities.ReadMatrix(breader);
                FireLightDuaration = breader.ReadSingle();
            }
            if (LaserSight_Index >= 0)
            {
                LaserSight_MaxLength = breader.ReadSingle();
                LaserSight_Offset = SerialUtilities.ReadMatrix(breader);
                LaserSight_GrowSpeed = breader.ReadSingle();
            }
            // Init runs last because it needs SimultaneousProjectileCount and ProjectileCacheSize
            // from the stream.
            Init();
            
        }

        /// <summary>
        /// Clones made by Init sit at and after ProjectileCacheOffset, so the node array is cut to
        /// that length for the base write and restored at the end. Only the original projectile is
        /// saved, and Init rebuilds the cache on load. Missing sounds are replaced by empty ones so
        /// the stream always holds all three sound entries.
        /// </summary>
        public override void Write(BinaryWriter bwriter)
        {
            var g = CollectionNodes;
            CollectionNodes = new GameObject[ProjectileCacheOffset];
            Array.Copy(g, CollectionNodes, CollectionNodes.Length);

            base.Write(bwriter);
            bwriter.Write(ProjectileCacheSize);
            bwriter.Write(ProjectileConnection);
            SerialUtilities.Write(bwriter, ProjectileOffset);
            if (ParticleMachine != null) SerialUtilities.Write(bwriter, ParticleOffset);
            if (FireSound == null) FireSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            FireSound.Write(bwriter);
            SerialUtilities.Write(bwriter, FireDirectionOffset);
            bwriter.Write(Auto_FireRate);
            bwriter.Write(Auto_OverheatTime);
            bwriter.Write(Auto_CoolDownTime);
            bwriter.Write(Auto_InitialFireDelay);
            bwriter.Write(Auto_InitialFireRate);
            if (Auto_OverHeatPMOffset == null) bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                SerialUtilities.Write(bwriter, Auto_OverHeatPMOffset);
            }
            if (Auto_BGFireSound == null) Auto_BGFireSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            Auto_BGFireSound.Write(bwriter);
            if (Auto_EndSound == null) Auto_EndSound = new SoundWrapper(GameInstance, new EntityNameStruct());
            Auto_EndSound.Write(bwriter);
            bwriter.Write(SimultaneousProjectileCount);
            bwriter.Write(SimultaneousProjectileAngle);
            bwriter.Write(SemiAutoBurstCount);
            bwriter.Write(SemiAutoBurstDelay);
            if (FlareObj != null) SerialUtilities.Write(bwriter, FlareOffset);
            if (Vibrate == null) bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                Vibrate.Write(bwriter);
            }
            if (CameraShake == null) bwriter.Write(false);
            else
            {
                bwriter.Write(true);
                CameraShake.Write(bwriter);
            }
            if (FireLightIndex >= 0)
            {
                SerialUtilities.Write(bwriter, FireLightOffset);
                bwriter.Write(FireLightDuaration);
            }
            if (LaserSight_Index >= 0)
            {
                bwriter.Write(LaserSight_MaxLength);
                SerialUtilities.Write(bwriter, LaserSight_Offset);
                bwriter.Write(LaserSight_GrowSpeed);
            }
            CollectionNodes = g;
            
        }

        /// <summary>
        /// Builds a gun from named parts without a stream; only the accessory and projectile slots
        /// are assigned here.
        /// </summary>
        public GunAttack(GameInstance GameInstance,  EntityNameStruct GunAccessory, EntityNameStruct Projectile)
            : base(GameInstance)
        {
            NodeIndices[NodeIndex_GunAccessory] = AddObject(GunAccessory, CollectionTypes.Accessory);
            NodeIndices[NodeIndex_Projectile] = AddObject(Projectile, CollectionTypes.ProjectileAttack);
            FireSound = new SoundWrapper(GameInstance, new EntityNameStruct(null, null));
            Auto_BGFireSound = new SoundWrapper(GameInstance, new EntityNameStruct(null, null));
            Init();
        }

        /// <summary>
        /// Same as above, but with no accessory model.
        /// </summary>
        public GunAttack(GameInstance GameInstance,  EntityNameStruct Projectile)
            : base(GameInstance)
        {
            NodeIndices[NodeIndex_Projectile] = AddObject(Projectile, CollectionTypes.ProjectileAttack);
            FireSound = new SoundWrapper(GameInstance, new EntityNameStruct(null, null));
            Auto_BGFireSound = new SoundWrapper(GameInstance, new EntityNameStruct(null, null));
            Init();
        }
        /// <summary>
        /// Name of the base body's connection the gun fires from; when it is empty, the laser
        /// attaches to the body's global connection sphere instead.
        /// </summary>
        public string ProjectileConnection;
        public SoundWrapper FireSound;
        public Vector3Class FireDirectionOffset = Vector3Class.Create();
        public MatrixClass ProjectileOffset = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Number of projectile objects kept for reuse, counting the original; when all are in
        /// flight, a shot launches fewer projectiles.
        /// </summary>
        public int ProjectileCacheSize = 1;
        /// <summary>
        /// Seconds between automatic shots once the ramp-up ends; Animate fires whenever its timer
        /// exceeds this value, so larger values fire slower.
        /// </summary>
        public float Auto_FireRate = 1.0F;
        /// <summary>
        /// Seconds over which the shot interval moves linearly from Auto_InitialFireRate to
        /// Auto_FireRate.
        /// </summary>
        public float Auto_InitialFireDelay;
        public float Auto_InitialFireRate = 10.0F;
        /// <summary>
        /// Seconds of continuous automatic fire needed to reach full heat; zero or a negative value
        /// turns heating off.
        /// </summary>
        public float Auto_OverheatTime = -1.0F;
        /// <summary>
        /// Seconds to cool from full heat to zero.
        /// </summary>
        public float Auto_CoolDownTime = 1.0F;
        public MatrixClass Auto_OverHeatPMOffset;
        public SoundWrapper Auto_BGFireSound;
        public SoundWrapper Auto_EndSound;
        /// <summary>
        /// Projectiles launched per shot, spread across SimultaneousProjectileAngle.
        /// </summary>
        public int SimultaneousProjectileCount = 1;
        public float SimultaneousProjectileAngle = 0;
        /// <summary>
        /// Values above 1 turn a single shot into a burst; during automatic fire, a positive value
        /// pauses fire for SemiAutoBurstDelay each time burstcount reaches it.
        /// </summary>
        public int SemiAutoBurstCount = -1;
        public float SemiAutoBurstDelay = 0;
        public MatrixClass ParticleOffset;
        public MatrixClass FlareOffset;
        public VibroClass Vibrate;
        public CameraShakeClass CameraShake;
        public MatrixClass FireLightOffset;
        public float LaserSight_MaxLength;
        public float LaserSight_GrowSpeed = 0.5F;
        public MatrixClass LaserSight_Offset;
        EventTimer.EventTimerElapsedDelegateF OnLightsOffDel;
        public AttackTeams AttackTeam;
        protected GameBody BaseBody;
        protected bool UseBaseBodyGlobalSphere = false;
        /// <summary>
        /// Slot 0 is the Projectile node itself; the other slots hold its clones, which are
        /// appended to CollectionNodes.
        /// </summary>
        private ProjectileAttack[] ProjectileCache;
        /// <summary>
        /// Length of CollectionNodes before the clones were appended; Write saves only the nodes
        /// below it.
        /// </summary>
        protected int ProjectileCacheOffset = -1;
        /// <summary>
        /// Cache slot where the next search starts, which gives round-robin reuse.
        /// </summary>
        private int lastProjectile=0;
        /// <summary>
        /// Projectiles taken for the current shot, one per simultaneous projectile; an entry is
        /// null when the cache had nothing to give.
        /// </summary>
        private ProjectileAttack[] SimulAttacks;
        public float PowerMultiplyer = 1.0F;

        /// <summary>
        /// Preallocated vectors reused on every shot instead of allocating per call.
        /// </summary>
        private Vector3Class dir=Vector3Class.Create();
        private Vector3Class pos=Vector3Class.Create();
        private Vector3Class Direction = Vector3Class.Create();
        private Vector3Class OffsetDirection = Vector3Class.Create();
        private Vector3Class subdir = Vector3Class.Create();
        private Vector3Class subpos = Vector3Class.Create();
        private Vector3Class vel = Vector3Class.Create();

        /// <summary>
        /// Visible fraction of the laser, from 0 to 1, applied as the beam's Z scale in Animate.
        /// </summary>
        private float LaserSightLength = 1.0F;
        /// <summary>
        /// Frame time saved by Animate and used by the next PreEvents.
        /// </summary>
        private float LaserSight_SecondsElapsed;

        /// <summary>
        /// Aim saved for shots that Animate fires later during bursts and automatic fire.
        /// </summary>
        private Vector3Class auto_Direction = Vector3Class.Create();
        private Vector3Class auto_XZPathTangent = Vector3Class.Create();
        private Vector3Class auto_PathPoint = Vector3Class.Create();

        

        /// <summary>
        /// Time spent so far in the initial ramp-up of automatic fire.
        /// </summary>
        protected float auto_initial_firetimer;
        /// <summary>
        /// Current seconds between automatic shots.
        /// </summary>
        protected float current_Auto_FireRate;
        /// <summary>
        /// Heat from 0 to 1; at 1, automatic fire stops producing shots.
        /// </summary>
        protected float currentAutoHeat;
        private float auto_firetimer;
        private bool auto_firing;
        /// <summary>
        /// Set after a frame with no auto or burst fire; cooling starts only once it is set, so it
        /// lags by one frame.
        /// </summary>
        protected bool auto_firing_finished;
        protected int burstcount;
        protected float burstdelay;
        /// <summary>
        /// First drops the first ProjectileAttack found after the projectile's slot: that node is
        /// disposed and the array is cut at it, removing it and everything after it. Then it builds
        /// the cache: the Projectile fills slot 0 and ProjectileCacheSize-1 clones are added as new
        /// nodes, all disabled, kept alive after a collision and parented to the gun. Example: a
        /// size of 4 on a 6-node gun gives ProjectileCacheOffset 6, with three clones added after
        /// it.
        /// </summary>
        protected virtual void Init()
        {
            for (int i = ProjectileIndex + 1; i < CollectionNodes.Length;i++ )
            {
                if (CollectionNodes[i] is ProjectileAttack)
                {
                    CollectionNodes[i].Dispose();
                    var oldNodes = CollectionNodes;
                    CollectionNodes = new GameObject[i];
                    Array.Copy(oldNodes, CollectionNodes, i);
                    break;
                }
            }
            OnLightsOffDel = OnLightsOff;
            SimulAttacks = new ProjectileAttack[SimultaneousProjectileCount];
            ProjectileCache = new ProjectileAttack[ProjectileCacheSize];
            Projectile.DisposeOnCollision = false;
            Projectile.Enabled = false;
            ProjectileCacheOffset = CollectionNodes.Length;
            for (int i = 0; i < ProjectileCache.Length; i++)
            {
                if (i == 0) ProjectileCache[i] = Projectile;
                else
                {
                    ProjectileCache[i] = Projectile.Clone();
                    AddObject(ProjectileCache[i]);
                }
                ProjectileCache[i].Enabled = false;
                ProjectileCache[i].DisposeOnCollision = false;
                ProjectileCache[i].ParentObject = this;
            }
            // The laser becomes a sensor that only reports hits with sensors, cubes and spheres.
            // It ignores bodies under the same top-level parent and neither pushes nor is pushed.
            if (LaserSight != null)
            {
                LaserSight.PhysicsBody.SetBodyType(BodyTypes.Sensor);
                LaserSight.PhysicsBody.CollidableBodyTypes.Clear();
                LaserSight.PhysicsBody.CollidableBodyTypes.Add((int)BodyTypes.Sensor);
                LaserSight.PhysicsBody.CollidableBodyTypes.Add((int)BodyTypes.Cube);
                LaserSight.PhysicsBody.CollidableBodyTypes.Add((int)BodyTypes.Sphere);
                LaserSight.PhysicsBody.DontCollideWithSameTopLevelParent = true;
                LaserSight.PhysicsBody.AffectOtherBodies = false;
                LaserSight.PhysicsBody.AffectedByOtherBodies = false;
            }
            SubInit();
            Auto_BGFireSound.DebugLoopTest();
        }

        /// <summary>
        /// Hides the effects that only firing or overheating show.
        /// </summary>
        private void SubInit()
        {
            if(ParticleMachine!=null)ParticleMachine.Enabled = false;
            if (FlareObj != null)
            {
                FlareObj.Enabled = false;
            }
            if (FireLight != null) FireLight.Enabled = false;
            if (OverHeatPM != null) OverHeatPM.Enabled = false;
        }
        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.Gun; }
        }

        /// <summary>
        /// Needs BaseBody, so it is valid only after ConnectGun. UseBaseBodyGlobalSphere selects
        /// the body's global sphere instead of the named connection.
        /// </summary>
        protected GameObjects.Connections.ConnectionSphere BaseConnection
        {
            get
            {
                if (UseBaseBodyGlobalSphere) return BaseBody.GlobalConnectionSphere;
                return BaseBody.GetConnection(ProjectileConnection);
            }
        }
        /// <summary>
        /// Muzzle point: ProjectileOffset is applied in the connection's space and the translation
        /// of the result is taken.
        /// </summary>
        public void GetProjectilePosition(Vector3Class Result)
        {
            tempM.SetAs_Multiply(ProjectileOffset, BaseConnection.ConnectionTransform);
            tempM.GetTranslation(Result);
        }
        /// <summary>
        /// Same muzzle point as GetProjectilePosition, written into the pos scratch vector.
        /// </summary>
        private void SubFire(Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            tempM.SetAs_Multiply(ProjectileOffset, BaseConnection.ConnectionTransform);
            tempM.GetTranslation(pos);
            SubFire(pos,Direction,XZPathTangent,PathPoint);
        }
        /// <summary>
        /// Must run before any firing or laser use; the accessory and laser attach to the body, and
        /// the gun becomes its child.
        /// </summary>
        public void ConnectGun(GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.GameAnimatedBody BaseBody)
        {
            this.BaseBody= BaseBody;
           
            if (GunAccessory!=null) 
            {
                GunAccessory.ConnectAccessory(BaseBody);
            }
            ConnectLaser();
            ParentObject=BaseBody;
        }

        protected void ConnectLaser()
        {
            if (LaserSight != null)
            {
                if (String.IsNullOrEmpty(ProjectileConnection)) LaserSight.Connect(BaseBody.GlobalConnectionSphere, LaserSight_Offset);
                else LaserSight.Connect(BaseBody.GetConnection(ProjectileConnection), LaserSight_Offset);
            }
        }
        /// <summary>
        /// Disabling turns every non-disposed node off except the overheat particles, which are
        /// only told to stop emitting. Enabling turns on only the always-visible parts; muzzle
        /// particles, flare, fire light and projectiles stay off until firing turns them on. The
        /// background fire sound stops in both cases.
        /// </summary>
        public override bool Enabled {
            get
            {
                return base.Enabled;
            }
            set
            {
                enabled = value;
                if (Auto_BGFireSound.IsPlaying) Auto_BGFireSound.Stop();
                if (OverHeatPM != null) OverHeatPM.StopEmitting();
                foreach(var c in CollectionNodes)
                {
                    if (!c.Disposed && c != OverHeatPM)
                    if (!Enabled || (c != ParticleMachine && c != FlareObj && c != FireLight && !(c is ProjectileAttack)))
                        c.Enabled = value;
                }
            } 
        }

        /// <summary>
        /// Searches the cache once round from lastProjectile and returns the first disabled
        /// projectile. If none is free, it reuses, among those whose rigid body is already off, the
        /// one with the largest LaunchTimer; projectiles whose body is still enabled are skipped.
        /// Example: size 3, lastProjectile 2, all enabled, slot 0's body on, slots 1 and 2 with
        /// bodies off and timers 1.5 and 0.4: slot 1 is returned and lastProjectile becomes 2. If
        /// nothing qualifies, it returns null.
        /// </summary>
        private ProjectileAttack GetProjectileCacheCheck()
        {
            int overdue = -1;
            float max = -1;
            for (int i = 0; i < ProjectileCache.Length; i++)
            {
                int c = (i + lastProjectile) % ProjectileCache.Length;
                if (!ProjectileCache[c].Enabled)
                {
                    lastProjectile = (c + 1) % ProjectileCache.Length;
                    return ProjectileCache[c];
                }
                else if (!ProjectileCache[c].RigidObj.Enabled)
                {
                    var t = ProjectileCache[c].LaunchTimer;
                    if (t > max)
                    {
                        max = t;
                        overdue = c;
                    }
                }
            }
            if (overdue >= 0)
            {
                lastProjectile = (overdue + 1) % ProjectileCache.Length;
                return ProjectileCache[overdue];
            }
            return null;
        }
       
        /// <summary>
        /// Plays feedback, then takes one cached projectile per simultaneous slot and launches each
        /// from Position in a fan about XZPathTangent. The flare appears on single shots, on the
        /// first shot of a burst and on automatic shots, but not on follow-up burst shots, because
        /// burst_firing is still false when the first shot fires.
        /// </summary>
        private void SubFire(Vector3Class Position, Vector3Class DirectionIn, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            if (Vibrate != null) GameInstance.Scene.Vibrate(Vibrate);
            if (CameraShake != null) GameInstance.Scene.CameraShake(CameraShake);
            if(FireLight!=null)
            {
                FireLight.Enabled = true;
                FireLight.Connect(BaseConnection, FireLightOffset);

                // While automatic fire runs at an interval no longer than the light duration, no
                // off event is queued and the light stays on until EndAutoFire. Otherwise it
                // switches off after FireLightDuaration seconds.
                if(!auto_firing || Auto_FireRate>FireLightDuaration)
                GameInstance.EventTimer.AddEvent(OnLightsOffDel,FireLightDuaration);
            }
            Direction.SetValue(DirectionIn);
            
            for (int i = 0; i < SimulAttacks.Length; i++)
            {
                SimulAttacks[i] = GetProjectileCacheCheck();
                if (SimulAttacks[i] != null)
                {
                    SimulAttacks[i].Enabled = true;
                    SimulAttacks[i].ParentObject = this;
                    SimulAttacks[i].attackTeam = AttackTeam;
                }
            }
            // The fan is centred on Direction: the first projectile is turned by minus half the
            // angle about XZPathTangent, and each following one by a further angle/(count-1).
            // Example: 3 projectiles and an angle of 0.4 give turns of -0.2, 0 and 0.2. With one
            // projectile, or an angle of zero or less, every projectile uses Direction.
            float offset = 0;
            OffsetDirection.SetValue(0, 0, 0);
            if (SimulAttacks.Length > 1)
            {
                offset = SimultaneousProjectileAngle / (SimulAttacks.Length - 1);
                tempM.SetAs_RotationAxis(XZPathTangent, -SimultaneousProjectileAngle / 2);
                OffsetDirection.SetAs_TransformNormal(Direction, tempM);
            }
            float speed = 0;
            for (int i = 0; i < SimulAttacks.Length; i++)
            {
                if (SimulAttacks[i] != null)
                {
                    subdir.SetValue(Direction);
                    if (offset > 0)
                    {
                        tempM.SetAs_RotationAxis(XZPathTangent, offset * i);
                        subdir.SetAs_TransformNormal(OffsetDirection, tempM);
                    }
                    // Forward speed is the base body's velocity along Direction. The launch point
                    // is pushed ahead by a tenth of that speed (speed 20 moves it 2 units), then
                    // snapped onto the plane through PathPoint with normal XZPathTangent. The same
                    // speed is passed to Launch.
                    BaseBody.PhysicsBody.GetVelocity(vel);
                    Vector3Class.Dot(vel, Direction, out speed);
                    temp = 0.1F * speed;
                    tempV.SetAs_Multiply(Direction, ref temp);
                    subpos.SetAs_Add(Position, tempV);
                    tempP.SetFromPointNormal(PathPoint, XZPathTangent);
                    tempP.ClosestPoint(subpos, subpos);
                    SimulAttacks[i].PowerMultiplyer = PowerMultiplyer;
                    SimulAttacks[i].Launch(subpos, subdir, speed, XZPathTangent);
                }
            }
            // Muzzle particles restart on every shot.
            if(ParticleMachine!=null)
            {
                ParticleMachine.Reset();
                ParticleMachine.Enabled = true;
                ParticleMachine.Connect(BaseConnection, ParticleOffset);

            }
            if (!burst_firing && FlareObj != null)
            {
                FlareObj.Enabled = true;

                FlareObj.Connect(BaseBody.GetConnection(ProjectileConnection), FlareOffset);
                FlareObj.AnimatedTexture_Reset();
                FlareObj.AnimatedTexture_DisableOnFinish = true;
            }
            FireSound.Reset();
            FireSound.Play(false);

        }
        /// <summary>
        /// Cancels any pending burst and disables every cache projectile in use; automatic fire is
        /// left running.
        /// </summary>
        public void DeactivateAnyProjectiles()
        {
            burst_firing = false;
            for (int i = 0; i < ProjectileCache.Length; i++)
            {
                if (ProjectileCache[i].Enabled)
                {
                    ProjectileCache[i].Enabled = false;
                }
            }
        }
        
        /// <summary>
        /// Queued on the event timer by SubFire.
        /// </summary>
        private void OnLightsOff()
        {
            if(FireLight!=null)FireLight.Enabled = false;
        }
        private void DisposeProjectiles()
        {
            foreach (var f in ProjectileCache) f.Dispose();
        }

        public override void Dispose()
        {
            base.Dispose();
            DisposeProjectiles();
            FireSound.Dispose();
            Auto_BGFireSound.Dispose();
            Auto_EndSound.Dispose();
        }

        /// <summary>
        /// Disables all cache projectiles, stops auto and burst fire, and hides the effects; heat
        /// is left unchanged.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            foreach (var p in ProjectileCache)
            {
                p.Enabled = false;
            }
            auto_firing = false;
            burst_firing = false;
            SubInit();
        }

        /// <summary>
        /// When the gun becomes visible again, the laser starts from zero length so PreEvents grows
        /// it back.
        /// </summary>
        public override void VisibleCheck()
        {
            var g = VisibleCheckResult;
            base.VisibleCheck();
            if (!g && VisibleCheckResult)
            {
                LaserSightLength = 0;
            }
        }

        /// <summary>
        /// Moves the laser length toward 1 while the base body is visible or absent, and toward 0
        /// otherwise, by LaserSight_GrowSpeed per second of the last Animate frame. Example: a
        /// speed of 0.5 at 0.1 s per frame adds 0.05 per frame, so it takes 20 frames to go from 0
        /// to full.
        /// </summary>
        public override void PreEvents()
        {
            base.PreEvents();
            var visiblecheck = BaseBody == null || BaseBody.VisibleCheckResult;
            if (!visiblecheck && LaserSightLength > 0)
            {
                LaserSightLength = Math.Max(LaserSightLength - LaserSight_SecondsElapsed * LaserSight_GrowSpeed, 0);
            }
            else if (visiblecheck && LaserSightLength < 1)
            {
                LaserSightLength = Math.Min(LaserSightLength + LaserSight_SecondsElapsed * LaserSight_GrowSpeed, 1);
            }
        }
        /// <summary>
        /// Hits on the laser's sensor body shorten the beam; other collisions get only the base
        /// handling.
        /// </summary>
        public override void OnCollisionBegin(Body HitBody, GameObjects.Entity.GameObject GameObject, Utilities.ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);
            if (Object.ReferenceEquals(HitBody.ParentObject, LaserSight))
            {
                LaserUpdate(GameObject, Info);
            }
        }

        public override void OnCollisionActive(Body HitBody, GameObjects.Entity.GameObject GameObject, Utilities.ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionActive(HitBody, GameObject, Info);
            if (Object.ReferenceEquals(HitBody.ParentObject, LaserSight))
            {
                LaserUpdate(GameObject, Info);
            }
        }
        /// <summary>
        /// Only contacts with visible objects count. The first contact's distance from the laser is
        /// divided by 24, the value just stored in LaserSight_MaxLength, and the length can only
        /// drop here: a hit 6 units away gives 0.25 unless the beam is already shorter.
        /// </summary>
        private void LaserUpdate(GameObjects.Entity.GameObject GameObject, Utilities.ExtendableArray<ContactInfo> Info)
        {
            if (GameObject.VisibleCheckResult)
            {
                Vector3Class.Distance(Info[0].Pos, LaserSight.Position, out temp);
                LaserSight_MaxLength = 24;
                LaserSightLength = Math.Min(temp / LaserSight_MaxLength, LaserSightLength);
            }
        }

        protected GameParticleMachine OverHeatPM
        {
            get
            {
                if (Auto_OverHeatPMIndex < 0) return null;
                return (GameParticleMachine)CollectionNodes[Auto_OverHeatPMIndex];
            }
        }
        /// <summary>
        /// Scales the laser, then advances burst or automatic fire. While a burst delay is pending,
        /// the method returns early, so during the pause heat does not rise and the fire timer does
        /// not advance.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
            if(LaserSight!=null)
            {
                LaserSight_SecondsElapsed = SecondsElapsed;
                tempV.SetValue(1, 1, LaserSightLength);
                LaserSight.SetExtraScaling(tempV);
            }
            if (auto_firing || burst_firing)
            {
                auto_firing_finished = false;
                if (burstdelay > 0)
                {
                    burstdelay -= SecondsElapsed;
                    return;
                }
                else if (!auto_firing)
                {
                    // With SemiAutoBurstCount 3, the shot started by BurstCheck counted as 1, so
                    // shots 2 and 3 fire here and the burst then ends.
                    burstcount++;
                    SubFire(auto_Direction, auto_XZPathTangent, auto_PathPoint);
                    burstdelay = SemiAutoBurstDelay;
                    if (burstcount >= SemiAutoBurstCount)
                    {
                        burst_firing = false;
                    }
                    return;
                }
                else if (Auto_OverheatTime > 0 && currentAutoHeat < 1)
                {
                    // Heat rises by frame time over Auto_OverheatTime and is capped at 1; with 4
                    // seconds, each 0.1 s frame adds 0.025.
                    currentAutoHeat = Math.Min(1, currentAutoHeat + SecondsElapsed / Auto_OverheatTime);
                    
                    OnAutoHeatChange();
                }
                if (currentAutoHeat < 1)
                {
                    auto_firetimer += SecondsElapsed;
                    // During the first Auto_InitialFireDelay seconds, the interval slides linearly
                    // from Auto_InitialFireRate to Auto_FireRate; with 10 and 1 over 2 seconds, at
                    // 1 second it is 10 - 0.5*9 = 5.5.
                    if (auto_initial_firetimer + SecondsElapsed < Auto_InitialFireDelay)
                    {
                       
                        auto_initial_firetimer += SecondsElapsed;
                        current_Auto_FireRate = Auto_InitialFireRate-(auto_initial_firetimer / Auto_InitialFireDelay)*(Auto_InitialFireRate-Auto_FireRate);
                    }
                    else current_Auto_FireRate= Auto_FireRate;

                    // Fires once per whole interval accumulated, so a long frame can fire several
                    // shots, and the remainder carries over to the next frame.
                    while (auto_firetimer > current_Auto_FireRate)
                    {
                        auto_firetimer -= current_Auto_FireRate;
                        SubFire(auto_Direction, auto_XZPathTangent, auto_PathPoint);
                        // Each time burstcount reaches the count, it restarts at 0 and burstdelay
                        // is set, so the check at the top of Animate pauses automatic fire on
                        // later frames.
                        if (SemiAutoBurstCount > 0)
                        {

                            burstcount++;
                            if (burstcount >= SemiAutoBurstCount)
                            {
                                burstcount = 0;
                                burstdelay = SemiAutoBurstDelay;

                                burst_firing = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // Cooling runs only once auto_firing_finished is already set, which means from the
                // second idle frame. It drops heat by frame time over Auto_CoolDownTime, floored
                // at 0.
                if (auto_firing_finished && Auto_OverheatTime > 0 && currentAutoHeat > 0)
                {
                    currentAutoHeat = Math.Max(0, currentAutoHeat - SecondsElapsed / Auto_CoolDownTime);
                    OnAutoHeatChange();
                }
                
                {
                    auto_firing_finished = true;
                }
            }
        }

        public bool AutoFiring
        {
            get
            {
                return auto_firing;
            }
        }

        /// <summary>
        /// True at full heat; automatic fire stops shooting at this level, and BeginAutoFire skips
        /// its first shot.
        /// </summary>
        public bool IsOverheated
        {
            get
            {
                return currentAutoHeat >= 1;
            }
        }
        /// <summary>
        /// Tints the accessory by heat, mapping 0..1 to 0..255 (0.5 gives 127). Overheat particles
        /// are shown at the projectile connection, and they emit only while heat is at 1.
        /// </summary>
        protected void OnAutoHeatChange()
        {
            
            if (GunAccessory != null)
            {
                GunAccessory.MaterialHack((int)(currentAutoHeat * 255), -1, -1, 0);
            }
            if (OverHeatPM != null)
                if(!OverHeatPM.Enabled)
                    OverHeatPM.Enabled=true;
            if (currentAutoHeat < 1)
            {
                if (OverHeatPM != null && OverHeatPM.IsEmitting) OverHeatPM.StopEmitting();
            }
            else
            {
                if (OverHeatPM != null && !OverHeatPM.IsEmitting)
                {

                    OverHeatPM.Connect(BaseBody.GetConnection(ProjectileConnection), Auto_OverHeatPMOffset);
                    OverHeatPM.StartEmitting();
                }
            }
        }

        /// <summary>
        /// Throws if automatic fire is already running, so each call must be paired with
        /// EndAutoFire. It resets the ramp and timers, starts the background sound, and fires at
        /// once unless the gun is overheated; burstcount starts at 1 to count that first shot.
        /// </summary>
        public void BeginAutoFire(Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            if (auto_firing) throw new Exception("auto gun is already firing");
            auto_initial_firetimer = 0;
            auto_firing = true;
            auto_firetimer = 0;
            burstcount = 1;
            burstdelay = 0;
            auto_Direction.SetValue(Direction);
            auto_XZPathTangent.SetValue(XZPathTangent);
            auto_PathPoint.SetValue(PathPoint);
            Auto_BGFireSound.Play(true, true);
            if(!IsOverheated)SubFire(auto_Direction, auto_XZPathTangent, auto_PathPoint);
        }
        /// <summary>
        /// Changes the aim for later automatic shots without restarting any timers.
        /// </summary>
        public void UpdateAutoFire(Vector3Class Direction, Vector3Class XZPathTangent, Vector3Class PathPoint)
        {
            auto_Direction.SetValue(Direction);
            auto_XZPathTangent.SetValue(XZPathTangent);
            auto_PathPoint.SetValue(PathPoint);

        }
        /// <summary>
        /// Stops automatic fire and the fire light at once and plays the end sound; heat then cools
        /// in Animate.
        /// </summary>
        public void EndAutoFire()
        {
            auto_firing = false;
            if (FireLight != null) FireLight.Enabled = false;
            Auto_BGFireSound.Stop();
            Auto_EndSound.Reset();
            Auto_EndSound.Play(false);
        }
        /// <summary>
        /// Any burst shots still pending are never fired.
        /// </summary>
        public void KillBurstFire()
        {
            burst_firing = false;
        }
        private bool burst_firing;
        /// <summary>
        /// Static scratch vector shared by every gun.
        /// </summary>
        static Vector3Class grav = Vector3Class.Create();
        /// <summary>
        /// Aims at Target while allowing for gravity. Flight time is the XZ distance over
        /// Projectile.Speed, and the vertical speed that reaches Target in that time comes from dy
        /// = vy*t + g*t*t/2. Y is then set to the XZ distance times vy over speed, giving the
        /// launch velocity's slope. Example: distance 20, speed 10, same height, gravity Y -10 give
        /// t 2, vy 10 and Y 20, so the aim is 45 degrees up. Without gravity, the result points
        /// straight at Target.
        /// </summary>
        internal void GetDirection(Vector3Class Position, Vector3Class Target, Vector3Class Result)
        {
            tempV.SetAs_Subtract(Target, Position);
            Projectile.RigidObj.PhysicsBody.GetGravityVector(grav);
            if (!grav.IsEmpty())
            {
                Vector3Class.XZDistance(Target, Position, out temp);
                var time = temp / Projectile.Speed;
                var verticalSpeed = (Target.Y- Position.Y - 0.5F * grav.Y* time * time) / time;
                tempV.Y = temp * verticalSpeed / Projectile.Speed;
            }
            Result.SetValue(tempV);
            Result.Normalize();
        }
    }
}
