/*
 * Pairs a state id with a fill amount, used by skills, weapons and protections.
 */
namespace ValsaRel
{
    public struct StateChange
    {
        public int id; // state id
        public int fill;
    }
}
