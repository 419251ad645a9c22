/*
 * Holds one sprite's state as public fields: timing, positions, tint, frame index, animation
 * textures and explosion flags. The class has no methods or initializers, so each field keeps its
 * default value until it is assigned.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace FirecrackerHD
{
    class Fred
    {
        public float BirthTime;
        public float MaxAge;
        public float Angle;
        public Vector2 OrginalPosition;
        public Vector2 Position;
        public Color ModColor;
        public float AnimationStartTime;
        public int TextureIndex;
        public bool IsExploding;
        public bool IsDoneExploding;
        public int RandomAnimationIndex;
        public string ExplosionSound;
        public Texture2D[] AnimationArray;
        public Rectangle FredRectangle;
        /// <summary>
        /// Counts updates between frame steps, separate from the time-based AnimationStartTime.
        /// </summary>
        public int Framecounter;
    }
}
