/*
 * Keeps a shared musical clock that splits LoopTime into four quarters. Each Animate call that
 * crosses at least one quarter boundary notifies the registered listeners once. Each listener has
 * a bar pointer, held in lists parallel to its loop and reset callbacks, and every wrap to quarter
 * 0 advances all the pointers. A listener can restart its own bar count or end the loop, which
 * resets every listener. All mutating entry points take AniLock, and the private constructor means
 * only Instance creates the object.
 */
using System.Collections.Generic;
using GameObjectCollections.CharacterController;
using GameObjects;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using MadMan3DPhysics;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller;
using MadMan3DPhysics.Primitives;

namespace GameObjectCollections.CharacterController
{
    #region Timer
    public class AvatarLoopMachine
    {
        public float LoopTime = 2.66f;

        /// <summary>
        /// Song is SongIndex, Bar is the listener's bar pointer, Quarter is 0 to 3, and Overlap is
        /// the time left past the boundary. Upd8Only is true during Reset's replay.
        /// </summary>
        public delegate LoopResults OnLoopDel( int Song, int Bar, int Quarter, float Overlap, bool Upd8Only );
        public delegate void ResetDel();

        public enum LoopResults { None, Disposed, Reset, End }

        public static AvatarLoopMachine Instance
        {
            get
            {
                if ( instance == null )
                    instance = new AvatarLoopMachine();
                return instance;
            }
        }

        public static object AniLock = new object();

        public int SongIndex = 0;

        private static AvatarLoopMachine instance;
        private AvatarLoopMachine()
        {
        }

        List<OnLoopDel> OnLoopDels = new List<OnLoopDel>();
        List<ResetDel> ResetDels = new List<ResetDel>();
        List<int> BarPointers = new List<int>();


        float Timer = 0;
        private float QuarterLoopTime { get { return LoopTime / 4; } }
        /// <summary>
        /// Starting at 3 makes the first boundary land on quarter 0, which moves new bar pointers
        /// from -1 to 0.
        /// </summary>
        int LoopQuarter = 3;


        public void Animate( float SecondsElapsed )
        {

            lock ( AniLock )
            {

                Timer += SecondsElapsed;

                bool quarter_loop = false;
                // With LoopTime 2.66 a quarter is 0.665. From Timer 0 and quarter 3, Animate(0.7)
                // moves to quarter 0, raises the bar pointers, leaves Timer at 0.035 and calls
                // OnLoop(0, 0.035, false).
                while ( Timer > QuarterLoopTime )
                {
                    LoopQuarter = ( LoopQuarter + 1 ) % 4;

                    if ( LoopQuarter == 0 )
                    {
                        for ( int i = 0; i < OnLoopDels.Count; i++ )
                            BarPointers[ i ]++;
                    }

                    Timer -= QuarterLoopTime;
                    quarter_loop = true;
                }
                // The listeners are called once per Animate call, with only the last quarter
                // reached, even if several quarters passed.
                if ( quarter_loop )
                    OnLoop( LoopQuarter, Timer, false );



            }
        }


        public void RegisterForLoop( OnLoopDel del, ResetDel del2 )
        {
            lock ( AniLock )
            {
                OnLoopDels.Add( del );
                ResetDels.Add( del2 );
                // The bar pointer starts at -1 so that the next wrap to quarter 0 makes it 0.
                BarPointers.Add( -1 );
            }
        }

        private void OnLoop( int BarQuarter, float Overlap, bool Upd8Only )
        {
            bool Done = false;
            for ( int i = 0; i < OnLoopDels.Count; i++ )
            {
                // A Reset result restarts only this listener's bar count. None and Disposed leave
                // it unchanged.
                switch ( OnLoopDels[ i ]( SongIndex, BarPointers[ i ], BarQuarter, Overlap, Upd8Only ) )
                {
                    case LoopResults.Reset:
                        BarPointers[ i ] = 0;
                        break;
                    case LoopResults.End:
                        Done = true;
                        break;
                }
                if ( Done )
                {
                    // End resets every listener and skips the listeners not yet called. Because C#
                    // locks are reentrant, this is allowed while Animate holds AniLock.
                    Reset();
                    return;
                }
            }
        }

        bool Resetting = false;

        public void Reset()
        {
            Reset( 1 );
        }

        public void Reset( int ResetTo )
        {
            // The guard makes a Reset triggered by an End result during the replay return
            // immediately.
            if ( Resetting ) return;
            lock ( AniLock )
            {
                Resetting = true;
                for ( int i = 0; i < OnLoopDels.Count; i++ )
                {
                    LoopQuarter = -1;
                    BarPointers[ i ] = -1;
                    ResetDels[ i ]();
                }
                // The replay runs ResetTo - 1 silent bars. ResetTo 3 raises the pointers from -1
                // to 0 and then to 1, calling every quarter with Upd8Only true. ResetTo 1 replays
                // nothing.
                for ( int x = 1; x < ResetTo; x++ )
                {
                    for ( int i = 0; i < OnLoopDels.Count; i++ )
                        BarPointers[ i ]++;
                    OnLoop( 0, 0, true );
                    OnLoop( 1, 0, true );
                    OnLoop( 2, 0, true );
                    OnLoop( 3, 0, true );
                }
            }
            Resetting = false;
        }

        public void SetSong( int SongIndex )
        {
            lock ( AniLock )
            {
                // The reset happens before the switch, and Reset() replays no bars, so the new
                // SongIndex is first used on the next quarter.
                Reset();
                this.SongIndex = SongIndex;
            }
        }


    }
    #endregion
}
