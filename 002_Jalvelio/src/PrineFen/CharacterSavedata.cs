/*
 * Holds a character's persistent state as plain public fields so it can be written to a save file
 * and read back. The Character constructor takes a snapshot of identity, progression, learned
 * skill ids, equipped items, stat bonuses and current HP/MP. The empty constructor gives a blank
 * record whose fields are filled one by one.
 */
using System.Collections.Generic;
using ValsaRel;
using System.Xml.Serialization;

namespace PrineFen
{
    public class CharacterSavedata
    {
        //##########################################
        // Parameters
        //##########################################
        public int id;
        public string name;
        public int classId;
        public int rank;
        public int level;
        public int exp;
        public int up;
        public float hpPlus;
        public float mpPlus;
        public float strenghtPlus;
        public float magicPlus;
        public float resistPlus;
        public float accuracyPlus;
        public float dexterityPlus;
        public float speedPlus;
        public float vitalityPlus;
        public float maxHpRankBonus;
        public float maxMpRankBonus;
        public float strengthRankBonus;
        public float intelligenceRankBonus;
        public float resistRankBonus;
        public float accuracyRankBonus;
        public float dexterityRankBonus;
        public float speedRankBonus;
        public float vitalityRankBonus;

        /// <summary>
        /// One entry per saved piece of equipment, each with item id, health and equipment type.
        /// Only the Character constructor fills it.
        /// </summary>
        public List<EquipmentItemSavedata> equipmentItemSavedataList;
        public List<int> skills;
        public int hp;
        public int mp;

        //##########################################
        // Constructor
        //##########################################
        public CharacterSavedata()
        {
        }

        /// <summary>
        /// Every value is read from the given character when this runs, so the snapshot does not
        /// follow later changes to that character.
        /// </summary>
        public CharacterSavedata(Character character)
        {
            name = character.name;
            classId = character.characterClass.id;
            rank = character.rank;
            level = character.level;
            //skills
            skills = new List<int>(character.SkillIds(SkillCategory.All));
            //equipment
            equipmentItemSavedataList = new List<EquipmentItemSavedata>();
            // A weapon with id 0 or less counts as no weapon and is left out, while every
            // protection is stored. The list can therefore end up empty.
            if (character.Weapon.id > 0)
                equipmentItemSavedataList.Add(new EquipmentItemSavedata(character.Weapon.id, character.Weapon.health, character.Weapon.EquipmentType()));
            foreach (Protection protection in character.Protections)
            {
                equipmentItemSavedataList.Add(new EquipmentItemSavedata(protection.id, protection.health, protection.EquipmentType()));
            }
            hpPlus = character.maxHpPlus;
            mpPlus = character.maxMpPlus;
            // Field names differ from the source here: strenghtPlus takes strengthPlus and
            // magicPlus takes intelligencePlus. Anything reading the record must pair them the
            // same way.
            strenghtPlus = character.strengthPlus;
            magicPlus = character.intelligencePlus;
            resistPlus = character.resistPlus;
            accuracyPlus = character.accuracyPlus;
            dexterityPlus = character.dexterityPlus;
            speedPlus = character.speedPlus;
            vitalityPlus = character.vitalityPlus;

            //rank bonus
            maxHpRankBonus = character.maxHpRankBonus;
            maxMpRankBonus = character.maxMpRankBonus;
            strengthRankBonus = character.strengthRankBonus;
            intelligenceRankBonus = character.intelligenceRankBonus;
            resistRankBonus = character.resistRankBonus;
            accuracyRankBonus = character.accuracyRankBonus;
            dexterityRankBonus = character.dexterityRankBonus;
            speedRankBonus = character.speedRankBonus;
            vitalityRankBonus = character.vitalityRankBonus;

            exp = character.exp;
            up = character.up;
            // HP and MP are the current battle values, not maxima, so a wounded character is saved
            // wounded.
            hp = character.battleStatus.hp;
            mp = character.battleStatus.mp;
        }
    }
}
