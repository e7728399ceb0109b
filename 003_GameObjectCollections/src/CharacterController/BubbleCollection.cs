/*
 * Keeps a fixed pool of Bubble objects, one per supplied game object, and disables them all at
 * construction. A bubble counts as in use while its BubbleBody is enabled. Release and Split hand
 * out an idle bubble, which FindBubble finds by scanning from a random starting index. Split
 * pushes the base bubble forward and places the new one behind it. The network methods stream
 * every bubble in index order and set RemoteControl to record which side last supplied the state.
 */
using System;
using System.Collections.Generic;
using System.IO;

using GameObjects;
using GameObjects.Entity;

using Base3DWrappers;

namespace GameObjectCollections.CharacterController
{
    public class BubbleCollection : BaseCollection 
    {
        /// <summary>
        /// Pool size, fixed at construction from the number of supplied objects.
        /// </summary>
        private int MaxBubbles;

        /// <summary>
        /// True when bubble state comes from the network. It starts as the opposite of Server, and
        /// the packet read and write methods set it.
        /// </summary>
        public bool RemoteControl;

        public BubbleCollection(GameInstance GameInstance, List<GameObject> BubbleObjects, bool Server)
            : base(GameInstance)
        {
            MaxBubbles = BubbleObjects.Count;
            for (int w = 0; w < MaxBubbles; w++)
                AddObject(new Bubble(GameInstance, BubbleObjects[w], Server, w));

            RemoteControl = !Server;
            Init();
        }

        public override CollectionTypes CollectionType { get { return CollectionTypes.BubbleCollection; } }
           

        private void Init()
        {
            for (int w = 0; w < MaxBubbles; w++)
                MyBubble(w).Enabled = false;
        }

        public void SetScoreInterface(ScoreInterface ScoreInterface)
        {
            for (int w = 0; w < MaxBubbles; w++)
                MyBubble(w).ScoreInterface = ScoreInterface;
        }

        private Bubble MyBubble(int index) { return ((Bubble)CollectionNodes[index]); }

        public Bubble GetBubble(int index) { return ((Bubble)CollectionNodes[index]); }

        public int BubbleCount { get { return MaxBubbles; } }

        /// <summary>
        /// True when at least one bubble body is idle, which is exactly when FindBubble returns a
        /// bubble.
        /// </summary>
        public bool CanSplit()
        {
            for (int w = 0; w < MaxBubbles; w++)
                if (!MyBubble(w).BubbleBody.Enabled)
                {
                    return true;
                }
            return false;
        }

        private Bubble FindBubble()
        {
            // A random start spreads picks across the pool. Example: with 4 bubbles and i = 2, the
            // scan checks 2, 3, 0, 1. An empty pool skips the loop and returns null.
            int i = GlobalTempValues.Random.Next(MaxBubbles);

            for (int w = 0; w < MaxBubbles; w++)
            {
                int q = (w + i) % MaxBubbles;
                if (!MyBubble(q).BubbleBody.Enabled)
                {
                    return MyBubble(q);
                }
            }
            return null;
        }

        public bool Active
        { 
            get 
            {
                for (int w = 0; w < MaxBubbles; w++)
                    if (MyBubble(w).BubbleBody.Enabled)
                        return true;
                return false;
            }
            // Only turning the pool off has an effect: every enabled bubble is popped. Setting
            // true, or setting false when the pool is already inactive, does nothing.
            set
            {
                if ((value != Active)
                    && Active)
                {
                    for (int w = 0; w < MaxBubbles; w++)
                        if (MyBubble(w).BubbleBody.Enabled)
                            MyBubble(w).Pop();
                }
            }
        }

        public void Split(Bubble BaseBubble, Vector3Class SplitPoint)
        {
            Bubble NewBubble = FindBubble();
            if (NewBubble == null)
                return;


            // BasePosition and BaseOffset use the animate-thread scratch vectors. tempV is reused
            // for each result, so BasePosition keeps the original position throughout.
            Vector3Class BasePosition = GlobalTempValues.AnimateThread.TempVector3_1;
            BaseBubble.BubbleBody.GetPosition(BasePosition);


            Vector3Class BaseOffset = GlobalTempValues.AnimateThread.TempVector3_2;
            BaseOffset.SetValue(0.0f, 0.0f, 1.0f);

            // siz is half the base body's AABB width along X. Example: X from -1 to 1 gives siz 1,
            // so the offset is (0,0,1) and the two bubbles end up 2 apart along Z.
            float siz = 0.5f * (BaseBubble.BubbleBody.PhysicsBody.AABB_max.X - BaseBubble.BubbleBody.PhysicsBody.AABB_min.X);
            BaseOffset.SetAs_Multiply(BaseOffset, ref siz);


            
            tempV.SetAs_Add(BasePosition, BaseOffset);
            BaseBubble.BubbleBody.SetPosition(tempV);


            tempV.SetAs_Subtract(BasePosition, BaseOffset);
            NewBubble.QuickRelease(tempV);


            // Both bubbles receive the position from before the split. The boolean marks which one
            // is the newly released bubble.
            tempV.SetValue(BasePosition);
            BaseBubble.OnSplit(tempV, false);
            NewBubble.OnSplit(tempV, true);

        }

        public void Release(Vector3Class ReleasePosition)
        {
            Bubble NewBubble = FindBubble();
            if (NewBubble == null)
                return;

            NewBubble.Release(ReleasePosition);
        }

        public void GlowTest()
        {
            for (int w = 0; w < MaxBubbles; w++)
            {
                if (MyBubble(w).BubbleBody.Enabled)
                {
                    MyBubble(w).Glow(null);
                }
            }
        }

        /// <summary>
        /// Throws when the bubble is not in this collection, rather than returning -1.
        /// </summary>
        public int IndexOf(Bubble bubble)
        {
            for (int w = 0; w < MaxBubbles; w++)
                if (MyBubble(w) == bubble)
                    return w;
            throw new Exception("Not a bubble kjhn");
        }

        /// <summary>
        /// Reads and writes must cover the same bubble count in the same order, because each bubble
        /// consumes only its own part of the stream.
        /// </summary>
        public void Network_ReadPacketData(BinaryReader breader, float Lag)
        {
            RemoteControl = true;

            for (int w = 0; w < BubbleCount; w++)
                GetBubble(w).Network_ReadPacketData(breader, Lag);
        }

        public void Network_WritePacketData(BinaryWriter bwriter)
        {
            RemoteControl = false;

            for (int w = 0; w < BubbleCount; w++)
                GetBubble(w).Network_WritePacketData(bwriter);
        }
    }
}
