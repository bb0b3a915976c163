/*
 * Models equippable items as game components that hold only an item id and a health counter. Every
 * displayed property and stat bonus comes from the game's item database. The abstract base sets
 * the contract for name, type, price, stat bonuses, description and icon, plus the shared health
 * rules. Weapon fills that contract by calling db.WeaponData(id) on each access instead of keeping
 * its own fields. Health starts at 4 and Repair restores it to 4. At zero health a weapon's hit
 * rate and attack are halved. Every lookup casts Game to Jalvelio, so these items only work when
 * the running game is that class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using ValsaRel;

namespace PrineFen {
    public abstract class EquipmentItem : GameComponent {
        //id in itemdata
        public int id;
        /// <summary>
        /// Durability counter: 4 when new or repaired, and broken at 0.
        /// </summary>
        public int health;

        public EquipmentItem(Game game) : base(game) {
        }

        public abstract string Name();
        public abstract EquipmentType EquipmentType();
        public abstract int Price();

        public abstract int MaxHpPlus();
        public abstract int MaxMpPlus();
        public abstract int StrenghtPlus();
        public abstract int IntelligencePlus();
        public abstract int AccuracyPlus();
        public abstract int ResistPlus();
        public abstract int DexterityPlus();
        public abstract int SpeedPlus();
        public abstract int VitalityPlus();
        public abstract string Description();

        /// <summary>
        /// Only exactly 0 counts as broken here, while Weapon's hit and attack checks use health
        /// &lt;= 0.
        /// </summary>
        public bool IsBroken() {
            return health == 0;
        }

        public void Repair() {
            health = 4;
        }

        public abstract Texture2D Icon {get;}
    }

    public class Weapon : EquipmentItem {
        /// <summary>
        /// 50 at health 0 or below and 100 otherwise, a fixed value that does not depend on the
        /// weapon's data.
        /// </summary>
        public int HitRate {
            get {
                if (health <= 0) {
                    return 50;
                } else {
                    return 100;
                }
            }
        }
        public int Attack {
            get {
                // Broken weapons deal half damage, and the int cast truncates, so a base attack of
                // 15 gives 7 when broken.
                float damageMultiplier = (health > 0) ? 1.0f : 0.5f;
                return (int)(damageMultiplier * ((Jalvelio)Game).db.WeaponData(id).attack);
            }
        }
        /// <summary>
        /// Read straight from the weapon record; unlike Attack, it is not reduced when the weapon
        /// is broken.
        /// </summary>
        public int Variance {
            get {
                return ((Jalvelio)Game).db.WeaponData(id).variance;
            }
        }
        public bool JumpAttack {
            get {
                return ((Jalvelio)Game).db.WeaponData(id).jumpAttack;
            }
        }

        public int MaxAttackHeight {
            get {
                return ((Jalvelio)Game).db.WeaponData(id).maxHeight;
            }
        }
        public int MinAttackHeight {
            get {
                return ((Jalvelio)Game).db.WeaponData(id).minHeight;
            }
        }
        public int sequenceId {
            get {
                return ((Jalvelio)Game).db.WeaponData(id).sequenceId;
            }
        }
        public WeaponCategory Category {
            get {
                return ((Jalvelio)Game).db.WeaponData(id).category;
            }
        }
        public StateChange[] StateChanges {
	    get {
	        return ((Jalvelio)Game).db.WeaponData(id).stateChanges;
	    }
	}
        public Element[] Elements {
	    get {
	        return ((Jalvelio)Game).db.WeaponData(id).elements;
	    }
	}

        /// <summary>
        /// Only the id is kept from data, so later reads go back to the database by that id; health
        /// starts at the full value of 4.
        /// </summary>
        public Weapon(WeaponData data, Game game) : base(game) {
            id = data.id;
            health = 4;
        }

        public override string Name() {
            return ((Jalvelio)Game).db.WeaponData(id).name;
        }

        public override EquipmentType EquipmentType() {
            return ((Jalvelio)Game).db.WeaponData(id).type;
        }

        public override int Price() {
            return ((Jalvelio)Game).db.WeaponData(id).price;
        }

        public override int MaxHpPlus() {
            return ((Jalvelio)Game).db.WeaponData(id).maxHPPlus;
        }

        public override int MaxMpPlus() {
            return ((Jalvelio)Game).db.WeaponData(id).maxMPPlus;
        }

        public override int StrenghtPlus() {
            return ((Jalvelio)Game).db.WeaponData(id).strenghtPlus;
        }

        public override int IntelligencePlus() {
            return ((Jalvelio)Game).db.WeaponData(id).intelligencePlus;
        }

        public override int AccuracyPlus() {
            return ((Jalvelio)Game).db.WeaponData(id).accuracyPlus;
        }

        public override int ResistPlus() {
            return ((Jalvelio)Game).db.WeaponData(id).resistPlus;
        }

        public override int DexterityPlus() {
            return ((Jalvelio)Game).db.WeaponData(id).dexterityPlus;
        }

        public override int SpeedPlus() {
            return ((Jalvelio)Game).db.WeaponData(id).speedPlus;
        }

        public override int VitalityPlus() {
            return ((Jalvelio)Game).db.WeaponData(id).vitalityPlus;
        }

        public override string Description() {
            return ((Jalvelio)Game).db.WeaponData(id).description;
        }

        public override Texture2D Icon {
            get {
                return ((Jalvelio)Game).db.WeaponData(id).icon;
            }
        }
    }
}
