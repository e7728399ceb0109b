/*
 * Controls a bug character that alternates three seconds of walking with two seconds of rest. It
 * steers with a stick input taken from its facing Z direction and turns back past 13 units from
 * the origin. The server instance drives the motion and reacts to bubbles: on contact it splits
 * the bubble and deactivates itself. Client instances are remote controlled and take their state
 * from packets. Release respawns the bug at the position recorded at construction, and the network
 * reader and writer share one field order.
 */
using System;
using System.IO;
using System.Collections.Generic;
using MadMan3DPhysics;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjectCollections.CharacterController.StateMachine;
using GameObjectCollections.CharacterController.ThornBugStates;
using MadMan3DPhysics.Primitives;
using Utilities;
using Base3DWrappers;

namespace GameObjectCollections.CharacterController
{
    public class ThornBug : UserCharacter
    {
        public bool Active { get { return CharacterNode.Enabled; } }
        public void Release()
        {
            // Respawn: the bug faces +Z or -Z with equal chance and moves back to its constructor
            // position. It stays hidden until the render switch and starts a three-second walking
            // phase.
            StateMachine.Reset(this);
            tempV.SetValue(0, 0, 1);
            if (Base3DWrappers.GlobalTempValues.Random.NextDouble() < .5)
                tempV.Z = -tempV.Z;
            CharacterNode.SetFacingDirection_AniThread(tempV);
            CharacterNode.SetPosition(InitialPosition);
            CharacterNode.HideUntilRenderSwitch = true;
            // The physics body is frozen and immediately unfrozen around the position change,
            // before the node is enabled.
            CharacterNode.PhysicsBody.Freeze();
            CharacterNode.PhysicsBody.UnFreeze();
            CharacterNode.Enabled = true;
            Resting = false;
            RestTimer = RestTime;
        }


        float RestTimer;
        bool Resting;
        float RestTime
        {
            get
            {
                // Resting lasts 2 seconds and walking lasts 3 seconds.
                if (Resting) return 2;
                else return 3;
            }
        }

        public override void Animate( float SecondsElapsed )
        {
            if ( !Active ) return;
            if ( !RemoteControl )
            {
                float Mod = 13;

                RestTimer -= SecondsElapsed;
                // When the timer runs out the phase flips and the timer restarts with the new
                // phase's duration.
                if ( RestTimer < 0 )
                {
                    Resting = !Resting;
                    RestTimer = RestTime;
                }

                tempV2.X = CharacterNode.FacingDirection.Z;
                // The bug turns back when it is heading further out past the limit. At Position.Z
                // 14 facing Z +1, the signs match and 14 > 13, so the stick X becomes -1.
                if ( Math.Sign( CharacterNode.FacingDirection.Z ) == Math.Sign( CharacterNode.Position.Z ) && Math.Abs( CharacterNode.Position.Z ) > Mod )
                {
                    tempV2.X = -CharacterNode.FacingDirection.Z;
                }
                if ( Resting ) tempV2.SetValue( 0, 0 );

                AnalogueStick( tempV2, tempV2, 0, 0 );


                // The direction from this frame is copied for Network_WritePacketData to send.
                LastUserDirection_L.SetValue( UserDirection_L );
            }

            base.Animate( SecondsElapsed );
        }

        Vector3Class goalVel = Vector3Class.Create();


        protected override void InitStateMachine()
        {
            List<CharacterState> States = new List<CharacterState>();

            IdleState Idle = new IdleState( GameInstance, this );
            States.Add( Idle );
            States.Add( new WalkState( GameInstance, this ) );
            States.Add( new TurnState( GameInstance, this ) );

            StateMachine = new CharacterStateMachine( GameInstance, this, States, Idle.StateName );

            // Bind States to one-dimensional array by using their StateIndexes
            BaseState[] SM_States = new BaseState[ 3 ];
            // States are stored in an array indexed by StateIndex, and every state shares that
            // same array. A repeated index throws, and an index of 3 or more does not fit the
            // array.
            for ( int i = 0; i < States.Count; i++ )
            {
                int Index = ( ( BaseState )States[ i ] ).StateIndex;
                if ( SM_States[ Index ] != null )
                    throw new Exception( "Double Bug State Index Usage szdetw4" );

                SM_States[ Index ] = ( BaseState )States[ i ];
                ( ( BaseState )States[ i ] ).States = SM_States;
            }
        }

