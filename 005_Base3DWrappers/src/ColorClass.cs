/*
 * Wraps an XNA Color struct in a reference type, so a color can be shared and changed in place,
 * with byte properties that read and write its channels directly. Constructors and SetValue
 * overloads take channels in A, R, G, B order and pass them on in XNA's R, G, B, A order.
 * Overloads without an alpha make the color opaque (255). Equality compares the wrapped structs,
 * and the SetAs_ and CreateAs_ helpers build fixed opaque colors through the same alpha-first
 * overloads.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Base3DWrappers
{
    public class ColorClass
    {
        //Fields
        public Microsoft.Xna.Framework.Color BaseColor;

        //Constructors
        public ColorClass()
        {
            // Default is opaque black: R, G and B are zero and alpha is 255.
            this.BaseColor = new Microsoft.Xna.Framework.Color(0, 0, 0, 255);
        }

        public ColorClass(byte A, byte R, byte G, byte B)
        {
            // Parameters arrive as A, R, G, B, but XNA's constructor takes R, G, B, A, so alpha
            // moves to the end.
            this.BaseColor = new Microsoft.Xna.Framework.Color(R, G, B, A);
        }

        public ColorClass(byte A, ColorClass Color)
        {
            // Keeps the other color's R, G and B but uses the given alpha; the source color is not
            // changed.
            this.BaseColor = new Microsoft.Xna.Framework.Color(Color.R, Color.G, Color.B, A);
        }

        public ColorClass(byte R, byte G, byte B)
        {
            this.BaseColor = new Microsoft.Xna.Framework.Color(R, G, B, (byte)255);
        }

        public byte A
        {
            get { return BaseColor.A; }
            set { BaseColor.A = value; }
        }

        public byte R
        {
            get { return BaseColor.R; }
            set { BaseColor.R = value; }
        }

        public byte G
        {
            get { return BaseColor.G; }
            set { BaseColor.G = value; }
        }

        public byte B
        {
            get { return BaseColor.B; }
            set { BaseColor.B = value; }
        }

        public ColorClass(ColorClass Color)
        {
            // Copies the struct value, so later changes to either color leave the other alone.
            this.BaseColor = Color.BaseColor;
        }

        public static bool operator !=(ColorClass left, ColorClass right)
        {
            //Deal With Nulls
            if (((object)left == null) || ((object)right == null))
            {
                // Casting to object makes these reference checks rather than calls back into this
                // operator; two nulls count as equal, exactly one null as different.
                if ((object)left == null && (object)right == null) return false;

                return true;
            }

            // With both present, the result is true if any of the four channels differs, alpha
            // included.
            return (left.BaseColor != right.BaseColor);
        }

        public static bool operator ==(ColorClass left, ColorClass right)
        {
            //Deal With Nulls
            if (((object)left == null) || ((object)right == null))
            {
                if ((object)left == null && (object)right == null) return true;

                return false;
            }

            return (left.BaseColor == right.BaseColor);
        }

        public override string ToString()
        {
            return string.Format("Color : A-{0}, R-{1}, G-{2}, B-{3}", this.A, this.R, this.G, this.B);
        }

        public void SetValue(ColorClass Color)
        {
            this.BaseColor = Color.BaseColor;
        }

        public void SetValue(byte A, byte R, byte G, byte B)
        {
            this.BaseColor = new Microsoft.Xna.Framework.Color(R, G, B, A);
        }

        public void SetValue(byte A, ColorClass Color)
        {
            this.BaseColor = new Microsoft.Xna.Framework.Color(Color.R,Color.G, Color.B, A);
        }

        public void SetValue(byte R, byte G, byte B)
        {
            this.BaseColor = new Microsoft.Xna.Framework.Color(R, G, B, (byte)255);
        }

        public void SetAs_White()
        {
            SetValue(255, 255, 255, 255);
        }

        public void SetAs_Black()
        {
            // The first argument is alpha, so this gives opaque black, not transparent.
            SetValue(255, 0, 0, 0);
        }

        public void SetAs_Red()
        {
            SetValue(255, 255, 0, 0);
        }

        public void SetAs_Green()
        {
            SetValue(255, 0, 255, 0);
        }

        public void SetAs_Blue()
        {
            SetValue(255, 0, 0, 255);
        }

        public void SetAs_Gray()
        {
            SetValue(255, 128, 128, 128);
        }

        public void SetAs_Yellow()
        {
            SetValue(255, 255, 255, 0);
        }

        public static ColorClass CreateAs_White()
        {
            return new ColorClass(255, 255, 255, 255);
        }

        public static ColorClass CreateAs_Black()
        {
            return new ColorClass(255, 0, 0, 0);
        }


        public bool IsBlack()
        {
            // Alpha is not checked, so a fully transparent (0, 0, 0, 0) color also counts as
            // black.
            return (this.R == 0 && this.G == 0 && this.B == 0);
        }
    }
}
