using System;
using System.Collections.Generic;
using System.IO;
using Base3DWrappers;
using GameObjectCollections;
using GameObjectCollections.Level.LoadingScreens;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine;
using MadMan3D.Definitions.MadLights;
using MadMan3D.Definitions.MadParticles;
using Utilities;
using AnimatedBodyStructure = GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Structure;

namespace GameObjectCollections.Level {
    /// <summary>
    /// Defines a level for the game
    /// </summary>
    public class GameLevel : BaseCollection {
        /// <summary>
        /// Invoked after the loading screens are loaded and stats are ready
        /// For you to build your own custom loading screen objects
        /// </summary>
        /// <param name="LoadingScreenManager"></param>
        /// <param name="LoadedItemsCount"></param>
        public delegate void LoadingScreensReadyDel(LoadingScreenManager LoadingScreenManager, int LoadedItemsCount);

        /// <summary>
        /// The type of collection, GameLevel
        /// </summary>
        public override CollectionTypes CollectionType {
            get { return CollectionTypes.Level; }
        }

        /// <summary>
        /// The primary light for the level
        /// </summary>
        public LightClass PrimaryLighting;

        /// <summary>
        /// The loadingscreen manager for the level
        /// </summary>
        public LoadingScreenManager LoadingScreenManager;

        /// <summary>
        /// The starting position for the game character
        /// </summary>
        public Vector3Class CharacterStartPosition = Vector3Class.Create(0, 1, 0);

        /// <summary>
        /// The intial animations to play when the level loads
        /// </summary>
        public Dictionary<string, AnimationInfo> InitialAnimations = new Dictionary<string, AnimationInfo>();

        /// <summary>
        /// Contains information about Camera Spots for each level, also see CameraSpot
        /// </summary>
        public List<CameraSpot> CameraSpots = new List<CameraSpot>();

        /// <summary>
        /// Holds light grouping information
        /// </summary>
        public Dictionary<string, LightGroup> LightGroupings = new Dictionary<string, LightGroup>();

        private void LoadIntoScene(bool SimulLoadIntoScene, bool LoadAnis)
        {
            foreach (GameObject G in CollectionNodes)
            {
                // Parent links are cleared so each node is added to the scene as a root.
                G.ParentObject = null;
                if (!SimulLoadIntoScene)
                {
                    GameInstance.Scene.AddNode_Instant(G);
                }
                if (LoadAnis)
                {
                    // Only visible items named in InitialAnimations get a starting animation,
                    // which is used as an animated body.
                    if ((G.ItemType == GameItemTypes.Visible) && (InitialAnimations.ContainsKey(G.UniqueName)))
                    {
                        G.AsAnimatedBody.LoadBackgroundAnimation(InitialAnimations[G.UniqueName], 0, true);
                    }
                }
            }

            // The nodes now belong to the scene, so emptying the array before Dispose keeps
            // base.Dispose from acting on them while they are live.
            CollectionNodes = new GameObject[0];

            GameInstance.RenderController.SetGlobalLight(PrimaryLighting);

            // Dispose also frees every handle in the static preload lists, so meshes and textures
            // preloaded for this level are released once the level has been placed in the scene.
            this.Dispose();
        }

        static List<int> PreLoadedMeshes = new List<int>();
        static List<int> PreLoadedTexture = new List<int>();
        static List<int> PreLoadedEffects = new List<int>();

