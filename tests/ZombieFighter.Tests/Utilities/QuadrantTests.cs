/*
 * Checks how Quadrant splits and trims through a test subclass that keeps axis-aligned boxes in an
 * ExtendableArray. AddItemCheck picks the quadrant that should take a box, and the subclass then
 * stores the box there. When a split happens, the base class calls ReInsertItems so boxes move
 * down into the new children. Trim then drops children whose DoTrimQuadrant is true.
 */
using Base3DWrappers;
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.Utilities
{
    public class QuadrantTests
    {
        /// <summary>
        /// Stores item boxes the way SceneQuadrant stores its objects.
        /// </summary>
        class BoxQuadrant : Quadrant
        {
            public ExtendableArray<Vector3Class[]> Items = new ExtendableArray<Vector3Class[]>();

            public BoxQuadrant(Vector3Class Min, Vector3Class Max) : base(Min, Max)
            {
                // A limit of 2 items means the third add forces a split.
                MaxItemsPerQuad = 2;
            }

            public BoxQuadrant Add(float X, float Z, float Size)
            {
                // The box runs from (X, 0, Z) to (X + Size, 1, Z + Size) and is one unit high.
                Vector3Class[] Box = { Vector3Class.Create(X, 0, Z), Vector3Class.Create(X + Size, 1, Z + Size) };
                // AddItemCheck returns the quadrant that should hold the box, which may be a child
                // created by a split on this call.
                BoxQuadrant To = (BoxQuadrant)AddItemCheck(Box[0], Box[1]);
                To.Items.Add(Box);
                return To;
            }

            protected override Quadrant CreateNewQuadrant(Vector3Class Min, Vector3Class Max) { return new BoxQuadrant(Min, Max); }
            protected override int ItemCount { get { return Items.Count; } }
            protected override bool DoTrimQuadrant { get { return Items.Count == 0; } }
            protected override void MergeWithSubQuad(Quadrant SubQuad) { Items.AddRange(((BoxQuadrant)SubQuad).Items); }

            /// <summary>
            /// Swaps in an empty list first and then sends every old box back through AddItemCheck,
            /// so each box lands in the deepest quadrant that fully contains it.
            /// </summary>
            protected override void ReInsertItems()
            {
                ExtendableArray<Vector3Class[]> Old = Items;
                Items = new ExtendableArray<Vector3Class[]>();
                for (int i = 0; i < Old.Count; i++)
                    ((BoxQuadrant)AddItemCheck(Old[i][0], Old[i][1])).Items.Add(Old[i]);
            }
        }

        [Fact]
        public void FullQuadrantSplitsAndTrimDropsEmptyChildren()
        {
            // The root spans 0 to 8 in X and Z, so each child covers half of each axis, split at
            // 4.
            BoxQuadrant Root = new BoxQuadrant(Vector3Class.Create(0, 0, 0), Vector3Class.Create(8, 1, 8));
            Root.Add(1, 1, 1);
            // This box spans 5 to 6, inside the far-corner child, although the root does not split
            // yet.
            Root.Add(5, 5, 1);
            Assert.Equal(0, Root.SubQuadrants.Count);

            // The third item splits the root; the boxes that fit a child move down into it and
            // the one across the middle stays at the root.
            BoxQuadrant Across = Root.Add(3, 3, 2);
            Assert.Same(Root, Across);
            Assert.Equal(4, Root.SubQuadrants.Count);
            Assert.Equal(1, Root.Items.Count);
            // Child 0 is the minimum corner, 0 to 4 in X and Z, and holds the box from 1 to 2.
            BoxQuadrant Corner = (BoxQuadrant)Root.SubQuadrants[0];
            Assert.Equal(1, Corner.Items.Count);
            Assert.True(Corner.QuadrantMax == Vector3Class.Create(4, 1, 4));

            Root.Trim();
            // Two of the four children hold no boxes and are removed, which leaves the 1–2 box
            // child and the 5–6 box child.
            Assert.Equal(2, Root.SubQuadrants.Count);
            // Trimming keeps the surviving children in their order, so the min-corner child stays
            // at index 0.
            Assert.Same(Corner, Root.SubQuadrants[0]);
        }
    }
}
