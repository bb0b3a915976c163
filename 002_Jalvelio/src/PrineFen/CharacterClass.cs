/*
 * Holds one character class's stats, rank strings, elemental affinities, usable weapon categories
 * and sprites, with every value copied from a CharacterClassData in the constructor. LoadContent,
 * run by the XNA component framework, loads the portrait and mugshot by class name and builds only
 * the idle animation from entry 2 of the class's animation list. LoadBattleContent loads the same
 * list again and builds the other animations from entries 0, 1, 3, 4, 5 and 6. SkillAnimation and
 * AttackAnimation read lists that only LoadBattleContent creates, so it must run before either is
 * called.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using ValsaRel;

namespace PrineFen
{
    public class CharacterClass : DrawableGameComponent
    {
        public Animation idleAnimation;
        public Animation guardAnimation;
        public Animation walkAnimation;
        public Animation jumpAnimation;
        public Animation struckAnimation;
        public List<Animation> skillAnimations;
        public List<Animation> attackAnimations;

        public List<ElementalAffinity> elementalAffinities;
        public List<WeaponCategory> usableWeapons;

        public String name;
        public int id;
        public Texture2D mugshot;
        public Texture2D portrait;
        public int strength;
        public int intelligence;
        public int speed;
        public int accuracy;
        public int dexterity;
        public int resist;
        public int vitality;
        public int maxHp;
        public int maxMp;
        public int walkRange;
        public int jump;

        public String strengthRank;
        public String intelligenceRank;
        public String accuracyRank;
        public String dexterityRank;
        public String vitalityRank;
        public String resistRank;
        public String speedRank;
        public String maxHpRank;
        public String maxMpRank;
        public String walkRangeRank;
        public String jumpRank;


        public int height;
        public bool isMagicMaster;
        public bool isFlying;

        /// <summary>
        /// Only copies plain values and list references from the data object; no textures or
        /// animations are loaded here.
        /// </summary>
        public CharacterClass(Game game, CharacterClassData data)
            : base(game)
        {
            name = data.name;
            id = data.id;
            maxHp = data.MaxHP;
            maxMp = data.MaxMP;
            walkRange = data.WalkRange;
            jump = data.Jump;

            strength = data.Strength;
            intelligence = data.Intelligence;
            accuracy = data.Accuracy;
            dexterity = data.Dexterity;
            vitality = data.Vitality;
            resist = data.Resist;
            speed = data.Speed;

            maxHpRank = data.MaxHPRank;
            maxMpRank = data.MaxMPRank;
            walkRangeRank = data.WalkRangeRank;
            jumpRank = data.JumpRank;
            strengthRank = data.StrengthRank;
            intelligenceRank = data.IntelligenceRank;
            accuracyRank = data.AccuracyRank;
            dexterityRank = data.DexterityRank;
            vitalityRank = data.VitalityRank;
            resistRank = data.ResistRank;
            speedRank = data.SpeedRank;

            // These are reference assignments, so this object and the data object share the same
            // two lists, and a change made through either one shows up in both.
            elementalAffinities = data.elementalAffinities;
            usableWeapons = data.usableWeapons;
            height = data.height;
            isMagicMaster = data.isMagicMaster;
            isFlying = data.isFlying;
        }

        /// <summary>
        /// Asset paths are built from the class name, so the portrait, mugshot and animation XML
        /// must all be named exactly after the class.
        /// </summary>
        protected override void LoadContent()
        {
            portrait = Game.Content.Load<Texture2D>
                ("Resources/Pictures/Portraits/" + name);
            mugshot = Game.Content.Load<Texture2D>
                ("Resources/Pictures/Mugshots/" + name);
                
            String animationPath = "XML/Animations/CharacterClasses/" +
                                              name;
            
            //Load animation data
            List<AnimationData> animations =
                Game.Content.Load<List<AnimationData>>
                (animationPath);
            // Entry 2 of the list is the idle animation; a list with fewer than three entries
            // throws here.
            idleAnimation =
                new Animation(Game, animations[2]);
            idleAnimation.Initialize();
            // Shifts ox by half the width minus 50 and oy by the height minus 25; for a 200 by 150
            // animation, ox grows by 50 and oy by 125. Every animation in both loaders gets the
            // same adjustment.
            idleAnimation.ox +=
                (idleAnimation.Width / 2) - 50;
            idleAnimation.oy +=
                idleAnimation.Height - 25;
        }

        /// <summary>
        /// Needs at least seven animation entries, read by fixed position: 0 attack, 1 guard, 3
        /// jump, 4 skill, 5 struck, 6 walk; entry 2, the idle one, is skipped.
        /// </summary>
        public void LoadBattleContent()
        {
            String animationPath = "XML/Animations/CharacterClasses/" +
                                              name;

            //Load animation data
            List<AnimationData> animations =
                Game.Content.Load<List<AnimationData>>
                (animationPath);
            // A fresh list replaces any earlier one, so calling this method again discards the
            // animations built before.
            attackAnimations = new List<Animation>();
            attackAnimations.Add(new Animation(Game, animations[0]));
            attackAnimations[0].Initialize();
            attackAnimations[0].ox +=
                (attackAnimations[0].Width / 2) - 50;
            attackAnimations[0].oy +=
                attackAnimations[0].Height - 25;

            guardAnimation = new Animation(Game, animations[1]);
            guardAnimation.Initialize();
            guardAnimation.ox +=
                (guardAnimation.Width / 2) - 50;
            guardAnimation.oy +=
                guardAnimation.Height - 25;

            jumpAnimation = new Animation(Game, animations[3]);
            jumpAnimation.Initialize();
            jumpAnimation.ox +=
                (jumpAnimation.Width / 2) - 50;
            jumpAnimation.oy +=
                jumpAnimation.Height - 25;

            // The skill list is rebuilt the same way, starting with one default skill animation.
            skillAnimations = new List<Animation>();
            skillAnimations.Add(new Animation(Game, animations[4]));
            skillAnimations[0].Initialize();
            skillAnimations[0].ox +=
                (skillAnimations[0].Width / 2) - 50;
            skillAnimations[0].oy +=
                skillAnimations[0].Height - 25;

            struckAnimation = new Animation(Game, animations[5]);
            struckAnimation.Initialize();
            struckAnimation.ox +=
                (struckAnimation.Width / 2) - 50;
            struckAnimation.oy +=
                struckAnimation.Height - 25;

            walkAnimation = new Animation(Game, animations[6]);
            walkAnimation.Initialize();
            walkAnimation.ox +=
                (walkAnimation.Width / 2) - 50;
            walkAnimation.oy +=
                walkAnimation.Height - 25;
        }

        //Returns the skill animation depending on the id
        public Animation SkillAnimation(int id)
        {
            // Matches against the texture name with the id padded to four digits, so id 7 looks
            // for "CharacterClasses/<name>/Skill_0007".
            foreach (Animation animation in skillAnimations)
            {
                if (animation.textureName == "CharacterClasses/" + name +
                                             "/Skill_" + id.ToString("d4"))
                {
                    return animation;
                }
            }
            // When nothing matches, the first skill animation is used as a fallback.
            return skillAnimations[0];
        }

        //Returns the attack animation depending on weapontype
        public Animation AttackAnimation(Weapon weapon)
        {
            // A null weapon skips the search and falls through to the default attack animation.
            if (weapon != null)
            {
                foreach (Animation animation in attackAnimations)
                {
                    // The match uses the weapon's Name() result, so the attack texture must be
                    // called "Attack_" followed by exactly that text.
                    if (animation.textureName == "CharacterClasses/" + name +
                                                "/Attack_" + weapon.Name())
                    {
                        return animation;
                    }
                }
            }
            return attackAnimations[0];
        }

        //Returns the elemental affinity of the given element
        public int ElementalAffinity(Element element)
        {
            // The first entry for the element wins, so later duplicates are ignored.
            foreach (ElementalAffinity affinity in elementalAffinities)
            {
                if (affinity.element == element)
                {
                    return affinity.affinity;
                }
            }
            // Elements with no entry get 100.
            return 100;
        }
    }
}