        private static void PreLoad(GameInstance GameInstance, GameLevelStats Stats, bool Partition, bool SimulLoadIntoScene)
        {

            // The flush calls receive the names this level needs, ahead of loading the new ones.
            GameInstance.RenderController.Flush(Stats.MeshNames, Stats.TextureNames, Stats.FurTextureNames, Stats.CubeTextureNames);
            AnimatedBodyStructure.AnimationCollection.Flush(Stats.LoadedCollectionsInfo);

            GameInstance.PhysicsWorld.ClearUnusedMeshes(Stats.PhysicsMeshNames);


            PreLoadCounter = 0;
            PreLoadDone = false;
            // The total is fixed before the loops, so PreLoadCounter / PreLoadTotal can serve as a
            // progress fraction; for example, 10 textures and 5 meshes with no other items give
            // 15.
            PreLoadTotal = Stats.CubeTextureNames.Length +
            Stats.FurTextureNames.Length +
            Stats.MeshNames.Length +
            Stats.PhysicsMeshNames.Length +
            Stats.TextureNames.Length +
            Stats.LoadedCollectionsInfo.GetPreLoadCount();


            TimeProbe.start("LoadTime_TexturesPreLoad", TimeProbe.GetTimeInSeconds());


            foreach (string CubeTextureName in Stats.CubeTextureNames)
            {
                GameInstance.CurrentLoadingObject = "CubeTexture " + CubeTextureName;
                PreLoadCounter++;
                string TempStr = CubeTextureName;
                // A copy is passed by ref so the loader may change the name without touching the
                // foreach variable, which cannot be passed by ref.
                PreLoadedTexture.Add(GameInstance.RenderController.LoadCubeMapTexture(ref TempStr));
            }

            foreach (string FurTextureName in Stats.FurTextureNames)
            {
                GameInstance.CurrentLoadingObject = "FurTexture " + FurTextureName;
                PreLoadCounter++;
                string TempStr = FurTextureName;
                PreLoadedTexture.Add(GameInstance.RenderController.LoadFurTexture(ref TempStr, -1));
            }

            foreach (string TextureName in Stats.TextureNames)
            {
                GameInstance.CurrentLoadingObject = "Texture " + TextureName;
                PreLoadCounter++;
                string TempStr = TextureName;
                PreLoadedTexture.Add(GameInstance.RenderController.LoadStandardTexture(ref TempStr));
            }

            TimeProbe.end("LoadTime_TexturesPreLoad", false, TimeProbe.GetTimeInSeconds());
            TimeProbe.start("LoadTime_MeshPreLoad", TimeProbe.GetTimeInSeconds());

            foreach (string MeshName in Stats.MeshNames)
            {
                GameInstance.CurrentLoadingObject = "Mesh " + MeshName;
                PreLoadCounter++;
                string TempStr = MeshName;
                PreLoadedMeshes.Add(GameInstance.RenderController.LoadMesh(ref TempStr));
            }

            TimeProbe.end("LoadTime_MeshPreLoad", false, TimeProbe.GetTimeInSeconds());
            TimeProbe.start("LoadTime_PhysMeshPreLoad", TimeProbe.GetTimeInSeconds());

            foreach (string PhysicsMeshName in Stats.PhysicsMeshNames)
            {
                GameInstance.CurrentLoadingObject = "PhysMesh " + PhysicsMeshName;
                PreLoadCounter++;
                // Physics meshes are kept by the physics world, not by these lists, so Dispose
                // does not free them.
                GameInstance.PhysicsWorld.PreLoadMesh(PhysicsMeshName, GameInstance.RenderController);
            }

            TimeProbe.end("LoadTime_PhysMeshPreLoad", false, TimeProbe.GetTimeInSeconds());

            GameInstance.Scene.UpdateWorldDimensions(Partition, Stats.VisibleWorldAABBMax, Stats.VisibleWorldAABBMin, Stats.SceneNodeCount);

            // The static counts for controllers and particle machines are set from the stats so
            // that pools are sized to this level before its objects are made.
            GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.Controller.UltimateController.ControllerCount = Stats.AnimatedBodyControllerCount;
            GameParticleMachine.ParticleMachineCount = Stats.ParticleMachineCount;
            ParticleMachine.WorldCount = Stats.ParticleMachineWorldCount;
            ParticleMachine.MaxParticleCount = Stats.ReusableParticleCount;

            GameInstance.CurrentLoadingObject = "depr PreLoad Animations";

            // PreLoadCounter may stop below PreLoadTotal, because the animation collection items
            // in the total are never counted here; this flag marks the real end of preloading.
            PreLoadDone = true;
        }

        /// <summary>
        /// The level's background color
        /// </summary>
        public ColorClass BGColor = ColorClass.CreateAs_White();

        /// <summary>
        /// Creates an empty level with its own loading screen manager
        /// </summary>
        /// <param name="GameInstance"></param>
        public GameLevel(GameInstance GameInstance)
            : base(GameInstance)
        {
            LoadingScreenManager = new LoadingScreenManager(GameInstance);
        }

        ///<inheritdoc/>
        public override void Dispose()
        {
            // The preload lists are static, so any GameLevel's Dispose frees the handles of every
            // level loaded since the last clear.
            foreach (int vbPointer in PreLoadedMeshes)
            {
                GameInstance.RenderController.FreeMesh(vbPointer);
            }
            PreLoadedMeshes.Clear();
            foreach (int TexturePointer in PreLoadedTexture)
            {
                GameInstance.RenderController.FreeTexture(TexturePointer);
            }
            PreLoadedTexture.Clear();
            foreach (int TexturePointer in PreLoadedEffects)
            {
                GameInstance.RenderController.FreeEffect(TexturePointer);
            }
            PreLoadedEffects.Clear();

            base.Dispose();
        }

