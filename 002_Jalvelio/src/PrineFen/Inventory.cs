/*
 * Holds equipment in two lists split by EquipmentType. Weapon items go to weapons and every other
 * type goes to protections. Add, Remove and RemoveLike route by that type and cast the item to
 * match. GetProtections filters protections by one type, and Amount counts items that share an id.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;

using ValsaRel;

namespace PrineFen {
    public class Inventory {
        private List<Weapon> weapons;
        private List<Protection> protections;

        /// <summary>
        /// A single buffer that GetProtections reuses. Every call returns this same instance, so a
        /// later call overwrites a list that a caller still holds.
        /// </summary>
        private List<Protection> filteredProtections;

        public List<Weapon> Weapons
        {
            get { return weapons; }
        }

        public List<Protection> Protections
        {
            get { return protections; }
        }

        public List<Protection> GetProtections(EquipmentType equipmentType)
        {
            filteredProtections.Clear();
            foreach(Protection equipmentItem in protections)
            {
                if (equipmentItem.EquipmentType()==equipmentType)
                {
                    filteredProtections.Add(equipmentItem);
                }
            }
            return filteredProtections;
        }
        
        public Inventory()
        {
            weapons = new List<Weapon>();
            protections = new List<Protection>();

            filteredProtections = new List<Protection>();
        }

        /// <summary>
        /// Removes this exact entry from the list chosen by its type. If the item is not there,
        /// nothing happens.
        /// </summary>
        public void Remove(EquipmentItem equipmentObject)
        {
            if (equipmentObject.EquipmentType() == EquipmentType.Weapon)
            {
                weapons.Remove((Weapon)equipmentObject);
            }
            else
            {
                protections.Remove((Protection)equipmentObject);
            }
        }

        /// <summary>
        /// Removes the first stored item whose id and health both match the given item, for callers
        /// that hold an equivalent item rather than the stored instance. If nothing matches, the
        /// inventory is left unchanged.
        /// </summary>
        public void RemoveLike(EquipmentItem equipmentObject)
        {
            if (equipmentObject.EquipmentType() == EquipmentType.Weapon)
            {
                Weapon toRemove = null;
                foreach (Weapon weapon in weapons)
                {
                    if (weapon.id == equipmentObject.id && weapon.health == equipmentObject.health)
                    {
                        toRemove = weapon;
                        break;
                    }
                }
                if (toRemove != null)
                {
                    weapons.Remove(toRemove);
                }
            }
            else
            {
                Protection toRemove = null;
                foreach (Protection protection in protections)
                {
                    if (protection.id == equipmentObject.id && protection.health == equipmentObject.health)
                    {
                        toRemove = protection;
                        break;
                    }
                }
                if (toRemove != null)
                {
                    protections.Remove(toRemove);
                }
            }
        }

        public void Add(EquipmentItem equipmentObject)
        {
            if (equipmentObject.EquipmentType() == EquipmentType.Weapon)
            {
                weapons.Add((Weapon)equipmentObject);
            }
            else
            {
                protections.Add((Protection)equipmentObject);
            }
        }

        /// <summary>
        /// Counts by id only and ignores health. For example, two copies of the same weapon at
        /// different health count as 2. The data's type chooses which list is searched.
        /// </summary>
        public int Amount(EquipmentItemData data)
        {
            int amount = 0;
            if (data.type == EquipmentType.Weapon)
            {
                foreach(Weapon item in weapons)
                {
                    if(item.id == data.id)
                    {
                        amount++;
                    }
                }
            }
            else
            {
                foreach (Protection item in protections)
                {
                    if (item.id == data.id)
                    {
                        amount++;
                    }
                }
            }

            return amount;
        }
    }
}
