/*
 * Spawns enemies of one named type around the wrapper's position while an opponent is in range.
 * The enemies come from a static pool shared by all wrappers that use the same name. Each wrapper
 * keeps the pool index returned by PrepCharacter, takes characters out with GetLoadedCharacter
 * while EnableCheck passes, and returns them with ReleaseCharacter when they die or leave the
 * disable range. SetOpponent must run before Animate does any spawning: until then, and again
 * after Reset, LoadedCharacters is null and the wrapper only shows and animates its first
 * collection node. A hidden FakeObject scene node links scene disposal to the pool, and Write and
 * the stream constructor save and load the settings in the same order.
 */
using System;
using System.Linq;
using GameObjects;
using Utilities;
using GameObjects.Entity;

namespace GameObjectCollections
{
    public class EnemyWrapper : BaseCollection
    {
        /// <summary>
        /// Cap on pooled characters per enemy name in PrepCharacter, and the live enemy count that
        /// EnableCheck compares against.
        /// </summary>
        public static int MaxEnemyCount = 8;

        /// <summary>
        /// Pool entry for one enemy name. Existing holds every character created for it. Available
        /// is a stack of free ones, and IsLoaded is pushed and popped in step with it, telling
        /// whether that free character is already in the scene.
        /// </summary>
        private class LoadedEnemyInfo
        {
            public EntityNameStruct Name;
            public ExtendableArray<CharacterController.EnemyCharacter> Existing = new ExtendableArray<CharacterController.EnemyCharacter>();
            public ExtendableArray<CharacterController.EnemyCharacter> Available = new ExtendableArray<CharacterController.EnemyCharacter>();
            public ExtendableArray<bool> IsLoaded = new ExtendableArray<bool>();
        }
        /// <summary>
        /// Shared by all wrappers; an entry's position in this list is the index each wrapper
        /// stores in MainCharacterIndex.
        /// </summary>
        private static ExtendableArray<LoadedEnemyInfo> LoadedEnemies = new ExtendableArray<LoadedEnemyInfo>();
        /// <summary>
        /// Running total of characters asked of PrepCharacter but not created because of
        /// MaxEnemyCount.
        /// </summary>
        private static int Overflow = 0;                
        /// <summary>
        /// Created on the first PrepCharacter call and added to the scene, so disposing the scene
        /// reaches StaticDispose.
        /// </summary>
        private static FakeObject StaticMonitorObject;

        private int MainCharacterIndex = -1;
        /// <summary>
        /// Characters this wrapper has taken from the pool. Null doubles as the sign that spawning
        /// has not started (before SetOpponent and after Reset).
        /// </summary>
        private Utilities.ExtendableArray<CharacterController.EnemyCharacter> LoadedCharacters;
        /// <summary>
        /// Scratch list swapped with LoadedCharacters on every Animate, so no new list is built per
        /// frame.
        /// </summary>
        private Utilities.ExtendableArray<CharacterController.EnemyCharacter> Keepers;
        /// <summary>
        /// Spawn box taken from the pool's first character placed at the wrapper; OnMoved shifts it
        /// by however far the wrapper moves.
        /// </summary>
        private Base3DWrappers.Vector3Class CharacterSpawnAABBMin = Base3DWrappers.Vector3Class.Create();
        private Base3DWrappers.Vector3Class CharacterSpawnAABBMax = Base3DWrappers.Vector3Class.Create();
        /// <summary>
        /// Seconds left before another spawn is allowed; set to SpawnRate after each spawn.
        /// </summary>
        private float SpawnTimer = 0;

