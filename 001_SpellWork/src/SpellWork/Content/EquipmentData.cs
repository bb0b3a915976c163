namespace ValsaRel
{
    public struct EquipmentSlotData
    {
        public EquipmentType equipmentType;
        public int equipmentId;
        public string slotName;
    }
}