        private Vector2Class tempV2 = new Vector2Class();
        private Vector2Class LastUserDirection_L = new Vector2Class();
        private Vector3Class InitialPosition = Vector3Class.Create();
        public ThornBug( GameObjects.GameInstance GameInstance, GameAnimatedBody AniBody, bool Server )
            : base( GameInstance, AniBody )
        {
            // Records the spawn position that Release returns the bug to.
            CharacterNode.GetPosition( InitialPosition );
            tempV.SetValue( 0, 0, 1 );
            // Passes (0, 0, 1) as the constraint vector and makes the body keyframed. It reports
            // collisions so OnCollisionBegin can react to bubbles.
            CharacterNode.PhysicsBody.SetXZConstraint( tempV );
            CharacterNode.PhysicsBody.SetBodyType( BodyTypes.Keyframed );
            CharacterNode.PhysicsBody.ReportCollisions = true;
            Initialize();
            // Starts disabled until Release. Client instances, where Server is false, start remote
            // controlled.
            CharacterNode.Enabled = false;
            UpVector.SetValue( 0, -1, 0 );
            RemoteControl = !Server;
        }


        public override void OnCollisionBegin( Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info )
        {
            base.OnCollisionBegin( HitBody, GameObject, Info );
            if ( !Active ) return;

            // Only the locally controlled, active bug splits the bubble, at the first contact
            // point, and then deactivates.
            if ( GameObject.TopLevelParent is BubbleCollection && !RemoteControl )
            {
                BubbleCollection B = ( BubbleCollection )GameObject.TopLevelParent;
                B.Split( FindBubble( GameObject ), Info[ 0 ].Pos );
                Deactivate();
            }
        }

        /// <summary>
        /// Walks up ParentObject until it finds a Bubble, so the hit object must have a Bubble
        /// among itself or its ancestors.
        /// </summary>
        private Bubble FindBubble( GameObject GameObject )
        {
            if ( GameObject is Bubble ) return ( Bubble )GameObject;
            return FindBubble( GameObject.ParentObject );
        }

        public override void OnCollisionActive( Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info )
        {
            base.OnCollisionActive( HitBody, GameObject, Info );
        }

        public override void OnCollisionEnd( Body HitBody, GameObject GameObject )
        {
            base.OnCollisionEnd( HitBody, GameObject );
        }

        public void Deactivate()
        {
            CharacterNode.PhysicsBody.Freeze();
            CharacterNode.Enabled = false;
        }


        #region Network

        public void Network_ReadPacketData( BinaryReader breader, float Lag )
        {
            // Receiving a packet hands control to the sender, so Animate stops steering the bug
            // locally.
            RemoteControl = true;

            // if not active and is supposed to be
            bool Enabled = breader.ReadBoolean();
            // An enabled bug that the packet marks disabled is switched off. A disabled bug that
            // the packet marks enabled is respawned through Release before the physics update is
            // applied.
            if ( CharacterNode.Enabled && !Enabled )
                CharacterNode.Enabled = false;
            else if ( !CharacterNode.Enabled )
            {
                if ( Enabled )
                    Release();
            }

            SerialUtilities.ReadVector2( breader, UserDirection_L );
            CharacterNode.PhysicsBody.NetUpdate( breader, Lag );


            // The state is forced only when the local state index differs from the one received.
            byte netState = breader.ReadByte();
            if ( ( ( BaseState )StateMachine.CurrentState ).StateIndex != netState )
                ( ( BaseState )StateMachine.CurrentState ).ForceTransition( netState );
        }

        public void Network_WritePacketData( BinaryWriter bwriter )
        {
            // Writing marks this instance as the controller. The fields are written in the order
            // Network_ReadPacketData reads them.
            RemoteControl = false;

            bwriter.Write( CharacterNode.Enabled );

            SerialUtilities.Write( bwriter, LastUserDirection_L );

            CharacterNode.PhysicsBody.NetWrite( bwriter );

            // The state index is sent as a single byte, so it must stay within 0 to 255.
            bwriter.Write( ( byte )( ( BaseState )StateMachine.CurrentState ).StateIndex );
        }

        #endregion


    }
}
