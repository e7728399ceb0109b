/*
 * Base type for every scene entity. It holds a parent link, names, visibility and enable flags,
 * and connection state, while subclasses supply the transform, drawing and camera tests through
 * abstract members. Each constructor registers the object with the game instance's loading count
 * and Dispose unregisters it, so each created object must be disposed exactly once. Movement
 * helpers build a matrix in shared scratch fields and push it through SetNonScaledTransform.
 * Animate re-applies any connection so an attached object follows its connection sphere, and
 * static Create factories read a binary stream and pick the concrete subclass from the item type.
 */
using Base3DWrappers;
using GameObjects.Connections;
using MadMan3D.Definitions.MadCamera;
using MadMan3D.Definitions.MadShaders;
using MadMan3DPhysics;
using MadManWaveSound;
using System;
using System.IO;
using System.Threading;
using Utilities;

namespace GameObjects.Entity
{
    public abstract class GameObject : PositionUpdateableSoundSource, ParentInterface
    {
        /// <summary>
        /// Shared static zero vector. Vector3Class values are changed in place elsewhere in this
        /// code, so writing into this one would change it for every user.
        /// </summary>
        public static Vector3Class EmptyVector = Vector3Class.Create(0, 0, 0);

        protected GameInstance GameInstance;

        public bool Visible = true;

        protected bool enabled = true;

        /// <summary>
        /// Scratch matrix, vector, color and plane reused by methods here and in subclasses to
        /// avoid allocating per call. Any method that writes one overwrites what another left
        /// there, so a value must be used before calling anything else that writes the same
        /// scratch.
        /// </summary>
        protected MatrixClass tempM = MatrixClass.Create();

        protected Vector3Class tempV = Vector3Class.Create();

        protected ColorClass tempC = new ColorClass();

        protected PlaneClass tempP = new PlaneClass();

        /// <summary>
        /// Backing store returned by Position; every read rewrites and returns this same instance.
        /// </summary>
        private Vector3Class position = Vector3Class.Create();

        /// <summary>
        /// Scratch matrix used by RotateXYZ and Translate, kept apart from tempM.
        /// </summary>
        private MatrixClass tempM2 = MatrixClass.Create();

        /// <summary>
        /// Transform saved by StoreTransformForReset and put back by Reset; it starts as the
        /// identity.
        /// </summary>
        public Base3DWrappers.MatrixClass PreRunTransform = Base3DWrappers.MatrixClass.CreateFromIdentity();

        private bool _disposed = false;


        /// <summary>
        /// Link up the hierarchy. Collision and boundary events are forwarded along it, and
        /// TopLevelParent follows it to the root.
        /// </summary>
        public GameObject ParentObject;

        /// <summary>
        /// When set, VisibleCheck marks the object visible without asking the camera.
        /// </summary>
        public bool VisibleOverride;

        private bool visibleCheckResult = false;

        /// <summary>
        /// Takes precedence over ItemName in Name whenever it is not null or empty.
        /// </summary>
        public string UniqueName;

        #region constructors
        private EntityNameStruct itemName = new EntityNameStruct();
        public EntityNameStruct ItemName
        {
            get
            {
                return itemName;
            }
            set
            {
                itemName = value;
            }
        }
        /// <summary>
        /// Name of the item this one inherits from. It is written only when its Name is not empty
        /// and is read back by the stream constructor.
        /// </summary>
        protected EntityNameStruct inheritedItemName = new EntityNameStruct();
        public EntityNameStruct InheritedItemName
        {
            get
            {
                return inheritedItemName;
            }
        }

        protected float temp;

        public SceneQuadrant MyQuadrant;