        public EntityNameStruct EnemyName;
        public CollectionTypes EnemyType;
        /// <summary>
        /// Squared distances. The _Z pair is compared with the squared XZ-plane distance and the _Y
        /// pair with the squared height gap. Init sets each Disable value to 1.1 times its Enable
        /// value: 225 gives 247.5, a radius of about 15.7 against 15, so characters are not dropped
        /// right at the edge where they can spawn.
        /// </summary>
        public float EnableDistSquared_Z = 15f * 15f;
        public float DisableDistSquared_Z = 30f * 30f;
        public float EnableDistSquared_Y = 10f * 10f;
        public float DisableDistSquared_Y = 20f * 20f;
        /// <summary>
        /// Total spawns; zero or less means unlimited. Characters disabled for range give their
        /// spawn back through RemainingSpawns.
        /// </summary>
        public int SpawnCount = 1;
        /// <summary>
        /// Most characters out at once; clamped to SpawnCount when that is positive.
        /// </summary>
        public int SimultaneousCount = 1;
        /// <summary>
        /// Selects PostEnableCheck, which also needs the opponent to have passed the wrapper. It is
        /// also passed to SetEnabled when a character is disabled.
        /// </summary>
        public bool PostAdd;
        public string ConnectedDestructableObjectName;
        public bool SpawnVisible;
        public bool ImmediateAggro;
        /// <summary>
        /// Seconds between spawns, loaded into SpawnTimer.
        /// </summary>
        public float SpawnRate;
        public ConnectedDestructableObjectModes ConnectedDestructableObjectMode;

        /// <summary>
        /// Wrapper position minus opponent position at SetOpponent; PostEnableCheck uses it to tell
        /// which side of the wrapper the opponent is on.
        /// </summary>
        private Base3DWrappers.Vector3Class OpponentInitialDir = Base3DWrappers.Vector3Class.Create();
        /// <summary>
        /// Activation box whose half extents are the square roots of the enable distances; it is
        /// rebuilt only in OnMoved.
        /// </summary>
        private Base3DWrappers.Vector3Class AxisAlignedBoundingBoxMin = Base3DWrappers.Vector3Class.Create();
        private Base3DWrappers.Vector3Class AxisAlignedBoundingBoxMax = Base3DWrappers.Vector3Class.Create();
        private Base3DWrappers.Vector3Class PreMovePosition = Base3DWrappers.Vector3Class.Create();

        /// <summary>
        /// Spawns left. It counts down on each spawn and up when an out-of-range character is
        /// disabled; with a SpawnCount of zero or less it starts at that value and is only
        /// decremented while positive.
        /// </summary>
        private int RemainingSpawns;
        private InteractiveObjects.DestructablePhysicsObject ConnectedDestructableObject;
        private CharacterController.UserCharacter Opponent;

        public EnemyWrapper(GameInstance GameInstance, EntityNameStruct Name, CollectionTypes Type)
            : base(GameInstance)
        {
            EnemyName = Name;
            EnemyType = Type;
            ItemName.Name = "Enemy Wrapper " + EnemyName.Name;

            Init();
        }

        /// <summary>
        /// Runs from both constructors, SetOpponent and Reset. Each run calls PrepCharacter again,
        /// which adds up to SimultaneousCount more characters to the shared entry until the
        /// per-name cap is reached.
        /// </summary>
        private void Init() 
        {
            RemainingSpawns = SpawnCount;
            FillCollectionNodes();
            DisableDistSquared_Y = 1.1f * EnableDistSquared_Y;
            DisableDistSquared_Z = 1.1f * EnableDistSquared_Z;
        }

        /// <summary>
        /// Starts spawning: the lists become non-null and the preview node is hidden and disabled.
        /// Every pooled character of this name gets this opponent, including those other wrappers
        /// of the same name are using.
        /// </summary>
        public void SetOpponent(CharacterController.UserCharacter Opponent)
        {
            Init();

            this.Opponent = Opponent;

            LoadedCharacters = new ExtendableArray<CharacterController.EnemyCharacter>(SimultaneousCount);
            Keepers = new ExtendableArray<CharacterController.EnemyCharacter>(SimultaneousCount);
            OpponentInitialDir.SetAs_Subtract(Position, Opponent.Position);

            if (CollectionNodes.Length > 0)
            {
                ((CharacterController.EnemyCharacter)CollectionNodes[0]).CharacterNode.VisibleCheckResult = false;
                ((CharacterController.EnemyCharacter)CollectionNodes[0]).SetEnabled(false);
            }

            SetOpponent(MainCharacterIndex, Opponent);
        }

