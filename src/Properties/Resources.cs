using System.Drawing;

namespace Belvizo.Properties
{
    /// <summary>
    /// The program's images. The art is not part of the sources: each name gives a blank
    /// placeholder of the size the code draws it at.
    /// </summary>
    internal static class Resources
    {
        private static Bitmap Blank(int width, int height)
        {
            return new Bitmap(width, height);
        }

        internal static Bitmap phone16 { get { return Blank(16, 16); } }
        internal static Bitmap mail16 { get { return Blank(16, 16); } }
        internal static Bitmap images16 { get { return Blank(16, 16); } }
        internal static Bitmap audio16 { get { return Blank(16, 16); } }
        internal static Bitmap video16 { get { return Blank(16, 16); } }
        internal static Bitmap contacts16 { get { return Blank(16, 16); } }
        internal static Bitmap calendar16 { get { return Blank(16, 16); } }
        internal static Bitmap arrow { get { return Blank(16, 16); } }
        internal static Bitmap noimage { get { return Blank(48, 48); } }
        internal static Bitmap indeterminate { get { return Blank(120, 8); } }
    }
}