        /// <summary>
        /// Constructor for objects made in code rather than loaded from a stream. It increments the
        /// loading count under the default item name, because itemName has not been assigned at
        /// this point.
        /// </summary>
        public GameObject(GameInstance GameInstance)
        {
            this.GameInstance = GameInstance;
            // Each constructor builds its own global sphere and increments the loading count;
            // Dispose decrements it.
            globalConnectionSphere = new ConnectionSphere("", 0.1f, this, true);
            GameInstance.CurrentLoadingCount_Incr(itemName);
        }
        /// <summary>
        /// Builds a yaw-pitch-roll matrix from the angles, places it on the left of the current
        /// transform in the product, and stores the result.
        /// </summary>
        public void RotateXYZ(Vector3Class RotAngles)
        {
            Utilities.Rotation.GetYawPitchRollMatrix(RotAngles, tempM2);
            tempM2.SetAs_Multiply(tempM2, NonScaledTransform);
            SetNonScaledTransform(tempM2);
        }
        /// <summary>
        /// Places the translation matrix on the right of the current transform in the product, the
        /// opposite side from RotateXYZ.
        /// </summary>
        public void Translate(Vector3Class TranslVector)
        {
            tempM2.SetAs_Translation(TranslVector);
            tempM2.SetAs_Multiply(NonScaledTransform, tempM2);
            SetNonScaledTransform(tempM2); 
        }
        /// <summary>
        /// Copy constructor: takes the parent, instance and names from Base but builds its own
        /// connection sphere and adds its own loading count entry, so the copy needs its own
        /// Dispose.
        /// </summary>
        protected GameObject(GameObject Base)
        {
            this.ParentObject = Base.ParentObject;
            this.GameInstance = Base.GameInstance;
            itemName = Base.itemName;
            inheritedItemName = Base.inheritedItemName;
            UniqueName = Base.UniqueName;
            globalConnectionSphere = new ConnectionSphere("", 0.1f, this, true);
            GameInstance.CurrentLoadingCount_Incr(itemName);
        }

        /// <summary>
        /// Follows ParentObject links recursively and returns the last object in the chain, or this
        /// when there is no parent.
        /// </summary>
        public GameObject TopLevelParent
        {
            get
            {
                if (ParentObject != null)
                {
                    return ParentObject.TopLevelParent;
                }
                return this;
            }
        }
        public ParentInterface PhysTopLevelParent
        {
            get
            {
                return TopLevelParent;
            }
        }

        /// <summary>
        /// Collisions between two objects under the same root are ignored. Otherwise the event
        /// passes to the parent, so it climbs until an override handles it or the root's base
        /// version ends it with nothing done.
        /// </summary>
        public virtual void OnCollisionBegin(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            if (GameObject.TopLevelParent == TopLevelParent)
            {
                return;
            }
            if (ParentObject != null)
            {
                ParentObject.OnCollisionBegin(HitBody, GameObject, Info);
            }
        }

        /// <summary>
        /// Same same-root filtering and parent forwarding as OnCollisionBegin.
        /// </summary>
        public virtual void OnCollisionActive(Body HitBody, GameObject GameObject, ExtendableArray<ContactInfo> Info)
        {
            if (GameObject.TopLevelParent == TopLevelParent)
            {
                return;
            }
            if (ParentObject != null)
            {
                ParentObject.OnCollisionActive(HitBody, GameObject, Info);
            }
        }

        /// <summary>
        /// Same same-root filtering and parent forwarding as OnCollisionBegin, without contact
        /// info.
        /// </summary>
        public virtual void OnCollisionEnd(Body HitBody, GameObject GameObject)
        {
            if (GameObject.TopLevelParent == TopLevelParent)
            {
                return;
            }
            if (ParentObject != null)
            {
                ParentObject.OnCollisionEnd(HitBody, GameObject);
            }
        }

        /// <summary>
        /// The default box is a single point: both corners are set to the object's position.
        /// Physics entities override this with the body's bounds.
        /// </summary>
        public virtual void AxisAlignedBoundingBox(Vector3Class Min, Vector3Class Max)
        {
            GetPosition(Max);
            GetPosition(Min);
        }
        /// <summary>
        /// Forwards to the parent until the root is reached, and the root disables itself. The
        /// self-parent check stops endless recursion if an object is its own parent.
        /// </summary>
        public virtual void HitPhysicsBoundary()
        {
            if (ParentObject != null && ParentObject != this)
            {
                ParentObject.HitPhysicsBoundary();
                return;
            }
            Enabled = false;
        }

        private bool topLevel = false;
        public virtual bool TopLevel
        {
            get
            {
                return topLevel;
            }
            set
            {
                topLevel = value;
            }
        }
        #endregion
        #region Per Frame Operations
        public virtual void PreEvents()
        {

        }

        public virtual void PostEvents()
        {

        }
        public virtual void PreAnimate()
        {

        }
        public virtual void PostAnimate()
        {

        }

        public virtual void PreRender()
        {

        }

        public virtual void Animate(float SecondsElapsed)
        {
            AnimateConnection();
        }

