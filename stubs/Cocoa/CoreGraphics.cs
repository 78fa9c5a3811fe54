// Stands in for Apple's Cocoa bindings (CoreGraphics) so the program can run on Linux.
using System;
using ObjCRuntime;

namespace CoreGraphics
{
    public struct CGPoint { }

    public struct CGSize
    {
        public nfloat Width { get; set; }
        public nfloat Height { get; set; }
    }

    public struct CGRect
    {
        public CGRect(CGPoint location, CGSize size)
        {
            Location = location;
            Size = size;
        }

        public CGPoint Location { get; set; }
        public CGSize Size { get; set; }
    }

    public class CGColor
    {
        public CGColor(nfloat red, nfloat green, nfloat blue, nfloat alpha)
        {
            Red = (double)red;
            Green = (double)green;
            Blue = (double)blue;
            Alpha = (double)alpha;
        }

        internal double Red { get; private set; }
        internal double Green { get; private set; }
        internal double Blue { get; private set; }
        internal double Alpha { get; private set; }
    }

    public class CGContext
    {
        /// <summary>
        /// Both methods draw nothing in this stub, unlike CoreGraphics, which fills the rectangle
        /// and sets the fill color.
        /// </summary>
        public void FillRect(CGRect rect) { }
        public void SetFillColor(CGColor color) { }
    }
}
