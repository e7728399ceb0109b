// Stands in for the XNA 3.1 members of Effect, EffectPass and EffectParameter that MonoGame
// 3.8.3 lacks: Effect.Clone(device), Begin/End/CommitChanges, EffectPass.Begin/End and
// EffectParameter.SetValue(bool[]). A pass's Begin and CommitChanges hand on to MonoGame's
// EffectPass.Apply.
using System.Runtime.CompilerServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public static class EffectExtensions
    {
        private class ActivePass
        {
            public EffectPass Pass;
        }

        private static readonly ConditionalWeakTable<Effect, ActivePass> activePasses =
            new ConditionalWeakTable<Effect, ActivePass>();

        private static readonly ConditionalWeakTable<EffectPass, Effect> passOwners =
            new ConditionalWeakTable<EffectPass, Effect>();

        extension(Effect effect)
        {
            public Effect Clone(GraphicsDevice device)
            {
                return effect.Clone();
            }

            /// <summary>
            /// Begins the current technique: its passes are noted as this effect's, so that
            /// CommitChanges can apply the one that is begun.
            /// </summary>
            public void Begin()
            {
                foreach (EffectPass pass in effect.CurrentTechnique.Passes)
                {
                    passOwners.AddOrUpdate(pass, effect);
                }
                activePasses.GetOrCreateValue(effect).Pass = null;
            }

            public void End()
            {
                activePasses.GetOrCreateValue(effect).Pass = null;
            }

            /// <summary>
            /// Applies the begun pass again so that parameters set since reach the device.
            /// Does nothing while no pass of this effect is begun.
            /// </summary>
            public void CommitChanges()
            {
                ActivePass active;
                if (activePasses.TryGetValue(effect, out active) && active.Pass != null)
                    active.Pass.Apply();
            }
        }

        extension(EffectPass pass)
        {
            public void Begin()
            {
                pass.Apply();
                Effect owner;
                if (passOwners.TryGetValue(pass, out owner))
                    activePasses.GetOrCreateValue(owner).Pass = pass;
            }

            public void End()
            {
                Effect owner;
                ActivePass active;
                if (passOwners.TryGetValue(pass, out owner) && activePasses.TryGetValue(owner, out active) && active.Pass == pass)
                    active.Pass = null;
            }
        }

        extension(EffectParameter parameter)
        {
            /// <summary>
            /// Sets each element through MonoGame's SetValue(bool).
            /// </summary>
            public void SetValue(bool[] value)
            {
                for (int i = 0; i < value.Length; i++)
                {
                    parameter.Elements[i].SetValue(value[i]);
                }
            }
        }
    }
}
