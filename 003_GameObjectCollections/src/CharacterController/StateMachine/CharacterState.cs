/*
 * Abstract base of every character state. It holds a name, per-state dictionaries of animations,
 * floats, sounds and bools, and virtual hooks for input, entry, exit, per-frame updates and
 * collisions. A controller polls the StateTransition and StateFinished pair to switch states. The
 * reader constructor and Write form a binary round trip in a fixed order: name, then animations,
 * floats, sounds and bools, each as a count followed by key-value pairs. Changing either side
 * means changing the other, or stored data stops reading correctly.
 */
using System.Collections.Generic;
using GameObjectCollections.CharacterController.Fr33;
using MadMan3DPhysics;
using Utilities;

namespace GameObjectCollections.CharacterController.StateMachine
{
    public abstract class CharacterState
    {
        public string StateName;

        public Dictionary<string, GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo> StateAnimations = new();
        public Dictionary<string, float> StateFloats = new();
        public Dictionary<string, GameObjects.SoundWrapper> StateSounds = new();
        public Dictionary<string, bool> StateBools = new();
        protected GameCharacter Character;
        protected GameObjects.GameInstance GameInstance;
        /// <summary>
        /// Only meaningful once StateFinished is true.
        /// </summary>
        public abstract CharacterState StateTransition { get; }
        public abstract bool StateFinished { get; }

        public CharacterState(GameObjects.GameInstance GameInstance, GameCharacter Character, string Name)
        {
            this.GameInstance = GameInstance;
            this.Character = Character;
            // Runs before any subclass constructor body but after Character and GameInstance are
            // set, so overrides may use them; StateName is still unset at this point.
            SetInitialValues();
            StateName = Name;
        }

        protected virtual void SetInitialValues()
        {
        }

        public virtual void ButtonDown(UserInputButtons Button)
        {
        }

        public virtual void ButtonUp(UserInputButtons Button)
        {
        }

        public virtual void OnStateEnter(Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
        }

        public virtual void OnStateExit()
        {
        }

        /// <summary>
        /// Only the sounds are disposed here; the other dictionaries are left as they are.
        /// </summary>
        public virtual void Dispose()
        {
            foreach (var S in StateSounds.Keys)
                StateSounds[S].Dispose();
        }

        public virtual void Animate(float SecondsElapsed, Base3DWrappers.Vector2Class AnalogStick_L, Base3DWrappers.Vector2Class AnalogStick_R, float LTrigger, float RTrigger)
        {
        }

        public virtual bool SmoothAnalgue => false;

        /// <summary>
        /// Rebinds the state to another character; GameInstance and the dictionaries are kept.
        /// </summary>
        public virtual void Reset(GameCharacter Character)
        {
            this.Character = Character;
        }

        public CharacterState(GameObjects.GameInstance GameInstance, GameCharacter Character, System.IO.BinaryReader breader)
        {
            this.GameInstance = GameInstance;
            this.Character = Character;
            // Runs before the dictionaries are read, so entries from the stream overwrite any
            // same-key defaults that SetInitialValues put in.
            SetInitialValues();
            StateName = breader.ReadString();
            // A count of zero or less skips the loop; if a key repeats, the last value read wins.
            int count = breader.ReadInt32();
            for (int ind = 0; ind < count; ind++)
            {
                StateAnimations[breader.ReadString()] = new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.AnimationInfo(GameInstance, breader);
            }

            count = breader.ReadInt32();
            for (int ind = 0; ind < count; ind++)
            {
                StateFloats[breader.ReadString()] = breader.ReadSingle();
            }

            count = breader.ReadInt32();
            for (int ind = 0; ind < count; ind++)
            {
                StateSounds[breader.ReadString()] = new GameObjects.SoundWrapper(breader, GameInstance);
            }

            count = breader.ReadInt32();
            for (int ind = 0; ind < count; ind++)
            {
                StateBools[breader.ReadString()] = breader.ReadBoolean();
            }
        }
        /// <summary>
        /// Strings go through BinaryWriter.Write(string), which writes a length prefix that
        /// ReadString in the reader constructor expects.
        /// </summary>
        public virtual void Write(System.IO.BinaryWriter bwriter)
        {
            bwriter.Write(StateName);
            // The count is written first so the reader knows how many pairs follow.
            bwriter.Write(StateAnimations.Count);
            foreach (var S in StateAnimations.Keys)
            {
                bwriter.Write(S);
                StateAnimations[S].Write(bwriter);
            }

            bwriter.Write(StateFloats.Count);
            foreach (var S in StateFloats.Keys)
            {
                bwriter.Write(S);
                bwriter.Write(StateFloats[S]);
            }

            bwriter.Write(StateSounds.Count);
            foreach (var S in StateSounds.Keys)
            {
                bwriter.Write(S);
                StateSounds[S].Write(bwriter);
            }

            bwriter.Write(StateBools.Count);
            foreach (var S in StateBools.Keys)
            {
                bwriter.Write(S);
                bwriter.Write(StateBools[S]);
            }
        }
        public virtual void OnCollisionBegin(Body HitBody, GameObjects.Entity.GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
        }

        public virtual void OnCollisionActive(Body HitBody, GameObjects.Entity.GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
        }

        public virtual void OnCollisionEnd(Body HitBody, GameObjects.Entity.GameObject GameObject)
        {
        }
    }
}
