/*
 * Runs an equipment menu for one party member at a time in three phases: picking a slot in the
 * equipment window, picking an item in the inventory window, and confirming a take or a swap when
 * that item is worn by another member. Update reads input only for the current phase, and each
 * Start method sets the phase, the help line and which window is active. The status and info
 * windows are refreshed every frame from whichever window the phase is reading. Item moves go
 * through the shared Party, its inventory and Character.Equip and Unequip, and the parent scene is
 * refreshed on exit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using ValsaRel;

namespace PrineFen
{
    class SceneEquip : SceneBase
    {
        Party party;
        /// <summary>
        /// Index into party.characters of the member being edited; LB and RB move it with
        /// wraparound.
        /// </summary>
        int characterIndex;
        /// <summary>
        /// Starts at SlotSelection, the enum's first value, and is set again by StartSlotSelection
        /// at the end of Initialize.
        /// </summary>
        Phase phase;

        // Windows
        WindowEquipment characterEquipmentWindow;
        WindowInventory inventoryWindow;
        WindowConfirmEquip equipConfirmWindow;
        WindowEquipmentInfo equipmentInfoWindow;
        WindowCharacterStatus characterStatusWindow;

        /// <summary>
        /// Scene that Exit refreshes so it shows the equipment changes made here.
        /// </summary>
        SceneBase parent;

        private enum Phase
        {
            SlotSelection,
            EquipmentSelection,
            EquipConfirm
        }
        
        /// <summary>
        /// Looks the member up on each access; windows that hold their own Character must still be
        /// given the new value after characterIndex changes, as the LB and RB branches do.
        /// </summary>
        Character CurrentCharacter
        {
            get { return party.characters[characterIndex]; }
        }

        public SceneEquip(Game game, Party party, int characterIndex, SceneBase parent)
            : base(game)
        {
            name = "Equipment";

            this.party = party;
            this.characterIndex = characterIndex;
            this.parent = parent;
        }

        /// <summary>
        /// Windows are built in dependency order: the equipment window is placed 240 px right of
        /// the status window, and the inventory window takes the equipment window's slot type as
        /// its starting type.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            characterStatusWindow = new WindowCharacterStatus(Game, 48, 96, true);
            characterStatusWindow.Initialize();
            characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
            characterStatusWindow.pageLeft = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_left");
            characterStatusWindow.pageRight = Game.Content.Load<Texture2D>("Resources/Pictures/40px-Bumper_right");
            Windows.Add(characterStatusWindow);

            characterEquipmentWindow = new WindowEquipment(Game, characterStatusWindow.Position.X + 240, characterStatusWindow.Position.Y);
            characterEquipmentWindow.Initialize();
            characterEquipmentWindow.ShowCursorWhenNotActive();
            characterEquipmentWindow.Character = CurrentCharacter;
            characterEquipmentWindow.Active = true;
            characterEquipmentWindow.Opacity = 0;
            characterEquipmentWindow.Z += 10;
            Windows.Add(characterEquipmentWindow);

            equipmentInfoWindow = new WindowEquipmentInfo(Game, 648, 312);
            equipmentInfoWindow.Initialize();
            equipmentInfoWindow.Visible = false;
            Windows.Add(equipmentInfoWindow);

            inventoryWindow = new WindowInventory(Game, 648, 96, characterEquipmentWindow.EquipmentType, WeaponCategory.Any, party);
            inventoryWindow.Initialize();
            inventoryWindow.HideSelectionWhenNotActive();
            inventoryWindow.HideIndicatorWhenNotActive();
            inventoryWindow.CurrentCharacter = CurrentCharacter;
            Windows.Add(inventoryWindow);

            equipConfirmWindow = new WindowConfirmEquip(Game, 0, 0);
            equipConfirmWindow.Initialize();
            equipConfirmWindow.Center();
            equipConfirmWindow.Visible = false;
            Windows.Add(equipConfirmWindow);

            // Called only after every window exists, since it activates the equipment window and
            // calls Show on the info window.
            StartSlotSelection();
        }
        public override void Update(GameTime gameTime)
        {
            // Set each frame before the phase work so the info window follows a member chosen with
            // LB or RB.
            equipmentInfoWindow.ClassId = CurrentCharacter.characterClass.id;

            switch (phase)
            {
                case Phase.SlotSelection:
                    UpdatePhaseSlotSelection();
                    break;
                case Phase.EquipmentSelection:
                    UpdatePhaseEquipmentSelection();
                    break;
                case Phase.EquipConfirm:
                    UpdatePhaseEquipConfirm();
                    break;
            }

            base.Update(gameTime);
        }

        /// <summary>
        /// Picks the item to describe from the window the phase reads: the equipped item under the
        /// slot cursor, or the item under the inventory cursor. Weapon ids are looked up with
        /// WeaponData and every other type with ProtectionData.
        /// </summary>
        void RefreshEquipmentInfoWindowEquipmentData()
        {
            switch (phase)
            {
                case Phase.SlotSelection:
                    if (characterEquipmentWindow.EquipmentObject != null)
                    {
                        if (characterEquipmentWindow.EquipmentObject.EquipmentType() == EquipmentType.Weapon)
                            equipmentInfoWindow.EquipmentData = ((Jalvelio)Game).db.WeaponData(characterEquipmentWindow.EquipmentObject.id);
                        else
                            equipmentInfoWindow.EquipmentData = ((Jalvelio)Game).db.ProtectionData(characterEquipmentWindow.EquipmentObject.id);
                    }
                    else
                    {
                        // An empty slot clears the info window.
                        equipmentInfoWindow.EquipmentData = null;
                    }
                    break;
                case Phase.EquipmentSelection:
                    // An inventory entry with no object leaves the last shown data in place.
                    if (inventoryWindow.EquipmentObject != null)
                    {
                        if (inventoryWindow.EquipmentObject.EquipmentType() == EquipmentType.Weapon)
                            equipmentInfoWindow.EquipmentData = ((Jalvelio)Game).db.WeaponData(inventoryWindow.EquipmentObject.id);
                        else
                            equipmentInfoWindow.EquipmentData = ((Jalvelio)Game).db.ProtectionData(inventoryWindow.EquipmentObject.id);
                    }
                    break;
            }
        }

        /// <summary>
        /// In item selection, the highlighted item and the target slot are passed to the status
        /// window as a preview, unless there is no item or the current member already wears it, in
        /// which case the plain status is shown.
        /// </summary>
        void RefreshCharacterStatusWindow()
        {
            switch (phase)
            {
                case Phase.SlotSelection:
                    characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
                    break;
                case Phase.EquipmentSelection:
                    // For protection slots the accessory index is the slot cursor minus 5, so
                    // cursor 6 gives index 1; weapon slots pass -1.
                    int index = characterEquipmentWindow.EquipmentType == EquipmentType.Protection ? characterEquipmentWindow.Index - 5 : -1;
                    if (inventoryWindow.EquipmentObject != null && party.WhichCharacterEquips(inventoryWindow.EquipmentObject) != CurrentCharacter)
                    {
                        if (inventoryWindow.EquipmentObject.EquipmentType() == EquipmentType.Weapon)
                            characterStatusWindow.RefreshData(CurrentCharacter, ((Jalvelio)Game).db.WeaponData(inventoryWindow.EquipmentObject.id), index, characterEquipmentWindow.EquipmentSlot);
                        else
                            characterStatusWindow.RefreshData(CurrentCharacter, ((Jalvelio)Game).db.ProtectionData(inventoryWindow.EquipmentObject.id), index, characterEquipmentWindow.EquipmentSlot);
                    }
                    else
                    {
                        characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Moves the inventory-cursor item onto the current member in the slot chosen in the
        /// equipment window. The item is unequipped from whoever wears it or, if no one does,
        /// removed from the party inventory; the item it displaces goes back to the inventory.
        /// </summary>
        private void EquipFromInventory()
        {
            EquipmentItem itemToEquip = inventoryWindow.EquipmentObject;
            int accessorySlotIndex = characterEquipmentWindow.EquipmentType == EquipmentType.Protection ? characterEquipmentWindow.Index - 5 : -1;
            if (party.WhichCharacterEquips(itemToEquip) != null)
                party.WhichCharacterEquips(itemToEquip).Unequip(itemToEquip);
            else
                party.inventory.Remove(itemToEquip);

            // Equip it from inventory
            EquipmentItem previousEquipment = CurrentCharacter.Equip(itemToEquip, accessorySlotIndex);
            // A null return means the slot was empty, so nothing is added to the inventory.
            if (previousEquipment != null)
                party.inventory.Add(previousEquipment);
        }

        /// <summary>
        /// Takes the item under the slot cursor off the member and adds it to the party inventory;
        /// its caller first checks that the slot holds an item.
        /// </summary>
        void Unequip()
        {
            EquipmentItem itemToBeUnequiped = characterEquipmentWindow.EquipmentObject;
            CurrentCharacter.Unequip(itemToBeUnequiped);
            party.inventory.Add(itemToBeUnequiped);
        }

        // Phase Slot Selection
        void StartSlotSelection()
        {
            // Rebuilds the help list for this phase, hands input back to the equipment window and
            // shows the info window.
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(a, "Change Equipment"));
            CommandHelpListAdd(new CommandHelp(lbrb, "Change Character"));
            phase = Phase.SlotSelection;
            characterEquipmentWindow.Active = true;
            equipmentInfoWindow.Show();
        }
        /// <summary>
        /// Runs every frame in slot selection: B leaves the scene, A moves to item selection, and
        /// LB or RB changes the member.
        /// </summary>
        void UpdatePhaseSlotSelection()
        {
            RefreshEquipmentInfoWindowEquipmentData();
            RefreshCharacterStatusWindow();

            // Keeps the inventory on the type of the slot under the cursor, so moving between
            // slots changes which items are offered.
            if (inventoryWindow.EquipmentType != characterEquipmentWindow.EquipmentType)
                inventoryWindow.EquipmentType = characterEquipmentWindow.EquipmentType;
            
            if (Input.Trigger(Command.B))
            {
                Exit();
            }
            else if (Input.Trigger(Command.A))
            {
                characterEquipmentWindow.Active = false;
                StartEquipmentSelection();
            }
            else if (Input.Trigger(Command.LB))
            {
                // Steps back with wraparound: for index 0 of 4 members, (0 - 1) % 4 is -1 and (0 -
                // 1 + 4) % 4 is 3, so Math.Max gives 3; for index 2 both terms are 1.
                characterIndex = Math.Max((characterIndex - 1) % party.characters.Count, (characterIndex - 1 + party.characters.Count) % party.characters.Count);
                // Each window that keeps its own Character reference gets the new member, and the
                // status is reset to show no preview.
                characterEquipmentWindow.Character = CurrentCharacter;
                characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
                inventoryWindow.CurrentCharacter = CurrentCharacter;
            }
            else if (Input.Trigger(Command.RB))
            {
                // Steps forward; the last index wraps to 0.
                characterIndex = (characterIndex + 1) % party.characters.Count;
                characterEquipmentWindow.Character = CurrentCharacter;
                characterStatusWindow.RefreshData(CurrentCharacter, null, -1, null);
                inventoryWindow.CurrentCharacter = CurrentCharacter;
            }
        }

        // Phase Equipment Selection
        void StartEquipmentSelection()
        {
            ClearHelp();
            CommandHelpListAdd(new CommandHelp(a, "Equip"));
            phase = Phase.EquipmentSelection;
            inventoryWindow.Active = true;
            characterEquipmentWindow.Active = false;
        }
        /// <summary>
        /// Runs every frame in item selection. A does nothing when the cursor has no item, when the
        /// member cannot equip it, or when the member already wears it.
        /// </summary>
        void UpdatePhaseEquipmentSelection()
        {
            RefreshEquipmentInfoWindowEquipmentData();
            RefreshCharacterStatusWindow();

            if (Input.Trigger(Command.B))
            {
                inventoryWindow.Active = false;
                StartSlotSelection();         
            }
            if (Input.Trigger(Command.A))
            {
                if (inventoryWindow.EquipmentObject != null)
                {
                    // An entry with id 0 empties the slot instead of equipping; if the slot is
                    // already empty, A is ignored and the phase stays as it is.
                    if (inventoryWindow.EquipmentObject.id == 0)
                    {
                        if (characterEquipmentWindow.EquipmentObject != null)
                        {
                            Unequip();
                            characterEquipmentWindow.RefreshEquipmentSlots();
                            // Inventory and status are redrawn because the removed item has just
                            // been added to the inventory.
                            inventoryWindow.Refresh();
                            characterStatusWindow.Refresh();
                            inventoryWindow.Active = false;
                            StartSlotSelection();
                        }
                    }
                    else if (CurrentCharacter.CanEquip(inventoryWindow.EquipmentObject) && party.WhichCharacterEquips(inventoryWindow.EquipmentObject) != CurrentCharacter)
                    {
                        inventoryWindow.Active = false;

                        // If the item is not equipped = simple equip
                        if (party.WhichCharacterEquips(inventoryWindow.EquipmentObject) == null)
                        {
                            EquipFromInventory();
                            characterEquipmentWindow.RefreshEquipmentSlots();
                            StartSlotSelection();
                        }
                        // If the item is equipped = Confirmation
                        else
                        {
                            // An item worn by another member opens the confirm window with the
                            // item, the target accessory index, the current member and the item's
                            // wearer.
                            equipConfirmWindow.RefreshData(inventoryWindow.EquipmentObject, characterEquipmentWindow.EquipmentType == EquipmentType.Protection ? characterEquipmentWindow.Index - 5 : -1, 
                                CurrentCharacter, party.WhichCharacterEquips(inventoryWindow.EquipmentObject));
                            StartEquipConfirm();
                        }
                    }
                }
            }
        }

        // Phase Confirm Equipment
        void StartEquipConfirm()
        {
            // The overlay is put up before the confirm window is shown; the B branch and both
            // confirm choices remove it with HideOverlay.
            phase = Phase.EquipConfirm;
            Overlay(DefaultOverlayZ);

            equipConfirmWindow.Active = true;
            equipConfirmWindow.Show();
        }
        void UpdatePhaseEquipConfirm()
        {
            // B returns to item selection and closes the confirm window; A does nothing while the
            // highlighted choice is disabled.
            if (Input.Trigger(Command.B))
            {
                StartEquipmentSelection();
                equipConfirmWindow.Active = false;
                equipConfirmWindow.Hide();
                HideOverlay();
            }
            else if (Input.Trigger(Command.A))
            {
                if (equipConfirmWindow.CurrentItemEnabled)
                {
                    switch (equipConfirmWindow.Index)
                    {
                        // Choice 0 takes the item: EquipFromInventory unequips it from its wearer
                        // and sends the current member's displaced item to the inventory, so the
                        // other member no longer wears it.
                        case 0:
                            EquipFromInventory();
                            characterEquipmentWindow.RefreshEquipmentSlots();
                            equipConfirmWindow.Active = false;
                            equipConfirmWindow.Hide();
                            HideOverlay();
                            break;
                        // Choice 1 swaps: the current member gets the item, and the item it
                        // displaces is equipped on the other member in the slot the item came
                        // from.
                        case 1:
                            EquipmentItem itemToEquip = inventoryWindow.EquipmentObject;
                            Character otherCharacter = party.WhichCharacterEquips(itemToEquip);
                            // Read while the item is still on the other member, before Unequip
                            // runs; as for the current member, protection slot numbers are offset
                            // by 5 and weapons use -1.
                            int placeToEquipOtherCharacter = itemToEquip.EquipmentType() == EquipmentType.Protection ? otherCharacter.EquipmentSlotNumber(itemToEquip) - 5 : -1;
                            int placeToEquipCurrentCharacter = characterEquipmentWindow.EquipmentType == EquipmentType.Protection ? characterEquipmentWindow.Index - 5 : -1;
                            otherCharacter.Unequip(itemToEquip);
                            EquipmentItem equipment = CurrentCharacter.Equip(itemToEquip, placeToEquipCurrentCharacter);
                            // When the current member's slot was empty, the other member is simply
                            // left without the item.
                            if (equipment != null)
                                otherCharacter.Equip(equipment, placeToEquipOtherCharacter);
                            characterEquipmentWindow.RefreshEquipmentSlots();

                            equipConfirmWindow.Active = false;
                            equipConfirmWindow.Hide();
                            HideOverlay();
                            break;
                    }
                    // Runs for any enabled choice and returns to slot selection, which also
                    // restores the help line and the equipment window's input.
                    inventoryWindow.Refresh();
                    StartSlotSelection();
                }
            }
        }

        public override void Exit()
        {
            // The base exit runs first; then the parent redraws from the party state changed here.
            base.Exit();
            parent.Refresh();
        }
    }
}
