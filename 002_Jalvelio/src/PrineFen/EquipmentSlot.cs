/*
 * Describes one equipment position: the item kind it accepts, the current item (null when empty)
 * and a display name. XmlInclude lets XML serialization handle Protection and Weapon items, and
 * the parameterless constructor gives an empty Protection slot named "Unnamed".
 */
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    [XmlInclude(typeof(Protection))]
    [XmlInclude(typeof(Weapon))]
    public class EquipmentSlot
    {
        public EquipmentType equipType;
        public EquipmentItem equippedObject;
        public string slotName;

        public EquipmentSlot()
        {
            this.equipType = EquipmentType.Protection;
            this.equippedObject = null;
            this.slotName = "Unnamed";
        }
        public EquipmentSlot(EquipmentType equipType, EquipmentItem equipmentObject, string slotName)
        {
            this.equipType = equipType;
            this.equippedObject = equipmentObject;
            this.slotName = slotName;
        }
    }
}
