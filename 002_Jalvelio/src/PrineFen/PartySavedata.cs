/*
 * Builds a saveable snapshot of a party. The parameterless constructor only sets a default icon
 * name. The Party constructor copies name, id, gold, rank and icon, takes the party's character
 * data list, and flattens the weapon and protection inventories into one list of equipment
 * records.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace PrineFen {
  public class PartySavedata {
    public string name;
    public int id;
    public int gold;
    public int rank;
    public List<CharacterSavedata> characterDataList;
    public string iconName;
    public List<EquipmentItemSavedata> equipmentItemSavedataList;

    public PartyControl partyControl;

    public PartySavedata() {
      iconName = "Party Default Icon";
    }

    public PartySavedata(Party party) {
      name = party.name;
      id = party.id;
      gold = party.gold;
      rank = party.rank;
      // Runs before characterDataList is read, and the list reference it leaves on the party is
      // stored as is, not copied.
      party.PopulateCharacterDataList();
      characterDataList = party.characterDataList;

      iconName = party.iconName;

      equipmentItemSavedataList = new List<EquipmentItemSavedata>();
      foreach (Weapon w in party.inventory.Weapons) {
        equipmentItemSavedataList.Add(new EquipmentItemSavedata(w.id, w.health, w.EquipmentType()));
      }
      foreach (Protection p in party.inventory.Protections) {
        equipmentItemSavedataList.Add(new EquipmentItemSavedata(p.id, p.health, p.EquipmentType()));
      }

      this.partyControl = party.partyControl;
    }
  }
}
