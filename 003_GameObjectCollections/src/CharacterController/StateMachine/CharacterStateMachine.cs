/*
 * Runs one character's states: the list of states, the current one, and an optional forced next
 * state. Initialize enters the state named InitialState. Animate performs up to three switches per
 * frame: a queued forced transition, then a finished state's requested successor both before and
 * after the current state's own update. Button and collision calls are forwarded to the current
 * state. A state requests a switch by setting StateFinished and StateTransition, and the machine
 * calls OnStateExit on the old state before OnStateEnter on the new one.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MadMan3D;
using File = System.IO.File;
using FileMode = System.IO.FileMode;
using BinaryReader = System.IO.BinaryReader;
using Directory = System.IO.Directory;
using FileStream = System.IO.FileStream;
using FileNotFoundException = System.IO.FileNotFoundException;
using BinaryWriter = System.IO.BinaryWriter;
using Path = System.IO.Path;
using System.IO;
using MadMan3DPhysics;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity;
using GameObjects;
using Base3DWrappers;
using Utilities;

namespace GameObjectCollections.CharacterController.StateMachine
{
    public class CharacterStateMachine
    {
        protected GameInstance GameInstance;
        protected GameCharacter Character;
        public CharacterState CurrentState;
        protected string InitialState;
        /// <summary>
        /// Set by ForceTransition and consumed at the start of the next Animate.
        /// </summary>
        protected CharacterState ForceState;

        protected List<CharacterState> States = new List<CharacterState>();

        /// <summary>
        /// Zero stick input passed to the state that Initialize enters, since no live controller
        /// values exist at that point.
        /// </summary>
        Vector2Class emptyV2 = new Vector2Class(0f, 0f);

        public CharacterStateMachine(GameInstance GameInstance, GameCharacter Character, List<CharacterState> States, string InitialState)
        {
            this.GameInstance = GameInstance;
            this.Character = Character;
            this.States = States;
            this.InitialState = InitialState;
        }

        public void Reset(GameCharacter Character)
        {
            // Exits first, so the current state's OnStateExit runs before the states are rebound
            // to the new character.
            Exit();

            this.Character = Character;
            foreach (CharacterState state in States)
            {
                state.Reset(Character);
            }

            Initialize(Character);
        }

        public void Initialize(GameCharacter Character)
        {
            this.Character = Character;
            // With no states there is nothing to enter, and CurrentState is left unchanged.
            if (States.Count == 0)
                return;

            Exit();

            // Throws if no state has that name. InitialState falls back to the first added state's
            // name through AddState when it was null.
            CurrentState = FindState(InitialState);

            CurrentState.OnStateEnter(emptyV2, emptyV2, 0f, 0f);
        }

        public void Exit()
        {
            // Returning early on null lets Reset and Initialize call this when nothing is running.
            if (CurrentState == null)
                return;

            CurrentState.OnStateExit();
            CurrentState = null;
        }

        public bool SmoothAnalgue
        {
            get
            {
                if (CurrentState == null)
                    return false;

                return CurrentState.SmoothAnalgue;
            }
        }

        public void Animate(float SecondsElapsed, Vector2Class AnalogStick_L, Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
            // Nothing runs until Initialize has entered a state.
            if (CurrentState == null)
                return;

            // A forced state bypasses StateFinished, and it can still finish immediately through
            // the checks below.
            if (ForceState != null)
            {
                CurrentState.OnStateExit();
                CurrentState = ForceState;
                CurrentState.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
                ForceState = null;
            }

            if (CurrentState.StateFinished)
            {
                CurrentState.OnStateExit();
                // StateTransition must be non-null whenever StateFinished is set, or the
                // OnStateEnter call throws.
                CurrentState = CurrentState.StateTransition;
                CurrentState.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            }

            CurrentState.Animate(SecondsElapsed, AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);

            //Because some introductions end right away, another state change might be
            //needed to happen after the animate call
            if (CurrentState.StateFinished)
            {
                CurrentState.OnStateExit();
                CurrentState = CurrentState.StateTransition;
                CurrentState.OnStateEnter(AnalogStick_L, AnalogStick_R, LTrigger, RTrigger);
            }
        }

        public void ButtonUp(UserInputButtons Button)
        {
            // Unlike Animate, this has no null check, so it throws if called before Initialize or
            // after Exit.
            CurrentState.ButtonUp(Button);
        }

        public void ButtonDown(UserInputButtons Button)
        {
            CurrentState.ButtonDown(Button);
        }

        public void Dispose()
        {
            // Disposes every state, not only the current one, and does not call OnStateExit.
            foreach (CharacterState state in States)
            {
                state.Dispose();
            }
            CurrentState = null;
        }

        private CharacterState FindState(string StateName)
        {
            foreach (CharacterState state in States)
            {
                if (state.StateName == StateName)
                    return state;
            }

            // Names are compared with ==, which is ordinal and case-sensitive.
            throw new Exception("No such state exists : " + StateName);
        }

        public void AddState(CharacterState CharacterState)
        {
            States.Add(CharacterState);
            // The first state added becomes the initial state when none was given to the
            // constructor.
            if (InitialState == null)
                InitialState = CharacterState.StateName;
        }

        public void OnCollisionBegin(Body HitBody, GameObjects.Entity.GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            if (CurrentState == null)
                return;

            CurrentState.OnCollisionBegin(HitBody, GameObject, Info);

        }

        public void OnCollisionActive(Body HitBody, GameObjects.Entity.GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            if (CurrentState == null)
                return;

            CurrentState.OnCollisionActive(HitBody, GameObject, Info);
        }

        public void OnCollisionEnd(Body HitBody, GameObjects.Entity.GameObject GameObject)
        {
            if (CurrentState == null)
                return;

            CurrentState.OnCollisionEnd(HitBody, GameObject);
        }

        public void ForceTransition(CharacterState ForceState)
        {
            // Only the last call before the next Animate takes effect; an earlier queued state is
            // replaced.
            this.ForceState = ForceState;
        }
    }
}
