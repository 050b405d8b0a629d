// Stand-in for the game's API (TaleWorlds.MountAndBlade): plain, only what the module and the host's
// part use. The host makes the mission current, advances its clock, and makes the agents and formations.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public abstract class MBSubModuleBase
    {
        protected virtual void OnSubModuleLoad()
        {
        }

        protected virtual void OnApplicationTick(float dt)
        {
        }
    }

    public class Mission
    {
        private readonly List<object> _behaviours = new List<object>();

        /// <summary>The mission under way; null outside a battle.</summary>
        public static Mission Current { get; set; }

        /// <summary>The mission clock in seconds, which the host advances.</summary>
        public double CurrentTime { get; set; }

        public void AddMissionBehaviour(object behaviour) => _behaviours.Add(behaviour);

        public T GetMissionBehaviour<T>() where T : class => _behaviours.OfType<T>().FirstOrDefault();
    }

    public class BattleEndLogic
    {
        public bool PlayerVictory { get; set; }
    }

    public struct MissionTime
    {
        private MissionTime(double seconds)
        {
            ToSeconds = seconds;
        }

        public static MissionTime Now => new MissionTime(Mission.Current.CurrentTime);

        public double ToSeconds { get; }
    }

    public class Agent
    {
        private bool _active = true;

        public Agent(string name, Team team, bool hasMount, bool hasRangedWeapon)
        {
            Name = name;
            Team = team;
            HasMount = hasMount;
            Equipment = new MissionEquipment(hasRangedWeapon);
        }

        public static Agent Main { get; set; }

        public string Name { get; }

        public Team Team { get; }

        public MissionEquipment Equipment { get; }

        public bool HasMount { get; }

        internal Formation Formation { get; set; }

        public bool IsActive() => _active;

        /// <summary>The agent falls: it goes inactive and leaves its formation.</summary>
        public void Die()
        {
            _active = false;
            Formation?.RemoveUnit(this);
        }

        /// <summary>The stand-in's sound: one line on standard output, e.g. "3.15 Ranged 2: HoldFire".</summary>
        public void MakeVoice(SkinVoiceManager.SkinVoiceType voiceType, SkinVoiceManager.CombatVoiceNetworkPredictionType predictionType)
        {
            Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:0.00} {1}: {2}", MissionTime.Now.ToSeconds, Name, voiceType));
        }
    }

    public class MissionEquipment
    {
        private readonly bool _hasRangedWeapon;

        public MissionEquipment(bool hasRangedWeapon)
        {
            _hasRangedWeapon = hasRangedWeapon;
        }

        /// <summary>Undefined asks for any ranged weapon; the stand-in knows no other kind.</summary>
        public bool HasRangedWeapon(WeaponClass weaponClass) => _hasRangedWeapon;
    }

    public class Team
    {
        public OrderController PlayerOrderController { get; } = new OrderController();
    }

    public class OrderController
    {
        /// <summary>The host selects formations by filling this list.</summary>
        public List<Formation> SelectedFormations { get; } = new List<Formation>();
    }

    public class Formation
    {
        private readonly List<Agent> _units = new List<Agent>();

        /// <summary>Starts with a move to its starting point, facing the enemy, line, fire at will, mount.</summary>
        public Formation(FormationClass formationIndex, Vec2 startingPosition)
        {
            FormationIndex = formationIndex;
            MovementOrder = MovementOrder.MovementOrderMove(startingPosition);
            FacingOrder = FacingOrder.FacingOrderLookAtEnemy;
            ArrangementOrder = ArrangementOrder.ArrangementOrderLine;
            FiringOrder = FiringOrder.FiringOrderFireAtWill;
            RidingOrder = RidingOrder.RidingOrderMount;
        }

        public FormationClass FormationIndex { get; }

        public int CountOfUnits => _units.Count;

        public bool IsAIControlled { get; set; }

        public MovementOrder MovementOrder { get; set; }

        public FacingOrder FacingOrder { get; set; }

        public ArrangementOrder ArrangementOrder { get; set; }

        public FiringOrder FiringOrder { get; set; }

        public RidingOrder RidingOrder { get; set; }

        public Agent GetUnitWithIndex(int unitIndex) => _units[unitIndex];

        public void AddUnit(Agent agent)
        {
            _units.Add(agent);
            agent.Formation = this;
        }

        internal void RemoveUnit(Agent agent) => _units.Remove(agent);
    }
}
