/*
 * Holds one chosen battle move: a type tag plus what that move needs, such as a skill id, weapon
 * id and health, a target area center, a facing and the path walked first. Clear resets most
 * fields, and each action method retags the object and fills only the fields it takes, leaving the
 * rest as they were.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ValsaRel;

namespace PrineFen
{
    public class BattleAction
    {
        BattleActionType type;
        int skillId;
        public int itemId;
        public int weaponId;
        public int weaponHealth;
        public List<Point> preActionPath;
        public Point areaCenter;
        Direction direction;

        public double aiScore;

        public BattleActionType Type
        {
            get { return type; }
        }
        public int SkillId
        {
            get { return skillId; }
        }

        public Direction Direction
        {
            get { return direction; }
        }

        /// <summary>
        /// preActionPath stays null until Clear or one of the action methods runs.
        /// </summary>
        public BattleAction()
        {
        }

        public void Clear()
        {
            type = BattleActionType.Skip;
            skillId = 0;
            itemId = 0;
            preActionPath = new List<Point>();
            areaCenter = Point.Zero;
            direction = Direction.North;
            aiScore = 0;
        }
        /// <summary>
        /// Stores the caller's list, not a copy, so later edits to that list show here; the other
        /// action methods that take a path do the same.
        /// </summary>
        public void Guard(List<Point> preActionPath, Direction direction)
        {
            type = BattleActionType.Guard;
            this.preActionPath = preActionPath;
            this.direction = direction;
        }
        public void Skip(List<Point> preActionPath, Direction direction)
        {
            type = BattleActionType.Skip;
            this.preActionPath = preActionPath;
            this.direction = direction;
        }
        public void Equip(List<Point> preActionPath, Direction direction, int weaponId, int weaponHealth)
        {
            type = BattleActionType.Equip;
            this.weaponId = weaponId;
            this.weaponHealth = weaponHealth;
            this.preActionPath = preActionPath;
            this.direction = direction;
        }
        /// <summary>
        /// Takes no arguments: the path becomes a new empty list and the direction keeps its
        /// earlier value.
        /// </summary>
        public void Quit()
        {
            type = BattleActionType.Quit;
            preActionPath = new List<Point>();
        }
        public void Attack(Point areaCenter, List<Point> preActionPath, Direction direction)
        {
            type = BattleActionType.Attack;
            this.preActionPath = preActionPath;
            this.areaCenter = areaCenter;
            this.direction = direction;
        }
        public void Skill(Point areaCenter, Direction direction, SkillData skill, List<Point> preActionPath)
        {
            type = BattleActionType.Skill;
            this.areaCenter = areaCenter;
            this.direction = direction;
            // Only the id is kept, so skill must not be null.
            skillId = skill.id;
            this.preActionPath = preActionPath;
        }
    }
}
