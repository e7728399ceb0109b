namespace ZombieFighter
{
    using System;
    using GameMainLoop;
    using Microsoft.Xna.Framework.Storage;
    using System.IO;

    public class GameSave : GameSaveInterface
    {
        private const string ContainerName = "VeksAndSilenceSaveData";
        private StorageDevice device;
        private bool ready;
        public bool TrialVersion = true;

        public GameSave()
            : base()
        {
            base.ClearInfo();
        }

        public override bool Ready
        {
            get
            {
                return this.ready;
            }
        }

        public void Init(StorageDevice device)
        {
            try
            {
                this.device = device;
                if (device.IsConnected)
                {
                    StorageContainer container = device.OpenContainer(ContainerName);
                    string filename = this.GetFilename(container);
                    if (File.Exists(filename))
                    {
                        using (FileStream stream2 = File.Open(filename, FileMode.Open))
                        {
                            try
                            {
                                base.Read(new BinaryReader(stream2));
                            }
                            catch (Exception)
                            {
                                base.ClearInfo();
                            }
                            stream2.Close();
                        }
                        container.Dispose();
                    }
                }
            }
            catch (Exception)
            {
                this.device = null;
            }
            this.ready = true;
        }

        private string GetFilename(StorageContainer container)
        {
            return Path.Combine(container.Path, "savegame.moj");
        }

        public override bool Save()
        {
            if ((((this.device != null) && this.device.IsConnected) && !this.TrialVersion))
            {
                try
                {
                    StorageContainer container = this.device.OpenContainer(ContainerName);
                    string filename = this.GetFilename(container);
                    using (FileStream stream = File.Open(filename, FileMode.Create, FileAccess.Write))
                    {
                        try
                        {
                            base.Save(new BinaryWriter(stream));
                        }
                        catch (Exception)
                        {
                            return true;
                        }
                        stream.Close();
                    }
                    container.Dispose();
                }
                catch (Exception)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
