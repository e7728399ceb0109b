/*
 * Entity whose transform, position, velocity, bounds and enabled state all live in a physics Body,
 * with the members here forwarding to it. The stream constructor reads the Body and then a list of
 * optional connection spheres after the base data, and Write emits the same sequence in the same
 * order. Connection spheres can be looked up by name, picked by cursor distance and drawn for
 * debugging. Camera visibility combines disposed, Visible and Enabled checks with a test of the
 * body's bounding box.
 */
using Base3DWrappers;
using MadMan3DPhysics;
using MadMan3DPhysics.Primitives;

namespace GameObjects.Entity.PhysicsEntity
{
    public abstract class GamePhysicsEntity : GameObject
    {
        private Body physicsBody;

        /// <summary>
        /// Slots may be null. Each null is kept through reading and writing, so slot positions stay
        /// stable.
        /// </summary>
        protected GameObjects.Connections.ConnectionSphere[] ConnectionSpheres = new GameObjects.Connections.ConnectionSphere[0];

        /// <summary>
        /// Shares BaseEntity's body and sphere array, and assigning the body through the setter
        /// makes this new entity its parent.
        /// </summary>
        public GamePhysicsEntity(GamePhysicsEntity BaseEntity)
            : base(BaseEntity)
        {
            PhysicsBody = BaseEntity.PhysicsBody;
            ConnectionSpheres = BaseEntity.ConnectionSpheres;
        }

        /// <summary>
        /// After the base data, the stream holds the body, an Int32 slot count, and for each slot a
        /// boolean followed by the sphere only when the boolean is true. A count of zero gives an
        /// empty array.
        /// </summary>
        public GamePhysicsEntity(GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            PhysicsBody = new Body(GameInstance.PhysicsWorld, this, breader, GameInstance.RenderController);
            ConnectionSpheres = new GameObjects.Connections.ConnectionSphere[breader.ReadInt32()];
            for (int loop = 0; loop < ConnectionSpheres.Length; loop++)
            {
                if (breader.ReadBoolean())
                {
                    ConnectionSpheres[loop] = GameObjects.Connections.ConnectionSphere.Read(breader, this);
                }
            }
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);
            PhysicsBody.Write(bwriter);
            bwriter.Write(ConnectionSpheres.Length);
            for (int loop = 0; loop < ConnectionSpheres.Length; loop++)
            {
                if (ConnectionSpheres[loop] == null)
                {
                    bwriter.Write(false);
                }
                else
                {
                    bwriter.Write(true);
                    ConnectionSpheres[loop].Write(bwriter);
                }
            }
        }

