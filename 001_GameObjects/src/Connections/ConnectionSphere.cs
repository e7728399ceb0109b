/*
 * Defines a named sphere, attached to a game object, that marks a connection point. It can be
 * built with an identity rotation or read from a stream. Read consumes a type byte, a rotation
 * matrix and a position, then passes the reader to the private constructor, where the base class
 * reads its part before the name string is read. Write emits the base data first and then the
 * name. ConnectionTransform rebuilds one cached matrix on every access. It uses either the
 * parent's non-scaled transform or the sphere's own position and rotation, and the rotation can be
 * limited to none or to Y only.
 */
using System.IO;
using MadMan3DPhysics.Primitives;
using Base3DWrappers;
using GameObjects.Entity.PhysicsEntity;
using Utilities;
using GameObjects.Entity;

namespace GameObjects.Connections
{
    public class ConnectionSphere : Sphere_Geometry
    {
        /// <summary>
        /// Owner of this connection; its NonScaledTransform is used only when UseParentTransform is
        /// true.
        /// </summary>
        GameObject parentNode;
        /// <summary>
        /// Only the four-argument public constructor can set this true; when it is true,
        /// ConnectionTransform ignores Position, Rotation, TranslationOnly and YRotOnly.
        /// </summary>
        bool UseParentTransform;
        /// <summary>
        /// Checked before YRotOnly, so when both are set the result is a pure translation.
        /// </summary>
        public bool TranslationOnly;
        public bool YRotOnly;

        public ConnectionSphere(string Name, float Radius, GameObject ParentNode)
            : base(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), Radius)
        {
            name = Name;
            parentNode = ParentNode;
            UseParentTransform = false;
        }

        public ConnectionSphere(string Name, Vector3Class Position, float Radius, GameObject ParentNode)
            : base(MatrixClass.CreateFromIdentity(), Position, Radius)
        {
            name = Name;
            parentNode = ParentNode;
            UseParentTransform = false;
        }

        public ConnectionSphere(string Name, float Radius, GameObject ParentNode, bool UseParentTransform)
            : base(MatrixClass.CreateFromIdentity(), Vector3Class.Create(), Radius)
        {
            name = Name;
            parentNode = ParentNode;
            this.UseParentTransform = UseParentTransform;
        }

        /// <summary>
        /// Used only by Read. The base constructor consumes its share of the stream first, so the
        /// name must come after the base data.
        /// </summary>
        ConnectionSphere(BinaryReader breader, GamePhysicsEntity ParentNode,
            MatrixClass Rotation, Vector3Class Position)
            :
            base(breader, Rotation, Position)
        {
            name = breader.ReadString();
            parentNode = ParentNode;
            UseParentTransform = false;
        }

        public static ConnectionSphere Read(BinaryReader breader, GamePhysicsEntity ParentNode)
        {
            byte GeomType = breader.ReadByte();
            // Rotation and position are read before the constructor call because a base
            // initializer can only receive values that already exist.
            MatrixClass Rotation = MatrixClass.Create();
            SerialUtilities.ReadMatrix(breader, Rotation);
            Vector3Class Position = Vector3Class.Create();
            SerialUtilities.ReadVector3(breader, Position);
            return new ConnectionSphere(breader, ParentNode, Rotation, Position);
        }

        /// <summary>
        /// Scratch objects are reused so the getter allocates nothing; callers always get the same
        /// connectionTransform instance, which the next access overwrites.
        /// </summary>
        MatrixClass tempM = MatrixClass.CreateFromIdentity();
        MatrixClass connectionTransform = MatrixClass.CreateFromIdentity();
        Vector3Class tempV = Vector3Class.Create();
        public GameObject ParentNode { get { return parentNode; } }
        public MatrixClass ConnectionTransform
        {
            get
            {
                if (UseParentTransform)
                {
                    connectionTransform.SetValue(ParentNode.NonScaledTransform);
                }
                else
                {
                    // Starts from a pure translation; the rotation is then multiplied in on the
                    // left of it.
                    connectionTransform.SetAs_Translation(Position);
                    if (TranslationOnly == false)
                    {
                        if (YRotOnly)
                        {
                            // Takes the rotated X axis and flattens it onto the XZ plane, so any
                            // tilt is dropped and only the heading around Y remains.
                            tempV.SetValue(1, 0, 0);
                            tempV.TransformNormal(Rotation);
                            tempV.Y = 0;
                            float HorizantalRotation = Utilities.Rotation.Horizantal_Rotation(tempV);

                            tempM.SetAs_RotationY(HorizantalRotation);
                            connectionTransform.SetAs_Multiply(tempM, connectionTransform);
                        }
                        else
                        {
                            connectionTransform.SetAs_Multiply(Rotation, connectionTransform);
                        }
                    }
                }
                return connectionTransform;
            }
        }

        string name;
        public string Name { get { return name; } }

        /// <summary>
        /// This hides rather than overrides the base Write, so a call through a Sphere_Geometry
        /// reference writes no name.
        /// </summary>
        public new void Write(BinaryWriter bwriter)
        {
            base.Write(bwriter);
            bwriter.Write(name);
        }

        /// <summary>
        /// Copies into a caller-supplied vector instead of returning a new one.
        /// </summary>
        public void GetPosition(Vector3Class Result)
        {
            Result.SetValue(Position);
        }
    }
}
