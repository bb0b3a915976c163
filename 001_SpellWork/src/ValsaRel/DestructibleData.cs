/*
 * Links a destructible object id to the id of the animation used for it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class DestructibleData
    {
        public int id;
        public int animationId;
        public DestructibleData()
        {

        }
    }
}