        private void FillCollectionNodes()
        {
            if (SpawnCount > 0)
            {
                // Example: SpawnCount 3 and SimultaneousCount 5 give 3; a SpawnCount of 0 leaves
                // SimultaneousCount unchanged.
                SimultaneousCount = Math.Min(SimultaneousCount, SpawnCount);
            }

            MainCharacterIndex = PrepCharacter(GameInstance, EnemyName, EnemyType, SimultaneousCount, CharacterSpawnAABBMax, CharacterSpawnAABBMin, Position);
        }

        /// <summary>
        /// Returns each active character to the pool at the wrapper position and drops the lists,
        /// so the wrapper goes back to preview mode with the preview shown. It also forgets the
        /// connected object; the static Reset then takes free characters out of the scene, and Init
        /// prepares the entry again.
        /// </summary>
        public override void Reset()
        {
            base.Reset();

            if (LoadedCharacters != null)
            {
                for (int i = 0; i < LoadedCharacters.Count; i++)
                {
                    LoadedCharacters[i].Reset(Position);
                    ReleaseCharacter(MainCharacterIndex, LoadedCharacters[i]);
                }

                LoadedCharacters = null;
                Keepers = null;
            }
            
            if (CollectionNodes.Length > 0)
            {
                ((CharacterController.EnemyCharacter)CollectionNodes[0]).CharacterNode.VisibleCheckResult = true;
                ((CharacterController.EnemyCharacter)CollectionNodes[0]).SetEnabled(true);
            }

            ConnectedDestructableObject = null;
            Reset(GameInstance, MainCharacterIndex);
            Init();
        }

        public override void SetNonScaledTransform(Base3DWrappers.MatrixClass Value)
        {
            // The old position is read before the base call moves the wrapper, so OnMoved can work
            // out the shift.
            GetPosition(PreMovePosition);

            base.SetNonScaledTransform(Value);
            OnMoved();
        }

        public override void SetNonScaledTransform(Base3DWrappers.MatrixClass Value, bool MoveCollection)
        {
            GetPosition(PreMovePosition);
            base.SetNonScaledTransform(Value, MoveCollection);
            OnMoved();
        }

        /// <summary>
        /// Rebuilds the activation box around the new position; for example EnableDistSquared_Z 225
        /// and _Y 100 give half extents (15, 10, 15). The spawn box is moved by the same offset as
        /// the wrapper.
        /// </summary>
        private void OnMoved()
        {
            temp = Utilities.FloatMath.Sqrt(EnableDistSquared_Z);
            tempV.SetValue(temp, Utilities.FloatMath.Sqrt(EnableDistSquared_Y), temp);

            AxisAlignedBoundingBoxMin.SetAs_Subtract(Position, tempV);
            AxisAlignedBoundingBoxMax.SetAs_Add(Position, tempV);

            tempV.SetAs_Subtract(Position, PreMovePosition);

            CharacterSpawnAABBMin.SetAs_Add(CharacterSpawnAABBMin, tempV);
            CharacterSpawnAABBMax.SetAs_Add(CharacterSpawnAABBMax, tempV);
        }

        public override void AxisAlignedBoundingBox(Base3DWrappers.Vector3Class Min, Base3DWrappers.Vector3Class Max)
        {
            Min.SetValue(AxisAlignedBoundingBoxMin);
            Max.SetValue(AxisAlignedBoundingBoxMax);
        }

        /// <summary>
        /// Before spawning starts it uses the base check. After that it is visible whenever it has
        /// characters out, and otherwise only if spawns remain and the camera sees the activation
        /// box.
        /// </summary>
        public override bool IsVisibleByCamera()
        {
            if (LoadedCharacters == null)
            {
                // This calls the base VisibleCheck rather than this class's override, which would
                // call back into this method.
                base.VisibleCheck();
                return VisibleCheckResult;
            }

            if (Disposed) { return false; }
            if (!Visible) { return false; }
            if (!Enabled) { return false; }

            if (LoadedCharacters.Count > 0)
            {
                return true;
            }

            if (SpawnCount > 0 && RemainingSpawns <= 0)
            {
                return false;
            }  
                 
            if (GameInstance.RenderController.Camera.IsVisibleByCamera(AxisAlignedBoundingBoxMin, AxisAlignedBoundingBoxMax))
            {
                return true;
            }

            return false;
        }

