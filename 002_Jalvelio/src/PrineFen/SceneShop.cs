/*
 * Runs an equipment shop screen as a phase machine. Every frame, Update first refreshes the
 * details panels and then passes input to the handler for the current phase. Each Start method
 * sets the phase, activates the window for that phase and rebuilds the help list. One combined
 * category index, with weapon categories first and then protection types, is mapped back to an
 * equipment type and weapon category for the two list windows. Buy and Sell change the party's
 * gold, inventory and equipment directly, then RefreshAfterTrade updates the windows, and Exit
 * refreshes the parent scene.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Equipment shop: buy, buy and equip, and sell the party's equipment.
    /// </summary>
    class SceneShop : SceneBase
    {
        /// <summary>
        /// Chooses which Update handler runs; only the Start methods assign it.
        /// </summary>
        private enum Phase
        {
            Command,
            CategorySelection,
            ItemSelection,
            BuyConfirm,
            SellConfirm
        }
        /// <summary>
        /// Toggled by LT/RT; both detail windows sit at the same position, so only one is shown at
        /// a time.
        /// </summary>
        private enum DetailsViewMode
        {
            Equipment,
            Status
        }

        private Party party;
        /// <summary>
        /// Index into party.characters; the constructor clamps it and UpdateCharacterAndDetails
        /// wraps it around.
        /// </summary>
        private int characterIndex;
        private Phase phase;
        private DetailsViewMode detailsViewMode;
        /// <summary>
        /// True while the inventory (sell) list is shown; RefreshDetails reads it to pick which
        /// list's item to preview.
        /// </summary>
        private bool selling;
        private SceneBase parent;

        // Categories: the weapon categories first, then the protection types
        private List<WeaponCategory> weaponCategories;
        /// <summary>
        /// Holds only types that are in stock or owned; in the category window, entry i sits at
        /// index weaponCategories.Count + i.
        /// </summary>
        private List<EquipmentType> protectionTypes;
        /// <summary>
        /// Last index passed to ShowCategory; its default of 0 matches the lists built with
        /// CategoryEquipmentType(0) in Initialize.
        /// </summary>
        private int shownCategoryIndex;
        /// <summary>
        /// ShowCategory only overwrites this for weapon indexes, so on a protection type it keeps
        /// the last weapon category chosen.
        /// </summary>
        private WeaponCategory weaponCategory;

        private WindowCharacterSelectH characterSelectWindow;
        private WindowCommand commandWindow;
        private WindowGold goldWindow;
        private WindowCategorySelect categorySelectWindow;
        private WindowShopEquipment shopEquipmentWindow;
        private WindowShopInventory shopInventoryWindow;
        private WindowEquipmentInfo equipmentInfoWindow;
        private WindowCharacterStatus characterStatusWindow;
        /// <summary>
        /// Rebuilt for each purchase, because it takes the item, character and gold when it is
        /// constructed.
        /// </summary>
        private WindowConfimBuy confirmBuyWindow;
        /// <summary>
        /// Built once; StartPhaseSellConfirm replaces its text before each sale.
        /// </summary>
        private WindowConfirm confirmSellWindow;

        private Character CurrentCharacter
        {
            // Null for an empty party; otherwise it relies on characterIndex being in range.
            get { return party.characters.Count > 0 ? party.characters[characterIndex] : null; }
        }

        public SceneShop(Game game, Party party, int characterIndex, SceneBase parent)
            : base(game)
        {
            name = "Equip Shop";
            this.party = party;
            // Min runs first, then Max: with 3 characters an index of 5 becomes 2, and with an
            // empty party Count - 1 is -1, which Max raises to 0.
            this.characterIndex = Math.Max(0, Math.Min(characterIndex, party.characters.Count - 1));
            this.parent = parent;
        }

        public override void Initialize()
        {
            base.Initialize();

            List<string> categories = new List<string>();
            weaponCategories = new List<WeaponCategory>();
            // Enum.GetValues lists one entry per name, so the Contains check keeps a value shared
            // by two names from being listed twice.
            foreach (WeaponCategory category in Enum.GetValues(typeof(WeaponCategory)))
            {
                // A category appears if the shop stocks it or the party owns any weapon of it, so
                // sell mode can reach owned items that are not in stock.
                if (!weaponCategories.Contains(category) && (((Jalvelio)Game).db.ShopWeaponData(category).Count > 0 || OwnsWeapons(category)))
                {
                    weaponCategories.Add(category);
                    categories.Add(category.ToString());
                }
            }
            protectionTypes = new List<EquipmentType>();
            // Fixed display order for protection types; Weapon is left out because weapons are
            // listed per category.
            foreach (EquipmentType type in new EquipmentType[] { EquipmentType.Shield, EquipmentType.Armor, EquipmentType.Helmet, EquipmentType.Boots, EquipmentType.Accessory })
            {
                if (((Jalvelio)Game).db.ShopProtectionData(type).Count > 0 || party.AllProtections(type).Count > 0)
                {
                    protectionTypes.Add(type);
                    categories.Add(EquipmentItemData.EquipmentTypeNames[(int)type]);
                }
            }
            // Falls back to the enum default when no weapon category qualifies.
            weaponCategory = weaponCategories.Count > 0 ? weaponCategories[0] : default(WeaponCategory);

            characterSelectWindow = new WindowCharacterSelectH(Game, 48, 96, 3, party);
            characterSelectWindow.Initialize();
            characterSelectWindow.Index = characterIndex;
            Windows.Add(characterSelectWindow);

            List<string> commands = new List<string>()
            {
                "Buy",
                "Sell"
            };
            // Buy is index 0 and Sell is index 1; UpdatePhaseCommand relies on this order.
            commandWindow = new WindowCommand(Game, 48, 204, 104, commands.Count * 24, 104, 24, 1, commands.Count, commands, false);
            commandWindow.Initialize();
            Windows.Add(commandWindow);

            goldWindow = new WindowGold(Game, 48, 312, party.gold);
            goldWindow.Initialize();
            Windows.Add(goldWindow);

            // Visible rows are clamped to 1..8: 11 categories show 8 rows, and zero categories
            // still get 1 row.
            categorySelectWindow = new WindowCategorySelect(Game, 48, 396, Math.Max(1, Math.Min(8, categories.Count)), categories);
            categorySelectWindow.Initialize();
            Windows.Add(categorySelectWindow);

            equipmentInfoWindow = new WindowEquipmentInfo(Game, 680, 96);
            equipmentInfoWindow.Initialize();
            Windows.Add(equipmentInfoWindow);

            characterStatusWindow = new WindowCharacterStatus(Game, 680, 96, false);
            characterStatusWindow.Initialize();
            characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
            // Starts hidden to match the default DetailsViewMode.Equipment.
            characterStatusWindow.Visible = false;
            Windows.Add(characterStatusWindow);

            shopEquipmentWindow = new WindowShopEquipment(Game, 212, 204, CategoryEquipmentType(0), weaponCategory, party, equipmentInfoWindow);
            shopEquipmentWindow.Initialize();
            shopEquipmentWindow.CurrentCharacter = CurrentCharacter;
            Windows.Add(shopEquipmentWindow);

            shopInventoryWindow = new WindowShopInventory(Game, 212, 204, CategoryEquipmentType(0), weaponCategory, party, equipmentInfoWindow);
            shopInventoryWindow.Initialize();
            shopInventoryWindow.Visible = false;
            Windows.Add(shopInventoryWindow);

            // Yes is index 0 and No is index 1; UpdatePhaseSellConfirm sells only on index 0.
            confirmSellWindow = new WindowConfirm(Game, 0, 0, 400, new List<string>()
            {
                ""
            }, new List<string>()
            {
                "Yes", "No"
            });
            confirmSellWindow.Initialize();
            confirmSellWindow.Center();
            Windows.Add(confirmSellWindow);

            StartPhaseCommand();
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);

            // Runs before any input handling in every phase, so the preview follows the list
            // cursor even while the category window is active.
            RefreshDetails();
            switch (phase)
            {
                case Phase.Command:
                    UpdatePhaseCommand();
                    break;
                case Phase.CategorySelection:
                    UpdatePhaseCategorySelection();
                    break;
                case Phase.ItemSelection:
                    UpdatePhaseItemSelection();
                    break;
                case Phase.BuyConfirm:
                    UpdatePhaseBuyConfirm();
                    break;
                case Phase.SellConfirm:
                    UpdatePhaseSellConfirm();
                    break;
            }
        }

        /// <summary>
        /// Scans every weapon the party has through AllWeapons and stops at the first match.
        /// </summary>
        private bool OwnsWeapons(WeaponCategory category)
        {
            foreach (Weapon weapon in party.AllWeapons())
                if (weapon.Category == category)
                    return true;
            return false;
        }

        /// <summary>
        /// For example, with 3 weapon categories, index 1 gives Weapon and index 4 gives
        /// protectionTypes[1]. Indexes past the end clamp to the last protection type, and with no
        /// protection types every index gives Weapon.
        /// </summary>
        private EquipmentType CategoryEquipmentType(int index)
        {
            if (index < weaponCategories.Count || protectionTypes.Count == 0)
                return EquipmentType.Weapon;
            return protectionTypes[Math.Min(index - weaponCategories.Count, protectionTypes.Count - 1)];
        }

        /// <summary>
        /// A negative index is recorded but changes nothing else. Otherwise the shop list's cursor
        /// resets to 0 and the inventory list only gets its filter properties set.
        /// </summary>
        private void ShowCategory(int index)
        {
            shownCategoryIndex = index;
            if (index < 0)
                return;
            EquipmentType equipmentType = CategoryEquipmentType(index);
            if (index < weaponCategories.Count)
                weaponCategory = weaponCategories[index];
            shopEquipmentWindow.Index = 0;
            shopEquipmentWindow.RefreshData(weaponCategory, equipmentType);
            shopInventoryWindow.EquipmentType = equipmentType;
            shopInventoryWindow.WeaponCategory = weaponCategory;
        }

        /// <summary>
        /// Swaps which of the two lists is visible; both are placed at 212,204.
        /// </summary>
        private void ShowList(bool selling)
        {
            this.selling = selling;
            if (selling)
            {
                shopEquipmentWindow.Hide();
                shopInventoryWindow.Show();
            }
            else
            {
                shopInventoryWindow.Hide();
                shopEquipmentWindow.Show();
            }
        }

        /// <summary>
        /// The accessory slot an accessory bought and equipped goes to: the first free one, else the last one.
        /// </summary>
        private EquipmentSlot AccessorySlot(Character character)
        {
            EquipmentSlot result = null;
            foreach (EquipmentSlot slot in character.equipmentSlots)
            {
                if (slot.equipType == EquipmentType.Accessory)
                {
                    // Result keeps moving to each accessory slot, so if none is free the last one
                    // stays; it is null if the character has no accessory slots.
                    result = slot;
                    if (slot.equippedObject == null)
                        break;
                }
            }
            return result;
        }

        /// <summary>
        /// The status preview gets the item and slot only when buying an item that can be fitted: a
        /// non-accessory, or an accessory when the character has an accessory slot. In every other
        /// case it shows plain stats.
        /// </summary>
        private void RefreshDetails()
        {
            EquipmentItemData data = selling ? shopInventoryWindow.EquipmentData : shopEquipmentWindow.EquipmentData;
            equipmentInfoWindow.EquipmentData = data;
            if (CurrentCharacter != null)
            {
                equipmentInfoWindow.ClassId = CurrentCharacter.characterClass.id;
                EquipmentSlot slot = AccessorySlot(CurrentCharacter);
                if (!selling && data != null && (data.type != EquipmentType.Accessory || slot != null))
                    characterStatusWindow.RefreshData(CurrentCharacter, data, -1, slot);
                else
                    characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
            }
        }

        private void UpdateCharacterAndDetails()
        {
            // RB is checked first, so holding both buttons moves forward.
            if (party.characters.Count > 0 && (Input.Repeat(Command.RB) || Input.Repeat(Command.LB)))
            {
                if (Input.Repeat(Command.RB))
                    characterIndex = (characterIndex + 1) % party.characters.Count;
                else
                    characterIndex = (characterIndex + party.characters.Count - 1) % party.characters.Count;
                characterSelectWindow.Index = characterIndex;
                // Only the shop list is told about the new character.
                shopEquipmentWindow.CurrentCharacter = CurrentCharacter;
            }
            if (Input.Trigger(Command.LT) || Input.Trigger(Command.RT))
            {
                switch (detailsViewMode)
                {
                    case DetailsViewMode.Equipment:
                        detailsViewMode = DetailsViewMode.Status;
                        equipmentInfoWindow.Hide();
                        characterStatusWindow.Show();
                        break;
                    case DetailsViewMode.Status:
                        detailsViewMode = DetailsViewMode.Equipment;
                        characterStatusWindow.Hide();
                        equipmentInfoWindow.Show();
                        break;
                }
            }
        }

        // Phase Command: buy or sell
        private void StartPhaseCommand()
        {
            phase = Phase.Command;
            commandWindow.Active = true;
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(lbrb, "Change Character"));
            CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details"));
        }

        private void UpdatePhaseCommand()
        {
            // In this phase the visible list follows the command cursor, so moving to Sell (index
            // 1) shows the inventory at once.
            if (selling != (commandWindow.Index == 1))
                ShowList(commandWindow.Index == 1);

            if (Input.Trigger(Command.B))
            {
                Exit();
            }
            else if (Input.Trigger(Command.A))
            {
                commandWindow.Active = false;
                StartPhaseCategorySelection();
            }
            else
            {
                UpdateCharacterAndDetails();
            }
        }

        // Phase Category Selection
        private void StartPhaseCategorySelection()
        {
            phase = Phase.CategorySelection;
            categorySelectWindow.Active = true;
            ResetHelp();
            CommandHelpListAdd(new CommandHelp(lbrb, "Change Character"));
            CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details"));
        }

        private void UpdatePhaseCategorySelection()
        {
            if (categorySelectWindow.Index != shownCategoryIndex)
                ShowCategory(categorySelectWindow.Index);

            if (Input.Trigger(Command.B))
            {
                categorySelectWindow.Active = false;
                StartPhaseCommand();
            }
            else if (Input.Trigger(Command.A))
            {
                // A does nothing on an empty category, because the shown list must have a selected
                // item.
                if ((selling ? shopInventoryWindow.EquipmentObject != null : shopEquipmentWindow.EquipmentData != null))
                {
                    categorySelectWindow.Active = false;
                    StartPhaseItemSelection();
                }
            }
            else
            {
                UpdateCharacterAndDetails();
            }
        }

        // Phase Item Selection
        private void StartPhaseItemSelection()
        {
            phase = Phase.ItemSelection;
            if (selling)
                shopInventoryWindow.Active = true;
            else
                shopEquipmentWindow.Active = true;
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(a, selling ? "Sell" : "Buy"));
            CommandHelpListAdd(new CommandHelp(b, "Back"));
            CommandHelpListAdd(new CommandHelp(lbrb, "Change Character"));
            CommandHelpListAdd(new CommandHelp(ltrt, "Switch Details"));
        }

        private void UpdatePhaseItemSelection()
        {
            if (Input.Trigger(Command.B))
            {
                // Both lists are deactivated, because only one of them was active.
                shopEquipmentWindow.Active = false;
                shopInventoryWindow.Active = false;
                StartPhaseCategorySelection();
            }
            else if (Input.Trigger(Command.A))
            {
                if (selling)
                {
                    if (shopInventoryWindow.EquipmentObject != null)
                    {
                        shopInventoryWindow.Active = false;
                        StartPhaseSellConfirm();
                    }
                }
                else
                {
                    // The confirmation window does not check the funds
                    EquipmentItemData data = shopEquipmentWindow.EquipmentData;
                    // The price must not exceed the gold: with 100 GP, an item priced 120 ignores
                    // A.
                    if (data != null && data.price <= party.gold)
                    {
                        shopEquipmentWindow.Active = false;
                        StartPhaseBuyConfirm();
                    }
                }
            }
            else
            {
                UpdateCharacterAndDetails();
            }
        }

        // Phase Buy Confirm
        private void StartPhaseBuyConfirm()
        {
            phase = Phase.BuyConfirm;
            // The previous confirmation window is removed and disposed before the new one is
            // added, so Windows does not accumulate copies.
            Overlay(DefaultOverlayZ);
            if (confirmBuyWindow != null)
            {
                Windows.Remove(confirmBuyWindow);
                confirmBuyWindow.Dispose();
            }
            confirmBuyWindow = new WindowConfimBuy(Game, 0, 0, shopEquipmentWindow.EquipmentData, CurrentCharacter, party.gold);
            confirmBuyWindow.Initialize();
            confirmBuyWindow.Center();
            confirmBuyWindow.Active = true;
            Windows.Add(confirmBuyWindow);
            ResetHelp();
        }

        private void UpdatePhaseBuyConfirm()
        {
            if (Input.Trigger(Command.B))
            {
                confirmBuyWindow.Active = false;
                confirmBuyWindow.Hide();
                HideOverlay();
                StartPhaseItemSelection();
            }
            else if (Input.Trigger(Command.A) && confirmBuyWindow.CurrentItemEnabled)
            {
                Buy(confirmBuyWindow.Index == 1);
                confirmBuyWindow.Active = false;
                confirmBuyWindow.Hide();
                HideOverlay();
                StartPhaseItemSelection();
            }
        }

        /// <summary>
        /// Builds a new item from the selected data; the casts expect Weapon-type data to be
        /// WeaponData and every other type to be ProtectionData.
        /// </summary>
        private void Buy(bool equip)
        {
            EquipmentItemData data = shopEquipmentWindow.EquipmentData;
            EquipmentItem item;
            if (data.type == EquipmentType.Weapon)
                item = new Weapon((WeaponData)data, Game);
            else
                item = new Protection((ProtectionData)data, Game);
            // Gold is taken before equipping, and the price was checked against gold in
            // UpdatePhaseItemSelection.
            party.gold -= data.price;
            if (equip)
            {
                // Whatever the character had equipped before goes back into the party inventory
                // rather than being lost.
                EquipmentItem previousEquipment = CurrentCharacter.Equip(item, -1);
                if (previousEquipment != null)
                    party.inventory.Add(previousEquipment);
            }
            // Not equipped (or no slot of its type): to the inventory
            if (party.WhichCharacterEquips(item) == null)
                party.inventory.Add(item);
            RefreshAfterTrade();
        }

        // Phase Sell Confirm
        private int SellPrice(EquipmentItem item)
        {
            // The cast truncates: a rate of 0.5 on a price of 75 gives 37.5, which becomes 37.
            return (int)(GameValues.SELL_RATE * item.Price());
        }

        private void StartPhaseSellConfirm()
        {
            phase = Phase.SellConfirm;
            Overlay(DefaultOverlayZ);
            EquipmentItem item = shopInventoryWindow.EquipmentObject;
            confirmSellWindow.Text = new List<string>()
            {
                "Sell " + item.Name() + " for " + SellPrice(item) + " GP?"
            };
            // Each sale starts with the cursor on Yes.
            confirmSellWindow.Index = 0;
            confirmSellWindow.Show();
            confirmSellWindow.Active = true;
            ResetHelp();
        }

        private void UpdatePhaseSellConfirm()
        {
            if (Input.Trigger(Command.B))
            {
                confirmSellWindow.Active = false;
                confirmSellWindow.Hide();
                HideOverlay();
                StartPhaseItemSelection();
            }
            else if (Input.Trigger(Command.A))
            {
                // After a sale the flow returns to the item list if it still has a selection;
                // selling the last item of a category goes back to category selection.
                if (confirmSellWindow.Index == 0)
                    Sell();
                confirmSellWindow.Active = false;
                confirmSellWindow.Hide();
                HideOverlay();
                if (shopInventoryWindow.EquipmentObject != null)
                    StartPhaseItemSelection();
                else
                    StartPhaseCategorySelection();
            }
        }

        private void Sell()
        {
            EquipmentItem item = shopInventoryWindow.EquipmentObject;
            // Equipped items can be sold; they are taken off their wearer instead of being removed
            // from the inventory.
            Character wearer = party.WhichCharacterEquips(item);
            if (wearer != null)
                wearer.Unequip(item);
            else
                party.inventory.Remove(item);
            // The price comes from the item itself, so it is still valid after removal.
            party.gold += SellPrice(item);
            RefreshAfterTrade();
        }

        /// <summary>
        /// The status window is reset to no preview; RefreshDetails sets the preview again on the
        /// next frame.
        /// </summary>
        private void RefreshAfterTrade()
        {
            goldWindow.Gold = party.gold;
            shopEquipmentWindow.Refresh();
            shopInventoryWindow.RefreshData();
            characterSelectWindow.Refresh();
            characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
        }

        public override void Exit()
        {
            base.Exit();
            // Lets the calling scene redraw the gold and equipment that changed here.
            parent.Refresh();
        }
    }
}
