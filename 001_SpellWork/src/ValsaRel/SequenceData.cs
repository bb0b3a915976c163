/*
 * Groups the ordered list of events that make up one sequence under an id.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework;

namespace ValsaRel
{
    public class SequenceData
    {
        public int id;
        public List<EventData> events;
        public SequenceData()
        {

        }
    }
}
