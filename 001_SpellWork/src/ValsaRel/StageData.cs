/*
 * Describes a stage by name, map id, the enemies placed in it and its stage sequence.
 */
using System.Collections.Generic;

namespace ValsaRel
{
    public class StageData
    {
        public int id;
        public string name;
        public int mapId;
        public List<EnemyData> enemies;
        public SequenceData stageSequence;

        public StageData()
        {

        }
    }
}