        /// <summary>
        /// Without stream data, the entity gets a small box body built from a 0.1 vector, with 0 as
        /// the last Body argument.
        /// </summary>
        public GamePhysicsEntity(GameInstance GameInstance)
            : base(GameInstance)
        {
            PhysicsBody = new Body(GameInstance.PhysicsWorld, this, new Box_Geometry(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), Vector3Class.Create(0.1f, 0.1f, 0.1f))
                , 0f);
        }

        public GamePhysicsEntity(GameInstance GameInstance, Primitive Primitive)
            : base(GameInstance)
        {
            PhysicsBody = new Body(GameInstance.PhysicsWorld, this, Primitive, 0f);
        }


        /// <summary>
        /// Setting a new body disposes the previous one first, so the old body must not be used
        /// afterwards. SwapPhysicsBodyWOutDispose replaces it while keeping the old one alive.
        /// </summary>
        public Body PhysicsBody
        {
            get
            {
                return physicsBody;
            }
            set
            {
                if (physicsBody != null)
                {
                    physicsBody.Dispose(GameInstance.RenderController);
                }
                physicsBody = value;
                physicsBody.ParentObject = this;
            }
        }
        /// <summary>
        /// Returns the old body undisposed, so the caller now owns it and must dispose or reuse it.
        /// </summary>
        public Body SwapPhysicsBodyWOutDispose(Body newby)
        {
            Body ret = physicsBody;
            physicsBody = newby;
            physicsBody.ParentObject = this;
            return ret;
        }

        public override void AxisAlignedBoundingBox(Vector3Class Min, Vector3Class Max)
        {
            Max.SetValue(PhysicsBody.AABB_max);
            Min.SetValue(PhysicsBody.AABB_min);
        }

        /// <summary>
        /// A missing name throws, with the item and connection names in the message;
        /// ConnectionSphereIndex returns -1 instead.
        /// </summary>
        public override GameObjects.Connections.ConnectionSphere GetConnection(string ConnectionName)
        {
            foreach (GameObjects.Connections.ConnectionSphere Connection in ConnectionSpheres)
            {
                if (Connection != null && Connection.Name == ConnectionName)
                {
                    return Connection;
                }
            }

            throw new System.Exception("Missing Conncection : " + ItemName.Name + " _ " + ConnectionName);
        }
        /// <summary>
        /// Returns the name of the sphere with the smallest cursor test distance, or null. Because
        /// the comparison is strict, a sphere at float.MaxValue is never chosen, and on equal
        /// distances the earlier slot wins.
        /// </summary>
        public string ConnectionSphereCheck(Vector2Class Position)
        {
            if (ConnectionSpheres != null)
            {
                int HitIndex = -1;
                float dist = float.MaxValue;
                for (int loop = 0; loop < ConnectionSpheres.Length; loop++)
                {
                    if (ConnectionSpheres[loop] != null)
                    {
                        float newdist = ConnectionSpheres[loop].CursorIntersectionTest(Position, GameInstance.RenderController.Camera);
                        if (newdist < dist)
                        {
                            dist = newdist;
                            HitIndex = loop;
                        }
                    }
                }
                if (HitIndex >= 0)
                {
                    return ConnectionSpheres[HitIndex].Name;
                }
            }
            return null;
        }

        public int ConnectionSphereIndex(string Name)
        {
            for (int loop = 0; loop < ConnectionSpheres.Length; loop++)
            {
                if (ConnectionSpheres[loop] != null && ConnectionSpheres[loop].Name == Name)
                {
                    return loop;
                }
            }
            return -1;
        }

        public override string[] GetConnectionNames()
        {
            System.Collections.Generic.List<string> ret = new System.Collections.Generic.List<string>();
            for (int loop = 0; loop < ConnectionSpheres.Length; loop++)
            {
                if (ConnectionSpheres[loop] != null)
                {
                    ret.Add(ConnectionSpheres[loop].Name);
                }
            }
            return ret.ToArray();
        }

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);
        }

        /// <summary>
        /// The body is drawn only when enabled, and a color alpha below 255 is passed as true for
        /// the last argument.
        /// </summary>
        public void DrawPhysics(bool DrawWireFrame, ColorClass Color)
        {
            if (Enabled)
            {
                PhysicsBody.DebugDraw(GameInstance.RenderController, Color, DrawWireFrame, Color.A < 255);
            }
        }
        /// <summary>
        /// Base Dispose runs first, so a second call throws before the body and spheres are
        /// disposed again.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            PhysicsBody.Dispose(GameInstance.RenderController);
            foreach (var Spheres in ConnectionSpheres)
            {
                if (Spheres != null)
                {
                    Spheres.Dispose(GameInstance.RenderController);
                }
            }
        }

        private MatrixClass nonScaledTransform = MatrixClass.CreateFromIdentity();
        /// <summary>
        /// Copies the body's transform into one reused matrix and returns it, so callers that keep
        /// it must copy it.
        /// </summary>
        public override MatrixClass NonScaledTransform
        {
            get 
            {
                PhysicsBody.GetNonScaledTransform(nonScaledTransform);
                return nonScaledTransform; 
            }
        }

        public override void SetNonScaledTransform(MatrixClass Value)
        {
            PhysicsBody.SetNonScaledTransform(Value);
        }
        public override void GetPosition(Vector3Class Result)
        {
            PhysicsBody.GetPosition(Result);
        }

        /// <summary>
        /// The index compared with SelectedSphere counts only non-null spheres, so null slots are
        /// skipped in the numbering. The selected sphere is drawn green with true as the third
        /// argument, and the rest red with false.
        /// </summary>
        public void DrawConnectionSpheres(int SelectedSphere)
        {
            int index = 0;
            foreach (GameObjects.Connections.ConnectionSphere sphere in ConnectionSpheres)
            {
                if (sphere != null)
                {
                    if (index == SelectedSphere)
                    {
                        tempC.SetAs_Green();
                        sphere.DebugDraw(GameInstance.RenderController, tempC, true, false);
                    }
                    else
                    {
                        tempC.SetAs_Red();
                        sphere.DebugDraw(GameInstance.RenderController, tempC, false, false);
                    }

                    index++;
                }
            }
        }

        /// <summary>
        /// Stored on the body, so the base enabled field is not consulted for physics entities.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return PhysicsBody.Enabled;
            }
            set
            {
                PhysicsBody.Enabled = value;
            }
        }
        /// <summary>
        /// Disposed, hidden or disabled entities are never visible, whatever the camera sees.
        /// </summary>
        protected bool IsVisibleByCamera_Base
        {
            get
            {
                if (Disposed)
                {
                    return false;
                }
                if (!Visible)
                {
                    return false;
                }
                if (!Enabled)
                {
                    return false;
                }
                return true;
            }

        }
        /// <summary>
        /// A box inside the view still throws while any clip planes are registered on the render
        /// controller, so this returns true only when that list is empty.
        /// </summary>
        public override bool IsVisibleByCamera()
        {
            if (!IsVisibleByCamera_Base)
            {
                return false;
            }
            if (GameInstance.RenderController.Camera.IsVisibleByCamera(PhysicsBody.AABB_min, PhysicsBody.AABB_max))
            {
                if (GameInstance.RenderController.ClipPlanes.Count > 0)
                {
                    throw new System.Exception("not thread safe");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same rules as the parameterless version but tested against the given camera. The clip
        /// plane check still reads the render controller's list.
        /// </summary>
        public override bool IsVisibleByCamera(MadMan3D.Definitions.MadCamera.CameraInfo Camera)
        {
            if (!IsVisibleByCamera_Base)
            {
                return false;
            }
            if (Camera.IsVisibleByCamera(PhysicsBody.AABB_min, PhysicsBody.AABB_max))
            {
                if (GameInstance.RenderController.ClipPlanes.Count > 0)
                {
                    throw new System.Exception("not thread safe");
                }
                return true;
            }
            return false;
        }
        public float RenderMinDistanceToCameraSquared
        {
            get
            {
                PhysicsBody.GetPosition(tempV);
                return System.Math.Abs(GameInstance.RenderController.Camera.Position.X - tempV.X);
            }
        }
        public override void GetVelocity(Vector3Class Result)
        {
            PhysicsBody.GetVelocity(Result);
        }
    }
}
