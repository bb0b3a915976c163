/*
 * Gathers the outcome of one hit: HP, MP and equipment damage, inflicted and cured states, miss
 * and dodge flags, a chance value and a counterattack flag; both state lists start empty.
 */
using System.Collections.Generic;

namespace PrineFen
{
    public class Damage
    {
        public int
            HpDamage,
            MpDamage,
            WeaponDamage,
            ArmorDamage,
            ShieldDamage,
            HelmetDamage;
        public List<ValsaRel.StateChange> inflictedStates, curedStates;
        public bool miss, dodged;
        public int chance;
        public bool counterattack;

        public Damage()
        {
            inflictedStates = new List<ValsaRel.StateChange>();
            curedStates = new List<ValsaRel.StateChange>();
        }
    }
}