        public override bool IsVisibleByCamera(MadMan3D.Definitions.MadCamera.CameraInfo Camera)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always true; assignments are ignored.
        /// </summary>
        public override bool TopLevel
        {
            get
            {
                return true;
            }
            set
            {
                //Currently read only
            }
        }

        public override void VisibleCheck()
        {
            VisibleCheckResult = IsVisibleByCamera();
        }


        #region Recycled Character Manager
        /// <summary>
        /// Finds or adds the pool entry for Name and grows it by Count, never past MaxEnemyCount.
        /// Example: 6 existing and Count 3 give NewCount 8, so 2 are created and Overflow rises by
        /// 1. New characters start disabled and out of the scene; the returned index stays valid
        /// because entries are never removed from LoadedEnemies.
        /// </summary>
        private static int PrepCharacter(GameInstance GameInstance, EntityNameStruct Name, CollectionTypes Type, int Count, Base3DWrappers.Vector3Class GetAABBMax, Base3DWrappers.Vector3Class GetAABBMin, Base3DWrappers.Vector3Class AABBPosition)
        {
            if (StaticMonitorObject == null)
            {
                StaticMonitorObject = new FakeObject(GameInstance);
                StaticMonitorObject.TopLevel = true;
                GameInstance.Scene.AddNode_Instant(StaticMonitorObject);
            }

            int Index = -1;

            for (int i = 0; i < LoadedEnemies.Count; i++)
            {
                // Entries are matched by name only; Type is used just when creating characters.
                if (LoadedEnemies[i].Name == Name)
                {
                    Index = i;
                    break;
                }
            }

            if (Index < 0)
            {
                Index = LoadedEnemies.Count;
                LoadedEnemies.Add(new LoadedEnemyInfo());
                LoadedEnemies[Index].Name = Name;
            }

            int NewCount = Math.Min(Count + LoadedEnemies[Index].Existing.Count, MaxEnemyCount);
            int CreatedCount = NewCount - LoadedEnemies[Index].Existing.Count;

            Overflow += Count - CreatedCount;

            if (CreatedCount > 0)
            {
                for (int i = 0; i < CreatedCount; i++)
                {
                    CharacterController.EnemyCharacter LoadedCharacter = (CharacterController.EnemyCharacter)BaseCollection.Create(GameInstance, Name, Type);
                    LoadedCharacter.SetEnabled(false);
                    LoadedEnemies[Index].Existing.Add(LoadedCharacter);
                    LoadedEnemies[Index].Available.Add(LoadedCharacter);
                    LoadedEnemies[Index].IsLoaded.Add(false);
                }
            }

            // The first pooled character is moved to the wrapper so its box can serve as the spawn
            // box. This is skipped while the entry has no character; with a Count of zero on a new
            // name Existing is empty.
            if (LoadedEnemies[Index].Existing.Count > 0)
            {
                LoadedEnemies[Index].Existing[0].SetPosition(AABBPosition);
                LoadedEnemies[Index].Existing[0].CharacterNode.AxisAlignedBoundingBox(GetAABBMin, GetAABBMax);
            }

            return Index;
        }

        /// <summary>
        /// Pops a free character, or returns null when the entry has none. A character never yet in
        /// the scene is first added to it and to the scene's enemy list; then it is revived at
        /// Position and enabled.
        /// </summary>
        private static CharacterController.EnemyCharacter GetLoadedCharacter(GameInstance GameInstance, int Index, bool ImmediateAggro, Base3DWrappers.Vector3Class Position)
        {
            if (LoadedEnemies[Index].Available.Count == 0)
            {
                return null;
            }

            CharacterController.EnemyCharacter NewCharacter = LoadedEnemies[Index].Available.RemoveFromTail();

            // IsLoaded is popped together with Available so the two stacks stay aligned.
            bool Loaded =LoadedEnemies[Index].IsLoaded.RemoveFromTail();

            if (!Loaded)
            {
                NewCharacter.TopLevel = true;
                GameInstance.Scene.AddNode(NewCharacter);
                GameInstance.Scene.EnemyList.Add(NewCharacter);
            }

            NewCharacter.Revive(Position, false);
            NewCharacter.SetEnabled(true, ImmediateAggro);
            return NewCharacter;
        }

