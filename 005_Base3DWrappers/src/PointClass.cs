/*
 * Holds a mutable pair of integer coordinates, compared by value through == and !=, with a test
 * for the origin.
 */
using System;

namespace Base3DWrappers
{
    public class PointClass
    {
        public int X, Y;

        public PointClass(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }

        public PointClass() {}

        public static bool operator !=(PointClass left, PointClass right)
        {
            return !(left == right);
        }

        /// <summary>
        /// Casting to object keeps the null checks from calling this operator again; two nulls are
        /// equal, one null is not.
        /// </summary>
        public static bool operator ==(PointClass left, PointClass right)
        {
            if ((object)left == null || (object)right == null)
                return (object)left == null && (object)right == null;
            return left.X == right.X && left.Y == right.Y;
        }

        public override string ToString()
        {
            return String.Format("Point : X-{0}, Y-{1}", X, Y);
        }

        /// <summary>
        /// True only at (0, 0), which is also what the parameterless constructor leaves.
        /// </summary>
        public bool IsEmpty()
        {
            return (X == 0 && Y == 0);
        }




    }
}
