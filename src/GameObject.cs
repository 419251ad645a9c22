using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace FirecrackerHD
{
    /// <summary>
    /// A DialogBox sized against a reference texture that can also pulse its alpha and move out of
    /// the reference rectangle and back.
    /// </summary>
    class GameObject : DialogBox
    {
        public byte alpha = 255;

        // Pixels the rectangle moves, and alpha levels the pulse fades, in one call.
        const int moveStep = 20;
        int pulseStep = -5;
        int referenceBottom;

        //construct
        public GameObject(Texture2D loadedTexture, Texture2D referenceTexture, Rectangle referenceRectangle)
            : base(loadedTexture, referenceRectangle, referenceTexture.Width, 1)
        {
            referenceBottom = referenceRectangle.Bottom;
        }

        /// <summary>
        /// Fades alpha down to 0 and back up to 255, one step a call.
        /// </summary>
        public void Pulse()
        {
            if (alpha + pulseStep < 0 || alpha + pulseStep > 255)
            {
                pulseStep = -pulseStep;
            }
            alpha = (byte)(alpha + pulseStep);
        }

        /// <summary>
        /// Moves down one step a call. Once the rectangle has left the reference rectangle it
        /// stops there and isUp becomes false. dismissed is the position that was asked for and
        /// stays as it is.
        /// </summary>
        public void DropDown(ref bool isUp, ref bool dismissed)
        {
            rectangle.Y = Math.Min(rectangle.Y + moveStep, referenceBottom);
            if (rectangle.Y == referenceBottom)
            {
                isUp = false;
            }
        }

        /// <summary>
        /// Moves up one step a call. Once the rectangle is back where the constructor put it, it
        /// stops there and isUp becomes true.
        /// </summary>
        public void MoveUp(ref bool isUp, ref bool dismissed)
        {
            rectangle.Y = Math.Max(rectangle.Y - moveStep, (int)yPosition);
            if (rectangle.Y == (int)yPosition)
            {
                isUp = true;
            }
        }
    }
}