        private void SortCollection()
        {
            // Sorting by ItemName before a write makes the node order in the file the same on
            // every save.
            List<GameObject> SortedList = new List<GameObject>(CollectionNodes);
            SortedList.Sort(Compare);

            CollectionNodes = SortedList.ToArray();
        }

        int Compare(GameObject GO1, GameObject GO2)
        {
            return GO1.ItemName.GetString().CompareTo(GO2.ItemName.GetString());
        }


        /// <summary>
        /// Loads the stats from a level and initializes loading screens, does not actually load the level itself
        /// </summary>
        /// <param name="GameInstance"></param>
        /// <param name="ItemName"></param>
        /// <returns></returns>
        public static GameLevelStats DebugPreLoadLevel(GameInstance GameInstance, EntityNameStruct ItemName)
        {
            string FileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(FileName);
            LoadingScreenManager LoadingScreenManager = new LoadingScreenManager(GameInstance, breader);
            // The loading screens are built only to move the reader past them to the stats, then
            // disposed at once.
            LoadingScreenManager.Dispose();
            GameLevelStats Stats = new GameLevelStats(breader, GameInstance);
            breader.Close();
            return Stats;
        }


        /// <summary>
        /// Loads the loading screens from a level, does not actually load the level itself
        /// </summary>
        /// <param name="GameInstance"></param>
        /// <param name="ItemName"></param>
        /// <returns></returns>
        public static LoadingScreenManager DebugPreLoadLevelLS(GameInstance GameInstance, EntityNameStruct ItemName)
        {
            string FileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(FileName);
            // The caller owns the returned manager and must dispose it.
            LoadingScreenManager LoadingScreenManager = new LoadingScreenManager(GameInstance, breader);
            breader.Close();
            return LoadingScreenManager;
        }

        /// <summary>
        /// Loads a level and preloads the needed items if DoPreLoad is true
        /// </summary>
        /// <param name="GameInstance"></param>
        /// <param name="ItemName"></param>
        /// <param name="CollectionType"></param>
        /// <param name="Partition"></param>
        /// <param name="DoPreLoad"></param>
        /// <param name="MultiThreaded"></param>
        public static GameLevel LoadLevel(GameInstance GameInstance, EntityNameStruct ItemName, CollectionTypes CollectionType, bool MultiThreaded, bool Partition, bool DoPreLoad)
        {
            // MultiThreaded is not passed on; this overload loads the level the same way as the
            // others.
            return LoadLevel(GameInstance, ItemName, CollectionType, Partition, DoPreLoad, null);
        }

        /// <summary>
        /// Loads a level
        /// </summary>
        /// <param name="GameInstance"></param>
        /// <param name="ItemName"></param>
        /// <param name="CollectionType"></param>
        /// <param name="Partition"></param>
        /// <param name="DoPreLoad"></param>
        /// <param name="loadingScreensReadyDel">a delegate to run when all the loading loadingscreens are loaded and ready</param>
        /// <returns></returns>
        public static GameLevel LoadLevel(GameInstance GameInstance, EntityNameStruct ItemName, CollectionTypes CollectionType, bool Partition, bool DoPreLoad,
            LoadingScreensReadyDel loadingScreensReadyDel)
        {
            return LoadLevel(GameInstance, ItemName, CollectionType, Partition, DoPreLoad, loadingScreensReadyDel, true);
        }

