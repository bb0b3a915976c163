/*
 * Declares the enums shared by the game's content data types. Members without an explicit value
 * number from 0 upward in declaration order. Several enums add alias names that reuse an existing
 * value; those aliases sit last, so they do not shift the numbering of the members before them.
 */
using System;

namespace ValsaRel
{
      public enum LocationType
       {
	        Village,
	        Forest,
	        Town,
	        City,
	        Castle,
            Mountain,
            Dungeon
       }

    public enum SkillCategory
    {
        None,
        Simple,
        Active,
        Attack,
        All
    }

    public enum EventType
    {
        UnitSpawn,
        PoseChange,
        StartAnimation,
        SkillUse,
        Move,
        CameraSpeedChange,
        TargetChange,
        KillActor,
        InflictDamage,
        Sound,
        Dialogue,
        Video,
        ConditionalSkip,
        RandomSkip,
        Callback,
        Position,
        WaitForCondition,
        ScriptedCharacterMove,
        ExperienceGive,
        SpawnInvokeMonster,
        Surrender,
        Animation,
        BattleText,
        Attack,
        Drain,
        Popup,
        DrainPopup,
        Pose,
        Projectile,
        CameraFocus,
        Movement,
        Shake,
        DestructibleCreation,
        Equip,
        StageMessage,
        StageMessageRemove,
        /// <summary>
        /// Same value as Popup, so code cannot tell the two apart and a switch cannot list both as
        /// cases; a member added after this line would get Popup + 1, which is already DrainPopup's
        /// value.
        /// </summary>
        ExecuteDamage = Popup,
    }

    public enum EventTarget
    {
        User,
        AllTargets,
        RandomTarget,
        Pivot,
        None,
        Character,
        Targets,
        Performer,
        Area
    }

    public enum EventPose
    {
        Guard,
        Attack,
        Skill,
        Idle,
        Walk,
        Jump,
        Turn,
        Hold,
        Crouch,
        Weapon,
        Fall,
        Rise
    }

    public enum EventCameraMode
    {
        Target,
        Yes,
    }


    public enum EventSoundCondition
    {
        None,
        Hit,
        AttackHits
    }

    public enum EventCharacterIdentification
    {
        None,
        Ally,
        Enemy,
        Player
    }

    public enum EventCondition
    {
        None,
        IsAlive,
        NoActionOnMap,
        Trigger,
        SequencesFinished,
        WindowsAcknowledged
    }

    public enum Direction
    {
        Left,
        Down,
        Right,
        Up,
        /// <summary>
        /// North is the same value as Up (3).
        /// </summary>
        North = Up
    }

    public enum AttackDirection
    {
        Back,
        Front,
        Side
    }

    public enum Gender
    {
        Male,
        Female
    }

    public enum Element
    {
        Fire,
        Ice,
        Thunder,
        Water,
        Earth,
        Wind,
        Light,
        Darkness
    }

    public enum DamageType
    {
        Piercing,
        Slashing,
        Crushing,
    }

    /// <summary>
    /// The order of these members matches the names in EquipmentItemData.EquipmentTypeNames, which
    /// is indexed by the enum value, so reordering here misaligns those names.
    /// </summary>
    public enum EquipmentType
    {
        Weapon,
        Shield,
        Armor,
        Helmet,
        Boots,
        Accessory,
        NoProtection,
        AllProtections,
        /// <summary>
        /// Aliases: WEAPON equals Weapon (0) and Protection equals Accessory (5), so using
        /// Protection as an index into EquipmentTypeNames gives "Accessories".
        /// </summary>
        WEAPON = Weapon,
        Protection = Accessory,
    }

    public enum WeaponCategory
    {
        Melee,
        Short,
        Medium,
        Long,
        UltraLong,
        Indirect,
        Sword,
        Ax,
        Spear,
        Dagger,
        Polearm,
        Mace,
        Bow,
        Crossbow,
        Fist,
        Staff,
        Thrown,
        Shield,
        Claw,
        Straight,
        Fig,
        Katana,
        Gun,
        Throw,
        Miscellaneous,
        All,
        /// <summary>
        /// Any and None both equal All, so a test against None also matches All and Any.
        /// </summary>
        Any = All,
        None = All
    }

    public enum AreaType
    {
        Range,
        Rotational,
        /// <summary>
        /// Line equals Range (0); Map and Tiles equal Rotational (1).
        /// </summary>
        Line = Range,
        Map = Rotational,
        Tiles = Rotational,
    }

    public enum ExperienceType
    {
        None,
        Normal,
        Weapon,
        Subtract,
        Healing
    }

    public enum SkillScope
    {
        None,
        Enemy,
        Ally,
        AllyHP0,
        User,
        Everyone,
        Empty,
        /// <summary>
        /// AllyDeath equals AllyHP0 and Self equals User.
        /// </summary>
        AllyDeath = AllyHP0,
        Self = User,
    }
}