        /// <summary>
        /// Writing through VisibleCheckResult means OnVisibleCheckResultChanged runs only when the
        /// outcome flips.
        /// </summary>
        public virtual void VisibleCheck()
        {
            VisibleCheckResult = VisibleOverride || IsVisibleByCamera();
        }
        /// <summary>
        /// Objects animate only while their last visibility check passed.
        /// </summary>
        public virtual bool DoAnimate
        {
            get
            {
                return VisibleCheckResult;
            }
        }
        public bool VisibleCheckResult
        {
            get
            {
                return visibleCheckResult;
            }
            set
            {
                if (visibleCheckResult != value)
                {
                    visibleCheckResult = value;
                    OnVisibleCheckResultChanged();
                }
            }
        }
        public virtual void OnVisibleCheckResultChanged()
        {

        }
        /// <summary>
        /// Returns the shared position field, so a caller that keeps the result must copy it before
        /// the next read.
        /// </summary>
        public virtual Vector3Class Position
        {
            get
            {
                GetPosition(position);
                return position;
            }
        }

        public virtual void GetPosition(Vector3Class Result)
        {
            NonScaledTransform.GetTranslation(Result);
        }
        /// <summary>
        /// Moves by the difference to the target. With the current position (1,2,3) and Value
        /// (4,2,3), tempV becomes (3,0,0), and that translation is multiplied onto the right of the
        /// current transform.
        /// </summary>
        public virtual void SetPosition(Vector3Class Value)
        {
            GetPosition(tempV);
            tempV.SetAs_Subtract(Value, tempV);
            tempM.SetAs_Translation(tempV);
            tempM.SetAs_Multiply(NonScaledTransform, tempM);
            SetNonScaledTransform(tempM);
        }



        /// <summary>
        /// Builds Value times a translation to the current position, so the object keeps its place
        /// while taking Value's orientation.
        /// </summary>
        public virtual void SetRotation(MatrixClass Value)
        {
            GetPosition(tempV);
            tempM.SetAs_Translation(tempV);
            tempM.SetAs_Multiply(Value, tempM);
            SetNonScaledTransform(tempM);
        }

        /// <summary>
        /// Base objects report no motion; physics entities return the body's velocity instead.
        /// </summary>
        public virtual void GetVelocity(Vector3Class Result)
        {
            Result.SetValue(0, 0, 0);
        }
        #endregion

        #region Disposable

        private bool disposed
        {
            get
            {
                return _disposed;
            }
            set
            {
                _disposed = value;
            }
        }

