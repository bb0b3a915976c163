/*
 * Models one combat unit: its lasting growth (class base values plus float "Plus" accumulators,
 * rank bonuses, level, UP points and known skill ids), its equipment slots, and its behaviour in
 * battle on an isometric tile map. Every stat property is recomputed on each read from the class
 * base, the Plus field, equipped items and a chain of percentage factors from active states, and
 * keeps no cached value. In battle, SkillEffect and AttackEffect build a Damage value for a target
 * and battleStatus receives it. The pending HP, MP and equipment damage is then drained a little
 * on each 40 ms tic inside Update. Each frame, Update runs shaking, damage draining, tile
 * movement, path following, pose choice, animation upkeep and finally screen placement, in that
 * order. Before use in battle the component needs Initialize, LoadContent, LoadBattleContent with
 * party set, a map, and BattleInit to supply the random source.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using System;
using System.Collections.Generic;
using System.Linq;
using ValsaRel;

namespace PrineFen
{
    /// <summary>
    /// Actor in the game world.
    /// </summary>

    public class Character : DrawableGameComponent
    {
        #region General Attributes
        /// <summary>
        /// Jump steps last 600 ms, against 300 ms for a flat step; Walk switches movementDurationMs
        /// to this value whenever the terrain height changes by more than 1 between the two tiles.
        /// </summary>
        private const int defaultJumpDuration = 600;
        /// <summary>
        /// Duration of one step on flat or gently sloped ground; Walk also resets
        /// movementDurationMs to this value before it decides whether the step is a jump.
        /// </summary>
        private const int defaultMovementDuration = 300;

        /// <summary>
        /// Owning party: its alliance id selects the team circle and tombstone animations in
        /// LoadBattleContent, its control type decides whether IsActiveBattler shows an arrow, and
        /// it receives battle points on death, so it must be set before battle content is loaded.
        /// </summary>
        public Party party;
        /// <summary>
        /// Both constructors set this to true, so a newly generated or loaded character starts out
        /// chosen for battle.
        /// </summary>
        public bool selectedForBattle;

        public int id;
        public string name;
        public CharacterClass characterClass;

        /// <summary>
        /// Rank widens the random bonus rolled in the generating constructor (0 to rank tenths of
        /// each class base) and raises Cost by 12.5% per rank.
        /// </summary>
        public int rank;
        public int level = 1;
        /// <summary>
        /// Experience toward the next level. Writes through Exp turn each full step above 25 into
        /// an in-battle level up, while the save-data constructor assigns the field directly and
        /// triggers none.
        /// </summary>
        public int exp = 0;
        /// <summary>
        /// Unspent development points: each level adds upIncrement(level), capped at 999.
        /// LearnSkill and LearnExtraSkills spend skill upCost from it, and ApplyDevelopment
        /// subtracts the total used for stat increments.
        /// </summary>
        public int up = 10;

        /// <summary>
        /// Portrait loaded in LoadContent from a path built from the class name; null until then.
        /// </summary>
        private Texture2D face;

        /// <summary>
        /// Comparison for List.Sort by ascending nextActionTime, so the character whose next action
        /// comes soonest sorts first; equal times compare as 0, and List.Sort does not keep their
        /// previous order.
        /// </summary>
        public static int SortByNextActionTime(Character a, Character b)
        {
            if (a.nextActionTime < b.nextActionTime)
                return -1;
            else if (a.nextActionTime > b.nextActionTime)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Ascending by level, using the same three-way pattern as SortByNextActionTime.
        /// </summary>
        public static int SortByLevel(Character a, Character b)
        {
            if (a.level < b.level)
                return -1;
            else if (a.level > b.level)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Orders by the id of the character class, so units of one class end up next to each
        /// other.
        /// </summary>
        public static int SortByClass(Character a, Character b)
        {
            if (a.characterClass.id < b.characterClass.id)
                return -1;
            else if (a.characterClass.id > b.characterClass.id)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Ascending by rank.
        /// </summary>
        public static int SortByRank(Character a, Character b)
        {
            if (a.rank < b.rank)
                return -1;
            else if (a.rank > b.rank)
                return 1;
            else
                return 0;
        }

        /// <summary>
        /// Accumulated additions to each class base stat. They are floats so that fractional growth
        /// from repeated 3–5% multipliers is not lost between levels; every stat getter truncates
        /// base plus this value to int before adding equipment. They start equal to the rank
        /// bonuses and are changed by SetLevel, InBattleLevelUp and ApplyDevelopment.
        /// </summary>
        public float maxHpPlus = 0;
        public float maxMpPlus = 0;
        public float strengthPlus = 0;
        public float intelligencePlus = 0;
        public float resistPlus = 0;
        public float accuracyPlus = 0;
        public float dexterityPlus = 0;
        public float speedPlus = 0;
        public float vitalityPlus = 0;


        /// <summary>
        /// Random rank bonuses, rolled once in the generating constructor as rng.Next(1 + rank)
        /// tenths of the class base: with rank 2 and a base strength of 40, the roll 0, 1 or 2
        /// gives 0, 4 or 8. They are copied into the Plus fields and also kept on their own, and
        /// the save constructor restores them separately.
        /// </summary>
        public float maxHpRankBonus = 0;
        public float maxMpRankBonus = 0;
        public float strengthRankBonus = 0;
        public float intelligenceRankBonus = 0;
        public float resistRankBonus = 0;
        public float accuracyRankBonus = 0;
        public float dexterityRankBonus = 0;
        public float speedRankBonus = 0;
        public float vitalityRankBonus = 0;

        /// <summary>
        /// Slots follow the order of the class defaultEquipment list. Weapon, Shield, Armor and
        /// Helmet read indexes 0 to 3 directly and GetExtraEquipment writes a weapon into index 0,
        /// so the class data must list those slots first and in that order.
        /// </summary>
        public List<EquipmentSlot> equipmentSlots;
        /// <summary>
        /// Reused buffer behind the Protections property, cleared and refilled on every read, so a
        /// list obtained from Protections changes its content the next time any member reads the
        /// property.
        /// </summary>
        private List<Protection> protections;

        /// <summary>
        /// Ids of known skills in learning order; SkillIds filters this list by category, and the
        /// save constructor fills it from a copy of the saved list.
        /// </summary>
        private List<int> skillIds;

        /// <summary>
        /// HP, MP and every stat getter read battleStatus, which both constructors create before
        /// they first use these values.
        /// </summary>
        public int HP
        {
            get
            {
                return this.battleStatus.hp;
            }
        }

        public int MP
        {
            get
            {
                return this.battleStatus.mp;
            }
        }

        public int UP
        {
            get
            {
                return this.up;
            }
        }

        public int Exp
        {
            get
            {
                return this.exp;
            }
            set
            {
                this.exp = value;
                // Each pass removes 25 and raises the level by one, so one large gain can trigger
                // several level ups: setting 60 levels up at 60 (leaving 35) and again at 35
                // (leaving 10). A value of exactly 25 is not converted, because the test is
                // strictly greater.
                while (this.exp > 25) //level up
                {
                    this.InBattleLevelUp();
                    this.exp -= 25;
                }
            }
        }

        #endregion General Attributes
        #region Stats
        // These 9 properties are the current values of the attribute, accounting for character class and level, equipment bonuses and state modifiers.
        // We set an arbitrary limit at 9999 for HP and 999 for all other stats, and 0 if they are negative.
        public int MaxHP
        {
            get
            {
                // The class base value plus maxHpPlus is truncated to int, flat bonuses from every
                // filled slot are added, then each active state's maxHpF is applied as a
                // percentage, truncating after each state. Example: base 100 and plus 20.7 give
                // 120, armor +30 gives 150, a state at 80 gives 120 and a second state at 50 gives
                // 60.
                int maxHp = (int)(this.characterClass.maxHp + this.maxHpPlus);
                foreach (EquipmentSlot slot in equipmentSlots)
                {
                    if (slot.equippedObject != null)
                        maxHp += slot.equippedObject.MaxHpPlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    // A factor of 100 leaves the value unchanged; because truncation happens after
                    // each state, several states together can lose a point more than one combined
                    // percentage would.
                    maxHp = (int)(maxHp * (((Jalvelio)this.Game).db.StateData(state.id)).maxHpF / 100);
                }
                return Math.Max(0, Math.Min(maxHp, 9999));
            }
        }
        public int MaxMP
        {
            get
            {
                // Same steps as MaxHP using maxMpPlus, the items' MaxMpPlus and the states'
                // maxMpF; UpdateDamage clamps mp to this result while draining MP damage and skill
                // costs.
                int maxMp = (int)(this.characterClass.maxMp + this.maxMpPlus);
                foreach (EquipmentSlot slot in equipmentSlots)
                {
                    if (slot.equippedObject != null)
                        maxMp += slot.equippedObject.MaxMpPlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    maxMp = (int)(maxMp * (((Jalvelio)this.Game).db.StateData(state.id)).maxMpF / 100);
                }
                return Math.Max(0, Math.Min(maxMp, 999));
            }
        }
        public int Strength
        {
            get
            {
                // Strength feeds Power for every weapon category in the switch, with Gun giving it
                // only a quarter weight, and feeds skill formulas through strenghtF; equipment
                // adds to it through StrenghtPlus.
                int strength = (int)(this.characterClass.strength + this.strengthPlus);
                foreach (EquipmentSlot slot in equipmentSlots)
                {
                    if (slot.equippedObject != null)
                        strength += slot.equippedObject.StrenghtPlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    strength = (int)(strength * (((Jalvelio)this.Game).db.StateData(state.id)).strengthF / 100);
                }
                return Math.Max(0, Math.Min(strength, 999));
            }
        }
        public int Intelligence
        {
            get
            {
                // Intelligence is used only by skill formulas through mindF; it does not enter
                // Power or any defence.
                int intelligence = (int)(this.characterClass.intelligence + this.intelligencePlus);
                foreach (EquipmentSlot slot in equipmentSlots)
                {
                    if (slot.equippedObject != null)
                        intelligence += slot.equippedObject.IntelligencePlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    intelligence = (int)(intelligence * (((Jalvelio)this.Game).db.StateData(state.id)).intelligenceF / 100);
                }
                return Math.Max(0, Math.Min(intelligence, 999));
            }
        }
        public int Accuracy
        {
            get
            {
                // Accuracy is the main input of Power for guns (75%); otherwise it counts only
                // through a skill's accuracyF.
                int accuracy = (int)(this.characterClass.accuracy + this.accuracyPlus);
                foreach (EquipmentSlot slot in equipmentSlots)
                {
                    if (slot.equippedObject != null)
                        accuracy += slot.equippedObject.AccuracyPlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    accuracy = (int)(accuracy * (((Jalvelio)this.Game).db.StateData(state.id)).accuracyF / 100);
                }
                return Math.Max(0, Math.Min(accuracy, 999));
            }
        }
        public int Dexterity
        {
            get
            {
                // Dexterity enters Power for most weapon categories and, in GetEvadeRate, sets the
                // evasion ratio between the target and the attacker.
                int dexterity = (int)(this.characterClass.dexterity + this.dexterityPlus);
                foreach (EquipmentSlot slot in equipmentSlots)
                {
                    if (slot.equippedObject != null)
                        dexterity += slot.equippedObject.DexterityPlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    dexterity = (int)(dexterity * (((Jalvelio)this.Game).db.StateData(state.id)).dexterityF / 100);
                }
                return Math.Max(0, Math.Min(dexterity, 999));
            }
        }
        public int Vitality
        {
            get
            {
                // Vitality is subtracted, together with PDef, from physical HP and MP damage in
                // SkillEffect and from all plain attack damage in AttackEffect.
                int vitality = (int)(this.characterClass.vitality + this.vitalityPlus);
                foreach (EquipmentSlot slot in equipmentSlots)
                {
                    if (slot.equippedObject != null)
                        vitality += slot.equippedObject.VitalityPlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    vitality = (int)(vitality * (((Jalvelio)this.Game).db.StateData(state.id)).vitalityF / 100);
                }
                return Math.Max(0, Math.Min(vitality, 999));
            }
        }
        public int Resist
        {
            get
            {
                // Resist is subtracted, together with MDef, from the damage of skills whose
                // attackF is not positive.
                int resist = (int)(this.characterClass.resist + this.resistPlus);
                foreach (EquipmentSlot slot in equipmentSlots)
                {
                    if (slot.equippedObject != null)
                        resist += slot.equippedObject.ResistPlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    resist = (int)(resist * (((Jalvelio)this.Game).db.StateData(state.id)).resistF / 100);
                }
                return Math.Max(0, Math.Min(resist, 999));
            }
        }
        public int Speed
        {
            get
            {
                // Speed divides the fixed constants in BattleInit and ApplyActionDelay, so a
                // higher value gives smaller delays and earlier actions.
                int speed = (int)(this.characterClass.speed + this.speedPlus);
                foreach (EquipmentSlot slot in equipmentSlots)
                {
                    if (slot.equippedObject != null)
                        speed += slot.equippedObject.SpeedPlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    speed = (int)(speed * (((Jalvelio)this.Game).db.StateData(state.id)).speedF / 100);
                }
                return Math.Max(0, Math.Min(speed, 999));
            }
        }

        public int Power
        {
            get
            {
                // Stats are blended with weights set by the equipped weapon's category, the blend
                // is truncated, and the weapon's attack is added: a Katana with Strength 50 and
                // Dexterity 30 gives 0.6*50 + 0.4*30 = 42, plus Attack. A category outside the
                // switch contributes only the weapon attack. Weapon is never null here, because
                // its getter falls back to a newly built id 0 weapon.
                float power = 0;
                switch (Weapon.Category)
                {
                    case WeaponCategory.Straight:
                        power = 0.5f * Strength + 0.5f * Dexterity;
                        break;
                    case WeaponCategory.Bow:
                        power = 0.8f * Strength + 0.2f * Dexterity;
                        break;
                    case WeaponCategory.Fig:
                        power = 1.0f * Strength;
                        break;
                    case WeaponCategory.Katana:
                        power = 0.6f * Strength + 0.4f * Dexterity;
                        break;
                    case WeaponCategory.Gun:
                        power = 0.75f * Accuracy + 0.25f * Strength;
                        break;
                    case WeaponCategory.Throw:
                        power = 0.70f * Strength + 0.3f * Dexterity;
                        break;
                    default:
                        power = 0.0f;
                        break;
                }
                return (int)power + this.Weapon.Attack;
            }
        }
        #endregion Stats

        #region Equipment
        /// <summary>
        /// Slot 0 holds the weapon. An empty slot yields a new Weapon built from WeaponData(0) on
        /// every read, an id that CanEquip accepts for any class; because that fallback is a fresh
        /// object, anything set on it, such as health, lasts only for that read.
        /// </summary>
        public Weapon Weapon //Equipped weapon
        {
            get
            {
                if (this.equipmentSlots[0].equippedObject != null)
                    return (Weapon)this.equipmentSlots[0].equippedObject;
                else
                    return new Weapon(((Jalvelio)Game).db.WeaponData(0), this.Game); //return a null weapon if no weapon is equipped
            }
        }
        /// <summary>
        /// Slot 1 cast to Protection; null when empty, which SkillEffect checks before it assigns
        /// shield crush damage.
        /// </summary>
        public Protection Shield //Equipped shield
        {
            get
            {
                if (this.equipmentSlots[1].equippedObject != null)
                    return (Protection)this.equipmentSlots[1].equippedObject;
                else
                    return null;
            }
        }
        /// <summary>
        /// Slot 2, with the same rules as Shield.
        /// </summary>
        public Protection Armor //Equipped armor
        {
            get
            {
                if (this.equipmentSlots[2].equippedObject != null)
                    return (Protection)this.equipmentSlots[2].equippedObject;
                else
                    return null;
            }
        }
        /// <summary>
        /// Slot 3, with the same rules as Shield.
        /// </summary>
        public Protection Helmet //Equipped helmet
        {
            get
            {
                if (this.equipmentSlots[3].equippedObject != null)
                    return (Protection)this.equipmentSlots[3].equippedObject;
                else
                    return null;
            }
        }
        /// <summary>
        /// Collects the Protection held in any slot, including later slots such as accessories when
        /// they hold Protection objects. PDef, MDef, Evasion, ExpMultiplier, ElementalAffinity,
        /// StateResistance, WalkRange, Jump and AutoStatesIds all iterate it.
        /// </summary>
        public List<Protection> Protections //List of equipped protection objects (shield, armor, helmet)
        {
            get
            {
                this.protections.Clear();
                foreach (EquipmentSlot slot in this.equipmentSlots)
                {
                    if (slot.equippedObject != null && slot.equippedObject is Protection)
                    {
                        this.protections.Add((Protection)slot.equippedObject);
                    }
                }
                return this.protections;
            }
        }
        /// <summary>
        /// The weapon attack alone, without the stat blend that Power adds.
        /// </summary>
        public int Attack
        {
            get
            {
                return this.Weapon.Attack;
            }
        }
        /// <summary>
        /// Sum of PDef over the equipped protections; empty slots add nothing, so a character with
        /// no armor has 0.
        /// </summary>
        public int PDef //Total physical defense
        {
            get
            {
                int pdef = 0;
                foreach (Protection protection in this.Protections)
                {
                    pdef += protection.PDef;
                }
                return pdef;
            }
        }
        public int MDef //Total magical defense
        {
            get
            {
                int mdef = 0;
                foreach (Protection protection in this.Protections)
                {
                    mdef += protection.MDef;
                }
                return mdef;
            }
        }
        public int Evasion //Total evasion
        {
            get
            {
                int evasion = 0;
                foreach (Protection protection in this.Protections)
                {
                    evasion += protection.Eva;
                }
                return evasion;
            }
        }
        /// <summary>
        /// Each protection flagged doubleExp doubles the multiplier again, so two such items give 4
        /// and three give 8.
        /// </summary>
        public int ExpMultiplier //exp multiplier, 2 if one of the protection objects has a "double exp" property
        {
            get
            {
                int mult = 1;
                foreach (Protection protection in this.Protections)
                {
                    if (((Jalvelio)this.Game).db.ProtectionData(protection.id).doubleExp)
                        mult = 2 * mult;
                }
                return mult;
            }
        }

        /// <summary>
        /// returns the weapon's hit rate, modified by states
        /// </summary>
        public int HitRate
        {
            get
            {
                // The weapon's hit rate scaled by each active state's hitRateF percentage.
                // SkillEffect multiplies physical skill hit rates by this value, and AttackEffect
                // compares it against rng.Next(100).
                int hitRate = this.Weapon.HitRate;
                foreach (State state in battleStatus.ActiveStates())
                {
                    hitRate = (int)(hitRate * (((Jalvelio)this.Game).db.StateData(state.id)).hitRateF / 100);
                }
                return hitRate;
            }
        }

        public bool HasJumpAttack
        {
            get
            {
                return this.Weapon.JumpAttack;
            }
        }

        public int MaxAttackHeight
        {
            get
            {
                return this.Weapon.MaxAttackHeight;
            }
        }

        public int MinAttackHeight
        {
            get
            {
                return this.Weapon.MinAttackHeight;
            }
        }
        #endregion Equipment
        #region Static Attributes

        public int WalkRange
        {
            get
            {
                // Class walk range plus each protection's WalkRangePlus, then each active state's
                // walkRangeF percentage; floored at 0 with no upper cap, and the weapon does not
                // change it.
                int walkRange = this.characterClass.walkRange;
                foreach (Protection protection in this.Protections)
                {
                    walkRange += protection.WalkRangePlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    walkRange = (int)(walkRange * (((Jalvelio)this.Game).db.StateData(state.id)).walkRangeF / 100);
                }
                return Math.Max(0, walkRange); //return 0 if the value is negative
            }
        }
        public int Jump
        {
            get
            {
                // Same pattern as WalkRange using JumpPlus and jumpRangeF. This property is the
                // jump attribute, separate from the private jump field that holds the height of
                // the current arc.
                int jump = this.characterClass.jump;
                foreach (Protection protection in this.Protections)
                {
                    jump += protection.JumpPlus();
                }
                foreach (State state in battleStatus.ActiveStates())
                {
                    jump = (int)(jump * (((Jalvelio)this.Game).db.StateData(state.id)).jumpRangeF / 100);
                }
                return Math.Max(0, jump); //return 0 if the value is negative
            }
        }
        #endregion Static Attributes
        #region Screen Properties

        public Texture2D Face
        {
            get
            {
                return this.face;
            }
        }

        /// <summary>
        /// Tile position that changes only when a step completes; realPosition is interpolated from
        /// it during the step, and the draw depth is computed from it.
        /// </summary>
        private Vector2 mapPosition; //exact position in map coordinates
        public Vector2 realPosition; //real position, taking movements into account

        public Vector2 MapPositionVector
        {
            get
            {
                return this.mapPosition;
            }
            set
            {
                // Assigning through the property also snaps realPosition, so placing a character
                // moves its drawn position at once instead of sliding it there.
                this.mapPosition = value;
                this.realPosition = this.mapPosition;
            }
        }

        public Point MapPosition
        {
            get
            {
                // Point form of mapPosition, used for adjacency, attack direction and the map's
                // attack checks.
                return Iso.ToPoint(this.MapPositionVector);
            }
        }

        /// <summary>
        /// Facing stored as an int from 0 to 3 and cast to Direction. GetAttackDirection treats
        /// (orientation + 2) % 4 as the opposite facing, and pose drawing adds the camera rotation
        /// before taking the result modulo 4.
        /// </summary>
        public int orientation;
        public int savedOrientation;

        private int screenX; //screen x position of the upper left corner of the tile, depends on map height and elevation
        private int screenY; //screen y position of the upper left corner of the tile, depends on map height and elevation
        /// <summary>
        /// Draw depth from Iso.toScreenZ; UpdateScreenProperties adds a fixed offset on top of it
        /// for each drawn layer.
        /// </summary>
        private int screenZ;

        private int shakeOffset; //horizontal offset used when the character is shaking after being damaged
        /// <summary>
        /// Counts down from 250 ms after Shake; the offset fades out over the last 200 ms.
        /// </summary>
        private float shakeRemainingTimeMs;

        public GameMap map;
        private float movementElapsedTimeMs; //time elapsed since we started the current movement (and pose animation), in milliseconds
        private int movementDurationMs = defaultMovementDuration; //duration of the current movement, in milliseconds
        private MovementStatus movementStatus; //status of the character when it's moving
        private MovementStatus nextMovementStatus; //status to apply once the current movement is over

        /// <summary>
        /// Displacement for one step: a unit vector from Walk or any vector from RawMove. The zero
        /// vector makes IsMoving false and lets a new step start.
        /// </summary>
        public Vector2 movement; //Current movement vector of the character
        /// <summary>
        /// Queue of waypoints consumed from the front by UpdatePathMovement; SetPath appends to it,
        /// and BattleInit replaces it with an empty list.
        /// </summary>
        private List<Vector2> path; //path to the end destination, in exact coordinates

        private bool jumping; //true if there is an elevation/depression on the border of the movement tile
        /// <summary>
        /// Walk sets it to the full height difference when moving up, to half its size when moving
        /// down, and to 0 for flying classes; RawMove copies its jump argument.
        /// </summary>
        private float jump; //if jumping is true, jump = +abs(height) if the tile is a step, or = +abs(height)/2 if it's a slope

        /// <summary>
        /// Vertical offset of the jump arc, computed each frame in UpdatePositionAndMovementStatus
        /// and added to the tile height for both screen coordinates.
        /// </summary>
        private float jump_height;
        private float height_diff; //current height difference between the source and destination tile
        private float step_height; //current height offset applied while walking without jumping

        #endregion Screen Properties
        #region Animations
        public bool IsPlaying
        {
            get
            {
                // Reports whether anything is still animating: a pose other than idle, guard or
                // tombstone that has not ended, any added animation or popup, or HP damage still
                // being drained. Pending MP damage is not considered.
                bool playing = false;

                if (this.characterPose != this.characterClass.idleAnimation && this.characterPose != this.characterClass.guardAnimation && this.characterPose != this.tombStone)
                    playing |= !this.characterPose.ended;
                foreach (Animation animation in animations)
                {
                    playing |= animation.IsPlaying;
                }
                foreach (PopupAnimation popupAnimation in popupAnimations)
                {
                    playing |= popupAnimation.IsPlaying;
                }
                playing |= (this.battleStatus.currentHpDamage != 0);
                return playing;
            }
        }
        /// <summary>
        /// Animation currently drawn for the body: one of the class animations or the tombstone,
        /// chosen by StartPose and UpdatePose.
        /// </summary>
        public Animation characterPose;
        public Animation tombStone;
        public Animation shadow;
        /// <summary>
        /// Created by ShowDefensiveStance and cleared by HideDefensiveStance; every use checks it
        /// for null.
        /// </summary>
        public DefensiveStanceIndicator defensiveStanceIndicator;
        public Animation teamIndicator;
        public Animation activeIndicatorBack;
        public Animation activeIndicatorFront;
        /// <summary>
        /// Created by ShowArrowIndicator and set to null by HideArrowIndicator, so the code that
        /// touches it checks for null first.
        /// </summary>
        public ArrowIndicatorPopupAnimation arrowIndicator;
        public Animation thinkingIndicator;
        /// <summary>
        /// The thinking animation exists from LoadBattleContent onward; only this flag decides
        /// whether Draw shows it.
        /// </summary>
        public bool showThinkingIndicator;
        public Animation talkingIndicator;
        public LifeIndicator lifeIndicator;
        /// <summary>
        /// Index of the active state whose icon Draw shows. CycleShownState advances it and Draw
        /// takes it modulo the state count, so it stays usable when the state list shrinks.
        /// </summary>
        public int shownState;
        /// <summary>
        /// Short-lived animations started by AddAnimation; UpdateAnimations disposes and removes
        /// each one once it stops playing. popupAnimations follows the same rule.
        /// </summary>
        private List<Animation> animations;
        private List<PopupAnimation> popupAnimations;
        #endregion Animations
        #region Battle Stuff

        /// <summary>
        /// Holds current hp and mp, the pending damage counters drained by UpdateDamage, and the
        /// list of active states that every stat getter reads.
        /// </summary>
        public BattleStatus battleStatus;

        public int burialTimeout; //Time until the character is buried, in ms
        public int burialTimeoutMax; //Time until the character cannot be revived, in ms
        /// <summary>
        /// While buried, Draw skips the body pose, the team circle and the shadow.
        /// </summary>
        public bool buried;

        /// <summary>
        /// Scheduling clock: BattleInit seeds it, ApplyActionDelay adds to it after each action,
        /// and SortByNextActionTime ranks characters by it.
        /// </summary>
        public float nextActionTime;
        public BattleAction action;
        /// <summary>
        /// Random source supplied by BattleInit. SkillEffect, AttackEffect, DetermineDamage and
        /// ApplyDamage use it, so they need BattleInit to have run first.
        /// </summary>
        private HTRandom rng;

        private const int damageTic = 40; //Damage tic duration used for drawing damage effects, in ms
        /// <summary>
        /// Leftover time shorter than one tic, carried into the next frame so the drain rate does
        /// not depend on frame length: at about 16.7 ms per frame, a tic fires every second or
        /// third frame.
        /// </summary>
        private float damageElapsedTime; //Elapsed time since the last damage tic

        /// <summary>
        /// UpdatePose makes the current pose blink while this is true.
        /// </summary>
        public bool targeted; // On player's turn, the target to attack, if any

        private bool isActiveBattler; // True if it's this character's turn to play
        public bool IsActiveBattler
        {
            get
            {
                return this.isActiveBattler;
            }
            set
            {
                // The setter has side effects. For player-controlled parties, true shows the arrow
                // indicator suspended for 2000 and false removes it; for other parties only the
                // flag is stored. party must be set.
                this.isActiveBattler = value;
                if (Party.IsPlayer(this.party.partyControl)) //Only players get an arrow indicator
                {
                    if (value == true)
                        this.ShowArrowIndicator(2000);
                    else
                        this.HideArrowIndicator();
                }
            }
        }

        public bool IsDead
        {
            get
            {
                // UpdateDamage clamps hp at 0 while draining, so equality is enough to detect
                // death.
                return HP == 0;
            }
        }
        public bool IsAlive
        {
            get
            {
                return HP > 0;
            }
        }
        public bool Surrendered
        {
            get
            {
                return party.Surrendered;
            }
        }

        public int Cost //Cost of the character's reinforcement (respawn)
        {
            get
            {
                // 200, scaled by 1 + rank/8 and by (0.5 + 0.5*level)^1.5, then truncated: rank 0
                // at level 1 costs 200, and rank 2 at level 5 gives 200 * 1.25 * 3^1.5 ≈ 1299.
                return (int)(200 * (1 + rank * 0.125) * Math.Pow(0.5 + 0.5 * level, 1.5));
            }
        }

        public int storedExp;

        /// <summary>
        /// BattleInit resets this to -1.
        /// </summary>
        public int lastSkillsPage;

        /// <summary>
        /// BattleInit resets it to 1 each battle; ShouldCounterattack requires it to be positive.
        /// </summary>
        public int counterattacks; // 1 by default

        /// <summary>
        /// Reused buffer returned by AutoStatesIds; its content is rebuilt on every call.
        /// </summary>
        private List<int> autoStatesIds;
        /// <summary>
        /// Taken from the game services in Initialize; Draw and InitBlink need it.
        /// </summary>
        private SpriteBatch spriteBatch;
        #endregion Battle Stuff

        /// <summary>
        /// Creates a new character.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <param name="level"></param>
        /// <param name="rank"></param>
        public Character(Game game, int id, CharacterClassData data, int level, int rank, HTRandom rng)
            : base(game)
        {
            // The rng parameter is used only during construction; the random source for battle is
            // set later by BattleInit.
            this.id = id;
            this.rank = rank;
            this.characterClass = new CharacterClass(game, data);
            this.protections = new List<Protection>();
            this.autoStatesIds = new List<int>();
            this.animations = new List<Animation>();
            this.popupAnimations = new List<PopupAnimation>();

            this.equipmentSlots = new List<EquipmentSlot>();
            this.skillIds = new List<int>();

            // The name is drawn from the name list for the gender; any gender other than Male uses
            // the female list.
            if (data.gender == Gender.Male)
                this.name = ((Jalvelio)this.Game).db.maleNames[rng.Next(((Jalvelio)this.Game).db.maleNames.Count)];
            else
                this.name = ((Jalvelio)this.Game).db.femaleNames[rng.Next(((Jalvelio)this.Game).db.femaleNames.Count)];

            // Nine separate rolls, one per stat, so the rank bonuses are independent of each
            // other.
            this.maxHpRankBonus = rng.Next(1 + this.rank) * 0.1f * this.characterClass.maxHp;
            this.maxMpRankBonus = rng.Next(1 + this.rank) * 0.1f * this.characterClass.maxMp;
            this.strengthRankBonus = rng.Next(1 + this.rank) * 0.1f * this.characterClass.strength;
            this.intelligenceRankBonus = rng.Next(1 + this.rank) * 0.1f * this.characterClass.intelligence;
            this.accuracyRankBonus = rng.Next(1 + this.rank) * 0.1f * this.characterClass.accuracy;
            this.dexterityRankBonus = rng.Next(1 + this.rank) * 0.1f * this.characterClass.dexterity;
            this.vitalityRankBonus = rng.Next(1 + this.rank) * 0.1f * this.characterClass.vitality;
            this.resistRankBonus = rng.Next(1 + this.rank) * 0.1f * this.characterClass.resist;
            this.speedRankBonus = rng.Next(1 + this.rank) * 0.1f * this.characterClass.speed;

            // The Plus fields start from the rank bonus, so SetLevel's compounding growth
            // multiplies base plus bonus.
            this.maxHpPlus = this.maxHpRankBonus;
            this.maxMpPlus = this.maxMpRankBonus;
            this.strengthPlus = this.strengthRankBonus;
            this.intelligencePlus = this.intelligenceRankBonus;
            this.accuracyPlus = this.accuracyRankBonus;
            this.dexterityPlus = this.dexterityRankBonus;
            this.vitalityPlus = this.vitalityRankBonus;
            this.resistPlus = this.resistRankBonus;
            this.speedPlus = this.speedRankBonus;

            // Reset to level 1 and 10 UP so that SetLevel replays growth and UP gains from level 2
            // up to the requested level.
            this.up = 10;
            this.level = 1;
            // Only level-1 skills are added here; SetLevel adds those for levels 2 through the
            // target.
            foreach (Learning skill in data.defaultSkills)
            {
                if (skill.level == 1)
                    skillIds.Add(skill.skillId);
            }

            // The order matters. Default slots must exist before extra equipment fills them.
            // SetLevel must run before GetExtraEquipment, which picks items by level, and before
            // LearnExtraSkills, which spends the UP gained while levelling. battleStatus must
            // exist before auto states are added and MaxHP and MaxMP are read.
            this.GetDefaultEquipment(data);
            this.SetLevel(level);
            this.GetExtraEquipment(rng);
            this.LearnExtraSkills(rng);

            // Auto states are applied before hp and mp are filled, so the character starts at a
            // maximum already changed by those states.
            this.battleStatus = new BattleStatus();
            this.AddAllAutoStates();
            this.battleStatus.hp = this.MaxHP;
            this.battleStatus.mp = this.MaxMP;
            this.selectedForBattle = true;
        }

        /// <summary>
        /// Create a character from data saved in the game data file.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="data"></param>
        public Character(Game game, CharacterSavedata data)
            : base(game)
        {
            this.protections = new List<Protection>();
            this.autoStatesIds = new List<int>();
            this.animations = new List<Animation>();
            this.popupAnimations = new List<PopupAnimation>();

            this.id = data.id;
            // The class is rebuilt from the saved class id; no growth is replayed, because the
            // saved Plus values already include it.
            this.characterClass = new CharacterClass(game, ((Jalvelio)this.Game).db.CharacterClassData(data.classId));
            this.rank = data.rank;
            // Copied so that later learning does not write into the save data's list.
            this.skillIds = new List<int>(data.skills);
            this.name = data.name;
            this.level = data.level;
            this.exp = data.exp;
            this.up = data.up;
            this.maxHpPlus = data.hpPlus;
            this.maxMpPlus = data.mpPlus;
            this.strengthPlus = data.strenghtPlus;
            this.intelligencePlus = data.magicPlus;
            this.resistPlus = data.resistPlus;
            this.accuracyPlus = data.accuracyPlus;
            this.dexterityPlus = data.dexterityPlus;
            this.speedPlus = data.speedPlus;
            this.vitalityPlus = data.vitalityPlus;
            this.maxHpRankBonus = data.maxHpRankBonus;
            this.maxMpRankBonus = data.maxMpRankBonus;
            this.strengthRankBonus = data.strengthRankBonus;
            this.intelligenceRankBonus = data.intelligenceRankBonus;
            this.resistRankBonus = data.resistRankBonus;
            this.accuracyRankBonus = data.accuracyRankBonus;
            this.dexterityRankBonus = data.dexterityRankBonus;
            this.speedRankBonus = data.speedRankBonus;
            this.vitalityRankBonus = data.vitalityRankBonus;

            this.equipmentSlots = new List<EquipmentSlot>();
            // Working copy, so matched items can be removed without changing the save data. Each
            // slot in the class layout takes the first remaining saved item of its type, which
            // lets several accessory slots receive different items in saved order. Saved items
            // with no slot of their type are ignored, and a slot with no saved item stays empty
            // whatever the class default is.
            List<EquipmentItemSavedata> itemSavedataList = new List<EquipmentItemSavedata>(data.equipmentItemSavedataList);
            foreach (EquipmentSlotData slotdata in ((Jalvelio)this.Game).db.CharacterClassData(this.characterClass.id).defaultEquipment)
            {
                EquipmentSlot slot = new EquipmentSlot(slotdata.equipmentType, null, slotdata.slotName);
                for (int i = 0; i < itemSavedataList.Count; i++)
                {
                    EquipmentItemSavedata itemSavedata = itemSavedataList[i];
                    if (itemSavedata.equipmentType == slotdata.equipmentType)
                    {
                        if (slotdata.equipmentType == EquipmentType.Weapon)
                            slot.equippedObject = new Weapon(((Jalvelio)this.Game).db.WeaponData(itemSavedata.id), this.Game) { health = itemSavedata.health };
                        else
                            slot.equippedObject = new Protection(((Jalvelio)this.Game).db.ProtectionData(itemSavedata.id), this.Game) { health = itemSavedata.health };
                        // Removing the match before breaking makes the next slot of the same type
                        // look at the following saved item.
                        itemSavedataList.RemoveAt(i);
                        break;
                    }
                }
                this.equipmentSlots.Add(slot);
            }

            this.battleStatus = new BattleStatus();
            this.AddAllAutoStates();
            // Saved hp and mp are restored as they were rather than refilled to the maximum.
            this.battleStatus.hp = data.hp;
            this.battleStatus.mp = data.mp;
            this.selectedForBattle = true;
        }

        public override void Initialize()
        {
            base.Initialize();
            // Fetched here rather than in the constructor; Draw and InitBlink depend on it.
            this.spriteBatch = (SpriteBatch)this.Game.Services.GetService(typeof(SpriteBatch));
        }

        protected override void LoadContent()
        {
            base.LoadContent();
            this.characterClass.Initialize();
            // Portrait path built from the class name.
            this.face = Game.Content.Load<Texture2D>("Resources/Pictures/Faces/" + this.characterClass.name);
        }

        public void LoadBattleContent()
        {
            // Creates the battle indicators. UpdateAnimations and Draw use several of them without
            // null checks, so this must run before the first battle frame, with party and its
            // alliance set.
            this.characterClass.LoadBattleContent();
            this.teamIndicator = new Animation(this.Game, this.Game.Content.Load<AnimationData>("XML/Animations/Circle-" + this.party.alliance.id)); this.teamIndicator.Initialize();
            this.activeIndicatorBack = new Animation(this.Game, this.Game.Content.Load<AnimationData>("XML/Animations/Active")); this.activeIndicatorBack.Initialize();
            this.activeIndicatorFront = new Animation(this.Game, this.Game.Content.Load<AnimationData>("XML/Animations/ActiveFront")); this.activeIndicatorFront.Initialize();
            this.thinkingIndicator = new Animation(this.Game, this.Game.Content.Load<AnimationData>("XML/Animations/thinking")); this.thinkingIndicator.Initialize();
            this.tombStone = new Animation(this.Game, this.Game.Content.Load<AnimationData>("XML/Animations/Tombstone-" + this.party.alliance.id)); this.tombStone.Initialize();
            this.shadow = new Animation(this.Game, this.Game.Content.Load<AnimationData>("XML/Animations/Shadow")); this.shadow.Initialize();
            this.lifeIndicator = new LifeIndicator(this.Game, this); lifeIndicator.Initialize();
        }

        public void InitBlink()
        {
            // Needs spriteBatch from Initialize and tombStone from LoadBattleContent.
            characterClass.idleAnimation.InitBlink(spriteBatch);
            characterClass.guardAnimation.InitBlink(spriteBatch);
            tombStone.InitBlink(spriteBatch);
        }

        /// <summary>
        /// Initialize the character before the start of a battle. Reset battle status, animation frame offset, current movement decision...
        /// </summary>
        /// <param name="rng"></param>
        /// <param name="options"></param>
        public void BattleInit(HTRandom rng, BattleOptions options)
        {
            this.rng = rng;
   

            this.movementStatus = MovementStatus.Idle;
            // A random starting frame keeps the idle animations of different characters out of
            // step with each other.
            this.characterClass.idleAnimation.frameOffset = rng.Next(this.characterClass.idleAnimation.frames);
            this.buried = false;
            // The maximum burial time comes from the battle options' RaiseTimeout.
            this.burialTimeoutMax = options.RaiseTimeout;
            this.counterattacks = 1;
            this.action = new BattleAction();

            // 100000 / Speed is an integer division done before the random fraction: with Speed 50
            // the span is 2000, and a roll of 37 gives 740.
            this.nextActionTime = 100000 / this.Speed * (rng.Next(100) / 100f); //random fraction of 100000 / speed, to spread the characters' first actions
            this.characterPose = this.characterClass.idleAnimation;
            // A fresh empty path, so waypoints left from an earlier battle are not followed.
            this.path = new List<Vector2>();

            this.lastSkillsPage = -1;
        }

        /// <summary>
        /// Reset battle status changes at the end of a battle.
        /// </summary>
        /// <param name="options"></param>
        public void BattleEnd(BattleOptions options)
        {
            //if battle is random encounter, restore HP and MP
            if (options.battleType == BattleType.RandomEncounter)
            {
                // Only random encounters refill HP and MP; other battle types keep the values at
                // the end of the battle.
                this.battleStatus.hp = this.MaxHP;
                this.battleStatus.mp = this.MaxMP;
            }
            // Goes through the property so that a player's arrow indicator is removed as well.
            this.IsActiveBattler = false;
            this.RemoveAllStatesExceptAuto();
        }
        /// <summary>
        /// Initialize the character for a new turn.
        /// </summary>
        public void TurnInit()
        {
            // The property setter shows the arrow indicator for players, and the previous action
            // is cleared so the new turn starts with none.
            this.IsActiveBattler = true;
            this.action.Clear();
            this.movementStatus = MovementStatus.Idle;
        }

        /// <summary>
        /// Set a guard after the character's initial movement.
        /// </summary>
        /// <param name="preActionPath">destination of the initial movement</param>
        /// <param name="guardDirection">direction of the guard</param>
        public void SetActionGuard(List<Point> preActionPath, Direction guardDirection)
        {
            // Each SetAction method clears the previous action first, so only the latest choice is
            // kept. The action type then drives counterattacks, guard damage reduction and the
            // delay in ApplyActionDelay.
            this.action.Clear();
            this.action.Guard(preActionPath, guardDirection);
        }

        /// <summary>
        /// Do nothing after the character's initial movement.
        /// </summary>
        /// <param name="preActionPath">destination of the initial movement</param>
        /// <param name="guardDirection">direction of the guard</param>
        public void SetActionSkip(List<Point> preActionPath, Direction guardDirection)
        {
            this.action.Clear();
            this.action.Skip(preActionPath, guardDirection);
        }

        /// <summary>
        /// Unequip the current weapon, then equip a new weapon after the initial movement.
        /// </summary>
        /// <param name="preActionPath"></param>
        /// <param name="guardDirection"></param>
        /// <param name="weaponId"></param>
        public void SetActionEquip(List<Point> preActionPath, Direction guardDirection, int weaponId, int weaponHealth)
        {
            this.action.Clear();
            this.action.Equip(preActionPath, guardDirection, weaponId, weaponHealth);
        }

        /// <summary>
        /// Prepare to leave the battle.
        /// </summary>
        public void SetActionQuit()
        {
            this.action.Clear();
            this.action.Quit();
        }

        /// <summary>
        /// Attack entities in the target area after the initial movement.
        /// </summary>
        /// <param name="areaCenter"></param>
        /// <param name="preActionPath"></param>
        /// <param name="direction"></param>
        public void SetActionAttack(Point areaCenter, List<Point> preActionPath, Direction direction)
        {
            this.action.Clear();
            this.action.Attack(areaCenter, preActionPath, direction);
        }

        /// <summary>
        /// Use a skill to hit entities in the target area after the initial movement.
        /// </summary>
        /// <param name="areaCenter"></param>
        /// <param name="direction"></param>
        /// <param name="skill"></param>
        /// <param name="preActionPath"></param>
        public void SetActionSkill(Point areaCenter, Direction direction, SkillData skill, List<Point> preActionPath)
        {
            this.action.Clear();
            this.action.Skill(areaCenter, direction, skill, preActionPath);
        }

        public void ApplyActionDelay()
        {
            // Adds a delay that depends on the action type, plus a normal delay of 100000 / Speed,
            // to nextActionTime; both are integer divisions. At Speed 50, Skip or Guard add 1600 +
            // 2000 = 3600, Attack adds 2000 + 2000 = 4000 and Skill adds 3000 + 2000 = 5000.
            // Action types outside the switch add only the normal 2000.
            float baseDelay = 0;
            switch (this.action.Type)
            {
                case BattleActionType.Skip:
                    baseDelay = 80000 / this.Speed;
                    break;
                case BattleActionType.Guard:
                    baseDelay = 80000 / this.Speed;
                    break;
                case BattleActionType.Attack:
                    baseDelay = 100000 / this.Speed;
                    break;
                case BattleActionType.Skill:
                    baseDelay = 150000 / this.Speed;
                    break;
            }
            float normalDelay = 100000 / this.Speed;
            this.nextActionTime += (baseDelay + normalDelay);
        }

        public Damage SkillEffect(Character user, SkillData skill, int targetsCount, Point userPosition, bool damageEstimation = false)
        {
            // Resolves one skill use against this character: hit roll, evade roll, HP and MP
            // amounts, then state and crush effects. With damageEstimation both rolls and the
            // variance are skipped, so a preview shows the unrandomised result together with the
            // chance.
            Damage damage = new Damage();
            // Physical skills (attackF > 0) scale the skill's hit rate by the user's HitRate as a
            // percentage, so 90 and 80 give 72. Other skills use their own rate and cannot be
            // evaded.
            int hitRate = skill.attackF > 0 ? (int)(skill.hitRate * user.HitRate / 100f) : skill.hitRate; //multiply hit rate by user's if it's a physical skill
            int evadeRate = skill.attackF > 0 ? this.GetEvadeRate(user, userPosition) : 0; //evade rate is computed from the target's position wrt the user (back, front, side attack)
            if (damageEstimation || rng.Next(100) < hitRate)
            {
                if (damageEstimation || rng.Next(100) >= evadeRate)
                {
                    #region Compute damage
                    // Weighted sum of the user's stats using percentage factors, multiplied by
                    // skill power and divided by 100 twice: power 100 with attackF 100 and user
                    // Power 50 gives 100 * 5000 / 10000 = 50.
                    float basedamage = skill.power * (
                           skill.attackF * user.Power +
                           skill.strenghtF * user.Strength +
                           skill.mindF * user.Intelligence +
                           skill.resistF * user.Resist +
                           skill.accuracyF * user.Accuracy +
                           skill.dexterityF * user.Dexterity +
                           skill.vitalityF * user.Vitality +
                           skill.speedF * user.Speed) / 100 / 100; //damage formula

                    // The user's average affinity to the skill's elements scales the amount first,
                    // then this target's damage factor does; with no elements both factors are 1.
                    basedamage = (int)(basedamage * this.ActiveElementalCorrection(skill.elements, user)); //multiply by active elemental affinity factors
                    damage.HpDamage = (int)basedamage;
                    damage.HpDamage = (int)(damage.HpDamage * this.PassiveElementalCorrection(skill.elements)); //multiply by elemental damage factors
                    if (!damageEstimation)
                        damage.HpDamage = (int)(damage.HpDamage * (1 + skill.variance * (rng.Next(-100, 100) / 100.0f) / 100)); //add some random variance

                    // Negative values heal and skip the defence step; positive damage never drops
                    // below 0 after defences.
                    if (damage.HpDamage > 0)
                    {//subtract defenses unless healing
                        if (skill.attackF > 0)
                        {//subtract physical defenses
                            damage.HpDamage = Math.Max(0, damage.HpDamage - this.PDef - this.Vitality);
                        }
                        else
                        {//subtract magical defenses
                            damage.HpDamage = Math.Max(0, damage.HpDamage - this.MDef - this.Resist);
                        }
                    }
                    // Guarding here is the target's own pending action, not the attacker's;
                    // non-physical skills are not reduced.
                    if (skill.attackF > 0 && this.action.Type == BattleActionType.Guard) //If hit while guarding, reduce damage by 25%
                    {
                        damage.HpDamage = (int)(damage.HpDamage * 0.75);
                    }

                    // Damage is spread over several targets by (1 + n) / (2n): one target keeps
                    // full damage, two give 0.75 and three about 0.67, approaching half as n
                    // grows.
                    damage.HpDamage = (int)(damage.HpDamage * (1 + targetsCount) / (2.0 * targetsCount)); //multiply by 0.5 if targeting 2 entities...
                    // A curse state turns healing into 0 instead of letting negative damage
                    // restore HP.
                    if (HasCurse() && damage.HpDamage < 0)
                        damage.HpDamage = 0;
                    #endregion HP Damage

                    #region Compute MP damage
                    // MP damage repeats the HP steps with mPower, except that guarding and curse
                    // do not affect it.
                    float mpbasedamage = skill.mPower * (
                           skill.attackF * user.Power +
                           skill.strenghtF * user.Strength +
                           skill.mindF * user.Intelligence +
                           skill.resistF * user.Resist +
                           skill.accuracyF * user.Accuracy +
                           skill.dexterityF * user.Dexterity +
                           skill.vitalityF * user.Vitality +
                           skill.speedF * user.Speed) / 100 / 100; //damage formula

                    mpbasedamage = (int)(mpbasedamage * this.ActiveElementalCorrection(skill.elements, user)); //multiply by active elemental affinity factors
                    damage.MpDamage = (int)mpbasedamage;
                    damage.MpDamage = (int)(damage.MpDamage * this.PassiveElementalCorrection(skill.elements)); //multiply by elemental damage factors
                    if (!damageEstimation)
                        damage.MpDamage = (int)(damage.MpDamage * (1 + skill.variance * (rng.Next(-100, 100) / 100.0f) / 100)); //add some random variance

                    if (damage.MpDamage > 0)
                    {//subtract defenses unless healing
                        if (skill.attackF > 0)
                        {//subtract physical defenses
                            damage.MpDamage = Math.Max(0, damage.MpDamage - this.PDef - this.Vitality);
                        }
                        else
                        {//subtract magical defenses
                            damage.MpDamage = Math.Max(0, damage.MpDamage - this.MDef - this.Resist);
                        }
                    }
                    damage.MpDamage = (int)(damage.MpDamage * (1 + targetsCount) / (2.0 * targetsCount)); //multiply by 0.5 if targeting 2 entities...
                    #endregion MP Damage

                    {//State, disarmament and crushing changes

                        //Curing states
                        damage.curedStates.AddRange(this.GetSkillCureStatesEffect(skill));
                        // Physical skills also carry the user's weapon states, merged inside
                        // GetSkillStatesEffect, and the user's contagious states.
                        damage.inflictedStates.AddRange(this.GetSkillStatesEffect(skill, user.Weapon));
                        if (skill.attackF > 0)
                        {//Physical skill only
                            damage.inflictedStates.AddRange(this.GetContagiousStatesEffect(user));
                        }

                        // Crush amounts are assigned only for items that are present: the fallback
                        // id 0 weapon and empty protection slots receive none.
                        if (this.Weapon.id > 0)
                            damage.WeaponDamage = skill.weaponCrushPower;
                        if (this.Armor != null)
                            damage.ArmorDamage = skill.armorCrushPower;
                        if (this.Shield != null)
                            damage.ShieldDamage = skill.shieldCrushPower;
                        if (this.Helmet != null)
                            damage.HelmetDamage = skill.helmetCrushPower;
                    }
                }
                else
                {
                    // An evaded hit is marked dodged and carries no damage or states.
                    damage.dodged = true;
                }
            }
            else
            {
                damage.miss = true;
            }
            // The chance is computed whatever the rolls gave: hit 72 and evade 20 give 57.
            damage.chance = (int)(hitRate * (100 - evadeRate) / 100.0f);
            return damage;
        }

        public Damage AttackEffect(Character attacker, Point attackerPosition, bool damageEstimation)
        {
            // A plain weapon attack against this character. Hit and evade rolls work as in
            // SkillEffect, but the attacker's HitRate is used directly and evasion always applies,
            // except for guns inside GetEvadeRate.
            Damage damage = new Damage();
            if (damageEstimation || rng.Next(100) < attacker.HitRate)
            {
                if (damageEstimation || rng.Next(100) >= this.GetEvadeRate(attacker, attackerPosition))
                {
                    damage.HpDamage = attacker.Power; //damage formula

                    // Allies of the attacker standing next to the target each add a quarter of
                    // their Power, using integer division: two neighbours with Power 40 and 30 add
                    // 10 + 7 = 17. map.scene must be a SceneBattle.
                    foreach (Alliance alliance in ((SceneBattle)map.scene).alliances)
                    {
                        if (alliance == attacker.party.alliance)
                        {
                            foreach (Party party in alliance.parties)
                            {
                                foreach (Character character in party.characters)
                                {
                                    if (character != attacker && character.IsAlive && Array.IndexOf<Point>(Iso.AdjacentPositions(this.MapPosition), character.MapPosition) > -1)
                                    {//Brutal attack: 25% of adjacent attackers' attack attribute get transferred on the attack
                                        damage.HpDamage = damage.HpDamage + character.Power / 4;
                                    }
                                }
                            }
                            break;
                        }
                    }

                    // Only the target's elemental damage factor applies; unlike skills, the
                    // attacker's affinity is not used.
                    damage.HpDamage = (int)(damage.HpDamage * this.PassiveElementalCorrection(attacker.Weapon.Elements)); //multiply by elemental damage factors
                    if(!damageEstimation)
                        damage.HpDamage = (int)(damage.HpDamage * (1 + attacker.Weapon.Variance * (rng.Next(-100, 100) / 100.0f) / 100)); //add some random variance

                    // Physical defences are always subtracted and the result is floored at 0, so a
                    // plain attack never heals.
                    damage.HpDamage = Math.Max(0, damage.HpDamage - this.PDef - this.Vitality); //Hp damage

                    // Unlike SkillEffect, guarding here reduces damage without any condition on
                    // the kind of hit.
                    if (this.action.Type == BattleActionType.Guard) //If hit while guarding, reduce damage by 25%
                    {
                        damage.HpDamage = (int)(damage.HpDamage * 0.75);
                    }

                    {//State changes

                        //Defensive states removal
                        damage.curedStates.AddRange(this.GetShockRemoveStatesEffect());

                        //Weapon states inflicted
                        damage.inflictedStates.AddRange(this.GetWeaponStatesEffect(attacker.Weapon));

                        //Contagious states from attacker's curent states list
                        damage.inflictedStates.AddRange(this.GetContagiousStatesEffect(attacker));
                    }
                }
                else
                {
                    damage.dodged = true;
                }
            }
            else
            {
                damage.miss = true;
            }
            // The chance calls GetEvadeRate again; that method has no random part, so the result
            // matches the rate used for the roll.
            damage.chance = (int)(attacker.HitRate * (100 - GetEvadeRate(attacker, attackerPosition)) / 100.0f);
            // Whether to counterattack is decided for every outcome, misses and dodges included.
            damage.counterattack = ShouldCounterattack(attacker, attackerPosition, BattleActionType.Attack);
            return damage;
        }

        public bool ShouldCounterattack(Character attacker, Point attackerMapPosition, BattleActionType actionType)
        {
            // A counterattack happens only for plain attacks, by a living target that is not the
            // attacker, is not guarding, has counterattacks left and is not struck from behind. It
            // also requires the map's height, obstacle and range checks to pass from this
            // character toward the attacker's tile.
            return actionType == BattleActionType.Attack && this.IsAlive && this != attacker && this.action.Type != BattleActionType.Guard && this.counterattacks > 0 && this.GetAttackDirection(attackerMapPosition) != AttackDirection.Back
                 && this.map.AttackHeightCheckOk(this, this.MapPosition, attackerMapPosition) && this.map.AttackObstacleCheckOk(this.MapPosition, attackerMapPosition) && this.map.AttackRangeCheckOk(this, this.MapPosition, attackerMapPosition);
        }

        /// <summary>
        /// Applies the user's elemental affinities on the given elements.
        /// </summary>
        /// <param name="elements"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        private float ActiveElementalCorrection(Element[] elements, Character user)
        {
            // Average of the user's affinities for the listed elements, returned as a fraction:
            // affinities 120 and 80 give 60 + 40 = 100, i.e. 1.0. Each int term is divided by the
            // element count before it is added, so remainders are lost (101 over two elements
            // counts as 50). With no elements the result is 1.
            float result = 100;

            if (elements.Length > 0)
            {
                result = 0;
                foreach (Element element in elements)
                {
                    result += (user.ElementalAffinity(element)) / elements.Length;
                }
            }

            return result / 100;
        }

        /// <summary>
        /// Applies the correction factor corresponding to this entity's elemental affinities.
        /// </summary>
        /// <param name="elements"></param>
        /// <returns></returns>
        private float PassiveElementalCorrection(Element[] elements)
        {
            // Same averaging, over this character's ElementalDamageFactor: affinity 150 gives
            // factor 50, halving damage, and affinity 0 gives 200, doubling it.
            float result = 100;

            if (elements.Length > 0)
            {
                result = 0;
                foreach (Element element in elements)
                {
                    result += (this.ElementalDamageFactor(element)) / elements.Length;
                }
            }

            return result / 100;
        }

        /// <summary>
        /// Get the evade rate for the current character, based on the attacker's weapon and its relative position.
        /// </summary>
        /// <param name="attacker"></param>
        /// <returns></returns>
        private int GetEvadeRate(Character attacker, Point attackerPosition)
        {
            // Gun attacks cannot be evaded.
            if (attacker.Weapon.Category == WeaponCategory.Gun)
            {//Gun, ignore evade rate
                return 0;
            }

            // Scales evasion by the dexterity ratio with integer math: Evasion 20 and Dexterity 60
            // against an attacker Dexterity of 40 give 30; a back attack keeps a quarter of that
            // (7) and a side attack half (15).
            int evadeRate = this.Evasion * this.Dexterity / attacker.Dexterity;

            AttackDirection attackDirection = GetAttackDirection(attackerPosition);
            if (attackDirection == AttackDirection.Back)
            {//Backstab
                evadeRate = (int)(evadeRate * 0.25f);
            }
            else if (attackDirection == AttackDirection.Side)
            {//Side-attack, divide evade rate by 2
                evadeRate = (int)(evadeRate * 0.5f);
            }
            return evadeRate;
        }

        public AttackDirection GetAttackDirection(Point attackerPosition)
        {
            // Direction from the attacker's tile to this one. When it equals this character's
            // facing the attacker is behind; the opposite facing means a frontal attack; every
            // other direction, diagonals included, counts as a side attack.
            Direction8 attackDirection = Iso.GetDirection8(attackerPosition, this.MapPosition);
            if (attackDirection == Iso.Dir4toDir8((Direction)this.orientation))
                return AttackDirection.Back; //Back attack
            else if (attackDirection == Iso.Dir4toDir8((Direction)((this.orientation + 2) % 4)))
                return AttackDirection.Front; //Front attack
            else
                return AttackDirection.Side; //Side attack
        }

        public void Kill()
        {
            // Setting hp directly bypasses pending damage, so the next UpdateDamage already sees
            // the character as dead. For this path, its first-death branch (sound, record of the
            // kill, battle points) does not run.
            this.battleStatus.hp = 0;
            this.burialTimeout = this.burialTimeoutMax;
            this.RemoveAllStatesExceptAuto();
        }

        public int ElementalAffinity(Element element)
        {
            // The class affinity is adjusted by each protection's deviation from 100 and floored
            // at 0: class 100 with armor 120 and shield 90 gives 110.
            int affinity = this.characterClass.ElementalAffinity(element);
            foreach (Protection protection in this.Protections)
            {
                affinity += (protection.ElementalAffinity(element) - 100);
            }
            return Math.Max(0, affinity);
        }

        /// <summary>
        /// returns the damage factor corresponding to the character's elemental affinity
        /// </summary>
        /// <param name="element"></param>
        /// <returns></returns>
        public int ElementalDamageFactor(Element element)
        {
            // Mirrors the affinity around 100: affinity 110 gives 90, so a higher affinity means
            // less damage taken.
            return 200 - this.ElementalAffinity(element);
        }

        /// <summary>
        /// Applies potentially missed damage from the damage param to BattleStatus
        /// </summary>
        /// <param name="damage"></param>
        public void DetermineDamage(Damage damage)
        {
            // DetermineDamage and ApplyDamage both pass the game and the random source from
            // BattleInit on to battleStatus.
            this.battleStatus.DetermineDamage(this.Game, damage, rng);
        }

        /// <summary>
        /// Applies actual damage from the damage param to BattleStatus
        /// </summary>
        /// <param name="damage"></param>
        public void ApplyDamage(Damage damage)
        {
            this.battleStatus.ApplyDamage(this.Game, damage, rng);
        }

        public void ApplyDrainDamage(Damage damage)
        {
           // Adds to the pending counters instead of changing hp and mp, so UpdateDamage drains
           // the amount gradually; negative values restore.
           this.battleStatus.currentHpDamage += damage.HpDamage;
           this.battleStatus.currentMpDamage += damage.MpDamage;
        }

        /// <summary>
        /// consumes mp when using skill
        /// </summary>
        /// <param name="skillId"></param>
        public void ConsumeSkillMP(int skillId)
        {
            // The MP cost is queued as pending MP damage and drained over tics like any other MP
            // loss.
            battleStatus.currentMpDamage += 1 * (((Jalvelio)this.Game).db.SkillData(skillId).mpCost);
        }

        #region Development

        public int GetStat(int index)
        {
            // Index order 0 to 8 (MaxHP, MaxMP, Strength, Intelligence, Accuracy, Dexterity,
            // Vitality, Resist, Speed) is shared with GetGrowthFactor and with the increments
            // array of ApplyDevelopment; any other index returns 0.
            switch (index)
            {
                case 0: return this.MaxHP;
                case 1: return this.MaxMP;
                case 2: return this.Strength;
                case 3: return this.Intelligence;
                case 4: return this.Accuracy;
                case 5: return this.Dexterity;
                case 6: return this.Vitality;
                case 7: return this.Resist;
                case 8: return this.Speed;
            }
            return 0;
        }

        public float GetGrowthFactor(int index)
        {
            string growthRank = "";
            switch (index)
            {
                case 0: growthRank = this.characterClass.maxHpRank; break;
                case 1: growthRank = this.characterClass.maxMpRank; break;
                case 2: growthRank = this.characterClass.strengthRank; break;
                case 3: growthRank = this.characterClass.intelligenceRank; break;
                case 4: growthRank = this.characterClass.accuracyRank; break;
                case 5: growthRank = this.characterClass.dexterityRank; break;
                case 6: growthRank = this.characterClass.vitalityRank; break;
                case 7: growthRank = this.characterClass.resistRank; break;
                case 8: growthRank = this.characterClass.speedRank; break;
            }

            // Maps the class growth letter to a per-level multiplier, from 5% for A down to 3% for
            // E; an unknown letter returns 0.
            switch (growthRank)
            {
                case "A": return 1.05f;
                case "B": return 1.045f;
                case "C": return 1.040f;
                case "D": return 1.035f;
                case "E": return 1.030f;
            }
            return 0;
        }

        public void ApplyDevelopment(int[] increments, int totalUP)
        {
            // increments must hold at least nine entries, in GetStat order. totalUP is subtracted
            // as passed and is not compared here with the increments or with the UP available.
            this.maxHpPlus += increments[0];
            this.maxMpPlus += increments[1];
            this.strengthPlus += increments[2];
            this.intelligencePlus += increments[3];
            this.accuracyPlus += increments[4];
            this.dexterityPlus += increments[5];
            this.vitalityPlus += increments[6];
            this.resistPlus += increments[7];
            this.speedPlus += increments[8];

            this.up -= totalUP;
        }

        //Apply level ups in battle
        private void InBattleLevelUp()
        {
            // Unlike SetLevel, this shows a level popup and plays a sound, then shows a popup for
            // each stat whose integer value rose.
            this.level++;
            PopupAnimation puLevelUp = new PopupAnimation(this.Game, PopupAnimationType.LevelUp, this.level, "", null, null, 750);
            puLevelUp.Initialize();
            this.AddPopupAnimation(puLevelUp);
            SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/SuccessB");
            sound.Play();

            // The first stat popup starts at 750 + 750 ms, and only a popup that is actually shown
            // delays the next by 500 ms, so a skipped stat leaves no gap.
            int delay = 750;
            int delay_increment = 500; //delay between the display of effect popup animations, in ms

            float previousStat = 0;
            previousStat = this.maxHpPlus;
            // Compound growth of base plus Plus, with Plus keeping the difference from the base:
            // base 100, Plus 20 and grade A give 120 * 1.05 - 100 = 26, shown as MaxHP +6.
            this.maxHpPlus = (this.characterClass.maxHp + this.maxHpPlus) * GetGrowthFactor(0) - this.characterClass.maxHp;
            PopupAnimation puHP;
            // The popup compares truncated values, so fractional growth builds up silently until
            // it crosses an integer.
            if ((int)this.maxHpPlus > (int)previousStat)
            {
                puHP = new PopupAnimation(this.Game, PopupAnimationType.LevelUpEffect, 0, "MaxHP +" + ((int)this.maxHpPlus - (int)previousStat).ToString(), null, null, 750 + delay);
                puHP.Initialize();
                this.AddPopupAnimation(puHP);
                delay += delay_increment;
            }

            previousStat = this.maxMpPlus;
            this.maxMpPlus = (this.characterClass.maxMp + this.maxMpPlus) * GetGrowthFactor(1) - this.characterClass.maxMp;
            PopupAnimation puMP;
            if ((int)this.maxMpPlus > (int)previousStat)
            {
                puMP = new PopupAnimation(this.Game, PopupAnimationType.LevelUpEffect, 0, "MaxMP +" + ((int)this.maxMpPlus - (int)previousStat).ToString(), null, null, 750 + delay);
                puMP.Initialize();
                this.AddPopupAnimation(puMP);
                delay += delay_increment;
            }

            previousStat = this.strengthPlus;
            this.strengthPlus = (this.characterClass.strength + this.strengthPlus) * GetGrowthFactor(2) - this.characterClass.strength;
            PopupAnimation puSTR;
            if ((int)this.strengthPlus > (int)previousStat)
            {
                puSTR = new PopupAnimation(this.Game, PopupAnimationType.LevelUpEffect, 0, "STR +" + ((int)this.strengthPlus - (int)previousStat).ToString(), null, null, 750 + delay);
                puSTR.Initialize();
                this.AddPopupAnimation(puSTR);
                delay += delay_increment;
            }

            previousStat = this.intelligencePlus;
            this.intelligencePlus = (this.characterClass.intelligence + this.intelligencePlus) * GetGrowthFactor(3) - this.characterClass.intelligence;
            PopupAnimation puINT;
            if ((int)this.intelligencePlus > (int)previousStat)
            {
                puINT = new PopupAnimation(this.Game, PopupAnimationType.LevelUpEffect, 0, "INT +" + ((int)this.intelligencePlus - (int)previousStat).ToString(), null, null, 750 + delay);
                puINT.Initialize();
                this.AddPopupAnimation(puINT);
                delay += delay_increment;
            }

            previousStat = this.accuracyPlus;
            this.accuracyPlus = (this.characterClass.accuracy + this.accuracyPlus) * GetGrowthFactor(4) - this.characterClass.accuracy;
            PopupAnimation puACC;
            if ((int)this.accuracyPlus > (int)previousStat)
            {
                puACC = new PopupAnimation(this.Game, PopupAnimationType.LevelUpEffect, 0, "ACC +" + ((int)this.accuracyPlus - (int)previousStat).ToString(), null, null, 750 + delay);
                puACC.Initialize();
                this.AddPopupAnimation(puACC);
                delay += delay_increment;
            }

            previousStat = this.dexterityPlus;
            this.dexterityPlus = (this.characterClass.dexterity + this.dexterityPlus) * GetGrowthFactor(5) - this.characterClass.dexterity;
            PopupAnimation puDEX;
            if ((int)this.dexterityPlus > (int)previousStat)
            {
                puDEX = new PopupAnimation(this.Game, PopupAnimationType.LevelUpEffect, 0, "DEX +" + ((int)this.dexterityPlus - (int)previousStat).ToString(), null, null, 750 + delay);
                puDEX.Initialize();
                this.AddPopupAnimation(puDEX);
                delay += delay_increment;
            }

            previousStat = this.vitalityPlus;
            this.vitalityPlus = (this.characterClass.vitality + this.vitalityPlus) * GetGrowthFactor(6) - this.characterClass.vitality;
            PopupAnimation puVIT;
            if ((int)this.vitalityPlus > (int)previousStat)
            {
                puVIT = new PopupAnimation(this.Game, PopupAnimationType.LevelUpEffect, 0, "VIT +" + ((int)this.vitalityPlus - (int)previousStat).ToString(), null, null, 750 + delay);
                puVIT.Initialize();
                this.AddPopupAnimation(puVIT);
                delay += delay_increment;
            }

            previousStat = this.resistPlus;
            this.resistPlus = (this.characterClass.resist + this.resistPlus) * GetGrowthFactor(7) - this.characterClass.resist;
            PopupAnimation puRES;
            if ((int)this.resistPlus > (int)previousStat)
            {
                puRES = new PopupAnimation(this.Game, PopupAnimationType.LevelUpEffect, 0, "RES +" + ((int)this.resistPlus - (int)previousStat).ToString(), null, null, 750 + delay);
                puRES.Initialize();
                this.AddPopupAnimation(puRES);
                delay += delay_increment;
            }

            previousStat = this.speedPlus;
            this.speedPlus = (this.characterClass.speed + this.speedPlus) * GetGrowthFactor(8) - this.characterClass.speed;
            PopupAnimation puSPD;
            if ((int)this.speedPlus > (int)previousStat)
            {
                puSPD = new PopupAnimation(this.Game, PopupAnimationType.LevelUpEffect, 0, "SPD +" + ((int)this.speedPlus - (int)previousStat).ToString(), null, null, 750 + delay);
                puSPD.Initialize();
                this.AddPopupAnimation(puSPD);
                delay += delay_increment;
            }

            // UP gained for the new level, capped at 999.
            this.up = Math.Min(999, this.up + upIncrement(this.level));

            // Skills the class learns at exactly the new level are added if they are not already
            // known.
            foreach (Learning skill in ((Jalvelio)Game).db.CharacterClassData(this.characterClass.id).defaultSkills)
            {
                if (skill.level == this.level && ! this.skillIds.Contains(skill.skillId))
                {
                    this.skillIds.Add(skill.skillId);
                }
            }
        }

        /// <summary>
        /// Make the character reach a specified level with default growth rates.
        /// </summary>
        /// <param name="newLevel"></param>
        private void SetLevel(int newLevel)
        {
            // Replays growth for each level after the current one, up to and including newLevel,
            // without popups: going from 1 to 3 runs levels 2 and 3 and adds upIncrement(2) +
            // upIncrement(3) = 4 UP. If newLevel is not above the current level the loop does
            // nothing, but level is still set to newLevel.
            for (int level = this.level + 1; level < newLevel + 1; level++)
            {
                this.maxHpPlus = (this.characterClass.maxHp + this.maxHpPlus) * GetGrowthFactor(0) - this.characterClass.maxHp;
                this.maxMpPlus = (this.characterClass.maxMp + this.maxMpPlus) * GetGrowthFactor(1) - this.characterClass.maxMp;
                this.strengthPlus = (this.characterClass.strength + this.strengthPlus) * GetGrowthFactor(2) - this.characterClass.strength;
                this.intelligencePlus = (this.characterClass.intelligence + this.intelligencePlus) * GetGrowthFactor(3) - this.characterClass.intelligence;
                this.accuracyPlus = (this.characterClass.accuracy + this.accuracyPlus) * GetGrowthFactor(4) - this.characterClass.accuracy;
                this.dexterityPlus = (this.characterClass.dexterity + this.dexterityPlus) * GetGrowthFactor(5) - this.characterClass.dexterity;
                this.vitalityPlus = (this.characterClass.vitality + this.vitalityPlus) * GetGrowthFactor(6) - this.characterClass.vitality;
                this.resistPlus = (this.characterClass.resist + this.resistPlus) * GetGrowthFactor(7) - this.characterClass.resist;
                this.speedPlus = (this.characterClass.speed + this.speedPlus) * GetGrowthFactor(8) - this.characterClass.speed;

                this.up = Math.Min(999, this.up + upIncrement(level));

                foreach (Learning skill in ((Jalvelio)Game).db.CharacterClassData(this.characterClass.id).defaultSkills)
                {
                    // HasSkill prevents a skill from being added twice when it was already
                    // learned.
                    if (skill.level == level && !this.HasSkill(((Jalvelio)Game).db.SkillData(skill.skillId)))
                        this.skillIds.Add(skill.skillId);
                }
            }
            this.level = newLevel;
        }

        private void LearnExtraSkills(HTRandom rng)
        {
            // Candidates are all skills, most expensive first, so UP goes to costly skills before
            // cheaper ones can use it up.
            List<SkillData> skillsToAdd = new List<SkillData>();
            skillsToAdd.AddRange(((Jalvelio)Game).db.skills);
            skillsToAdd.Sort(SkillData.SortByUpCostDescending);

            double learningChance;
            foreach (SkillData skill in skillsToAdd)
            {
                if (!this.HasSkill(skill) && this.CanAcquireSkill(skill) && this.up >= skill.upCost)
                {
                    // Base of 15% plus ten times the elemental correction: a neutral affinity
                    // (1.0) gives 25.
                    learningChance = 15;
                    learningChance += 10 * this.ActiveElementalCorrection(skill.elements, this); //bonus based on the elemental affinity
                    // Skills that use intelligence (mindF > 0) have the chance divided according
                    // to the class intelligence grade: grade C turns 25 into about 8.3, and only
                    // rolls below that succeed.
                    if (skill.mindF > 0)
                    {
                        switch (this.characterClass.intelligenceRank)
                        {
                            case "A":
                                break;
                            case "B":
                                learningChance = learningChance / 2.0;
                                break;
                            case "C":
                                learningChance = learningChance / 3.0;
                                break;
                            case "D":
                                learningChance = learningChance / 4.0;
                                break;
                            case "E":
                                learningChance = learningChance / 5.0;
                                break;
                            default:
                                break;
                        }
                    }
                    // Each success spends the skill's upCost, leaving less for the cheaper skills
                    // further down the list.
                    if (rng.Next(100) < learningChance)
                    {
                        this.skillIds.Add(skill.id);
                        this.up -= skill.upCost;
                    }
                }
            }
        }

        /// <summary>
        /// returns the amount of UP to receive at a given level
        /// </summary>
        /// <param name="lvl"></param>
        /// <returns></returns>
        private int upIncrement(int lvl)
        {
            // Integer division makes the gain rise every five levels: levels 1 to 5 give 2, 6 to
            // 10 give 4, and 11 to 15 give 6.
            return 2 * (1 + (lvl - 1) / 5);
        }

        #endregion Development
        #region States

        /// <summary>
        /// Returns a list of defensive states to be removed after attack.
        /// </summary>
        /// <returns></returns>
        private List<StateChange> GetShockRemoveStatesEffect()
        {
            // Active states flagged shockRelease are listed for removal when a plain attack lands,
            // except states granted by equipment.
            List<StateChange> changeList = new List<StateChange>();

            foreach (State state in this.battleStatus.ActiveStates())
            {
                if (((Jalvelio)Game).db.StateData(state.id).shockRelease && !this.AutoStatesIds().Contains(state.id))
                {
                    StateChange change = new StateChange();
                    change.id = state.id;
                    changeList.Add(change);
                }
            }

            return changeList;
        }

        /// <summary>
        /// Returns the list of states to be added corresponding to the skill's description.
        /// </summary>
        /// <param name="skill"></param>
        /// <param name="weapon"></param>
        /// <returns></returns>
        private List<StateChange> GetSkillStatesEffect(SkillData skill, Weapon weapon)
        {
            // Merges the skill's inflicted states with the weapon's states for physical skills,
            // then keeps each state that is not already active and whose fill stays positive after
            // resistance, with the fill reduced by that resistance.
            List<StateChange> changeList = new List<StateChange>();

            List<StateChange> inflictedStates = new List<StateChange>(); //combination of the skill inflicted states and the weapon ones

            inflictedStates.AddRange(skill.plusStateSet);

            if (skill.attackF > 0) //add weapon inflicted states to the skill ones if it's a physical ability
            {
                foreach (StateChange stateChange in weapon.StateChanges)
                {
                    bool hasItemInflictedState = false;
                    for (int i = 0; i < inflictedStates.Count; i++)
                    {
                        StateChange s = inflictedStates[i];
                        if (s.id == stateChange.id)
                        {
                            hasItemInflictedState = true;
                            // A state inflicted by both adds the two fills, capped at 4: skill 2
                            // plus weapon 3 gives 4, and a resistance of 1 then leaves 3.
                            inflictedStates[i] = new StateChange() { id = s.id, fill = Math.Min(4, s.fill + stateChange.fill) }; //if the state is already in the list, add the weapon inflicted amount to the skill one
                        }
                    }
                    if (!hasItemInflictedState) //add it to the list if it's not already inflicted by the skill
                        inflictedStates.Add(stateChange);
                }
            }

            for (int i = 0; i < inflictedStates.Count; i++)
            {
                StateChange state = inflictedStates[i];
                if (!this.battleStatus.IsStateActive(state.id) && (state.fill - this.StateResistance(state.id)) > 0) //The state is not already active and its value won't be reduced to 0
                {
                    StateChange newState = new StateChange();
                    newState.id = state.id;
                    newState.fill = state.fill - this.StateResistance(state.id);
                    changeList.Add(newState);
                }
            }

            return changeList;
        }
        
        /// <summary>
        /// Returns the states that should be removed after using skill "skill".
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        private List<StateChange> GetSkillCureStatesEffect(SkillData skill)
        {
            // Cures only states currently on the character that are not granted by equipment; the
            // change entries are returned as the skill defines them.
            List<StateChange> changeList = new List<StateChange>();

            foreach (StateChange stateChange in skill.minusStateSet)
            {
                if (! this.AutoStatesIds().Contains(stateChange.id)) //Auto states are never removed
                {
                    State state = this.battleStatus.GetState(stateChange.id);
                    if (state != null)
                    {
                        changeList.Add(stateChange);
                    }
                }
            }

            return changeList;
        }

        /// <summary>
        /// Returns the states inflicted by the character's weapon, if there are some.
        /// </summary>
        /// <param name="weapon"></param>
        /// <returns></returns>
        private List<StateChange> GetWeaponStatesEffect(Weapon weapon)
        {
            // Same filter as the final step of GetSkillStatesEffect, applied to the weapon's own
            // state list.
            List<StateChange> changeList = new List<StateChange>();

            foreach (StateChange stateChange in weapon.StateChanges)
            {
                if (!this.battleStatus.IsStateActive(stateChange.id) && (stateChange.fill - this.StateResistance(stateChange.id)) > 0)
                {//The state is not already active and the value won't be reduced to 0
                    StateChange newState = new StateChange();
                    newState.id = stateChange.id;
                    newState.fill = stateChange.fill - StateResistance(stateChange.id);
                    changeList.Add(newState);
                }
            }

            return changeList;
        }

        /// <summary>
        /// Returns all the active states present on user that should be transfered.
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        private List<StateChange> GetContagiousStatesEffect(Character user)
        {
            // Each infective state active on the user is passed on with a fixed fill of 2 minus
            // this character's resistance. A resistance of 2 or more blocks it, and states already
            // active here are skipped.
            List<StateChange> changeList = new List<StateChange>();

            foreach (State userState in user.battleStatus.ActiveStates())
            {
                if (!this.battleStatus.IsStateActive(userState.id)
                    && ((Jalvelio)Game).db.StateData(userState.id).infective
                    && 2 > this.StateResistance(userState.id))
                {
                    StateChange change = new StateChange();
                    change.id = userState.id;
                    change.fill = 2 - this.StateResistance(userState.id);
                    changeList.Add(change);
                }
            }

            return changeList;
        }

        /// <summary>
        /// Increments by 1 the turns variable of the non-auto states and removes them if they spend too much time being active. Should be called at the beginning of the character's own turn.
        /// </summary>
        public void SpontaneousStatesRemoval()
        {
            // Turn counters of states not granted by equipment rise by one, and a state is removed
            // once its counter exceeds its duration: duration 3 keeps it through counts 1 to 3 and
            // removes it at 4. Removal happens in a second loop, so the first loop does not change
            // the states it is enumerating.
            List<State> statesToRemove = new List<State>();
            foreach (State state in this.battleStatus.ActiveStates())
            {
                if (!this.AutoStatesIds().Contains(state.id)) //For all non-auto states, increment the duration counter by 1 turn
                {
                    state.turns = state.turns + 1;
                    if (state.turns > (((Jalvelio)Game).db.StateData(state.id).duration)) //remove the state if it exceeds its duration
                        statesToRemove.Add(state);
                }
            }

            foreach (State state in statesToRemove)
            {
                this.battleStatus.RemoveState(state);
            }
        }

        /// <summary>
        /// Remove all non-auto states from the list of active states.
        /// </summary>
        private void RemoveAllStatesExceptAuto()
        {
            // Clearing everything and then re-adding the equipment states also resets their fill
            // to 4.
            this.battleStatus.ClearStates();
            this.AddAllAutoStates();
        }

        public void SlipDamage()
        {
            // Each state with an hpDamageRate queues that percentage of MaxHP as pending HP
            // damage, with popups delayed 1000, 2500, 4000 ms and so on: MaxHP 200 and rate 10
            // queue 20. A negative rate queues healing.
            int delay = 1000;
            foreach (State state in this.battleStatus.ActiveStates())
            {
                if (((Jalvelio)Game).db.StateData(state.id).hpDamageRate != 0)
                {
                    int slipDamage = (int)(this.MaxHP * ((Jalvelio)Game).db.StateData(state.id).hpDamageRate / 100.0f);

                    PopupAnimation puDamage = new PopupAnimation(this.Game, PopupAnimationType.HPDamage, slipDamage, "", null, null, delay);
                    puDamage.Initialize();
                    this.popupAnimations.Add(puDamage);
                    delay += 1500;

                    this.battleStatus.currentHpDamage += slipDamage;
                }
            }
        }

        public void DoomDamage()
        {
            foreach (State state in this.battleStatus.ActiveStates())
            {
                // A doom state kills when its turn counter equals duration - 1. The loop stops
                // right after Kill, which clears the states being read.
                if (((Jalvelio)Game).db.StateData(state.id).doom && state.turns == (((Jalvelio)Game).db.StateData(state.id).duration - 1))
                {
                    this.Kill();
                    break;
                }
            }
        }

        private void AddAllAutoStates()
        {
            // Creates any missing state granted by unbroken protections and sets the fill of every
            // such state to 4, existing ones included.
            foreach (int id in this.AutoStatesIds())
            {
                State state = battleStatus.GetState(id);
                if (state == null)
                {
                    state = new State(this.Game, ((Jalvelio)Game).db.StateData(id));
                    state.Initialize();
                    this.battleStatus.AddState(state);
                }
                state.fill = 4;
            }
        }

        public List<int> AutoStatesIds()
        {
            // Rebuilt on every call from the protections that are not broken, without duplicates.
            // It returns the shared buffer, so a later call changes a list a caller may still
            // hold.
            this.autoStatesIds.Clear();
            foreach (Protection protection in Protections)
            {//Check every protection equipped on the character
                if (!protection.IsBroken()) //broken protection objects are not taken into account
                {
                    foreach (StateChange autoStateChange in protection.AutoStateChanges())
                    {//Make the list of auto state changes inflicted by them
                        if (!this.autoStatesIds.Contains(autoStateChange.id))
                            this.autoStatesIds.Add(autoStateChange.id);
                    }
                }
            }
            return this.autoStatesIds;
        }

        /// <summary>
        /// Removes a protection object's auto states from the BattleStatus.
        /// </summary>
        /// <param name="equipObject"></param>
        private void RemoveEquipObjectAutoStates(EquipmentItem equipObject)
        {
            // Removes every auto state the item grants, even one that another equipped item also
            // grants; Equip and Unequip then call AddAllAutoStates to restore those.
            if (equipObject != null && equipObject is Protection)
            {//Only protection equipment can inflict auto states
                foreach (StateChange autoStateChange in ((Protection)equipObject).AutoStateChanges())
                {//Removes auto states from the character
                    this.battleStatus.RemoveState(this.battleStatus.GetState(autoStateChange.id));
                }
            }
        }

        /// <summary>
        /// returns true if the character is berserk
        /// </summary>
        /// <returns></returns>
        public bool HasBerserk()
        {
            // True when any active state has the berserk flag; CanUseSkill then refuses every
            // skill.
            foreach (State state in this.battleStatus.ActiveStates())
            {
                if (((Jalvelio)Game).db.StateData(state.id).berserk)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// returns true if the character is in chaos status
        /// </summary>
        public bool HasChaos()
        {
            foreach (State state in this.battleStatus.ActiveStates())
            {
                if (((Jalvelio)Game).db.StateData(state.id).chaos)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// returns true if the character is cursed
        /// </summary>
        /// <returns></returns>
        private bool HasCurse()
        {
            // SkillEffect checks this to turn healing into 0.
            foreach (State state in this.battleStatus.ActiveStates())
            {
                if (((Jalvelio)Game).db.StateData(state.id).curse)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// returns the state resistance corresponding to the protection objects' state resistance factors (for permanent state change resistance)
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public int StateResistance(int id)
        {
            // Sum of every equipped protection's resistance to the state, broken ones included; it
            // is subtracted from the fill of inflicted states.
            int res = 0;
            foreach (Protection protection in this.Protections)
            {
                res += protection.StateResistance(id);
            }
            return res;
        }

        #region State Indicators
        /// <summary>
        /// selects the next state among the active states
        /// </summary>
        public void CycleShownState()
        {
            // Wraps back to the first state; with no active states the index is left unchanged.
            if (this.battleStatus.ActiveStates().Count > 0)
                this.shownState = (shownState + 1) % this.battleStatus.ActiveStates().Count;
        }
        #endregion State Indicators

        #endregion States

        #region Poses and Animations
        /// <summary>
        /// set the character pose (animation) to pose, using the appropriate animation
        /// </summary>
        /// <param name="pose"></param>
        public void StartPose(EventPose pose, int id)
        {
            // Attack and Skill restart their animation and enter Action status, which
            // UpdatePositionAndMovementStatus ends once the animation finishes; Guard, Idle, Walk
            // and Jump switch poses without restarting them.
            switch (pose)
            {
                case EventPose.Attack:
                    this.characterPose = this.characterClass.AttackAnimation(this.Weapon);
                    this.characterPose.Start();
                    this.movementStatus = MovementStatus.Action;
                    break;
                case EventPose.Skill:
                    this.characterPose = this.characterClass.SkillAnimation(id);
                    this.characterPose.Start();
                    this.movementStatus = MovementStatus.Action;
                    break;
                case EventPose.Guard:
                    this.characterPose = this.characterClass.guardAnimation;
                    this.movementStatus = MovementStatus.Guard;
                    break;
                case EventPose.Idle:
                    this.characterPose = this.characterClass.idleAnimation;
                    this.movementStatus = MovementStatus.Idle;
                    break;
                case EventPose.Walk:
                    this.characterPose = this.characterClass.walkAnimation;
                    this.movementStatus = MovementStatus.RawMove;
                    break;
                case EventPose.Jump:
                    this.characterPose = this.characterClass.jumpAnimation;
                    this.movementStatus = MovementStatus.RawMove;
                    break;
            }
            // Places the new pose at once, so it is not drawn at a stale position before the next
            // UpdateScreenProperties; map and its camera must be set.
            this.characterPose.UpdateScreenProperties(screenX, screenY, 8 + this.screenZ, (this.orientation + this.map.camera.rotation) % 4, this.map.camera.Zoom);            
        }

        public void StartPose(EventPose pose)
        {
            StartPose(pose, 0);
        }

        public void AddAnimation(Animation animation)
        {
            // Started and positioned immediately; UpdateAnimations disposes it once it stops
            // playing.
            this.animations.Add(animation);
            animation.Start();
            animation.UpdateScreenProperties(screenX, screenY, this.screenZ + 10, this.orientation + this.map.camera.rotation, this.map.camera.Zoom);
        }

        public void AddPopupAnimation(PopupAnimation popupAnimation)
        {
            // The popup is not initialized or started here, so callers initialize it before adding
            // it, as InBattleLevelUp does.
            this.popupAnimations.Add(popupAnimation);
            popupAnimation.UpdateScreenProperties(screenX, screenY, this.map.camera.Zoom);
        }

        public void ShowDefensiveStance()
        {
            // Each call loads a new indicator and replaces any previous one.
            this.defensiveStanceIndicator = new DefensiveStanceIndicator(Game, Game.Content.Load<AnimationData>("XML/Animations/DefensiveStance"));
            this.defensiveStanceIndicator.Initialize();
        }

        public void HideDefensiveStance()
        {
            this.defensiveStanceIndicator = null;
        }

        public void ShowArrowIndicator(int delay)
        {
            // Each call creates a fresh indicator, suspended for the given delay.
            this.arrowIndicator = new ArrowIndicatorPopupAnimation(Game, "down arrow small");
            this.arrowIndicator.Initialize();
            this.arrowIndicator.Suspend(delay);
        }

        public void HideArrowIndicator()
        {
            this.arrowIndicator = null;
        }

        public void ShowThinkingIndicator()
        {
            this.showThinkingIndicator = true;
        }

        public void HideThinkingIndicator()
        {
            this.showThinkingIndicator = false;
        }

        public void ShowTalkingIndicator()
        {
            this.talkingIndicator = new Animation(Game, Game.Content.Load<AnimationData>("XML/Animations/talking"));
            this.talkingIndicator.Initialize();
        }

        public void HideTalkingIndicator()
        {
            this.talkingIndicator = null;
        }

        public void ShowOverlay()
        {
            // Overlay mode is applied to the pose, to each active state's animation and to the
            // life and team indicators; HideOverlay reverses the same set.
            this.characterPose.Overlay();
            foreach (State state in this.battleStatus.ActiveStates())
                state.animation.Overlay();

            this.lifeIndicator.Overlay();
            this.teamIndicator.Overlay();
        }

        public void HideOverlay()
        {
            this.characterPose.HideOverlay();
            foreach (State state in this.battleStatus.ActiveStates())
                state.animation.HideOverlay();

            this.lifeIndicator.HideOverlay();
            this.teamIndicator.HideOverlay();
        }

        public override void Update(GameTime gameTime)
        {
            // The order matters. Pending damage is drained before movement and pose, so a death in
            // this frame switches to the tombstone at once. The path step follows the position
            // update, so a finished step can start the next one in the same frame. Screen
            // placement runs last, on the final position.
            this.UpdateShaking(gameTime);
            this.UpdateDamage(gameTime);

            this.UpdatePositionAndMovementStatus(gameTime);
            this.UpdatePathMovement();

            this.UpdatePose(gameTime);

            this.UpdateAnimations(gameTime);

            // Terrain height is taken at the logical tile; the jump and step offsets cover the
            // height change during a step.
            this.UpdateScreenProperties(map.width, map.height, map.TerrainHeight(Iso.ToPoint(this.mapPosition)), map.camera.offset, map.camera.rotation, map.camera.Zoom);

            base.Update(gameTime);
        }

        /// <summary>
        /// Update the horizontal shaking variable when the character is damaged.
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdateShaking(GameTime gameTime)
        {
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            this.shakeRemainingTimeMs = Math.Max(this.shakeRemainingTimeMs - elapsedTime, 0.0f);
            // Oscillates with an amplitude of 10 pixels that fades during the last 200 ms: with
            // 100 ms left the offset is 10 * sin(10) * 0.5, truncated to -2.
            this.shakeOffset = (int)(10 * Math.Sin(this.shakeRemainingTimeMs / 10) * Math.Min(1, this.shakeRemainingTimeMs / 200));
        }

        /// <summary>
        /// Damage the character each damage tic, depending on how much damage is left to check, and update currentDamage.
        /// </summary>
        /// <param name="gameTime"></param>
        private void UpdateDamage(GameTime gameTime)
        {
            bool wasAlive = this.IsAlive;
            float elapsedTime = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            // Elapsed time plus the carried remainder is split into whole 40 ms tics, and the
            // remainder is kept for the next frame.
            float timeSinceDamage = this.damageElapsedTime + elapsedTime;

            int numDamageTics = (int)(timeSinceDamage / damageTic);
            this.damageElapsedTime = timeSinceDamage - numDamageTics * damageTic;

            for (int i = 0; i < numDamageTics; i++) //Subtract HP damage
            {
                if (this.battleStatus.currentHpDamage != 0)
                {
                    // Each tic moves a tenth of the remaining pending amount, at least 1, toward
                    // zero: 50 pending drains 5, then 4 of the remaining 45, and so on. Negative
                    // pending values heal, and hp stays between 0 and MaxHP.
                    int increment = Math.Sign(this.battleStatus.currentHpDamage) * Math.Max(1, (int)(0.1 * Math.Abs(this.battleStatus.currentHpDamage)));
                    this.battleStatus.hp = Math.Min(this.MaxHP, Math.Max(0, this.battleStatus.hp - increment));
                    this.battleStatus.currentHpDamage = this.battleStatus.currentHpDamage - increment;
                }

            }
            for (int i = 0; i < numDamageTics; i++) //Subtract MP damage
            {
                if (this.battleStatus.currentMpDamage != 0)
                {
                    int increment = Math.Sign(this.battleStatus.currentMpDamage) * Math.Max(1, (int)(0.1 * Math.Abs(this.battleStatus.currentMpDamage)));
                    this.battleStatus.mp = Math.Min(this.MaxMP, Math.Max(0, this.battleStatus.mp - increment));
                    this.battleStatus.currentMpDamage = this.battleStatus.currentMpDamage - increment;
                }

            }

            for (int i = 0; i < numDamageTics; i++) //Subtract weapon, armor, shield, helmet health
            {
                if (this.battleStatus.currentWeaponDamage != 0)
                {
                    // Equipment wear lowers the item's health by 1 per tic, floored at 0, while
                    // its counter is non-zero, and the counter drops by one each time.
                    this.Weapon.health = Math.Max(0, this.Weapon.health - 1);
                    this.battleStatus.currentWeaponDamage--;
                }
            }
            for (int i = 0; i < numDamageTics; i++) //Subtract weapon, armor, shield, helmet health
            {
                if (this.battleStatus.currentArmorDamage != 0)
                {
                    this.Armor.health = Math.Max(0, this.Armor.health - 1);
                    this.battleStatus.currentArmorDamage--;
                }
            }
            for (int i = 0; i < numDamageTics; i++) //Subtract weapon, armor, shield, helmet health
            {
                if (this.battleStatus.currentShieldDamage != 0)
                {
                    this.Shield.health = Math.Max(0, this.Shield.health - 1);
                    this.battleStatus.currentShieldDamage--;
                }
            }
            for (int i = 0; i < numDamageTics; i++) //Subtract weapon, armor, shield, helmet health
            {
                if (this.battleStatus.currentHelmetDamage != 0)
                {
                    this.Helmet.health = Math.Max(0, this.Helmet.health - 1);
                    this.battleStatus.currentHelmetDamage--;
                }
            }

            // wasAlive was captured before draining, so this block runs only on the frame when hp
            // first reaches 0: it starts the burial timer, strips states not granted by equipment,
            // plays the death sound, records the kill in the battle scene and adds battle points
            // to the party.
            if (this.IsDead) //If the character's hp is <= 0, it's dead :(
            {
                if (wasAlive) //If this is the first time the character is dead
                {
                    this.burialTimeout = this.burialTimeoutMax;
                    this.RemoveAllStatesExceptAuto();
                    SoundEffect sound = Game.Content.Load<SoundEffect>("Resources/Sounds/death");
                    sound.Play();
                    ((SceneBattle)map.scene).killedCharacters.Add(this);
                    this.party.battlePoints += GameValues.DEAD_ALLY_POINTS;
                }
            }
        }


        /// <summary>
        /// update the screen coordinates corresponding to the character position as well as its orientation and the camera parameters of the map.
        /// </summary>
        /// <param name="mapWidth"></param>
        /// <param name="mapHeight"></param>
        /// <param name="tileHeight"></param>
        /// <param name="offset"></param>
        /// <param name="cameraRotation"></param>
        public void UpdateScreenProperties(int mapWidth, int mapHeight, int tileHeight, Point offset, int cameraRotation, float zoom)
        {
            // Screen position of the interpolated realPosition: both coordinates include tile
            // height plus the jump arc, only Y adds the walking step offset, and the result is
            // divided by zoom before the camera offset is subtracted.
            this.screenX = (int)(Iso.toScreenX(this.realPosition.X, this.realPosition.Y, tileHeight + this.jump_height, cameraRotation, mapWidth, mapHeight) / zoom) - offset.X;
            this.screenY = (int)(Iso.toScreenY(this.realPosition.X, this.realPosition.Y, tileHeight + this.jump_height + this.step_height, cameraRotation, mapWidth, mapHeight) / zoom) - offset.Y;

            this.screenZ = 0;
            // While moving, the larger depth of the source and destination tiles is used for the
            // whole step.
            if (movement != new Vector2())
            {
                int depth = Iso.toScreenZ(mapPosition.X, mapPosition.Y, cameraRotation, mapWidth, mapHeight);
                int nextdepth = Iso.toScreenZ((mapPosition + movement).X, (mapPosition + movement).Y, cameraRotation, mapWidth, mapHeight);
                this.screenZ = Math.Max(depth, nextdepth);
            }
            else
            {
                this.screenZ = Iso.toScreenZ(mapPosition.X, mapPosition.Y, cameraRotation, mapWidth, mapHeight);
            }

            // The shake offset moves only the body pose; indicators and effects stay in place.
            // Each layer adds its own offset to screenZ, from 5 for the team circle to 219020 for
            // the defensive stance.
            this.characterPose.UpdateScreenProperties(screenX + this.shakeOffset, screenY, 8 + this.screenZ, (this.orientation + cameraRotation) % 4, zoom);

            foreach (Animation animation in this.animations)
            {
                animation.UpdateScreenProperties(screenX, screenY, this.screenZ + 10, this.orientation + cameraRotation, zoom);
            }
            foreach (PopupAnimation popupAnimation in this.popupAnimations)
            {
                popupAnimation.UpdateScreenProperties(screenX, screenY, zoom);
            }
           
            foreach (State state in battleStatus.ActiveStates())
            {
                // State icons receive an extra offset of 16 when the map's Names option is on.
                int offsetY = map.options.options[(int)MapOptions.MapOptionsEnum.Names].value > 0 ? 16 : 0;
                state.UpdateScreenProperties(screenX, screenY, screenZ + 219010, orientation + cameraRotation, zoom, characterClass.height, offsetY  );
            }

            if (this.defensiveStanceIndicator != null)
            {
                this.defensiveStanceIndicator.UpdateScreenProperties(screenX, screenY, this.screenZ + 219020, this.orientation + cameraRotation, zoom);
            }

            if (this.arrowIndicator != null)
            {
                this.arrowIndicator.UpdateScreenProperties(screenX, screenY, zoom);
            }

            if (this.thinkingIndicator != null)
            {
                this.thinkingIndicator.UpdateScreenProperties(screenX, screenY, this.screenZ + 10, 0, zoom);
            }

            if (this.talkingIndicator != null)
            {
                this.talkingIndicator.UpdateScreenProperties(screenX, screenY, this.screenZ + 10, 0, zoom);
            }

            // The per-battle indicators are placed only when a map is set.
            if (this.map != null)
            {
                this.teamIndicator.UpdateScreenProperties(screenX, screenY, this.screenZ + 5, this.orientation + cameraRotation, zoom);
                this.activeIndicatorBack.UpdateScreenProperties(screenX, screenY, this.screenZ + 5, this.orientation + cameraRotation, zoom);
                this.activeIndicatorFront.UpdateScreenProperties(screenX, screenY, this.screenZ + 10, this.orientation + cameraRotation, zoom);
                this.lifeIndicator.UpdateScreenProperties(screenX, screenY, screenZ + 218000, zoom, characterClass.height);
                this.shadow.UpdateScreenProperties(screenX, screenY, this.screenZ + 7, this.orientation + cameraRotation, zoom);
            }
        }

        /// <summary>
        /// Changes the character pose (idle/walk/jump/attack) according to its movement status.
        /// </summary>
        /// <param name="gameTime"></param>
        public void UpdatePose(GameTime gameTime)
        {
            //Update the animation corresponding to the current movement status
            Animation previousCharacterPose = this.characterPose;
            // The frame and looping flag of the outgoing pose are kept, so a switch between two
            // looping poses can continue at the same frame.
            int previousFrame = this.characterPose.frame;
            bool wasLooping = this.characterPose.isLooping;

            if (this.IsDead)
            {
                // A dead character always shows the tombstone, with the burial countdown as its
                // text.
                this.characterPose = this.tombStone;
                this.tombStone.text = this.burialTimeout.ToString();
            }

            else
            {
                // Action and RawMove are not handled here, so the pose chosen by StartPose
                // continues during them.
                switch (this.movementStatus)
                {
                    case MovementStatus.Idle: this.characterPose = this.characterClass.idleAnimation; break;
                    case MovementStatus.Guard: this.characterPose = this.characterClass.guardAnimation; break;
                    case MovementStatus.MovingRight:
                    case MovementStatus.MovingLeft:
                    case MovementStatus.MovingUp:
                    case MovementStatus.MovingDown:
                        if (jumping) //use the jump animation if there's a height > 0
                        {
                            // The walk or jump animation is restarted only when switching to it,
                            // so consecutive steps continue one running animation.
                            if (this.characterPose != this.characterClass.jumpAnimation)
                            {
                                this.characterPose = this.characterClass.jumpAnimation;
                                this.characterPose.Start();
                            }
                        }
                        else //use the walk animation otherwise
                        {
                            if (this.characterPose != this.characterClass.walkAnimation)
                            {
                                this.characterPose = this.characterClass.walkAnimation;
                                this.characterPose.Start();
                            }
                        }
                        break;
                }
            }

            if (this.targeted)
            {
                this.characterPose.BlinkOn();
            }
            else
            {
                this.characterPose.BlinkOff();
            }

            if (this.characterPose != previousCharacterPose)
            {
                // The frame carries over only between looping poses, such as idle to guard, so
                // they do not restart from frame 0.
                if (wasLooping && this.characterPose.isLooping)
                    this.characterPose.CurrentFrame = previousFrame;
            }

            this.characterPose.Update(gameTime);
        }

        /// <summary>
        /// Updates the position of the character on its way to its path destination, as well as its movement status.
        /// </summary>
        /// <param name="gameTime"></param>
        public void UpdatePositionAndMovementStatus(GameTime gameTime)
        {
            float elapsedTime = (float)(gameTime.ElapsedGameTime.TotalMilliseconds);

            if (this.movementStatus == MovementStatus.MovingRight || this.movementStatus == MovementStatus.MovingLeft || this.movementStatus == MovementStatus.MovingUp || this.movementStatus == MovementStatus.MovingDown || this.movementStatus == MovementStatus.RawMove)
            {
                // Elapsed movement time is clamped to the duration, so the end branch sees exactly
                // the duration.
                this.movementElapsedTimeMs = Math.Min(this.movementElapsedTimeMs + elapsedTime, movementDurationMs);
                if (this.movementElapsedTimeMs >= movementDurationMs)
                {//end of movement
                    // At the end of a step, a guarding character with no waypoints left goes to
                    // Guard. Otherwise the status queued by Walk or PrepareNextMovement takes over
                    // and the queue resets to Idle. The step is then committed to mapPosition, and
                    // the movement and height offsets are cleared.
                    if (this.action.Type == BattleActionType.Guard && this.path.Count == 0)
                    {
                        this.movementStatus = MovementStatus.Guard;
                    }
                    else
                    {
                        this.movementStatus = this.nextMovementStatus;
                        this.nextMovementStatus = MovementStatus.Idle;
                    }
                    this.mapPosition = mapPosition + movement;
                    this.realPosition = new Vector2(this.mapPosition.X, this.mapPosition.Y);
                    this.movement = new Vector2();
                    this.jumping = false;
                    this.jump_height = 0;
                    this.step_height = 0;
                }
                else
                {
                    float linearpos = this.movementElapsedTimeMs / (float)movementDurationMs;

                    if (this.jumping)
                    {//intermediate jump position
                        // A jump holds its start position for the first 7/19 of the duration, then
                        // moves linearly: in a 600 ms jump nothing moves until about 221 ms.
                        linearpos = Math.Min(1f, Math.Max(0f, (linearpos - 7 / 19f) * (19 / 7.0f)));
                        this.realPosition = this.mapPosition + linearpos * movement;
                        // Height is the linear share of the height difference plus a parabola, 8p
                        // - 8p² times jump, which adds 2 * jump at its peak when p is 0.5.
                        jump_height = linearpos * this.height_diff + (8 * linearpos - 8 * linearpos * linearpos) * jump;
                    }
                    else
                    {
                        this.realPosition = this.mapPosition + linearpos * movement;
                        // On a walk, the height difference is applied in one step after half the
                        // move.
                        this.step_height = (linearpos > 0.5) ? this.height_diff : 0;
                    }
                }
            }
            else if (this.movementStatus == MovementStatus.Action)
            {
                // An action pose that has ended returns the character to Guard if its action is
                // Guard, and to Idle otherwise.
                if (this.characterPose.ended)
                {
                    if (this.action.Type == BattleActionType.Guard)
                    {
                        this.movementStatus = MovementStatus.Guard;
                    }
                    else
                    {
                        this.movementStatus = MovementStatus.Idle;
                    }
                }
            }
        }

        private void UpdateAnimations(GameTime gameTime)
        {
            // Both lists are walked backwards, so removing a finished item does not skip the next
            // one.
            for (int i = this.animations.Count; i > 0; i--)
            {
                animations[i - 1].Update(gameTime);
                if (!animations[i - 1].IsPlaying)
                {
                    animations[i - 1].Dispose();
                    animations.Remove(animations[i - 1]);
                }
            }
            for (int i = this.popupAnimations.Count; i > 0; i--)
            {
                popupAnimations[i - 1].Update(gameTime);
                if (!popupAnimations[i - 1].IsPlaying)
                {
                    popupAnimations[i - 1].Dispose();
                    popupAnimations.Remove(popupAnimations[i - 1]);
                }
            }
            
            foreach (State state in battleStatus.ActiveStates())
            {
                state.animation.Update(gameTime);
            }

            if (this.defensiveStanceIndicator != null)
            {
                this.defensiveStanceIndicator.Update(gameTime);
            }
            // These indicators are updated without null checks and so need LoadBattleContent.
            this.teamIndicator.Update(gameTime);
            this.activeIndicatorBack.Update(gameTime);
            this.activeIndicatorFront.Update(gameTime);
            if (this.arrowIndicator != null)
                this.arrowIndicator.Update(gameTime);
            if (this.thinkingIndicator != null)
                this.thinkingIndicator.Update(gameTime);
            if (this.talkingIndicator != null)
                this.talkingIndicator.Update(gameTime);
            this.lifeIndicator.Update(gameTime);

        }

        private void UpdatePathMovement()
        {
            // Only an Idle character moves along the path, so a step in progress or an action
            // finishes first.
            if (this.path.Count > 0 && this.movementStatus == MovementStatus.Idle)
            {//walk the path if the character's status is Idle
                if (this.mapPosition != this.path[0])//destination of the next direct move
                {//Keep moving
                    // A waypoint not yet reached produces one step toward it; each step covers one
                    // tile, so reaching a waypoint can take several steps.
                    Direction nextStep = Iso.GetDirection(Iso.ToPoint(this.mapPosition), Iso.ToPoint(this.path[0]));
                    this.Walk(nextStep);
                }
                else
                {//Ignore the next move (if causing the path to be invalid, the character will simply stop on the next move)
                    // A reached waypoint is dropped, and the step toward the next one starts in
                    // the same call.
                    this.path.RemoveAt(0);
                    if (this.path.Count > 0)
                    {
                        Direction nextStep = Iso.GetDirection(Iso.ToPoint(this.mapPosition), Iso.ToPoint(this.path[0]));
                        this.Walk(nextStep);
                    }
                }
            }
        }

        public bool HasPath()
        {
            if (this.path.Count > 0)
                return true;
            else
                return false;
        }

        public bool IsMoving()
        {
            if (this.movement != new Vector2())
                return true;
            else
                return false;
        }


        #endregion Poses and Animations
        #region Movement

        /// <summary>
        /// Orients the character in the specified direction.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public bool Turn(Direction dir)
        {
            // Returns false when the character already faces that way, so callers can tell whether
            // the facing changed.
            if (this.orientation == (int)dir) return false;
            this.orientation = (int)dir;
            return true;
        }

        public void PrepareNextMovement(Direction dir)
        {
            // Only queues the status applied when the current step ends; it does not move or turn
            // the character.
            switch (dir)
            {
                case Direction.Right:
                    nextMovementStatus = MovementStatus.MovingRight;
                    break;
                case Direction.Left:
                    nextMovementStatus = MovementStatus.MovingLeft;
                    break;
                case Direction.Up:
                    nextMovementStatus = MovementStatus.MovingUp;
                    break;
                case Direction.Down:
                    nextMovementStatus = MovementStatus.MovingDown;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Starts a movement in the specified direction.
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        public bool Walk(Direction dir)
        {
            // While a step is running, the direction is only queued and the method returns false.
            if (this.IsMoving()) //if already moving, prepare the next movement after the previous movement is over.
            {
                switch (dir)
                {
                    case Direction.Right:
                        nextMovementStatus = MovementStatus.MovingRight;
                        break;
                    case Direction.Left:
                        nextMovementStatus = MovementStatus.MovingLeft;
                        break;
                    case Direction.Up:
                        nextMovementStatus = MovementStatus.MovingUp;
                        break;
                    case Direction.Down:
                        nextMovementStatus = MovementStatus.MovingDown;
                        break;
                    default:
                        break;
                }
            }

            if (!this.IsMoving()) //start movement immediately if not already moving
            {
                // A new step clears any queued status, resets time and duration, and turns the
                // character toward the direction.
                this.nextMovementStatus = MovementStatus.Idle;

                //set movement duration to default walk speed for normal walk, will be modified if the character is jumping
                this.movementDurationMs = defaultMovementDuration;
                this.movementElapsedTimeMs = 0.0f;

                //change the orientation of the character if needed
                this.Turn(dir);

                switch (dir) //update the character's movement using the direction specified
                {
                    case Direction.Right:
                        this.movementStatus = MovementStatus.MovingRight;
                        this.movement = new Vector2(1, 0);
                        break;
                    case Direction.Left:
                        this.movementStatus = MovementStatus.MovingLeft;
                        this.movement = new Vector2(-1, 0);
                        break;
                    case Direction.Up:
                        this.movementStatus = MovementStatus.MovingUp;
                        this.movement = new Vector2(0, -1);
                        break;
                    case Direction.Down:
                        this.movementStatus = MovementStatus.MovingDown;
                        this.movement = new Vector2(0, 1);
                        break;
                    default:
                        break;
                }

                //if there's an elevation difference, jumping will be true
                if (Math.Abs(map.TerrainHeight(Iso.ToPoint(this.mapPosition)) - map.TerrainHeight(Iso.ToPoint(this.mapPosition + movement))) > 1)
                {
                    this.jumping = true;
                    if (!this.characterClass.isFlying)
                    {
                        SoundEffect jumpsound = Game.Content.Load<SoundEffect>("Resources/Sounds/Jump");
                        jumpsound.Play();
                    }
                    // Restarts the pose currently set; UpdatePose then switches to the jump
                    // animation if it is not already playing.
                    this.characterPose.Start();
                    this.height_diff = this.map.TerrainHeight(Iso.ToPoint(this.mapPosition + movement)) - this.map.TerrainHeight(Iso.ToPoint(this.mapPosition));
                    this.jump = (this.characterClass.isFlying) ? 0 : ((this.height_diff > 0) ? this.height_diff : Math.Abs(this.height_diff) / 2);
                    this.movementDurationMs = defaultJumpDuration;
                }
                else
                {
                    this.jumping = false;
                    this.height_diff = this.map.TerrainHeight(Iso.ToPoint(this.mapPosition + movement)) - this.map.TerrainHeight(Iso.ToPoint(this.mapPosition));
                }

                // Starting a step suspends the active indicators for 1500 and the arrow for 3000.
                this.activeIndicatorBack.Suspend(1500);
                this.activeIndicatorFront.Suspend(1500);
                if (this.arrowIndicator != null)
                    this.arrowIndicator.Suspend(3000);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Move in a straight line during a specified time.
        /// </summary>
        /// <param name="movement"></param>
        /// <param name="movementTime"></param>
        /// <returns></returns>
        public bool RawMove(Vector2 movement, int movementTime, int jump)
        {
            // Moves along any vector for a given time without turning or touching the queued
            // status; a positive jump adds an arc of that height. Returns false if a step is still
            // running.
            if (!this.IsMoving())
            {
                this.movementElapsedTimeMs = 0.0f;
                this.movement = movement;
                this.movementDurationMs = movementTime;
                this.movementStatus = MovementStatus.RawMove;

                this.jumping = jump > 0;
                this.jump = jump;
                this.height_diff = this.map.TerrainHeight(Iso.ToPoint(this.mapPosition + movement)) - this.map.TerrainHeight(Iso.ToPoint(this.mapPosition));
                return true;
            }
            return false;
        }

        /// <summary>
        /// Set a path for the character to follow.
        /// </summary>
        /// <param name="newPath"></param>
        public void SetPath(List<Point> newPath)
        {
            // Points are appended to any path already queued.
            foreach (Point pt in newPath)
            {
                this.path.Add(new Vector2(pt.X, pt.Y));
            }
        }

        /// <summary>
        /// Make the character shake horizontally (like when hit).
        /// </summary>
        public void Shake()
        {
            // UpdateShaking counts this down from 250 ms.
            this.shakeRemainingTimeMs = 250;
        }

        #endregion Movement
        #region Skills and Equipment

        /// <summary>
        /// returns true if the character has enough MP to use the skill, is not berserk, is allowed to use skills and has the required weapon.
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        public bool CanUseSkill(SkillData skill, Point mapPosition)
        {
            // Berserk blocks every skill. A cannotUseSkills state blocks only skills that use
            // intelligence or resist factors, so purely physical skills remain usable.
            if (this.HasBerserk())
            {
                return false;
            }
            if (skill.mpCost > this.battleStatus.mp)
            {
                return false;
            }
            foreach (State state in battleStatus.ActiveStates())
            {
                if (((Jalvelio)Game).db.StateData(state.id).cannotUseSkills)
                {
                    if (skill.mindF > 0 || skill.resistF > 0)
                        return false;
                }
            }
            // A skill that lists weapon categories needs the equipped weapon's category among
            // them; an empty list allows any weapon.
            if (skill.requiredWeaponType.Count > 0)
            {
                if (!skill.requiredWeaponType.Contains(Weapon.Category))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true if the character has the required weapon to use the skill.
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        public bool HasRequiredWeapon(SkillData skill)
        {
            // A null skill is treated as usable.
            if (skill != null)
            {
                if (skill.requiredWeaponType.Count > 0)
                {
                    if (!skill.requiredWeaponType.Contains(Weapon.Category))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true if the character already knows the considered skill.
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        public bool HasSkill(SkillData skill)
        {
            return this.skillIds.Contains(skill.id);
        }

        /// <summary>
        /// Returns true if the character can learn the skill.
        /// </summary>
        /// <param name="skill"></param>
        /// <returns></returns>
        public bool CanAcquireSkill(SkillData skill)
        {
            if (this.HasSkill(skill))
            {
                return false;
            }
            // Checks the class's usable categories, not the equipped weapon, so a skill can be
            // learned for a weapon the character could equip later.
            if (skill.requiredWeaponType.Count > 0)
            {
                bool weaponFound = false;
                foreach (WeaponCategory reqWeapon in skill.requiredWeaponType)
                {
                    foreach (WeaponCategory usableWeapon in characterClass.usableWeapons)
                    {
                        if (usableWeapon == reqWeapon)
                            weaponFound = true;
                    }
                }
                if (!weaponFound)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns true if the party -gUp can be spent on the learning of the considered skill.
        /// </summary>
        /// <param name="skill"></param>
        /// <param name="gUp"></param>
        /// <returns></returns>
        public bool CanBuySkill(SkillData skill, int gUp)
        {
            if (this.HasSkill(skill))
            {
                return false;
            }
            // The character's own UP plus the party amount gUp must cover the cost.
            if (this.up + gUp < skill.upCost)
            {
                return false;
            }
            if (skill.requiredWeaponType.Count > 0)
            {
                bool weaponFound = false;
                foreach (WeaponCategory reqWeapon in skill.requiredWeaponType)
                {
                    foreach (WeaponCategory usableWeapon in characterClass.usableWeapons)
                    {
                        if (usableWeapon == reqWeapon)
                            weaponFound = true;
                    }
                }
                if (!weaponFound)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns additional gUP needed to complete the skill.upcost payment.
        /// </summary>
        /// <param name="skill"></param>
        public int LearnSkill(SkillData skill)
        {
            // Spends the character's UP and returns the part it could not cover: UP 5 and cost 8
            // leave UP 0 and return 3. The skill is added without checking whether it is already
            // known.
            int supplement = 0;
            this.skillIds.Add(skill.id);
            supplement = Math.Max(0, skill.upCost - this.up);
            this.up = Math.Max(0, this.up - skill.upCost);
            return supplement;
        }

        public List<int> SkillIds(SkillCategory category)
        {
            List<int> ids = new List<int>();
            for (int i = 0; i < skillIds.Count; i++)
            {
                // SkillCategory.All returns every known id; otherwise the category of each id is
                // looked up.
                if (category == SkillCategory.All || ((Jalvelio)Game).db.SkillData(skillIds[i]).category == category)
                    ids.Add(skillIds[i]);
            }
            return ids;
        }

        #endregion Skills and Equipment

        public override void Draw(GameTime gameTime)
        {
            // A buried character draws no body; the team circle and shadow are skipped too,
            // further down.
            if (!this.buried)
            {
                this.characterPose.Draw(spriteBatch);
            }
            foreach (Animation animation in animations)
            {
                animation.Draw(spriteBatch);
            }
            foreach (PopupAnimation popupAnimation in popupAnimations)
            {
                popupAnimation.Draw(spriteBatch);
            }
            // Only one state icon is drawn, picked by shownState modulo the number of active
            // states.
            if (this.battleStatus.ActiveStates().Count > 0)
            {
                this.battleStatus.ActiveStates()[shownState % this.battleStatus.ActiveStates().Count].Draw(spriteBatch);
            }

            if (this.defensiveStanceIndicator != null)
            {
                this.defensiveStanceIndicator.Draw(spriteBatch);
            }
            if (this.arrowIndicator != null)
                this.arrowIndicator.Draw(spriteBatch);
            if (this.showThinkingIndicator == true)
                this.thinkingIndicator.Draw(spriteBatch);
            if (this.talkingIndicator != null)
                this.talkingIndicator.Draw(spriteBatch);

            if (this.map != null)
            {
                if (!this.buried)
                {
                    this.teamIndicator.Draw(spriteBatch);
                    this.shadow.Draw(spriteBatch);
                }

                if (this.IsAlive)
                {
                    this.lifeIndicator.Draw(spriteBatch);
                }

                // The active indicators are hidden in the scene's tactical view.
                if (this.isActiveBattler && (!((SceneBattle)this.map.scene).tacticalView))
                {
                    this.activeIndicatorBack.Draw(spriteBatch);
                    this.activeIndicatorFront.Draw(spriteBatch);
                }
            }
        }

        /// <summary>
        /// Returns true if the character can equip the EquipmentItem. Doesn't check for other restrictions, as it concerns only character class restrictions.
        /// </summary>
        /// <param name="equipmentItem"></param>
        public bool CanEquip(EquipmentItem equipmentItem)
        {
            // Dispatches on the item's type to the overload that takes item data.
            if (equipmentItem.EquipmentType() == EquipmentType.Weapon)
                return this.CanEquip(((Jalvelio)Game).db.WeaponData(equipmentItem.id));
            else
                return this.CanEquip(((Jalvelio)Game).db.ProtectionData(equipmentItem.id));
        }

        public bool CanEquip(EquipmentItemData equipmentData)
        {
            if (equipmentData.type == EquipmentType.Weapon)
            {
                // Weapon id 0 is accepted for every class whatever its category.
                if (this.characterClass.usableWeapons.Contains(((WeaponData)equipmentData).category) || ((WeaponData)equipmentData).id == 0)
                {//Only certain classes and weapon categories can use a weapon, except the fists which any character can use
                    return true;
                }
                return false;
            }
            else
            {//Any character can equip any protection object (storage of unequippable objects should be prevented elsewhere)
                return true;
            }
        }

        /// <summary>
        /// Equip an item of a given type. Unequip the previous one and return it.
        /// </summary>
        /// <param name="equipmentObject"></param>
        /// <param name="accessorySlotIndex">-1 for any slot</param>
        public EquipmentItem Equip(EquipmentItem equipmentObject, int accessorySlotIndex)
        {
            // Walks the slots in order and fills the first one that matches, returning the item
            // that slot held, or null when it was empty or no slot matched.
            EquipmentItem unequippedObject = null;
            foreach (EquipmentSlot slot in this.equipmentSlots)
            {
                if (equipmentObject.EquipmentType() == slot.equipType)
                {
                    // A non-accessory item replaces the first slot of its type.
                    if (equipmentObject.EquipmentType() != EquipmentType.Accessory)
                    {
                        unequippedObject = slot.equippedObject;
                        slot.equippedObject = equipmentObject;
                        // The old item's auto states are removed first, then all auto states from
                        // the current equipment are re-added, which restores any that other items
                        // also grant.
                        this.RemoveEquipObjectAutoStates(unequippedObject);
                        this.AddAllAutoStates();
                        break;
                    }
                    else
                    {
                        if (accessorySlotIndex == -1)
                        {
                            // With index -1, an accessory goes into the first empty accessory
                            // slot, or into the last slot of the list when the earlier matching
                            // slots are full and that last slot takes accessories.
                            if (slot.equippedObject == null || slot == this.equipmentSlots[this.equipmentSlots.Count - 1]) //When equipping an accessory from the 'all' button, the last slot should be used if possible
                            {
                                unequippedObject = slot.equippedObject;
                                slot.equippedObject = equipmentObject;
                                this.RemoveEquipObjectAutoStates(unequippedObject);
                                this.AddAllAutoStates();
                                break;
                            }
                        }
                        else
                        {
                            // Otherwise the index counts accessory slots only: index 1 is
                            // decremented past the first accessory slot and fills the second.
                            if (accessorySlotIndex-- == 0)
                            {
                                unequippedObject = slot.equippedObject;
                                slot.equippedObject = equipmentObject;
                                this.RemoveEquipObjectAutoStates(unequippedObject);
                                this.AddAllAutoStates();
                                break;
                            }
                        }
                    }
                }
            }
            return unequippedObject;
        }

        public void Unequip(EquipmentItem equipmentObject)
        {
            // Auto states are removed before any slot is cleared, then re-added from the remaining
            // equipment. Every slot of the item's type that holds this exact object is emptied.
            this.RemoveEquipObjectAutoStates(equipmentObject);
            foreach (EquipmentSlot slot in this.equipmentSlots)
            {
                if (equipmentObject.EquipmentType() == slot.equipType)
                {
                    if (slot.equippedObject == equipmentObject)
                    {
                        slot.equippedObject = null;
                    }
                }
            }
            AddAllAutoStates();
        }

        public int EquipmentSlotNumber(EquipmentItem equipmentObject)
        {
            // Matches by reference and returns the slot index, or -1 when the item is not
            // equipped.
            int i = 0;
            foreach (EquipmentSlot slot in this.equipmentSlots)
            {
                if (slot.equippedObject == equipmentObject)
                {
                    return i;
                }
                i++;
            }

            return -1;
        }

        #region Equip Default Character Class Equipment

        /// <summary>
        /// Equip character with default equipment.
        /// </summary>
        /// <param name="data"></param>
        private void GetDefaultEquipment(CharacterClassData data)
        {
            foreach (EquipmentSlotData slotdata in data.defaultEquipment)
            {
                EquipmentItem newEquipmentItem;
                if (slotdata.equipmentType == EquipmentType.Weapon)
                {
                    // A negative equipment id leaves the slot empty.
                    if (slotdata.equipmentId >= 0)
                        newEquipmentItem = new Weapon(((Jalvelio)Game).db.WeaponData(slotdata.equipmentId), Game);
                    else
                        newEquipmentItem = null;
                }
                else
                {
                    if (slotdata.equipmentId >= 0)
                        newEquipmentItem = new Protection(((Jalvelio)Game).db.ProtectionData(slotdata.equipmentId), Game);
                    else
                        newEquipmentItem = null;

                }
                EquipmentSlot slot = new EquipmentSlot(slotdata.equipmentType, newEquipmentItem, slotdata.slotName);
                this.equipmentSlots.Add(slot);
            }
        }

        /// <summary>
        /// Equip the character with a random weapon and random protection objects.
        /// </summary>
        private void GetExtraEquipment(HTRandom rng)
        {
            //Equip random weapon corresponding to characters's usable weapon requirements
            this.equipmentSlots[0].equippedObject = new Weapon(((Jalvelio)Game).db.GetRandomWeapon(this.level, characterClass.usableWeapons[0], rng), Game);
            // Slot 0 has already received a random weapon chosen by level and the class's first
            // usable category; every other slot may receive a random protection for its slot type.
            for (int i = 1; i < this.equipmentSlots.Count; i++)
            {//Equip a random object for the other equipment types
                // A slot is replaced only when rng.Next(100) exceeds 50 and a protection exists
                // for the level and slot type; otherwise the default item stays.
                if (rng.Next(100) > 50)
                {
                    ProtectionData pro = ((Jalvelio)Game).db.GetRandomProtection(level, this.equipmentSlots[i].equipType, rng);
                    if (pro != null)
                        this.equipmentSlots[i].equippedObject = new Protection(pro, Game);
                }
            }
        }

        #endregion Equip Default Character Class Equipment
    }
}
