/*
 * Defines equipment records: a slot entry naming an equipment type and item id, and the shared
 * base for shop items with price, description and optional stat bonuses. WeaponData and
 * ProtectionData derive from EquipmentItemData.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public struct EquipmentSlotData
    {
        public EquipmentType equipmentType;
        public int equipmentId;
        public string slotName;
    }

    /// <summary>
    /// Index EquipmentTypeNames by casting an EquipmentType to int; its eight names line up with
    /// values 0 to 7, for example (int)EquipmentType.Helmet is 3, giving "Helmets".
    /// </summary>
    public class EquipmentItemData
    {
        // shop category names, indexed by EquipmentType
        public static readonly string[] EquipmentTypeNames = new string[] { "Weapons", "Shields", "Armors", "Helmets", "Boots", "Accessories", "No protection", "All protections" };

        public int id;
        public string name;
        public EquipmentType type;
        public int price;
        public string description;
        /// <summary>
        /// Skipped by the content serializer; stays null until code assigns it.
        /// </summary>
        [ContentSerializerIgnore]
        public Texture2D icon;

        // stat bonuses
        [ContentSerializer(Optional = true)]
        public int maxHPPlus;
        /// <summary>
        /// Bonus fields are optional, so any bonus left out of the data is 0.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int maxMPPlus;
        [ContentSerializer(Optional = true)]
        public int strenghtPlus;
        [ContentSerializer(Optional = true)]
        public int intelligencePlus;
        [ContentSerializer(Optional = true)]
        public int accuracyPlus;
        [ContentSerializer(Optional = true)]
        public int resistPlus;
        [ContentSerializer(Optional = true)]
        public int dexterityPlus;
        [ContentSerializer(Optional = true)]
        public int speedPlus;
        [ContentSerializer(Optional = true)]
        public int vitalityPlus;
        [ContentSerializer(Optional = true)]
        public int walkRangePlus;
        [ContentSerializer(Optional = true)]
        public int jumpPlus;
        [ContentSerializer(Optional = true)]
        public bool doubleExp;
    }
}