        /// <summary>
        /// Loads a level
        /// </summary>
        /// <param name="GameInstance"></param>
        /// <param name="ItemName"></param>
        /// <param name="CollectionType"></param>
        /// <param name="Partition"></param>
        /// <param name="DoPreLoad"></param>
        /// <param name="loadingScreensReadyDel">a delegate to run when all the loading loadingscreens are loaded and ready</param>
        /// <param name="LoadAnis"> Whether or not the character should animate when the level starts, disable if you want the character to start with a special spedific animation or your own idle animation</param>
        /// <returns></returns>
        public static GameLevel LoadLevel(GameInstance GameInstance, EntityNameStruct ItemName, CollectionTypes CollectionType, bool Partition, bool DoPreLoad,
            LoadingScreensReadyDel loadingScreensReadyDel, bool LoadAnis)
        {

            // The counters are static and shared by all levels, so they are reset here before
            // anything is read; when DoPreLoad is false they stay at 0 for the whole load.
            PreLoadCounter = 0;
            PreLoadTotal = 0;

            GameInstance.CurrentLoadingCount_Clear();

            string FileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(FileName);

            // The loading screens come first in the file, so they must be built before the stats
            // and the level body can be read from the same reader.
            LoadingScreenManager LoadingScreenManager = new LoadingScreenManager(GameInstance, breader);

            // The stats sit between the loading screens and the level body and must be read even
            // when DoPreLoad is false, or the level constructor would start at the wrong offset.
            GameLevelStats Stats = new GameLevelStats(breader, GameInstance);
            // The delegate runs before any preloading, so custom loading screen objects can show
            // progress against LoadedItemCount.
            if (loadingScreensReadyDel != null)
                loadingScreensReadyDel(LoadingScreenManager, Stats.LoadedItemCount);

            // The physics world bounds are set before PreLoad, whose physics mesh loads take place
            // inside them.
            GameInstance.PhysicsWorld.WorldCenter = Stats.PhysicsWorldCenter;
            GameInstance.PhysicsWorld.WorldDimensions = Stats.PhysicsWorldDimensions;

            if (DoPreLoad)
            {
                TimeProbe.start("LoadTime_PreLoad", TimeProbe.GetTimeInSeconds());

                PreLoad(GameInstance, Stats, Partition, false);

                TimeProbe.end("LoadTime_PreLoad", false, TimeProbe.GetTimeInSeconds());
            }

            TimeProbe.start("LoadTime_LevelLoad", TimeProbe.GetTimeInSeconds());

            GameLevel GL = new GameLevel(GameInstance, breader, ItemName);

            TimeProbe.end("LoadTime_LevelLoad", false, TimeProbe.GetTimeInSeconds());

            GL.LoadingScreenManager = LoadingScreenManager;

            // The reader is closed only after the constructor has read the level body, which
            // follows the stats.
            breader.Close();

            TimeProbe.start("LoadTime_SceneLoad", TimeProbe.GetTimeInSeconds());

            // This call passes false, so every node is added to the scene one at a time here.
            GL.LoadIntoScene(false, LoadAnis);

            TimeProbe.end("LoadTime_SceneLoad", false, TimeProbe.GetTimeInSeconds());

            GCUtilities.SetLightGrouping(GameInstance, GL.LightGroupings, "Default");

            return GL;
        }

        /// <summary>
        /// Used for debugging, does the loading without putting the level into the scene
        /// </summary>
        /// <param name="GameInstance"></param>
        /// <param name="ItemName"></param>
        /// <returns></returns>
        public static GameLevel DebugGetLevel(GameInstance GameInstance, EntityNameStruct ItemName)
        {
            string FileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(FileName);

            LoadingScreenManager LoadingScreenManager = new LoadingScreenManager(GameInstance, breader);
            GameLevelStats Stats = new GameLevelStats(breader, GameInstance);
            // The stats are read only to move the reader to the level body; nothing is preloaded
            // or added to the scene.
            GameLevel GL = new GameLevel(GameInstance, breader, ItemName);
            breader.Close();
            return GL;
        }

        private GameLevel(GameInstance GameInstance, BinaryReader breader, EntityNameStruct Name)
            : base(GameInstance, breader, Name)
        {
            Read(breader);
        }

        private void Read(BinaryReader breader)
        {
            PrimaryLighting = new LightClass(breader);
            SerialUtilities.ReadVector3(breader, CharacterStartPosition);

            int count = breader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                InitialAnimations[breader.ReadString()] = new AnimationInfo(GameInstance, breader);
            }

            count = breader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                CameraSpots.Add(new CameraSpot(GameInstance, breader));
            }

