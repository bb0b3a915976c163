using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public struct Learning
    {
        public int skillId;
        public int level;
    }
}
