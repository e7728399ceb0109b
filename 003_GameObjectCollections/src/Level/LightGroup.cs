/*
 * Pairs a global light with a list of light names and stores both in a binary stream as a count,
 * then each name, then the light.
 */
using System;
using System.Collections.Generic;
using MadMan3D.Definitions.MadLights;
using System.IO;
using GameObjects;


namespace GameObjectCollections.Level
{
    public class LightGroup
    {
        public LightClass GlobalLight;
        public List<string> LightNames = new List<string>();

        public LightGroup()
        {
            GlobalLight = LightClass.DefaultLight;
        }

        public void Write(BinaryWriter bwriter)
        {
            bwriter.Write(LightNames.Count);
            for (int x = 0; x < LightNames.Count; x++)
                bwriter.Write(LightNames[x]);
            GlobalLight.Write(bwriter);
        }

        public LightGroup(BinaryReader breader, LightClass LevelLighting)
        {
            // A count of 0 leaves LightNames empty, and reading goes straight on to the light.
            int count = breader.ReadInt32();
            for (int x = 0; x < count; x++)
                LightNames.Add(breader.ReadString());
            GlobalLight = new LightClass(breader);
        }
    }
}
