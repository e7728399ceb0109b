/*
 * Wraps a compiled XNA Effect under a name so the renderer can set shader parameters by name and
 * drive its passes. The SetValue overloads turn the engine's vector, color and plane wrapper types
 * into float arrays before passing them to the named parameter; the other overloads hand the value
 * straight through. Rendering follows Effect's own order: Begin, then BeginPass and EndPass for
 * each pass index of the current technique, then End. CommitChanges pushes parameter changes made
 * while a pass is active.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using Base3DWrappers;
using Microsoft.Xna.Framework;

namespace MadMan3D.Rendering.DeviceManager.MadEffectManager
{
    /// <summary>
    /// Holds one Effect for the shared Mad3DObject lifetime, naming and device-loss hooks.
    /// </summary>
    internal class MadEffect : Mad3DObject
    {
        /// <summary>
        /// Public and writable; Dispose sets it to null, so any later setter or Begin call
        /// dereferences null.
        /// </summary>
        public Effect Effect;

        public MadEffect(string Name, Effect Effect)
            : base(Name)
        {
            this.Effect = Effect;
        }



        #region IDisposable Members

        public override void Dispose()
        {
            // The null check and reset make a second Dispose call do nothing.
            if (Effect != null)
            {
                Effect.Dispose();
                Effect = null;
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Nothing is released or rebuilt on device loss or reset; the Effect instance is kept as
        /// is.
        /// </summary>
        public override void OnDeviceLost()
        {
        }

        #endregion

        #region IDisposable Members

        #region OnDeviceReset

        public override void OnDeviceReset(GraphicsDevice device)
        {
        }

        #endregion


        #endregion

        #region Temp arrays

        /// <summary>
        /// Static scratch buffers shared by every MadEffect and overwritten by each call that uses
        /// them, so no new array is created per call.
        /// </summary>
        static float[] tempFloats2 = { 0, 0 };
        static float[] tempFloats3 = { 0, 0, 0 };
        static float[] tempFloats4 = { 0, 0, 0, 0 };

        #endregion

        #region Setters

        /// <summary>
        /// Scales each component by Divisor before upload, e.g. (255, 128, 0) with Divisor 255
        /// becomes about (1, 0.502, 0).
        /// </summary>
        public void SetValue(string Parameter, Vector3Class Value, float Divisor)
        {
            tempFloats3[0] = Value.X / Divisor;
            tempFloats3[1] = Value.Y / Divisor;
            tempFloats3[2] = Value.Z / Divisor;
            Effect.Parameters[Parameter].SetValue(tempFloats3);
        }

        public void SetValue(string Parameter, Vector3Class Value)
        {
            tempFloats3[0] = Value.X;
            tempFloats3[1] = Value.Y;
            tempFloats3[2] = Value.Z;
            Effect.Parameters[Parameter].SetValue(tempFloats3);
        }

        /// <summary>
        /// Fills only the two-element buffer, so the target parameter gets exactly two floats.
        /// </summary>
        public void SetValue(string Parameter, Vector2Class Value)
        {
            tempFloats2[0] = Value.X;
            tempFloats2[1] = Value.Y;
            Effect.Parameters[Parameter].SetValue(tempFloats2);
        }

        public void SetValue(string Parameter, float Value)
        {
            Effect.Parameters[Parameter].SetValue(Value);
        }

        public void SetValue(string Parameter, float[] Value)
        {
            Effect.Parameters[Parameter].SetValue(Value);
        }

        public void SetValue(string Parameter, int[] Value)
        {
            Effect.Parameters[Parameter].SetValue(Value);
        }

        public void SetValue(string Parameter, Matrix Value)
        {
            Effect.Parameters[Parameter].SetValue(Value);
        }

        public void SetValue(string Parameter, Matrix[] Value)
        {
            Effect.Parameters[Parameter].SetValue(Value);
        }

        public void SetValue(string Parameter, Vector4[] Value)
        {
            Effect.Parameters[Parameter].SetValue(Value);
        }

        public void SetValue(string Parameter, Vector3[] Value)
        {
            Effect.Parameters[Parameter].SetValue(Value);
        }

        public void SetValue(string Parameter, bool Value)
        {
            Effect.Parameters[Parameter].SetValue(Value);
        }

        public void SetValue(string Parameter, bool[] Value)
        {
            Effect.Parameters[Parameter].SetValue(Value);
        }

        public void SetValue(string Parameter, Texture Value)
        {
            Effect.Parameters[Parameter].SetValue(Value);
        }

        /// <summary>
        /// Divisor maps color channels into another range, e.g. R=255, G=128, B=0, A=255 with
        /// Divisor 255 gives (1, about 0.502, 0, 1).
        /// </summary>
        public void SetValue(string Parameter, ColorClass Value, float Divisor)
        {
            tempFloats4[0] = Value.R / Divisor;
            tempFloats4[1] = Value.G / Divisor;
            tempFloats4[2] = Value.B / Divisor;
            tempFloats4[3] = Value.A / Divisor;
            Effect.Parameters[Parameter].SetValue(tempFloats4);
        }

        public void SetValue(string Parameter, ColorClass Value)
        {
            tempFloats4[0] = Value.R;
            tempFloats4[1] = Value.G;
            tempFloats4[2] = Value.B;
            tempFloats4[3] = Value.A;
            Effect.Parameters[Parameter].SetValue(tempFloats4);
        }

        /// <summary>
        /// Packs the plane as (A, B, C, D) in that order into the four-float buffer.
        /// </summary>
        public void SetValue(string Parameter, PlaneClass Value)
        {
            tempFloats4[0] = Value.A;
            tempFloats4[1] = Value.B;
            tempFloats4[2] = Value.C;
            tempFloats4[3] = Value.D;
            Effect.Parameters[Parameter].SetValue(tempFloats4);
        }

        #endregion


        public void Begin()
        {
            Effect.Begin();
        }

        public void End()
        {
            Effect.End();
        }

        /// <summary>
        /// PassNumber must be a valid index into the current technique's Passes; a bad index
        /// throws, and the catch rethrows it.
        /// </summary>
        public void BeginPass(int PassNumber)
        {
            try
            {
                Effect.CurrentTechnique.Passes[PassNumber].Begin();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public void EndPass(int PassNumber)
        {
            Effect.CurrentTechnique.Passes[PassNumber].End();
        }

        /// <summary>
        /// Needed when parameters change between BeginPass and EndPass, so the new values reach the
        /// active pass.
        /// </summary>
        public void CommitChanges()
        {
            Effect.CommitChanges();
        }
    }
}
