/*
 * Runs one melee strike for an animated body, using a collection that holds an attack sphere and
 * an optional particle machine. Init builds two parallel lists that pair callbacks with animation
 * times. Attack passes both lists, with the attack animation, to the body and marks the attack
 * unfinished. The callbacks turn the sphere and particles on and off, play the two timed event
 * effects, and finally set the finished flag and call the caller's delegate. While the sphere is
 * enabled, its first collision in each attack plays the impact effects. The binary constructor and
 * Write use the same field order, so they must change together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GameObjectCollections.CharacterController;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using MadMan3DPhysics;
using Utilities;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using MadMan3DPhysics.Primitives;


namespace GameObjectCollections.Attacks.Melee
{
    public class MeleeAttack : BaseCollection, AttackInterface
    {
        /// <summary>
        /// Slot numbers inside NodeIndices: slot 0 holds the attack sphere's node index and slot 1
        /// the particle machine's.
        /// </summary>
        private const int NodeIndex_AttackSphere = 0;
        private const int NodeIndex_PM = 1;
        protected string ConnectionName;
        protected int attackPower = 1;
        /// <summary>
        /// The product is truncated toward zero: attackPower 3 with PowerMultiplyer 1.5 gives 4.5,
        /// which is returned as 4.
        /// </summary>
        public int AttackPower { get { return ( int )( attackPower * PowerMultiplyer ); } }
        protected MatrixClass ParticleOffset;
        protected AnimationInfo AttackAnimation = AnimationInfo.Empty;
        /// <summary>
        /// Only the second name in each declaration gets 1000, so AttackStartTime and
        /// ParticlesStartTime default to 0. With the defaults the sphere would switch on at time 0
        /// and off at 1000.
        /// </summary>
        protected float AttackStartTime, AttackEndTime = 1000;
        protected float ParticlesStartTime, ParticlesEndTime = 1000;
        public float PowerMultiplyer = 1;

        #region Events

        public float Event1Time;
        public SoundWrapper Event1Sound;
        public VibroClass Event1Vibrate;
        public CameraShakeClass Event1CameraShake;

        public float Event2Time;
        public SoundWrapper Event2Sound;
        public VibroClass Event2Vibrate;
        public CameraShakeClass Event2CameraShake;

        public SoundWrapper ImpactSound;
        public VibroClass ImpactVibrate;
        public CameraShakeClass ImpactCameraShake;

        /// <summary>
        /// Entry i of AttackDelegates is scheduled at AttackTimes[i], so both lists must keep the
        /// same length and order.
        /// </summary>
        List<AnimationTimeDelegateF> AttackDelegates;
        List<float> AttackTimes;

        #endregion


        protected GameAnimatedBody Body;

        /// <summary>
        /// Starts true, so an attack that has never been launched already reports Finished.
        /// </summary>
        bool finished = true;

        internal AttackTeams attackTeam;

        public MeleeAttack( GameInstance GameInstance, Primitive AttackP )
            : base( GameInstance )
        {
            // The sphere's node index is stored before Init runs, because the Enabled setter
            // called from Init reads AttackSphere.
            NodeIndices[ NodeIndex_AttackSphere ] = AddObject( AttackUtilities.CreateAttackSphere( GameInstance, AttackP ) );
            Init();
        }

        protected void Init()
        {
            Enabled = true;

            // one time events
            AttackDelegates = new List<AnimationTimeDelegateF>();
            // The times are copied when Init runs, since float is a value type. Changing
            // AttackStartTime or the other fields later does not move events that are already
            // scheduled. In the primitive constructor the copied values are 0, 1000, 0, 1000, 0
            // and 0.
            AttackTimes = new List<float>();



            AttackDelegates.Add( OnAttackBegin );
            AttackTimes.Add( this.AttackStartTime );

            AttackDelegates.Add( OnAttackEnd );
            AttackTimes.Add( this.AttackEndTime );

            AttackDelegates.Add( OnParticlesBegin );
            AttackTimes.Add( this.ParticlesStartTime );

            AttackDelegates.Add( OnParticlesEnd );
            AttackTimes.Add( this.ParticlesEndTime );

            AttackDelegates.Add( OnEvent1 );
            AttackTimes.Add( this.Event1Time );

            AttackDelegates.Add( OnEvent2 );
            AttackTimes.Add( this.Event2Time );

            AttackDelegates.Add( OnFinished );
            // float.MaxValue places OnFinished after every other scheduled time.
            AttackTimes.Add( float.MaxValue );

            InitAttackSphere();
        }


        public override bool Enabled
        {
            get { return base.Enabled; }
            // Enabling also switches off the sphere and the particles, so only the animation
            // callbacks turn them on. Both enabling and disabling mark the attack as finished.
            set
            {
                base.Enabled = value;
                if ( value )
                {
                    AttackSphere.Enabled = false;
                    if ( ParticleMachine != null )
                        ParticleMachine.Enabled = false;
                }
                finished = true;
            }
        }
        

        public override CollectionTypes CollectionType { get { return CollectionTypes.MeleeAttack; } }


        /// <summary>
        /// Must be called before Attack, which calls methods on Body without a null check. The
        /// animation is preloaded only when AttackAnimation is valid for this GameInstance.
        /// </summary>
        public void Initialize( GameAnimatedBody Body )
        {
            this.Body = Body;
            if ( AttackAnimation.IsValid( GameInstance ) )
            {
                Body.LoadAnimationIntoMemory( AttackAnimation.Animation );
            }
        }



        public AttackTeams AttackTeam
        {
            get
            {
                return attackTeam;
            }
        }

        #region CollectionNode
        protected void InitAttackSphere()
        {
        }


        #endregion

        public override void Reset()
        {
            base.Reset();
            // After a reset the attack is disabled and reports Finished.
            Enabled = false;
        }

        public override void Dispose()
        {
            // Only the three optional sounds are disposed here, after the base cleanup.
            base.Dispose();
            if ( Event1Sound != null )
                Event1Sound.Dispose();
            if ( Event2Sound != null )
                Event2Sound.Dispose();
            if ( ImpactSound != null )
                ImpactSound.Dispose();
        }

        public void Attack()
        {
            // Same as Attack with no completion delegate and no animation merging.
            Attack( null );
        }

        public void Attack( AnimationTimeDelegateF AttackFinishedDelegate )
        {
            Attack( AttackFinishedDelegate, 0, 0 );
        }

        AnimationTimeDelegateF AttackFinishedDelegate;
        /// <summary>
        /// mergeIn and mergeOut are passed unchanged to the body's foreground animation.
        /// </summary>
        public void Attack( AnimationTimeDelegateF AttackFinishedDelegate, float mergeIn, float mergeOut )
        {
            this.AttackFinishedDelegate = AttackFinishedDelegate;
            Body.LoadForegroundAnimation( AttackAnimation, mergeIn, mergeOut, AttackDelegates, AttackTimes );

            // An identity offset places the sphere exactly on the body connection named by
            // ConnectionName.
            tempM.SetAs_Identity();
            AttackSphere.Connect( Body.GetConnection( ConnectionName ), tempM );

            finished = false;
            // Clearing impact_active lets the impact effects play again for this new attack.
            impact_active = false;
        }



        // attack events
        void OnEvent1()
        {
            // Each event effect is optional and is skipped when null. The sound is reset before
            // Play.
            if ( Event1Sound != null )
            {
                Event1Sound.Reset();
                Event1Sound.Play( false );
            }
            if ( Event1Vibrate != null )
            {
                GameInstance.Scene.Vibrate( Event1Vibrate );
            }
            if ( Event1CameraShake != null )
            {
                GameInstance.Scene.CameraShake( Event1CameraShake );
            }
        }
        void OnEvent2()
        {
            if ( Event2Sound != null )
            {
                Event2Sound.Reset();
                Event2Sound.Play( false );
            }
            if ( Event2Vibrate != null )
            {
                GameInstance.Scene.Vibrate( Event2Vibrate );
            }
            if ( Event2CameraShake != null )
            {
                GameInstance.Scene.CameraShake( Event2CameraShake );
            }
        }
        /// <summary>
        /// Called at AttackStartTime. It turns the sphere on and reattaches it with tempM so it
        /// follows the named connection while active.
        /// </summary>
        void OnAttackBegin()
        {
            AttackSphere.Enabled = true;
            AttackSphere.Connect( Body.GetConnection( ConnectionName ), tempM );
        }
        void OnAttackEnd()
        {
            AttackSphere.Enabled = false;
        }
        void OnParticlesBegin()
        {
            if ( ParticleMachine == null )
                return;
            // The machine is reset before it is enabled, so each strike starts its particles from
            // a reset state.
            ParticleMachine.Reset();
            ParticleMachine.Enabled = true;
        }
        void OnParticlesEnd()
        {
            if ( ParticleMachine == null )
                return;
            ParticleMachine.Enabled = false;
        }
        /// <summary>
        /// The flag is set before the delegate runs, so the delegate already sees Finished as true.
        /// </summary>
        protected void OnFinished()
        {
            finished = true;
            if ( AttackFinishedDelegate != null )
                AttackFinishedDelegate();

        }


        bool impact_active;
        public override void OnCollisionBegin( MadMan3DPhysics.Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info )
        {
            base.OnCollisionBegin( HitBody, GameObject, Info );
            // Hits after disposal, or outside the AttackStartTime to AttackEndTime window, are
            // ignored.
            if ( Disposed || !AttackSphere.Enabled )
            {
                return;
            }

            // A shared top-level parent means the collision is with the attacking character
            // itself.
            if ( GameObject.TopLevelParent == this.TopLevelParent )
            {
                // don't hit oneself
                return;
            }

            // Only the sphere's own physics body is expected here. Any other body reported for
            // this collection raises an exception.
            if ( HitBody == AttackSphere.PhysicsBody )
            {

                // play the impact effects once per attack
                if ( !impact_active )
                {
                    impact_active = true;
                    if ( ImpactSound != null )
                    {
                        ImpactSound.Reset();
                        ImpactSound.Play( false );
                    }
                    if ( ImpactCameraShake != null )
                    {
                        GameInstance.Scene.CameraShake( ImpactCameraShake );
                    }
                    if ( ImpactVibrate != null )
                    {
                        GameInstance.Scene.Vibrate( ImpactVibrate );
                    }
                }
            }
            else
                throw new Exception( "Projectile Logic Error asd8u98" );
        }


        public bool Finished
        {
            get
            {
                return finished;
            }
        }


        #region Constructor
        /// <summary>
        /// Fields are read in the same order Write emits them, after the base class has read its
        /// own data.
        /// </summary>
        public MeleeAttack( GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName )
            : base( GameInstance, breader, ItemName )
        {
            ConnectionName = breader.ReadString();
            attackPower = breader.ReadInt32();

            AttackStartTime = breader.ReadSingle();
            AttackEndTime = breader.ReadSingle();
            ParticlesStartTime = breader.ReadSingle();
            ParticlesEndTime = breader.ReadSingle();

            AttackAnimation = new AnimationInfo( GameInstance, breader );

            ParticleOffset = SerialUtilities.ReadMatrix( breader );

            // event 1
            Event1Time = breader.ReadSingle();
            // Each optional effect is preceded by a boolean presence flag, matching the flags
            // written by Write.
            if ( breader.ReadBoolean() )
                Event1Vibrate = new VibroClass( breader );
            if ( breader.ReadBoolean() )
                Event1CameraShake = new CameraShakeClass( breader );
            if ( breader.ReadBoolean() )
                Event1Sound = new SoundWrapper( breader, GameInstance );
            // event 2
            Event2Time = breader.ReadSingle();
            if ( breader.ReadBoolean() )
                Event2Vibrate = new VibroClass( breader );
            if ( breader.ReadBoolean() )
                Event2CameraShake = new CameraShakeClass( breader );
            if ( breader.ReadBoolean() )
                Event2Sound = new SoundWrapper( breader, GameInstance );
            // impact
            if ( breader.ReadBoolean() )
                ImpactVibrate = new VibroClass( breader );
            // The impact block has no time field because collisions trigger these effects, not the
            // animation.
            if ( breader.ReadBoolean() )
                ImpactCameraShake = new CameraShakeClass( breader );
            if ( breader.ReadBoolean() )
                ImpactSound = new SoundWrapper( breader, GameInstance );


            // Init runs last so the scheduled times are the values just loaded.
            Init();
        }

        protected override int NodeCount { get { return 2; } }
        int AttackSphereIndex { get { return NodeIndices[ NodeIndex_AttackSphere ]; } }
        int PMIndex { get { return NodeIndices[ NodeIndex_PM ]; } }
        protected GameEmptyPhysicsVolume AttackSphere { get { return ( GameEmptyPhysicsVolume )CollectionNodes[ AttackSphereIndex ]; } }
        protected GameParticleMachine ParticleMachine
        {
            get
            {
                // A negative slot value means there is no particle machine, and every caller
                // checks for null.
                if ( PMIndex < 0 ) return null;
                return ( GameParticleMachine )CollectionNodes[ PMIndex ];
            }
        }

        /// <summary>
        /// Field order must stay identical to the binary constructor's reads.
        /// </summary>
        public override void Write( System.IO.BinaryWriter bwriter )
        {
            base.Write( bwriter );

            bwriter.Write( ConnectionName );
            bwriter.Write( attackPower );

            bwriter.Write( AttackStartTime );
            bwriter.Write( AttackEndTime );
            bwriter.Write( ParticlesStartTime );
            bwriter.Write( ParticlesEndTime );
            AttackAnimation.Write( bwriter );

            SerialUtilities.Write( bwriter, ParticleOffset );

            bwriter.Write( Event1Time );
            // Each optional effect is written as a presence flag, followed by its data only when
            // the effect is present.
            if ( Event1Vibrate == null )
                bwriter.Write( false );
            else
            {
                bwriter.Write( true );
                Event1Vibrate.Write( bwriter );
            }
            if ( Event1CameraShake == null )
                bwriter.Write( false );
            else
            {
                bwriter.Write( true );
                Event1CameraShake.Write( bwriter );
            }
            if ( Event1Sound == null )
                bwriter.Write( false );
            else
            {
                bwriter.Write( true );
                Event1Sound.Write( bwriter );
            }
            bwriter.Write( Event2Time );
            if ( Event2Vibrate == null )
                bwriter.Write( false );
            else
            {
                bwriter.Write( true );
                Event2Vibrate.Write( bwriter );
            }
            if ( Event2CameraShake == null )
                bwriter.Write( false );
            else
            {
                bwriter.Write( true );
                Event2CameraShake.Write( bwriter );
            }
            if ( Event2Sound == null )
                bwriter.Write( false );
            else
            {
                bwriter.Write( true );
                Event2Sound.Write( bwriter );
            }
            if ( ImpactVibrate == null )
                bwriter.Write( false );
            else
            {
                bwriter.Write( true );
                ImpactVibrate.Write( bwriter );
            }
            if ( ImpactCameraShake == null )
                bwriter.Write( false );
            else
            {
                bwriter.Write( true );
                ImpactCameraShake.Write( bwriter );
            }
            if ( ImpactSound == null )
                bwriter.Write( false );
            else
            {
                bwriter.Write( true );
                ImpactSound.Write( bwriter );
            }

        }

        #endregion
    }

}
