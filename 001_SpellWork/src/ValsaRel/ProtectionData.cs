/*
 * Extends equipment items with defence values, elemental affinities and state change lists, and
 * looks up per-element and per-state values by linear scan.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class ProtectionData : EquipmentItemData
    {
        public string iconName;
        public int pdef, mdef, eva; // physical defence, magic defence, evasion
        public List<ElementalAffinity> elementalAffinities;
        public List<StateChange> stateChangeProtection, autoStateChanges;

        /// <summary>
        /// Returns the affinity of the first matching entry, else 100; with [(Fire, 50)], Fire
        /// gives 50 and Ice gives 100.
        /// </summary>
        public int ElementalDamageFactor(Element element)
        {
            for (var a = 0; a < this.elementalAffinities.Count; a++)
            {
                if (elementalAffinities[a].element == element) return elementalAffinities[a].affinity;
            }
            return 100;
        }

        /// <summary>
        /// Returns the fill of the first entry with this state id, else 0.
        /// </summary>
        public int StateResistance(int id)
        {
            for (var a = 0; a < this.stateChangeProtection.Count; a++)
            {
                if (stateChangeProtection[a].id == id) return stateChangeProtection[a].fill;
            }
            return 0;
        }
    }
}