        public bool Disposed
        {
            get
            {
                return disposed;
            }
        }
        public virtual bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
            }
        }
        /// <summary>
        /// A second call throws. The first call undoes the loading count added by the constructor.
        /// </summary>
        public virtual void Dispose()
        {
            if (disposed)
            {
                throw new Exception("Attempt to dispose a disposed Moji Object");
            }
            GameInstance.CurrentLoadingCount_Decr(itemName);

            disposed = true;
        }
        #endregion

        #region Per Frame
        public virtual void StoreTransformForReset()
        {
            PreRunTransform.SetValue(NonScaledTransform);
        }

        /// <summary>
        /// Restores the snapshot taken by StoreTransformForReset. Before any snapshot exists it
        /// restores the identity the field was created with.
        /// </summary>
        public virtual void Reset()
        {
            SetNonScaledTransform(PreRunTransform);
        }
        public virtual void SwitchRenderState_Ani()
        {
        }
        public virtual void SwitchRenderState_Render()
        {
        }
        #endregion

        #region Shortcut to cast
        /// <summary>
        /// Each As* shortcut is a direct cast and throws InvalidCastException when this object is
        /// not of that type.
        /// </summary>
        public GameObjects.Entity.PhysicsEntity.GamePhysicsEntity AsPhysicsEntity
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.GamePhysicsEntity)this;
            }
        }
        public GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume.GameEmptyPhysicsVolume AsEmptyPhysicsVolume
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume.GameEmptyPhysicsVolume)this;
            }
        }
        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.GameVisiblePhysicsEntity AsVisiblePhysicsEntity
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.GameVisiblePhysicsEntity)this;
            }
        }
        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine AsParticleMachine
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine)this;
            }
        }
        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody AsBody
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.GameBody)this;
            }
        }
        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.GameAnimatedBody AsAnimatedBody
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.GameAnimatedBody)this;
            }
        }
        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody.GameRigidBody AsRigidBody
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody.GameRigidBody)this;
            }
        }
        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight AsLight
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight)this;
            }
        }
        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.SplatterEntity.GameSplatterEntity AsSplatter
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.SplatterEntity.GameSplatterEntity)this;
            }
        }

        public GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ReflectionPlane.GameReflectionPlane AsReflectionPlane
        {
            get
            {
                return (GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ReflectionPlane.GameReflectionPlane)this;
            }
        }
        #endregion
        #region Name
        /// <summary>
        /// Falls back to the item name string when no unique name is set.
        /// </summary>
        public string Name
        {
            get
            {
                if (string.IsNullOrEmpty(UniqueName))
                {
                    return ItemName.GetString();
                }
                else
                {
                    return UniqueName;
                }
            }
        }
        #endregion

        #region Common Operations
        public bool IsVisible_Physics
        {
            get
            {
                return VisibleCheckResult;
            }
        }

        /// <summary>
        /// Loads the item's file through the content loader, builds the object from the reader and
        /// then closes the reader.
        /// </summary>
        public static GameObject Create(GameInstance GameInstance, GameItemTypes ItemType, EntityNameStruct ItemName)
        {
            string name = GameFileUtilities.GetItemFileName(ItemName, ItemType, GameInstance);
            BinaryReader breader = GameInstance.BinaryContentLoader.LoadContent(name);
            GameObject ret = Create(GameInstance, ItemType, breader, ItemName);
            breader.Close();
            return ret;
        }

        /// <summary>
        /// Chooses the subclass from ItemType. Only the listed types can be built here; any other
        /// type throws.
        /// </summary>
        public static GameObject Create(GameInstance GameInstance, GameItemTypes ItemType, BinaryReader breader, EntityNameStruct ItemName)
        {
            switch (ItemType)
            {
                case GameItemTypes.AnimatedBody:
                    return new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.AnimatedBody.GameAnimatedBody(GameInstance, breader, ItemName);
                case GameItemTypes.ParticleMachine:
                    return new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ParticleMachine.GameParticleMachine(GameInstance, breader, ItemName);
                case GameItemTypes.RigidBody:
                    return new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody.GameRigidBody(GameInstance, breader, ItemName);
                case GameItemTypes.ReflectionPlane:
                    return new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.ReflectionPlane.GameReflectionPlane(GameInstance, breader, ItemName);
                case GameItemTypes.PhysicsVolume:
                    return new GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume.GameEmptyPhysicsVolume(GameInstance, breader, ItemName);
                case GameItemTypes.SkyBox:
                    return new GameObjects.Entity.SkyBox.GameSkyBox(GameInstance, breader, ItemName);
                case GameItemTypes.Light:
                    return new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Light.GameLight(GameInstance, breader, ItemName);
                case GameItemTypes.SplatterEntity:
                    return new GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.SplatterEntity.GameSplatterEntity(GameInstance, breader, ItemName);
                default:
                    throw new Exception("Can't directly create item of type " + ItemType);
            }
        }

        /// <summary>
        /// Stream constructor used by the factory. It waits while the global load lock is set,
        /// sleeping between checks only when the configured duration is above zero and otherwise
        /// re-checking at once. It then records what is loading and increments the count. The
        /// stream must start with a boolean telling whether an inherited item name follows.
        /// </summary>
        protected GameObject(GameInstance GameInstance, BinaryReader breader, EntityNameStruct itemName)
        {
            while (Base3DWrappers.GlobalTempValues.GlobalLoadLock)
            {
                if (Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration > 0)
                {
                    System.Threading.Thread.Sleep(Base3DWrappers.GlobalTempValues.GlobalLoadLockSleepDuration);
                }
            }
            GameInstance.CurrentLoadingObject = ItemType.ToString() + itemName.GetString();
            GameInstance.CurrentLoadingCount_Incr(itemName);

            if (breader.ReadBoolean())
            {
                inheritedItemName = new EntityNameStruct(breader);
            }

            this.GameInstance = GameInstance;
            this.itemName = itemName;
            globalConnectionSphere = new ConnectionSphere("", 0.1f, this, true);
        }
        /// <summary>
        /// Writes the layout the stream constructor reads: a flag, then the inherited name only
        /// when its Name is not null or empty. Subclasses call this first and append their own data
        /// after it.
        /// </summary>
        public virtual void Write(BinaryWriter bwriter)
        {
            if (string.IsNullOrEmpty(inheritedItemName.Name))
            {
                bwriter.Write(false);
            }
            else
            {
                bwriter.Write(true);
                inheritedItemName.Write(bwriter);
            }
        }

        /// <summary>
        /// Returns the sphere built in the constructor; the first read also sets
        /// globalConnectionSphereEnabled.
        /// </summary>
        public ConnectionSphere GlobalConnectionSphere
        {
            get
            {
                if (!globalConnectionSphereEnabled)
                {
                    globalConnectionSphereEnabled = true;
                }
                return globalConnectionSphere;
            }
        }
        /// <summary>
        /// Adds a node to ConnectedNodes only once, so repeated connect notifications do not create
        /// duplicates.
        /// </summary>
        private void OnConnect(GameObject GameObject)
        {
            if (!ConnectedNodes.ContainsObj(GameObject))
            {
                ConnectedNodes.Add(GameObject);
            }
        }
        private void OnDisconnect(GameObject GameObject)
        {
            ConnectedNodes.RemoveObj(GameObject);
        }

        /// <summary>
        /// Objects currently attached to one of this object's connection spheres, maintained by
        /// OnConnect and OnDisconnect.
        /// </summary>
        protected ExtendableArray<GameObject> ConnectedNodes = new ExtendableArray<GameObject>(8);

        private ConnectionSphere globalConnectionSphere;
        private bool globalConnectionSphereEnabled = false;

        /// <summary>
        /// Keeps the object where it is when attaching. The offset is the current transform times
        /// the inverse of the sphere's transform, so AnimateConnection's offset times sphere
        /// transform gives back the current transform. The parent is notified a second time here,
        /// which OnConnect's duplicate check absorbs.
        /// </summary>
        public virtual void Connect(ConnectionSphere connectionSphere)
        {
            tempM.SetAs_Inverse(connectionSphere.ConnectionTransform);
            tempM.SetAs_Multiply(NonScaledTransform, tempM);
            Connect(connectionSphere, tempM);
            if (connectionSphere.ParentNode != null)
            {
                connectionSphere.ParentNode.OnConnect(this);
            }
        }
        public virtual void Connect(ConnectionSphere connectionSphere, MatrixClass Offset)
        {
            Connect(connectionSphere, Offset, false);
        }

        /// <summary>
        /// When true, AnimateConnection keeps only the translation of the combined matrix.
        /// </summary>
        private bool Connection_TranlationOnly = false;

        /// <summary>
        /// Notifies the previous sphere's owner of the detach before switching, stores the offset,
        /// and snaps to the new sphere at once instead of waiting for the next Animate. The
        /// one-argument overload passes tempM as Offset, so the offset must be stored before
        /// AnimateConnection writes tempM.
        /// </summary>
        public virtual void Connect(ConnectionSphere connectionSphere, MatrixClass Offset, bool TranlationOnly)
        {
            Connection_TranlationOnly = TranlationOnly;
            if (Connection != null && Connection.ParentNode != null)
            {
                Connection.ParentNode.OnDisconnect(this);
            }
            Connection = connectionSphere;
            ConnectionOffset.SetValue(Offset);
            AnimateConnection();
            if (connectionSphere.ParentNode != null)
            {
                connectionSphere.ParentNode.OnConnect(this);
            }
        }

        public bool IsConnected
        {
            get
            {
                return Connection != null;
            }
        }

        /// <summary>
        /// Without a connection this returns at once. Otherwise the owner is notified and the link
        /// cleared, leaving the transform where it was.
        /// </summary>
        public virtual void Disconnect()
        {
            if (Connection == null)
            {
                return;
            }
            if (Connection.ParentNode != null)
            {
                Connection.ParentNode.OnDisconnect(this);
            }
            Connection = null;
        }

        private MatrixClass ConnectionOffset = MatrixClass.Create();
        private ConnectionSphere Connection;
        /// <summary>
        /// Called from Animate each frame. The stored offset times the sphere's current transform
        /// becomes the new transform, so the object follows the sphere as it moves.
        /// </summary>
        protected void AnimateConnection()
        {
            if (Connection != null)
            {
                tempM.SetAs_Multiply(ConnectionOffset, Connection.ConnectionTransform);
                if (Connection_TranlationOnly)
                {
                    tempM.TranslationOnly();
                }
                SetNonScaledTransform(tempM);
            }
        }

        #endregion
        #region Abstract Members (to implement)

        /// <summary>
        /// Base objects have no named connections; subclasses with spheres override both of these
        /// members.
        /// </summary>
        public virtual ConnectionSphere GetConnection(string ConnectionName)
        {
            throw new NotSupportedException();
        }

        public virtual string[] GetConnectionNames()
        {
            return new string[0];
        }
        public abstract MatrixClass NonScaledTransform
        {
            get;
        }

        public abstract void SetNonScaledTransform(MatrixClass Value);

        public abstract void Draw(DrawOrder Level);
        public abstract void GetDrawableObjects(ExtendableArray<AlphaMeshClass>[] MeshLevels);

        public abstract bool IsVisibleByCamera();
        public abstract bool IsVisibleByCamera(MadMan3D.Definitions.MadCamera.CameraInfo Camera);
        public abstract GameItemTypes ItemType
        {
            get;
        }
        #endregion



        public virtual string DebugFun2(string Str, string Tab)
        {
            throw new Exception();
        }
    }
}
