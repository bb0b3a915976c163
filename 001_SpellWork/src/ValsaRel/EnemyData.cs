/*
 * Names a stage enemy by character class id and level.
 */
namespace ValsaRel
{
    public struct EnemyData
    {
        public int characterClassId;
        public int level;
    }
}