        /// <summary>
        /// Released characters stay in the scene, so their IsLoaded flag is pushed as true.
        /// </summary>
        private static void ReleaseCharacter(int Index, CharacterController.EnemyCharacter Character)
        {
            LoadedEnemies[Index].Available.Add(Character);
            LoadedEnemies[Index].IsLoaded.Add(true);
        }

        /// <summary>
        /// Sets the opponent on every character of the entry, free or in use.
        /// </summary>
        private static void SetOpponent(int Index, CharacterController.UserCharacter Opponent)
        {
            for (int i = 0; i < LoadedEnemies[Index].Existing.Count; i++)
            {
                LoadedEnemies[Index].Existing[i].Opponent = Opponent;
            }
        }

        /// <summary>
        /// Only free characters are handled. Those in the scene are removed from it and from the
        /// enemy list, and all of them are reset at the origin and posed at time 0; characters
        /// still held by wrappers are left alone.
        /// </summary>
        private static void Reset(GameInstance GameInstance, int Index)
        {
            for (int i = 0; i < LoadedEnemies[Index].Available.Count; i++)
            {
                if (LoadedEnemies[Index].IsLoaded[i])
                {
                    LoadedEnemies[Index].IsLoaded[i] = false;
                    GameInstance.Scene.RemoveNode(LoadedEnemies[Index].Available[i]);
                    GameInstance.Scene.EnemyList.RemoveObj(LoadedEnemies[Index].Available[i]);
                }

                LoadedEnemies[Index].Available[i].Reset(Base3DWrappers.Vector3Class.Create(0, 0, 0));
                LoadedEnemies[Index].Available[i].CharacterNode.Animate(0);
            }
        }

        /// <summary>
        /// Reached through FakeObject.Dispose. Disposes each pooled character and empties every
        /// entry's lists but keeps the entries, so a later PrepCharacter with a known name refills
        /// the same index.
        /// </summary>
        internal static void StaticDispose()
        {
            Overflow = 0;
            StaticMonitorObject = null;

            for (int i = 0; i < LoadedEnemies.Count; i++)
            {
                for (int j = 0; j < LoadedEnemies[i].Existing.Count; j++)
                {
                    if (!LoadedEnemies[i].Existing[j].Disposed)
                    {
                        LoadedEnemies[i].Existing[j].Dispose();
                    }
                }

                LoadedEnemies[i].Available.ClearAndNull(null);
                LoadedEnemies[i].Existing.ClearAndNull(null);
                LoadedEnemies[i].IsLoaded.Clear();
            }
        }

        internal static void StaticAnimate(float SecondsElapsed)
        {
        }

        /// <summary>
        /// Scene node through which the scene's Dispose and Animate calls reach the static pool; it
        /// draws nothing.
        /// </summary>
        private class FakeObject : GameObject
        {
            public FakeObject(GameInstance GameInstance)
                : base(GameInstance)
            {
            }

            public override void Dispose()
            {
                EnemyWrapper.StaticDispose();
            }

            public override void Animate(float SecondsElapsed)
            {
                EnemyWrapper.StaticAnimate(SecondsElapsed);
            }

            public override bool IsVisibleByCamera()
            {
                return true;
            }

            public override bool IsVisibleByCamera(MadMan3D.Definitions.MadCamera.CameraInfo Camera)
            {
                throw new NotImplementedException();
            }

            public override GameObjects.GameItemTypes ItemType
            {
                get { return GameObjects.GameItemTypes.Misc; }
            }

