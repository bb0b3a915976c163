/*
 * Seeded Random whose public count rises by one on every Next(maxValue) call, before the base
 * draw.
 */
using System;

namespace PrineFen
{
    public class HTRandom : Random
    {
        public int count = 0;
        public override int Next(int maxValue)
        {
            count++;
            return base.Next(maxValue);
        }
        public HTRandom(int seed)
            : base(seed)
        {

        }
    }
}
