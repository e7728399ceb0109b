using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Base3DWrappers;
using MadMan3D.Definitions;
using MadMan3D.Definitions.MadMesh;
using MadMan3D.Definitions.MadShaders;

namespace MadMan3D.Rendering.DeviceManager.MadEffectManager
{
    /// <summary>
    /// Effects were made in one EffectPool so shared parameters set on one were seen by the others;
    /// MonoGame has no pool, so each effect now keeps its own values.
    /// </summary>
    internal class EffectManager : Mad3DCollection
    {
        private EffectPool StandardEffectPool = new EffectPool();

        public EffectManager(string dir) : base(dir)
        {
            FileExtension = "bin";
            // With this off, DisposalCheck never frees effects, even at a reference count of zero.
            DisposeRefZero = false; // All Effects are loaded at start up unload all is the only unloading
        }

        public MadEffect this[int index]
        {
            get 
            {
                return ((MadEffect)(base.GetObject(index)));
            }
        }




        public int LoadEffect(StandardShaders Shader)
        {
            string StandardShaderDirectory = Path.Combine(BinaryContentLoader.RootDirectory, @"XBoxEffects");
            string StandardShaderFile = Path.Combine(StandardShaderDirectory, Shader.ToString());
            return LoadEffect(Shader.ToString(), StandardShaderFile + ".bin");
        }


        /// <summary>
        /// The clone is built on the current device and needs a name starting with ClonedObject if
        /// the source name is already registered; the Shader argument is not used.
        /// </summary>
        public int CloneEffect(StandardShaders Shader, int Clone, string Name)
        {
        		MadEffect ClonedEffect = new MadEffect(Name, this[Clone].Effect.Clone(_device));
        		int Index = InsertObject(ClonedEffect);
        		CloneSources[Index] = Clone;
        		return Index;
        }

        /// <summary>
        /// The source each clone was made from, so ReloadEffects can clone it again.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, int> CloneSources = new System.Collections.Generic.Dictionary<int, int>();

        /// <summary>
        /// MonoGame compiles effects only ahead of time (MGFX), so ShaderConstructor's HLSL cannot
        /// become an Effect here.
        /// </summary>
        public int CreateEffect(StandardShaders Shader)
        {
            throw new System.NotSupportedException("MonoGame cannot compile " + Shader + " at run time; load it from XBoxEffects instead.");
        }

        /// <summary>
        /// Reads every loaded standard effect again from its file, then makes each clone again from
        /// its reloaded source; the indices stay the same.
        /// </summary>
        public void ReloadEffects()
        {
            for (int i = 0; i < Mad3DList.Count; i++)
            {
                MadEffect Loaded = (MadEffect)Mad3DList[i];
                if (Loaded != null && !CloneSources.ContainsKey(i))
                {
                    Loaded.Effect.Dispose();
                    Loaded.Effect = ReadEffect(Path.Combine(Path.Combine(BinaryContentLoader.RootDirectory, @"XBoxEffects"), Loaded.Name) + ".bin");
                }
            }
            foreach (System.Collections.Generic.KeyValuePair<int, int> Clone in CloneSources)
            {
                if (Mad3DList[Clone.Key] != null)
                {
                    this[Clone.Key].Effect.Dispose();
                    this[Clone.Key].Effect = this[Clone.Value].Effect.Clone();
                }
            }
        }


        public int LoadEffect(string name, string effect_file)
        {
            if (_device == null)
                throw new DeviceLostException();

            return InsertObject(new MadEffect(name, ReadEffect(effect_file)));
        }

        private Effect ReadEffect(string effect_file)
        {
            string TechniqueName = null;
            BinaryReader reader = BinaryContentLoader.LoadContent(effect_file);
            // File layout: a flag, an optional technique name when the flag is true, an Int32
            // length, then that many bytes of compiled effect.
            if (reader.ReadBoolean() == true)
            {
            		TechniqueName = reader.ReadString();
            }
            
            int length = reader.ReadInt32();
            byte[] buffer = reader.ReadBytes(length);
            reader.Close();
            Effect effect = new Effect(_device, buffer);
            // Without a stored technique the effect keeps its default current technique.
            if (TechniqueName != null)
            {
            		effect.CurrentTechnique = effect.Techniques[TechniqueName];
            }
            return effect;
        }
    }
}
