/*
 * Pairs an element with an integer affinity, looked up by ProtectionData.ElementalDamageFactor.
 */
namespace ValsaRel
{
    public struct ElementalAffinity
    {
        public Element element;
        public int affinity;
    }
}
