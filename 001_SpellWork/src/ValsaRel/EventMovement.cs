/*
 * Holds the movement details of an event: facing, distance, jump, whether to turn, and duration.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public struct EventMovement
    {
        public Direction rotation;
        public int length;
        public int jump;
        public bool turn;
        public int duration;
    }
}
