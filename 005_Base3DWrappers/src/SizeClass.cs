/*
 * A mutable integer width and height pair, compared by value through == and != but by reference
 * through Equals, which is not overridden.
 */
using System;

namespace Base3DWrappers
{
    public class SizeClass
    {
        public int Width;
        public int Height;

        public SizeClass(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
        }

        public void SetValue(int Width, int Height)
        {
            this.Width = Width;
            this.Height = Height;
        }

        public void SetValue(SizeClass Size)
        {
            this.Width = Size.Width;
            this.Height = Size.Height;
        }

        public static bool operator !=(SizeClass left, SizeClass right)
        {
            return !(left == right);
        }

        /// <summary>
        /// The casts to object stop these checks from calling this operator again. Two nulls are
        /// equal; one null against a value is not.
        /// </summary>
        public static bool operator ==(SizeClass left, SizeClass right)
        {
            if ((object)left == null || (object)right == null)
            {
                return (object)left == null && (object)right == null;
            }
            return ((left.Width == right.Width) && (left.Height == right.Height));
        }

        public override string ToString()
        {
            return String.Format("Size : W-{0}, H-{1}", Width, Height);
        }
    }
}
