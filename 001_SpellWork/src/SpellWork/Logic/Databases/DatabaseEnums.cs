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
            Mountain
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
    }

    public enum EventTarget
    {
        User,
        AllTargets,
        RandomTarget,
        Pivot,
        None,
        Character
    }

    public enum EventPose
    {
        Guard,
        Attack,
        Skill,
        Idle,
        Walk,
        Jump
    }

    public enum EventCameraMode
    {
        Target,
    }


    public enum EventSoundCondition
    {
        None,
        Hit
    }

    public enum EventCharacterIdentification
    {
        None,
        Ally,
        Enemy
    }

    public enum EventCondition
    {
        None,
        IsAlive,
        NoActionOnMap,
        Trigger
    }

    public enum Direction
    {
        Left,
        Down,
        Right,
        Up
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
    }

    public enum WeaponCategory
    {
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
        Claw
    }

    public enum AreaType
    {
        Range,
        Rotational,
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
    }
}
