/*
 * Tracks one combatant's damage totals and status effects. Each State in alteredStates has a fill
 * from 0 to 4, and it counts as active only at fill 4. DetermineDamage may raise an inflicted
 * state to full fill. ApplyDamage then adds up the damage, removes cured states and adds or
 * strengthens inflicted ones. activeStates is a cached list that ApplyDamage, AddState,
 * RemoveState and ClearStates rebuild after their changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using ValsaRel;

namespace PrineFen {
    public class BattleStatus
    {
        public int hp;
        public int mp;
        public int currentHpDamage;
        public int currentMpDamage;
        public int currentWeaponDamage;
        public int currentShieldDamage;
        public int currentArmorDamage;
        public int currentHelmetDamage;

        private List<State> alteredStates;
        private List<State> activeStates;

        public BattleStatus()
        {
            alteredStates = new List<State>();
            activeStates = new List<State>();
        }

        /// <summary>
        /// Returns the first altered state with this id, or null if there is none. GetStateFill
        /// below uses the same search but returns 0 when nothing matches.
        /// </summary>
        public State GetState(int id)
        {
            foreach (State state in alteredStates)
            {
                if (state.id==id)
                {
                    return state;
                }
            }
            return null;
        }

        public int GetStateFill(int id)
        {
            foreach (State state in alteredStates)
            {
                if (state.id == id)
                {
                    return state.fill;
                }
            }
            return 0;
        }

        /// <summary>
        /// Each inflicted state succeeds with a 25% chance per fill point. Fill 1 passes when
        /// rng.Next(100) &lt; 25, and fill 4 or more always passes. A state that succeeds has its
        /// fill set to 4.
        /// </summary>
        public void DetermineDamage(Game game, Damage damage, HTRandom rng)
        {
            for(int i=0; i<damage.inflictedStates.Count; i++)
            {
                var item = damage.inflictedStates[i];
                if(rng.Next(100) < 25 * item.fill)
                {
                    item.fill = 4;
                    // Writing item back keeps the change when the list holds value-type elements,
                    // because item is then a copy.
                    damage.inflictedStates[i] = item;
                }
            }
        }

        public void ApplyDamage(Game game, Damage damage, HTRandom rng)
        {
            currentHpDamage += damage.HpDamage;
            currentMpDamage += damage.MpDamage;
            currentWeaponDamage += damage.WeaponDamage;
            currentArmorDamage += damage.ArmorDamage;
            currentShieldDamage += damage.ShieldDamage;
            currentHelmetDamage += damage.HelmetDamage;

            // Cures run before inflictions, so a state that is both cured and inflicted in one
            // Damage comes back as a new State. If the state is absent, GetState gives null and
            // Remove changes nothing.
            foreach (StateChange state in damage.curedStates)
            {
                var toRemove = GetState(state.id);
                alteredStates.Remove(toRemove);
            }

            for (int i = 0; i < damage.inflictedStates.Count; i++)
            {
                var state = damage.inflictedStates[i];
                
                // A state that is already present keeps its object and adds the new fill.
                // Otherwise a new State is built from the database data for that id.
                var toAdd = GetState(state.id);
                if (toAdd == null)
                {
                    toAdd = new State(game, ((Jalvelio)game).db.StateData(state.id));
                    toAdd.Initialize();
                    alteredStates.Add(toAdd);
                }

                // Fill is capped at 4, so 3 + 2 becomes 4. Turns reset to 0 whenever the state
                // reaches or stays at full fill.
                toAdd.fill = Math.Min(4, toAdd.fill + state.fill);
                if (toAdd.fill == 4)
                {
                     toAdd.turns = 0;
                }
            }

            RefreshActiveStates();
        }

        public void RefreshActiveStates()
        {
            activeStates.Clear();
            foreach (State state in alteredStates)
            {
                if (state.fill == 4)
                {
                    activeStates.Add(state);
                }
            }
        }

        /// <summary>
        /// Returns the cached list itself. RefreshActiveStates clears and refills this same
        /// instance, so callers holding it see later changes.
        /// </summary>
        public List<State> ActiveStates()
        {
            return activeStates;
        }

        /// <summary>
        /// Scans alteredStates directly instead of the cache, so it does not depend on a refresh
        /// having run.
        /// </summary>
        public State ActiveState(int id)
        {
            foreach (State state in alteredStates)
            {
                if (state.fill==4 && state.id == id)
                {
                    return state;
                }
            }
            return null;
        }

        public bool IsStateActive(int id)
        {
            foreach (State state in alteredStates)
            {
                if (state.id == id && state.fill==4)
                {
                    return true;
                }
            }
            return false;
        }

        public void RemoveState(State state)
        {
            alteredStates.Remove(state);
            RefreshActiveStates();
        }

        public void AddState(State state)
        {
            alteredStates.Add(state);
            RefreshActiveStates();
        }

        public void ClearStates()
        {
            alteredStates.Clear();
            RefreshActiveStates();
        }
    }
}