            count = breader.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string LGName = breader.ReadString();
                LightGroupings[LGName] = new LightGroup(breader, PrimaryLighting);
            }
            // A "Default" group always exists after reading, because LoadLevel applies the
            // grouping named "Default" straight after placing the level in the scene.
            if (!LightGroupings.ContainsKey("Default"))
                LightGroupings["Default"] = new LightGroup();

            // A count above zero means a background color follows; with zero BGColor stays white.
            // TrueWrite always writes 1 and then the color.
            count = breader.ReadInt32();
            if (count > 0)
            {
                SerialUtilities.ReadColor(breader, BGColor);
            }

            // The trailing integer is read only to move the reader past it; TrueWrite always
            // writes 0 here, so files written by this class keep the same layout.
            int temp = breader.ReadInt32();
        }

        /// <summary>
        /// Writes an existing level to a stream, prefabs not supported
        /// </summary>
        /// <param name="Level"></param>
        /// <param name="Stats"></param>
        /// <param name="ItemName"></param>
        public static void WriteLevel(GameLevel Level, GameLevelStats Stats, LoadingScreenManager LoadingScreenManager, EntityNameStruct ItemName)
        {
            string FileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, Level.GameInstance);
            FileStream fs = new FileStream(FileName, FileMode.Create);
            BinaryWriter bwriter = new BinaryWriter(fs);
            WriteLevel(Level, Stats, LoadingScreenManager, bwriter);
            bwriter.Close();
        }

        /// <summary>
        /// Written an Existing Level to a stream, prefabs not supported
        /// </summary>
        /// <param name="Level"></param>
        /// <param name="Stats"></param>
        /// <param name="bwriter"></param>
        public static void WriteLevel(GameLevel Level, GameLevelStats Stats, LoadingScreenManager LoadingScreenManager, BinaryWriter bwriter)
        {
            // The write order matches the read order in LoadLevel: loading screens, then stats,
            // then the level body.
            LoadingScreenManager.Write(bwriter);
            Stats.Write(bwriter);
            Level.TrueWrite(bwriter);
        }

        ///<inheritdoc/>
        public override void Write(BinaryWriter bwriter)
        {
            // Levels must be saved through WriteLevel, which writes the loading screens and stats
            // ahead of the body; this override blocks a body-only write.
            throw new Exception("uinvalid write for level");
        }

        private void TrueWrite(BinaryWriter bwriter)
        {
            // This changes the order of CollectionNodes in the live object as well as in the file.
            SortCollection();

            base.Write(bwriter);

            this.PrimaryLighting.Write(bwriter);
            SerialUtilities.Write(bwriter, CharacterStartPosition);
            bwriter.Write(InitialAnimations.Count);
            foreach (string name in InitialAnimations.Keys)
            {
                bwriter.Write(name);
                InitialAnimations[name].Write(bwriter);
            }

            bwriter.Write(CameraSpots.Count);
            for (int i = 0; i < CameraSpots.Count; i++)
            {
                CameraSpots[i].Write(bwriter);
            }
            bwriter.Write(LightGroupings.Count);
            foreach (string Name in LightGroupings.Keys)
            {
                bwriter.Write(Name);
                LightGroupings[Name].Write(bwriter);
            }

            // The 1 flags that a background color follows, matching the count check in Read.
            bwriter.Write(1);
            SerialUtilities.Write(bwriter, BGColor);

            bwriter.Write(0);
        }

        /// <summary>
        /// When a new version of a level has been compiled, used to resave it in the file
        /// </summary>
        /// <param name="GameInstance"></param>
        /// <param name="ItemName"></param>
        public static void ResaveLevel(GameInstance GameInstance, EntityNameStruct ItemName)
        {
            string FileName = GameFileUtilities.GetItemFileName(ItemName, GameItemTypes.Level, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(FileName);
            LoadingScreenManager LoadingScreenManager = new LoadingScreenManager(GameInstance, breader);
            GameLevelStats Stats = new GameLevelStats(breader, GameInstance);
            GameLevel GL = new GameLevel(GameInstance, breader, ItemName);
            breader.Close();
            WriteLevel(GL, Stats, LoadingScreenManager, ItemName);
            // After the write, the level, its loading screens and the render data are all
            // released, because a resave does not keep the level loaded.
            if (GL.LoadingScreenManager != null)
                GL.LoadingScreenManager.Dispose();
            GL.Dispose();

            GameInstance.RenderController.Flush();
        }

        /// <summary>
        /// Can be used for detecting if a level has been properly preloaded yet, 
        /// this field tells you whether or not the preload of the level has finished
        /// </summary>
        public static bool PreLoadDone = false;
        /// <summary>
        /// Can be used to detect the current number of items that were prelaoded so far since the start of the level load process
        /// </summary>
        public static int PreLoadCounter = 0;
        /// <summary>
        /// Can be used to detect the total number of items to be preloaded to the game
        /// </summary>
        public static int PreLoadTotal = 0;
    }
}
