/*
 * Draws one frame of a vertical sprite strip per call at a fixed position, cycling through
 * frameTotal frames; Visible stops both drawing and frame advance.
 */
using System.Drawing;

namespace Belvizo
{
    class Sprite
    {
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
            }
        }

        int frameCurrent;
        int frameTotal;

        int x;
        int y;

        bool visible = true;

        Image image;
        /// <summary>
        /// Source rectangle within image; only its Y changes, while X, width and height stay as
        /// given for the first frame.
        /// </summary>
        Rectangle rectFrame;

        public int FrameTotal
        {
            get
            {
                return frameTotal;
            }
        }
        public int Frame
        {
            get
            {
                return frameCurrent;
            }
            set
            {
                frameCurrent = value;
            }
        }

        public Sprite(Image image, int x, int y, Rectangle firstFrame, int frameTotal)
        {
            this.image = image;
            this.x = x;
            this.y = y;
            this.rectFrame = firstFrame;
            this.frameTotal = frameTotal;
        }

        public void DrawNextFrame(Graphics g)
        {
            try
            {
                if (visible)
                {
                    // Advances before drawing and wraps on reaching frameTotal: with 4 frames
                    // starting at 0, calls draw 1, 2, 3, 0, and with 32-pixel frames frame 2 is
                    // read from Y 64.
                    frameCurrent++;

                    if (frameCurrent == frameTotal)
                        frameCurrent = 0;

                    rectFrame.Y = rectFrame.Height * frameCurrent;
                    g.DrawImage(image, x, y, rectFrame, GraphicsUnit.Pixel);
                }
            }
            catch
            { }
        }
    }
}
