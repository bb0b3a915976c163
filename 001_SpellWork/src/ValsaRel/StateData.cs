/*
 * Defines a status state: its animation and icon, duration, behaviour flags, an HP damage rate,
 * and factors applied to stats while the state is active. The constructor sets each factor to 100,
 * so a factor omitted from the content data is 100 rather than 0. The flags and hpDamageRate are
 * set to false and 0, the values they would have anyway.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace ValsaRel
{
    public class StateData
    {
        public int id;
        public string name;
        public int animationId;
        public string iconName;
        /// <summary>
        /// Not serialized; stays null until code assigns it.
        /// </summary>
        [ContentSerializerIgnore]
        public Texture2D icon;
        public int duration;
        public bool shockRelease;
        [ContentSerializer(Optional = true)]
        public bool cannotUseSkills;
        [ContentSerializer(Optional = true)]
        public int hpDamageRate;
        [ContentSerializer(Optional = true)]
        public bool doom;
        [ContentSerializer(Optional = true)]
        public bool berserk;
        [ContentSerializer(Optional = true)]
        public bool chaos;
        [ContentSerializer(Optional = true)]
        public bool infective;
        [ContentSerializer(Optional = true)]
        public bool curse;

        // factorized values when state is active
        [ContentSerializer(Optional = true)]
        public int strengthF;
        /// <summary>
        /// Like strengthF, each factor below is optional and is 100 when omitted.
        /// </summary>
        [ContentSerializer(Optional = true)]
        public int intelligenceF;
        [ContentSerializer(Optional = true)]
        public int resistF;
        [ContentSerializer(Optional = true)]
        public int speedF;
        [ContentSerializer(Optional = true)]
        public int dexterityF;
        [ContentSerializer(Optional = true)]
        public int accuracyF;
        [ContentSerializer(Optional = true)]
        public int vitalityF;
        [ContentSerializer(Optional = true)]
        public int maxHpF;
        [ContentSerializer(Optional = true)]
        public int maxMpF;
        [ContentSerializer(Optional = true)]
        public int hitRateF;
        [ContentSerializer(Optional = true)]
        public int walkRangeF;
        [ContentSerializer(Optional = true)]
        public int jumpRangeF;

        public string description;

        public StateData()
        {
            this.cannotUseSkills = false;
            this.hpDamageRate = 0;
            this.doom = false;
            this.berserk = false;
            this.chaos = false;
            this.infective = false;
            this.curse = false;
            // These 100 values are what an omitted factor keeps after loading; removing them would
            // leave omitted factors at 0.
            this.strengthF = 100;
            this.intelligenceF = 100;
            this.resistF = 100;
            this.speedF = 100;
            this.dexterityF = 100;
            this.accuracyF = 100;
            this.vitalityF = 100;
            this.maxHpF = 100;
            this.maxMpF = 100;
            this.hitRateF = 100;
            this.walkRangeF = 100;
            this.jumpRangeF = 100;
        }
    }
}
