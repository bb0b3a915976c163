/*
 * Wraps one event of a sequence with fired, processed and ended flags. The second constructor
 * builds an ExecuteDamage event that carries a damage and the character it applies to, in place of
 * loaded event data.
 */
using ValsaRel;

namespace PrineFen
{
    public class SequenceEvent
    {
        public EventData data;
        public bool fired;
        public bool processed;
        public bool ended;

        public Damage damage;
        public Character character;

        public SequenceEvent(EventData data)
        {
            this.data = data;
            fired = false;
            processed = false;
        }
        public SequenceEvent(Damage damage, Character character)
        {
            this.damage = damage;
            this.character = character;
            this.data = new EventData();
            this.data.type = EventType.ExecuteDamage;
            fired = false;
            processed = false;
        }
    }
}
