/*
 * Sizes a box from a texture and centers it inside a reference rectangle, keeping the texture's
 * aspect ratio. All the work happens once, in the constructor.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace FirecrackerHD
{
    class DialogBox
    {
        public Texture2D texture;
        public Rectangle rectangle;
        public float xPosition;
        public float yPosition;
        public int boxWidth = 0;
        public int boxHeight = 0;
        public Color color = Color.White;

        //construct
        public DialogBox(Texture2D loadedTexture, Rectangle referenceRectangle, int referenceTextureWidth, int scale)
        {
            texture = loadedTexture;
            // Multiplying before dividing keeps integer precision. For example, 800 * 400 / 1600
            // gives 200.
            boxWidth = referenceRectangle.Width * loadedTexture.Width / referenceTextureWidth;
            // For a 400x300 texture, 200 * 300 / 400 gives 150.
            boxHeight = boxWidth * texture.Height / texture.Width;
            xPosition = referenceRectangle.Center.X - boxWidth /2;
            yPosition = referenceRectangle.Center.Y - boxHeight/2;
            rectangle = new Rectangle((int)xPosition, (int)yPosition, boxWidth, boxHeight);
        }

        
    }
}