            public override void Write(System.IO.BinaryWriter bwriter)
            {
                throw new Exception();
            }

            public override void SetNonScaledTransform(Base3DWrappers.MatrixClass Value)
            {
                throw new NotImplementedException();
            }

            public override Base3DWrappers.MatrixClass NonScaledTransform
            {
                get { throw new NotImplementedException(); }
            }

            public override void Draw(MadMan3D.Definitions.MadShaders.DrawOrder Level)
            {
                throw new NotImplementedException();
            }

            public override void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels)
            {
            }
        }
        #endregion

        /// <summary>
        /// StopSpawnOnDestroy ends spawning once the connected object is destroyed.
        /// DestroyOnEnemyDead deactivates the object when it is found, and destroys it once no
        /// spawns are left and no characters remain out.
        /// </summary>
        public enum ConnectedDestructableObjectModes
        {
            StopSpawnOnDestroy = 0,
            DestroyOnEnemyDead = 1
        }

        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.EnemyWrapper; }
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            // CollectionNodes is emptied around base.Write so the preview character is not saved
            // with the wrapper, then restored.
            var CollectionNodesSaved = CollectionNodes; 
            CollectionNodes = new GameObjects.Entity.GameObject[0];
            base.Write(bwriter);
            CollectionNodes = CollectionNodesSaved;
                        
            // The field order here must match the stream constructor.
            EnemyName.Write(bwriter);
            bwriter.Write((byte)EnemyType);
            bwriter.Write(EnableDistSquared_Z);
            bwriter.Write(DisableDistSquared_Z);
            bwriter.Write(EnableDistSquared_Y);
            bwriter.Write(DisableDistSquared_Y);
            bwriter.Write(PostAdd);
            bwriter.Write(SpawnCount);
            bwriter.Write(SimultaneousCount);

            // A flag precedes the name; a null or empty name is written as false and reads back as
            // null.
            if (String.IsNullOrEmpty(ConnectedDestructableObjectName))
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                bwriter.Write(ConnectedDestructableObjectName);
            }
            
            bwriter.Write(SpawnVisible);
            bwriter.Write(ImmediateAggro);
            bwriter.Write(SpawnRate);
            bwriter.Write((byte)ConnectedDestructableObjectMode);
        }

        public EnemyWrapper(GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            EnemyName = new EntityNameStruct(breader);
            EnemyType = (CollectionTypes)breader.ReadByte();
            EnableDistSquared_Z = breader.ReadSingle();
            DisableDistSquared_Z = breader.ReadSingle();
            EnableDistSquared_Y = breader.ReadSingle();
            DisableDistSquared_Y = breader.ReadSingle();
            PostAdd = breader.ReadBoolean();
            SpawnCount = breader.ReadInt32();
            SimultaneousCount = breader.ReadInt32();

            if(breader.ReadBoolean())
            {
                ConnectedDestructableObjectName = breader.ReadString();
            }
            SpawnVisible = breader.ReadBoolean();
            ImmediateAggro = breader.ReadBoolean();
            SpawnRate = breader.ReadSingle();
            ConnectedDestructableObjectMode = (ConnectedDestructableObjectModes)breader.ReadByte();
            // Init replaces the two Disable values just read with 1.1 times the Enable values.
            Init();
        }

        /// <summary>
        /// Each frame it counts down the spawn timer and handles the connected object. It then
        /// splits active characters into kept and released, and spawns at most one new character.
        /// </summary>
        public override void Animate(float SecondsElapsed)
        {
            // Spawning has not started, so only the preview node is animated.
            if (LoadedCharacters == null)
            {
                if (CollectionNodes.Length > 0)
                {
                    CollectionNodes[0].Animate(SecondsElapsed);
                }

                return;
            }

            if (Disposed) { return; }

            if (SpawnTimer > 0)
            {
                SpawnTimer -= SecondsElapsed;
            }

            // The scan repeats each frame until the object is found; the loop does not stop at the
            // first match, so the last matching node wins. When nothing matches, the name is
            // cleared so the scene is not scanned again.
            if (ConnectedDestructableObjectName != null && ConnectedDestructableObject == null)
            {
                foreach (var child in GameInstance.Scene.GetNodes())
                {
                    if (child.UniqueName == ConnectedDestructableObjectName && child is GameObjectCollections.InteractiveObjects.DestructablePhysicsObject)
                    {
                        ConnectedDestructableObject = (GameObjectCollections.InteractiveObjects.DestructablePhysicsObject)child;
                    }
                }

                if (ConnectedDestructableObject == null)
                {
                    ConnectedDestructableObjectName = null;
                }
                else if (ConnectedDestructableObjectMode == ConnectedDestructableObjectModes.DestroyOnEnemyDead)
                {
                    ConnectedDestructableObject.Active = false;
                }
            }

            // Example: with all spawns used (RemainingSpawns 0) and the last character released,
            // the object is made active again and then destroyed.
            if (ConnectedDestructableObject != null && !ConnectedDestructableObject.Active &&
                ConnectedDestructableObjectMode == ConnectedDestructableObjectModes.DestroyOnEnemyDead && 
                RemainingSpawns == 0 &&
                this.LoadedCharacters.Count == 0)
            {
                ConnectedDestructableObject.Active = true;
                ConnectedDestructableObject.Destroy();
            }


            // Keepers becomes the new LoadedCharacters at the swap below, and the old list is
            // cleared and reused next frame.
            Keepers.Clear();

            
            for (int i = 0; i < LoadedCharacters.Count; i++)
            {
                // Out-of-range characters are disabled, give their spawn back and return to the
                // pool. Dead ones go back at once unless they have temporary remains; those stay
                // in the list and still count against SimultaneousCount until the remains are
                // gone.
                bool DisableCheckResult = DisableCheck(i);

                if (LoadedCharacters[i].IsDead || DisableCheckResult)
                {
                    if (DisableCheckResult)
                    {
                        LoadedCharacters[i].SetEnabled(false, PostAdd);
                        RemainingSpawns++;
                    }

                    if (DisableCheckResult || !LoadedCharacters[i].HasTemporaryRemains)
                    {
                        ReleaseCharacter(MainCharacterIndex, LoadedCharacters[i]);
                    }
                    else
                    {
                        Keepers.Add(LoadedCharacters[i]);
                    }
                }
                else
                {
                    Keepers.Add(LoadedCharacters[i]);
                }
            }

            {
                var Save = LoadedCharacters;
                LoadedCharacters = Keepers;
                Keepers = Save;
            }


            bool TimeToQuit = false;

            // Only StopSpawnOnDestroy stops spawning when the object is destructed.
            if (ConnectedDestructableObject != null && ConnectedDestructableObject.IsDestructed)
            {
                if (ConnectedDestructableObjectMode == ConnectedDestructableObjectModes.StopSpawnOnDestroy)
                {
                    TimeToQuit = true;
                }
            }

            // A spawn needs spawns left or an unlimited SpawnCount, an expired timer, room under
            // SimultaneousCount and a passing EnableCheck. GetLoadedCharacter gives null when
            // other wrappers of this name hold the whole pool, and the next frame tries again.
            // Example: SpawnCount 3, SimultaneousCount 2 and SpawnRate 1.5 spawn one at once, a
            // second 1.5 s later, and the third waits for a free slot.
            if (!TimeToQuit && (RemainingSpawns > 0 || SpawnCount <= 0))
            {
                if (SpawnTimer <= 0)
                {
                    if (SimultaneousCount > LoadedCharacters.Count && EnableCheck())
                    {
                        var NewCharacter = GetLoadedCharacter(GameInstance, MainCharacterIndex, ImmediateAggro, Position);

                        if (NewCharacter != null)
                        {
                            SpawnTimer = SpawnRate;
                            LoadedCharacters.Add(NewCharacter);

                            if (RemainingSpawns > 0)
                            {
                                RemainingSpawns--;
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// The global live-enemy limit is skipped when the connected object is in
        /// DestroyOnEnemyDead mode. It blocks only when more than MaxEnemyCount are counted, so at
        /// exactly 8 a spawn still passes.
        /// </summary>
        private bool EnableCheck()
        {
            if(ConnectedDestructableObject == null || ConnectedDestructableObjectMode != ConnectedDestructableObjectModes.DestroyOnEnemyDead)
            {
                if (EnemyWrapper.DebugZombieCount(GameInstance) > MaxEnemyCount)
                {
                    return false;
                }
            }

            if (PostAdd)
            {
                return PostEnableCheck();
            }
            else
            {
                return StandardEnableCheck();
            }
        }

        private bool CharacterVisibilityCheck()
        {
            return GameInstance.RenderController.Camera.IsVisibleByCamera(CharacterSpawnAABBMin, CharacterSpawnAABBMax);
        }

        /// <summary>
        /// A negative dot product means the opponent is now on the far side of the wrapper from
        /// where it began. Example: initial direction (10, 0, 0); with the opponent 5 units past
        /// the wrapper along +x, Position minus Opponent.Position is (-5, 0, 0) and the dot is -50.
        /// </summary>
        private bool PostEnableCheck()
        {
            tempV.SetAs_Subtract(Position, Opponent.Position);
            float Dot = 0;
            Base3DWrappers.Vector3Class.Dot(OpponentInitialDir, tempV, out Dot);
            return Dot < 0 && StandardEnableCheck();
        }

        /// <summary>
        /// Height is checked first, then XZ distance. Within range, a wrapper with SpawnVisible
        /// false refuses while the camera sees the spawn box. Example: a height gap of 4 gives 16,
        /// which is within an EnableDistSquared_Y of 100.
        /// </summary>
        private bool StandardEnableCheck()
        {
            float temp = Opponent.Position.Y - Position.Y;

            if (temp * temp > EnableDistSquared_Y)
            {
                return false;
            }

            Base3DWrappers.Vector3Class.XZDistanceSq(Opponent.Position, Position, out temp);

            if (temp < EnableDistSquared_Z)
            {
                if (!SpawnVisible && CharacterVisibilityCheck())
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// A character the camera currently sees is never disabled. Otherwise it is out of range
        /// beyond either Disable distance, measured from its own opponent.
        /// </summary>
        private bool DisableCheck(int i)
        {
            if (LoadedCharacters[i].CharacterNode.VisibleCheckResult)
            {
                return false;
            }

            float temp = LoadedCharacters[i].Opponent.Position.Y - LoadedCharacters[i].Position.Y;
            if (temp * temp > DisableDistSquared_Y)
            {
                return true;
            }

            Base3DWrappers.Vector3Class.XZDistanceSq(LoadedCharacters[i].Opponent.Position, LoadedCharacters[i].Position, out temp);

            if (temp > DisableDistSquared_Z)
            {
                return true;
            }

            return false;
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        /// <summary>
        /// Creates the preview node if there is none, then places it at the wrapper, enables it and
        /// poses it at time 0.
        /// </summary>
        public void DebugSetViewable()
        {
            if (CollectionNodes.Length == 0)
            {
                CollectionNodes = new GameObject[1];
                CollectionNodes[0] = Create(GameInstance, EnemyName, EnemyType);
            }

            ((CharacterController.EnemyCharacter)CollectionNodes[0]).Reset(Position);
            ((CharacterController.EnemyCharacter)CollectionNodes[0]).SetEnabled(true);
            ((CharacterController.EnemyCharacter)CollectionNodes[0]).Animate(0);
        }

        /// <summary>
        /// Counts alive, enabled entries in the scene's enemy list across all wrappers; every entry
        /// is cast to EnemyCharacter.
        /// </summary>
        public static int DebugZombieCount(GameInstance GameInstance)
        {
            int Count = 0;

             for (int i = 0; i < GameInstance.Scene.EnemyList.Count; i++)
             {
                 CharacterController.EnemyCharacter e = (CharacterController.EnemyCharacter)GameInstance.Scene.EnemyList[i];
                 if (!e.IsDead && e.Enabled)
                 {
                     Count++;
                 }
             }

             return Count;
        }
    }
}
