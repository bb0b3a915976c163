/*
 * Describes one sprite animation: its texture name, drawing offset, frame and orientation counts,
 * the timing value animationTic and whether it loops.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class AnimationData
    {
        public int id;
        public int ox, oy;
        public int frames;
        public int orientations;
        /// <summary>
        /// Optional; stays 0 when omitted.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int columns;
        public float animationTic;
        public bool isLooping;
        public string textureName;

        public AnimationData()
        {

        }
    }
}
