/*
 * Extends equipment items with a weapon category, attack and range limits, elements and state
 * changes, and looks up a state's fill by id.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class WeaponData : EquipmentItemData
    {
        public WeaponCategory category;
        public string iconName;
        public int sequenceId;
        public int attack, variance, maxRange, minRange, maxHeight, minHeight;
        public bool jumpAttack;
        public Element[] elements;
        public StateChange[] stateChanges;
        public bool twoHands;

        /// <summary>
        /// Returns the fill of the first stateChanges entry with this id, or 0; expects the array
        /// to be non-null.
        /// </summary>
        public int StateChangeFill(int stateId)
        {
            for (var a = 0; a < stateChanges.Length; a++)
            {
                if (stateChanges[a].id == stateId)
                {
                    return stateChanges[a].fill;
                }
            }
            return 0;
        }
    }
}
