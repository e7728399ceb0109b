/*
 * Moves a platform along a path of node volumes. CollectionNodes[0] is the platform and every
 * later entry is a path node. Init makes the platform a static body that collides with characters
 * and has no gravity, then calls Reset. Each Animate call sets the velocity along the current
 * segment; when the platform overshoots the segment end, it is snapped there and PathUpdate picks
 * the next segment, turning back at the ends unless Loop is set. With WaitForCharacter,
 * CharacterCheck picks a node to stop at from the character's offset. TouchActivate keeps the
 * platform idle until the activated character touches it. The binary constructor and Write must
 * keep the same field order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameObjects;
using GameObjects.Entity;
using GameObjects.Entity.PhysicsEntity;
using GameObjects.Entity.PhysicsEntity.EmptyPhysicsVolume;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body;
using GameObjects.Entity.PhysicsEntity.VisiblePhysicsEntity.Body.RigidBody;
using GameObjectCollections;
using MadMan3DPhysics;
using Base3DWrappers;
using GameObjectCollections.CharacterController;

namespace GameObjectCollections.MovingPlatform
{
    public partial class GameMovingPlatform : BaseCollection
    {
        /// <summary>
        /// Set by Activate and cleared by Reset. Waiting, touch activation and the moving sound all
        /// need it to be non-null.
        /// </summary>
        UserCharacter Character;


        /// <summary>
        /// Entry i here is CollectionNodes[i + 1]; GetNodes rebuilds the list.
        /// </summary>
        public List<GameEmptyPhysicsVolume> Nodes = new List<GameEmptyPhysicsVolume>();
        public float PlatformSpeed = 2;

        public bool WaitForCharacter = false;
        /// <summary>
        /// Node indices to wait at, chosen by which way the character is offset; -1 means that
        /// direction has no wait node.
        /// </summary>
        public int WaitNode_ZPos = -1;
        public int WaitNode_ZNeg = -1;
        public int WaitNode_YPos = -1;
        public int WaitNode_YNeg = -1;
        public float WaitDistHorizontal = 2;
        public float WaitDistMaxVertical = 10;
        public float WaitDistMinVertical = -1;


        /// <summary>
        /// Reset sets Active to the opposite of this, so touch-activated platforms start idle.
        /// </summary>
        public bool TouchActivate = false;

        public GameObjects.SoundWrapper MovingSound;


        /// <summary>
        /// Reset clamps this to the last node.
        /// </summary>
        public int StartNode = 0;
        /// <summary>
        /// Wait node used when no direction-specific wait node applies.
        /// </summary>
        public int GoalNode = -1;
        public bool Loop = false;
        public bool FinalFreeze = false;

        /// <summary>
        /// Recomputed by each CharacterCheck call and read by Animate to test whether the platform
        /// has reached it.
        /// </summary>
        int CurrentWaitNode;

        public bool Active = true;
        public bool Pause = false;


        public override void Dispose()
        {
            base.Dispose();
            MovingSound.Dispose();
        }


        /// <summary>
        /// The platform object is added before the path node because Platform reads
        /// CollectionNodes[0] and GetNodes treats every later entry as a path node.
        /// </summary>
        public GameMovingPlatform(GameObjects.GameInstance GameInstance, EntityNameStruct PlatformName)
            : base(GameInstance)
        {
            AddObject(GameItemTypes.VisiblePhysicsEntity, PlatformName);
            AddPathNode();

            Init();
        }

        /// <summary>
        /// Reads fields in the same order Write stores them; the wait fields are present only when
        /// WaitForCharacter is true.
        /// </summary>
        public GameMovingPlatform(GameObjects.GameInstance GameInstance, System.IO.BinaryReader breader, EntityNameStruct ItemName)
            : base(GameInstance, breader, ItemName)
        {
            PlatformSpeed = breader.ReadSingle();

            TouchActivate = breader.ReadBoolean();
            WaitForCharacter = breader.ReadBoolean();
            if (WaitForCharacter)
            {
                WaitNode_ZPos = breader.ReadInt32();
                WaitNode_ZNeg = breader.ReadInt32();
                WaitNode_YPos = breader.ReadInt32();
                WaitNode_YNeg = breader.ReadInt32();
                WaitDistHorizontal = breader.ReadSingle();
                WaitDistMaxVertical = breader.ReadSingle();
                WaitDistMinVertical = breader.ReadSingle();
            }

            StartNode = breader.ReadInt32();
            GoalNode = breader.ReadInt32();
            MovingSound = new GameObjects.SoundWrapper(breader, GameInstance);
            MovingSound.DebugLoopTest();
            Loop = breader.ReadBoolean();
            FinalFreeze = breader.ReadBoolean();

            Init();
        }

        public override void Write(System.IO.BinaryWriter bwriter)
        {
            base.Write(bwriter);

            bwriter.Write(PlatformSpeed);

            bwriter.Write(TouchActivate);
            
            bwriter.Write(WaitForCharacter);
            if (WaitForCharacter)
            {
                bwriter.Write(WaitNode_ZPos);
                bwriter.Write(WaitNode_ZNeg);
                bwriter.Write(WaitNode_YPos);
                bwriter.Write(WaitNode_YNeg);
                bwriter.Write(WaitDistHorizontal);
                bwriter.Write(WaitDistMaxVertical);
                bwriter.Write(WaitDistMinVertical);
            }

            bwriter.Write(StartNode);
            bwriter.Write(GoalNode);

            MovingSound.Write(bwriter);

            bwriter.Write(Loop);
            bwriter.Write(FinalFreeze);
        }


 
        /// <summary>
        /// End point and unit direction of the current segment, set by FollowPath and read by
        /// PathAnimate.
        /// </summary>
        Vector3Class PathEnd = Vector3Class.Create();
        Vector3Class PathDirection = Vector3Class.Create();
        Vector3Class toCurrent = Vector3Class.Create(), start = Vector3Class.Create(), end = Vector3Class.Create();

        public override void Animate(float SecondsElapsed)
        {
            base.Animate(SecondsElapsed);

            if (Active)
            {
                if (Pause)
                {
                    // A paused platform is stopped once and then left alone.
                    Platform.PhysicsBody.GetVelocity(tempV);
                    if (!tempV.IsEmpty())
                    {
                        tempV.SetValue(0, 0, 0);
                        Platform.PhysicsBody.SetVelocity(tempV);
                        return;
                    }
                }
                else
                {
                    bool CharCheck = CharacterCheck();
                    bool CharacterFailCheck = true;
                    Platform.PhysicsBody.GetVelocity(tempV);
                    // The platform holds still only when it is already at rest within about 0.03
                    // units of the wait node (distance squared below 0.001). PathAnimate zeroes
                    // the velocity on reaching a segment end, so the platform comes to rest at the
                    // node and skipping PathAnimate keeps it there.
                    if (CharCheck && tempV.IsEmpty())
                    {
                        Vector3Class.DistanceSq(Nodes[CurrentWaitNode].Position, Platform.Position, out temp);
                        if (temp < .001f)
                        {
                            CharacterFailCheck = false;
                        }
                    }
                    if (CharacterFailCheck)
                    {
                        PathAnimate(SecondsElapsed);
                    }
                }
            }
            else
            {
                // While inactive, the velocity is forced to zero every frame.
                tempV.SetValue(0, 0, 0);
                Platform.PhysicsBody.SetVelocity(tempV);

            }
        }

        /// <summary>
        /// Node index where the current segment starts when moving forward, and where it ends when
        /// Reverse is true.
        /// </summary>
        int PathNode;
        bool Reverse = false;

        public override void VisibleCheck()
        {
            base.VisibleCheck();

            Platform.PhysicsBody.GetVelocity(tempV);
            bool Empty = tempV.IsEmpty();
            // The sound loops only when a character is set, the platform is visible, active and
            // moving; otherwise it is stopped.
            if (Character != null && VisibleCheckResult && Active && !Empty)
            {
                if (!MovingSound.IsPlaying)
                {
                    MovingSound.Play(true, true);
                }
            }
            else
            {
                if (Character == null || !VisibleCheckResult || !Active || Empty)
                {
                    if (MovingSound.IsPlaying)
                    {
                        MovingSound.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Linear search by reference; throws if the object is not one of the path nodes.
        /// </summary>
        public int NodeIndex(GameObject GO)
        {
            for (int i = 0; i < Nodes.Count; i++)
            {
                if (Nodes[i] == GO)
                    return i;
            }
            throw new Exception("logic error skudai988");
        }

        public void RemoveNode(GameEmptyPhysicsVolume CurrentNode)
        {
            // The +1 skips the platform at CollectionNodes[0]. The node is disposed and removed,
            // and Nodes is rebuilt from the shortened array.
            int CurrentIndex = NodeIndex(CurrentNode) + 1;
            List<GameObject> ObjList = new List<GameObject>(CollectionNodes);

            ObjList[CurrentIndex].Dispose();
            ObjList.RemoveAt(CurrentIndex);

            CollectionNodes = ObjList.ToArray();

            GetNodes(Nodes);
        }


        public void Init()
        {
            GetNodes(Nodes);

            // A static body that collides only with character bodies and pushes them without being
            // pushed back.
            Platform.PhysicsBody.SetBodyType(BodyTypes.StaticBody);
            Platform.PhysicsBody.CollidableBodyTypes.Clear();
            Platform.PhysicsBody.CollidableBodyTypes.Add(BodyTypes.CharacterBody);
            Platform.PhysicsBody.AffectOtherBodies = true;
            Platform.PhysicsBody.AffectedByOtherBodies = false;

            tempV.SetValue(0, 0, 0);
            Platform.PhysicsBody.SetGravityVector(tempV);

            // Gives platforms without a loaded sound an empty one, so later sound calls always
            // have an object to use.
            if (MovingSound == null)
            {
                MovingSound = new GameObjects.SoundWrapper(GameInstance, new EntityNameStruct());
            }



            Reset();


            MovingSound.DebugLoopTest();
        }

        public void Activate(UserCharacter Character)
        {
            this.Character = Character;
            Pause = false;
        }

        public override void Reset()
        {
            base.Reset();

            Character = null;
            // The index is one short because PathUpdate increments it. For example, StartNode 2
            // with 4 nodes gives 1, so the segment runs from node 2 to node 3, and the platform is
            // placed at node 2. StartNode 3 gives 2; the step reaches the last node and turns
            // around to the segment from node 3 to node 2.
            PathNode = Math.Min(StartNode, Nodes.Count - 1) - 1;

            if (PathNode == Nodes.Count - 2)
                Reverse = true;
            else
                Reverse = false;
            tempV.SetValue(0, 0, 0);
            Platform.PhysicsBody.SetVelocity(tempV);
            Reverse = false;
            PathUpdate(true);
            Active = (!TouchActivate);
        }

        /// <summary>
        /// Builds a plane through the node whose horizontal normal points toward the next node;
        /// node + 1 must be a valid index.
        /// </summary>
        public void GetPathSection(int node, PlaneClass Result)
        {
            tempV.SetAs_Subtract(Nodes[node + 1].Position, Nodes[node].Position);
            tempV.Y = 0;
            tempV.Normalize();

            Result.SetFromPointNormal(Nodes[node].Position, tempV);
        }

        public GameRigidBody Platform
        {
            get { return CollectionNodes[0].AsRigidBody; }
        }


        public Vector3Class FinalPosition
        {
            get { return Nodes[Nodes.Count - 1].Position; }
        }
        public Vector3Class InitialPosition
        {
            get { return Nodes[0].Position; }
        }

        public void GetNodes(List<GameEmptyPhysicsVolume> Result)
        {
            Result.Clear();

            // Starts at 1 because entry 0 is the platform.
            for (int i = 1; i < CollectionNodes.Length; i++)
            {
                Result.Add(CollectionNodes[i].AsEmptyPhysicsVolume);
            }
        }

        /// <summary>
        /// Returns true when a wait node in range applies. Only Y and Z offsets are measured. The
        /// checks run in order ZPos, ZNeg, YPos, YNeg, then GoalNode, and an index of -1 falls
        /// through to the next check. For example, a character 3 units along +Z with
        /// WaitDistHorizontal 2 selects WaitNode_ZPos.
        /// </summary>
        bool CharacterCheck()
        {
            if (!WaitForCharacter || Character == null)
                return false;

            float Vertical = Character.Position.Y - Platform.Position.Y;
            float Horiz = Character.Position.Z - Platform.Position.Z;

            CurrentWaitNode = -1;

            if (CurrentWaitNode < 0 && Horiz > WaitDistHorizontal)
                CurrentWaitNode = WaitNode_ZPos;

            if (CurrentWaitNode < 0 && Horiz < -WaitDistHorizontal)
                CurrentWaitNode = WaitNode_ZNeg;

            if (CurrentWaitNode < 0 && Vertical > WaitDistMaxVertical)
                CurrentWaitNode = WaitNode_YPos;

            if (CurrentWaitNode < 0 && Vertical < WaitDistMinVertical)
                CurrentWaitNode = WaitNode_YNeg;

            if (CurrentWaitNode < 0)
                CurrentWaitNode = GoalNode;




            if (CurrentWaitNode < Nodes.Count && CurrentWaitNode >= 0)
            {
                // If the platform has already passed the wait node in its direction of travel, it
                // turns around without being repositioned. For example, moving forward on segment
                // 3→4 with wait node 2 sets PathNode to 4, and PathUpdate then steps back to the
                // segment from node 4 to node 3.
                if ((Reverse && PathNode < CurrentWaitNode) ||
                    (!Reverse && PathNode >= CurrentWaitNode))
                {
                    if (!Reverse)
                        PathNode++;
                    else
                        PathNode--;

                    Reverse = !Reverse;
                    PathUpdate(false);
                }

                return true;
            }

            return false;
        }

        void PathAnimate(float SecondsElapsed)
        {
            toCurrent.SetAs_Subtract(PathEnd, Platform.Position);
            // A negative projection of the remaining vector onto the direction means the platform
            // has passed PathEnd.
            Vector3Class.Dot(toCurrent, PathDirection, out temp);

            if (temp < 0)
            {
                tempV.SetValue(PathEnd.X, PathEnd.Y, PathEnd.Z);
                Platform.SetPosition(tempV);

                tempV.SetValue(0, 0, 0);
                Platform.PhysicsBody.SetVelocity(tempV);

                PathUpdate(true);
            }
            else
            {
                temp = PlatformSpeed;
                tempV.SetAs_Multiply(PathDirection, ref temp);
                Platform.PhysicsBody.SetVelocity(tempV);

                // The body is unfrozen so the velocity just set takes effect.
                if (Platform.PhysicsBody.Frozen)
                {
                    Platform.PhysicsBody.Frozen = false;
                }
            }
        }

        void PathUpdate(bool SetPosition)
        {
            // Fewer than two nodes give no segment, and this check also ends the recursion below.
            if (Nodes.Count < 2)
                return;

            tempV.SetValue(0, 0, 0);
            Platform.PhysicsBody.SetVelocity(tempV);


            if (Reverse)
            {
                PathNode--;
                if (PathNode == -1)
                {
                    if (Loop)
                    {
                        PathNode = Nodes.Count - 1;

                        start.SetValue(Nodes[0].Position);
                        end.SetValue(Nodes[PathNode].Position);
                    }
                    else
                    {
                        Reverse = !Reverse;
                        // Without Loop, the platform turns around and the step is retried. With 3
                        // nodes moving forward from PathNode 1, the step hits 2, reverses, and
                        // recurses to the segment from node 2 to node 1.
                        PathUpdate(SetPosition);


                        return;
                    }
                }
                else
                {
                    // The modulo keeps the start index in range.
                    start.SetValue(Nodes[(PathNode + 1) % Nodes.Count].Position);
                    end.SetValue(Nodes[PathNode].Position);
                }
            }
            else
            {
                PathNode++;
                // With Loop and 3 nodes, PathNode 2 gives the closing segment from node 2 to node
                // 0; the next step passes the end and wraps to the segment from node 0 to node 1.
                if (PathNode >= Nodes.Count - 1)
                {
                    if (Loop)
                    {
                        if (PathNode > Nodes.Count - 1)
                        {
                            PathNode = 0;
                            start.SetValue(Nodes[PathNode].Position);
                            end.SetValue(Nodes[PathNode + 1].Position);
                        }
                        else
                        {
                            start.SetValue(Nodes[PathNode].Position);
                            end.SetValue(Nodes[0].Position);
                        }
                    }
                    else
                    {
                        Reverse = !Reverse;
                        PathUpdate(SetPosition);

                        return;
                    }
                }
                else
                {
                    start.SetValue(Nodes[PathNode].Position);
                    end.SetValue(Nodes[PathNode + 1].Position);
                }
            }


            FollowPath(start, end, SetPosition);
        }

        /// <summary>
        /// Only moves the platform when SetPosition is true; otherwise it just retargets PathEnd
        /// and PathDirection.
        /// </summary>
        public void FollowPath(Vector3Class Start, Vector3Class End, bool SetPosition)
        {
            tempV.SetValue(Start.X, Start.Y, Start.Z);
            if (SetPosition)
                Platform.SetPosition(tempV);

            PathEnd.SetValue(End);
            PathDirection.SetAs_Subtract(End, Start);
            PathDirection.Normalize();
        }


        public override CollectionTypes CollectionType
        {
            get { return CollectionTypes.MovingPlatform; }
        }

        public override void OnCollisionBegin(Body HitBody, GameObject GameObject, Utilities.ExtendableArray<ContactInfo> Info)
        {
            base.OnCollisionBegin(HitBody, GameObject, Info);

            // Activation requires Activate to have been called first, and then a collision with
            // any object whose top-level parent is that character.
            if (TouchActivate)
            {
                if (Character != null)
                {
                    if (GameObject.TopLevelParent == Character)
                    {
                        Active = true;
                    }
                }
            }
        }        
    }
}
