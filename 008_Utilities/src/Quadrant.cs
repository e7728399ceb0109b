using Base3DWrappers;

namespace Utilities
{
    /// <summary>
    /// Node of a quadtree over the XZ plane. The subclass stores the items: AddItemCheck only finds
    /// the deepest quadrant whose box fully holds an item's box, splitting a full leaf on the way.
    /// A split (CreatePartitions) makes four children that halve X and Z and keep the full Y
    /// range, and hands the leaf's items back to the subclass to be placed again.
    /// </summary>
    public abstract class Quadrant
    {
        /// <summary>
        /// Stops the splitting of items that fit any child, such as many at one point.
        /// </summary>
        private const int MaxDepth = 8;

        public readonly Vector3Class QuadrantMin;
        public readonly Vector3Class QuadrantMax;
        public readonly ExtendableArray<Quadrant> SubQuadrants = new ExtendableArray<Quadrant>(4);

        private int Depth = 0;

        /// <summary>
        /// A leaf holding this many items splits on the next add. The subclass sets it.
        /// </summary>
        public int MaxItemsPerQuad { get; set; } = int.MaxValue;

        protected Quadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax)
        {
            this.QuadrantMin = Vector3Class.Create(QuadrantMin);
            this.QuadrantMax = Vector3Class.Create(QuadrantMax);
        }

        protected abstract Quadrant CreateNewQuadrant(Vector3Class QuadrantMin, Vector3Class QuadrantMax);

        protected abstract int ItemCount { get; }

        /// <summary>
        /// Places every item of this quadrant again, through AddItemCheck.
        /// </summary>
        protected abstract void ReInsertItems();

        protected abstract bool DoTrimQuadrant { get; }

        /// <summary>
        /// Takes over the items of a child that is being removed.
        /// </summary>
        protected abstract void MergeWithSubQuad(Quadrant SubQuad);

        public void CreatePartitions()
        {
            if (SubQuadrants.Count > 0)
                return;

            float MidX = (QuadrantMin.X + QuadrantMax.X) * 0.5f;
            float MidZ = (QuadrantMin.Z + QuadrantMax.Z) * 0.5f;
            for (int i = 0; i < 4; i++)
            {
                Vector3Class Min = Vector3Class.Create(
                    (i & 1) == 0 ? QuadrantMin.X : MidX, QuadrantMin.Y, (i & 2) == 0 ? QuadrantMin.Z : MidZ);
                Vector3Class Max = Vector3Class.Create(
                    (i & 1) == 0 ? MidX : QuadrantMax.X, QuadrantMax.Y, (i & 2) == 0 ? MidZ : QuadrantMax.Z);
                Quadrant Child = CreateNewQuadrant(Min, Max);
                Child.Depth = Depth + 1;
                SubQuadrants.Add(Child);
            }

            ReInsertItems();
        }

        private bool Contains(Vector3Class Min, Vector3Class Max)
        {
            return Min.X >= QuadrantMin.X && Min.Y >= QuadrantMin.Y && Min.Z >= QuadrantMin.Z
                && Max.X <= QuadrantMax.X && Max.Y <= QuadrantMax.Y && Max.Z <= QuadrantMax.Z;
        }

        /// <summary>
        /// The deepest quadrant that fully holds the box, or this one when no child does. A full
        /// leaf on the way down is split first.
        /// </summary>
        public Quadrant AddItemCheck(Vector3Class Min, Vector3Class Max)
        {
            Quadrant Current = this;
            while (true)
            {
                if (Current.SubQuadrants.Count == 0 && Current.ItemCount >= Current.MaxItemsPerQuad && Current.Depth < MaxDepth)
                {
                    Current.CreatePartitions();
                }

                Quadrant Next = null;
                for (int i = 0; i < Current.SubQuadrants.Count; i++)
                {
                    if (Current.SubQuadrants[i].Contains(Min, Max))
                    {
                        Next = Current.SubQuadrants[i];
                        break;
                    }
                }

                if (Next == null)
                    return Current;
                Current = Next;
            }
        }

        /// <summary>
        /// Trims the children first, then removes each childless child whose DoTrimQuadrant is
        /// true, merging its items into this quadrant.
        /// </summary>
        public void Trim()
        {
            for (int i = SubQuadrants.Count - 1; i >= 0; i--)
            {
                Quadrant Child = SubQuadrants[i];
                Child.Trim();
                if (Child.SubQuadrants.Count == 0 && Child.DoTrimQuadrant)
                {
                    MergeWithSubQuad(Child);
                    SubQuadrants.RemoveAt(i);
                }
            }
        }
    }
}
