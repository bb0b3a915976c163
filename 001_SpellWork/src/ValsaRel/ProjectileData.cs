/*
 * Describes a projectile's speed, whether it is an arrow, and the animation id it uses.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class ProjectileData
    {
        public int id;
        public float speed;
        public bool isArrow;
        public int animationId;

        public ProjectileData()
        {

        }
    }
}
