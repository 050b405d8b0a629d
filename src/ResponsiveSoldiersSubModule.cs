/*
 * Makes the player's soldiers speak voice lines when the player selects formations or changes
 * their orders during a battle mission. On each application tick, OnApplicationTick checks its
 * preconditions and stores an RSFormation snapshot for each newly selected formation.
 * ProcessSelection and ProcessOrders then compare the current state against the stored previous
 * state and queue SelectedAgent or RespondingAgent entries, each with a random delay.
 * ProcessSelectedAgents and ProcessResponders play each voice once its delay has passed, subject
 * to a random roll against the configured percentage. Config values are read once at load, and all
 * queues and snapshots are dropped whenever no mission is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using System.IO;

namespace ResponsiveSoldiers
{
    /// <summary>
    /// The fields below outlive a single mission and are cleared only on a tick that finds
    /// Mission.Current null, so one battle's state never reaches the next.
    /// </summary>
    public class ResponsiveSoldiersSubModule : MBSubModuleBase
    {
        /// <summary>
        /// Holds RSFormation snapshots that are checked for order changes. It is paired with
        /// _existingFormations, which holds their FormationIndex values so that each index is
        /// registered at most once while it has units.
        /// </summary>
        private List<RSFormation> _currentFormations = new List<RSFormation>();
        private List<FormationClass> _existingFormations = new List<FormationClass>();
        /// <summary>
        /// Order responses waiting for their delay to pass. An entry leaves when it is played, when
        /// it is superseded, or when its agent stops being active; during a charge the entry is
        /// rearmed instead.
        /// </summary>
        private List<RespondingAgent> _respondingAgents = new List<RespondingAgent>();
        /// <summary>
        /// Selection responses waiting for their delay to pass. Each entry is played at most once
        /// and then removed.
        /// </summary>
        private List<SelectedAgent> _selectedAgents = new List<SelectedAgent>();
        public int _currentNumberOfSelections;
        /// <summary>
        /// The count of selected formations recorded at the last detected selection change.
        /// ProcessSelection compares the live count against it.
        /// </summary>
        public int _previousNumberOfSelections;
        public Formation _currentSelectedFormation;
        /// <summary>
        /// The first selected formation recorded at the last detected change. It is only used to
        /// detect a switch while exactly one formation is selected.
        /// </summary>
        public Formation _previousSelectedFormation;
        /// <summary>
        /// Stays false until the first tick with a mission, an active main agent and a selection.
        /// It makes the previous-selection fields get seeded from the live selection, so the first
        /// tick does not count as a change.
        /// </summary>
        public bool _initializeValues = false;

        /// <summary>
        /// The chance that a due agent actually speaks, on a 0 to 1 scale after LoadConfig scales
        /// it. The default of 1 lets every due agent speak.
        /// </summary>
        public float _percentage { get; set; } = 1f;
        /// <summary>
        /// Bounds in seconds for each agent's random delay, passed straight to
        /// MBRandom.RandomFloatRanged. The defaults spread the voices of one order over 0.7 to 1.2
        /// seconds instead of all at once.
        /// </summary>
        public float _minResponseTime { get; set; } = 0.7f;
        public float _maxResponseTime { get; set; } = 1.2f;

        /// <summary>
        /// config.json is looked up in the same folder as this module's assembly file.
        /// </summary>
        public static readonly string _configPath = Path.Combine(
            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "config.json"
        );

        protected override void OnSubModuleLoad()
        {
            base.OnSubModuleLoad();
            // The config is read only here, so changes to the file take effect the next time the
            // submodule loads.
            LoadConfig();
        }

        protected override void OnApplicationTick(float dt)
        {
            base.OnApplicationTick(dt);

            if (Mission.Current == null)
            {
                // Outside a mission every queue and snapshot is dropped and the init flag is
                // reset. Without this, agents and formations from a finished battle would be
                // carried into the next one.
                _currentFormations.Clear();
                _existingFormations.Clear();
                _respondingAgents.Clear();
                _selectedAgents.Clear();
                _initializeValues = false;
                return;
            }

            // Ensure main agent is active
            if (Agent.Main == null || !Agent.Main.IsActive())
                return;

            // Both the selection and the orders are read from the main agent's team controller.
            OrderController controller = Agent.Main.Team.PlayerOrderController;
            if (controller == null)
                return;

            // Ensure there are selected formations
            if (controller.SelectedFormations.Count() <= 0)
                return;

            // Ensure battle is ongoing
            if (
                Mission.Current.GetMissionBehaviour<BattleEndLogic>() == null
            )
                return;

            // Initialize values
            if (!_initializeValues) 
            { 
                // This must run before ProcessSelection. Otherwise the default previous values (0
                // and null) would make the very first selection look like a change.
                InitializeValues(controller);
            }

            // Save data about formations AI informed
            foreach (Formation formation in controller.SelectedFormations)
            {
                // A formation is registered only while it has units and its index is not yet
                // tracked. Because the new snapshot's previous values equal its current ones, the
                // tick that adds it never fires an order response.
                if (!_existingFormations.Contains(formation.FormationIndex) && (formation.CountOfUnits > 0))
                {
                    _existingFormations.Add(formation.FormationIndex);
                    // NaN coordinates coming from the movement order are replaced with 0 inside
                    // the RSFormation constructor.
                    _currentFormations.Add(
                        new RSFormation(
                            formation,
                            formation.FormationIndex,
                            formation.MovementOrder.GetPosition(formation).X,
                            formation.MovementOrder.GetPosition(formation).Y,
                            formation.FacingOrder.GetDirection(formation, null),
                            formation.MovementOrder,
                            formation.FacingOrder,
                            formation.ArrangementOrder,
                            formation.FiringOrder,
                            formation.RidingOrder
                        )
                    );
                }
            }

            // Process selection responses
            ProcessSelection(controller);

            // Due selection voices are played before new order changes are looked at, and both
            // queues are serviced on every tick that gets this far.
            if (_selectedAgents.Count > 0)
            {
                ProcessSelectedAgents();
            }

            // Process order responses
            ProcessOrders(controller);

            if (_respondingAgents.Count > 0)
            {
                ProcessResponders();
            }
        }

        /// <summary>
        /// Precondition: at least one formation is selected, which the caller's Count check
        /// guarantees; ElementAt(0) would throw on an empty selection.
        /// </summary>
        private void InitializeValues(OrderController controller)
        {
            _currentNumberOfSelections = controller.SelectedFormations.Count;
            _currentSelectedFormation = controller.SelectedFormations.ElementAt(0);
            _previousNumberOfSelections = controller.SelectedFormations.Count;
            _previousSelectedFormation = controller.SelectedFormations.ElementAt(0);

            _initializeValues = true;
        }

        /// <summary>
        /// A change is detected in two ways: the number of selected formations differs, or exactly
        /// one is selected and it is a different formation. For example, moving from infantry alone
        /// to archers alone keeps the count at 1 but changes the first element, so it triggers.
        /// With two or more formations selected, only a change in count triggers.
        /// </summary>
        private void ProcessSelection(OrderController controller)
        {
            bool trigger = false;
            List<Agent> agents = new List<Agent>();

            // Check if selection has changed
            // Number of selected units changed
            if (_previousNumberOfSelections != controller.SelectedFormations.Count)
            {
                trigger = true;
            }

            // Change of unit even though they are the same number
            if (_previousSelectedFormation != controller.SelectedFormations.ElementAt(0) && controller.SelectedFormations.Count == 1)
            {
                trigger = true;
            }

            // Selection has changed
            if (trigger)
            {
                // The previous values are updated only when a change is found, so a selection that
                // stays the same never re-queues voices.
                _previousNumberOfSelections = controller.SelectedFormations.Count;
                _previousSelectedFormation = controller.SelectedFormations.ElementAt(0);

                // Get agents
                foreach (Formation formation in controller.SelectedFormations)
                {
                    // Every unit in every selected formation is queued, so selecting two
                    // formations of 40 each queues 80 entries.
                    for (int i = 0; i < formation.CountOfUnits; i++)
                    {
                        Agent agent = formation.GetUnitWithIndex(i);
                        agents.Add(agent);
                    }
                }

                // Respond to selection
                RespondToSelection(agents, SkinVoiceManager.VoiceType.HorseRally);
            }
        }

        /// <summary>
        /// Removes tracked formations that have no units left. For each player-controlled formation
        /// before victory, it copies the live orders into the current fields and compares them with
        /// the previous ones. Because of the else-if chain, only the first changed category in the
        /// order movement, facing, arrangement, firing, riding is handled per tick. A second
        /// category changed on the same tick still differs on the next tick and fires then.
        /// BattleEndLogic is assumed present here because OnApplicationTick returns early without
        /// it.
        /// </summary>
        private void ProcessOrders(OrderController controller)
        {
            // Check if any AI informed formations are still alive, remove dead ones
            foreach (RSFormation formation in _currentFormations.ToList())
            {
                // An empty formation is removed from both lists, so its index can be registered
                // again if it later has units.
                if (formation._formation.CountOfUnits <= 0)
                {
                    _existingFormations.Remove(formation._formation.FormationIndex);
                    _currentFormations.Remove(formation);
                    continue;
                }

                // Only respond if it's player's units
                // Do not respond to orders after victory
                if (
                    !formation._formation.IsAIControlled
                        && !Mission.Current.
                            GetMissionBehaviour<BattleEndLogic>().
                            PlayerVictory
                   )
                {
                    // Rebuilt on every tick and for every formation, so the agent list reflects
                    // the formation's current members.
                    List<Agent> agents = new List<Agent>();
                    SkinVoiceManager.SkinVoiceType voiceType;
                    bool trigger = false;

                    // Get agents
                    for (int i = 0; i < formation._formation.CountOfUnits; i++)
                    {
                        Agent agent = formation._formation.GetUnitWithIndex(i);
                        agents.Add(agent);
                    }

                    // Default voice type, most common for orders
                    voiceType = SkinVoiceManager.VoiceType.HorseRally;

                    // Set voice to yell when moving to an enemy position
                    if (
                        (formation._formation.MovementOrder == MovementOrder.MovementOrderAdvance)
                            || (formation._formation.MovementOrder == MovementOrder.MovementOrderCharge)
                       )
                    {
                        // Advance and charge orders get a yell instead of the default rally voice.
                        voiceType = SkinVoiceManager.VoiceType.Yell;
                    }


                    // Save data
                    formation._currentMovement = formation._formation.MovementOrder;
                    formation._currentFacing = formation._formation.FacingOrder;
                    formation._currentArrangement = formation._formation.ArrangementOrder;
                    formation._currentFiring = formation._formation.FiringOrder;
                    formation._currentRiding = formation._formation.RidingOrder;
                    formation._currentX = formation._formation.MovementOrder.GetPosition(formation._formation).X;
                    formation._currentY = formation._formation.MovementOrder.GetPosition(formation._formation).Y;
                    // The facing direction is stored on every tick, but it only matters in the
                    // final branch, where it is compared while _canBarkFacingEnemy is true.
                    formation._currentFacingDirection = formation._formation.FacingOrder.GetDirection(formation._formation, null);

                    // If NaN, assign 0 as initial value
                    if (
                        float.IsNaN(formation._formation.MovementOrder.GetPosition(formation._formation).X) ||
                        float.IsNaN(formation._formation.MovementOrder.GetPosition(formation._formation).Y)
                    )
                    {
                        // NaN never compares equal to itself, so without this substitution the
                        // position comparison below would fire a response on every tick.
                        formation._currentX = 0;
                        formation._currentY = 0;
                    }

                    // Check if there is any change
                    // Movement
                    if (formation._currentMovement != formation._previousMovement)
                    {
                        // A movement change also records the new position as the previous one, so
                        // the new target does not fire the position branch again on the next tick.
                        formation._previousMovement = formation._currentMovement;
                        formation._previousX = formation._currentX;
                        formation._previousY = formation._currentY;
                        trigger = true;
                    }
                    // Facing
                    else if (formation._currentFacing != formation._previousFacing)
                    {
                        formation._previousFacing = formation._currentFacing;
                        formation._previousFacingDirection = formation._currentFacingDirection;
                        // Switching to look-at-enemy turns off direction-based responses, so the
                        // direction changes that follow while tracking enemies stay silent.
                        formation._canBarkFacingEnemy = !formation._currentFacing.Equals(FacingOrder.FacingOrderLookAtEnemy);
                        trigger = true;
                    }
                    // Arrangement
                    else if (formation._currentArrangement != formation._previousArrangement)
                    {
                        formation._previousArrangement = formation._currentArrangement;
                        trigger = true;
                    }
                    // Firing
                    else if (formation._currentFiring != formation._previousFiring)
                    {
                        formation._previousFiring = formation._currentFiring;
                        trigger = true;

                        // Hold fire uses its own voice; other firing changes keep the default
                        // voice.
                        if (formation._formation.FiringOrder == FiringOrder.FiringOrderHoldYourFire)
                        {
                            voiceType = SkinVoiceManager.VoiceType.HoldFire;
                        }

                        // Remove all agents without a ranged weapon as they can't react to these orders
                        foreach (Agent agent in agents.ToList())
                        {
                            // Agents that fail the ranged-weapon check are dropped. If none
                            // remain, RespondToOrder queues nothing.
                            if (!agent.Equipment.HasRangedWeapon(WeaponClass.Undefined))
                            {
                                agents.Remove(agent);
                            }
                        }
                    }
                    // Riding
                    else if (formation._currentRiding != formation._previousRiding)
                    {
                        formation._previousRiding = formation._currentRiding;
                        trigger = true;

                        // Only a dismount order narrows the list to mounted agents and changes the
                        // voice. Other riding changes keep every agent and the default voice.
                        if (formation._formation.RidingOrder == RidingOrder.RidingOrderDismount)
                        {
                            voiceType = SkinVoiceManager.VoiceType.Dismount;

                            // Remove all non-mounted as they can't react to these orders
                            foreach (Agent agent in agents.ToList())
                            {
                                if (!agent.HasMount)
                                {
                                    agents.Remove(agent);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Position
                        if (
                            (
                                (formation._currentX != formation._previousX)
                                    || (formation._currentY != formation._previousY)
                            )
                                && (
                                    !formation._formation.MovementOrder.Equals(MovementOrder.MovementOrderFollow(Agent.Main))
                                        && !formation._formation.MovementOrder.Equals(MovementOrder.MovementOrderAdvance)
                                        && !formation._formation.MovementOrder.Equals(MovementOrder.MovementOrderFallBack)
                                        && !formation._formation.MovementOrder.Equals(MovementOrder.MovementOrderCharge)
                                        && !formation._formation.MovementOrder.Equals(MovementOrder.MovementOrderAdvance)
                                        && !formation._formation.MovementOrder.Equals(MovementOrder.MovementOrderStop)
                                        && !formation._formation.MovementOrder.Equals(MovementOrder.MovementOrderRetreat)
                                   )
                           )
                        {
                            // Reached only when no order category changed this tick. For example,
                            // a second move order to a new spot leaves the movement order the same
                            // but changes X or Y, so it fires here. For the listed orders a
                            // changed position is ignored, and the previous position is left
                            // unchanged.
                            formation._previousX = formation._currentX;
                            formation._previousY = formation._currentY;
                            trigger = true;
                        }

                        // Facing direction (lets them look at enemies)
                        if (
                            (formation._currentFacingDirection != formation._previousFacingDirection)
                                && (formation._canBarkFacingEnemy)
                       )
                        {
                            // After firing while the facing order is look-at-enemy, the flag is
                            // set to false. Later direction changes then stay silent until the
                            // facing order changes again.
                            formation._previousFacingDirection = formation._currentFacingDirection;
                            trigger = true;

                            if (formation._formation.FacingOrder.Equals(FacingOrder.FacingOrderLookAtEnemy))
                            {
                                formation._canBarkFacingEnemy = false;
                            }
                            else
                            {
                                formation._canBarkFacingEnemy = true;
                            }
                        }
                    }
                    
                    if (trigger)
                    {
                        // Nothing is queued unless one of the branches above found a change for
                        // this formation.
                        RespondToOrder(agents, voiceType, formation);
                    }

                }
            }
        }

        /// <summary>
        /// Every agent is stamped with the current mission time and its own random delay, so the
        /// responses are staggered.
        /// </summary>
        private void RespondToSelection(List<Agent> agents, SkinVoiceManager.SkinVoiceType voiceType)
        {
            foreach (Agent agent in agents)
            {
                _selectedAgents.Add(new SelectedAgent(
                    agent, MissionTime.Now.ToSeconds, MBRandom.RandomFloatRanged(_minResponseTime, _maxResponseTime), voiceType)
                    );
            }
        }

        /// <summary>
        /// The RSFormation reference is kept so that ProcessResponders can check later whether that
        /// formation is still charging.
        /// </summary>
        private void RespondToOrder(List<Agent> agents, SkinVoiceManager.SkinVoiceType voiceType, RSFormation rsFormation)
        {
            foreach (Agent agent in agents)
            {
                _respondingAgents.Add(new RespondingAgent(
                    agent, MissionTime.Now.ToSeconds, MBRandom.RandomFloatRanged(_minResponseTime, _maxResponseTime), voiceType, rsFormation)
                    );
            }
        }

        /// <summary>
        /// The loop runs over a copy so that entries can be removed during it. A due entry is
        /// removed whether or not its roll succeeds.
        /// </summary>
        private void ProcessSelectedAgents()
        {
            foreach (SelectedAgent selectedAgent in _selectedAgents.ToList())
            {
                if (selectedAgent._agent == null || !selectedAgent._agent.IsActive())
                {
                    _selectedAgents.Remove(selectedAgent);
                }
                else if (MissionTime.Now.ToSeconds >= (selectedAgent._initialTime + selectedAgent._timeDelay))
                {
                    // The roll succeeds when the draw is at or below _percentage. With 0.75,
                    // roughly three in four due agents speak, and with 0 almost none do.
                    if (MBRandom.RandomFloatRanged(0f, 1f) <= _percentage)
                    {
                        selectedAgent._agent.MakeVoice(selectedAgent._voice, SkinVoiceManager.CombatVoiceNetworkPredictionType.NoPrediction);
                    }

                    _selectedAgents.Remove(selectedAgent);
                }
            }
        }

        /// <summary>
        /// Works like ProcessSelectedAgents, except that a charging formation's latest entry for an
        /// agent can be kept and rearmed instead of removed.
        /// </summary>
        private void ProcessResponders()
        {
            foreach (RespondingAgent respondingAgent in _respondingAgents.ToList())
            {
                if (respondingAgent._agent == null || !respondingAgent._agent.IsActive())
                {
                    _respondingAgents.Remove(respondingAgent);
                }
                else
                {
                    // A due time example: an entry queued at 30.0 seconds with a 0.9 second delay
                    // plays on the first tick at or after 30.9 seconds.
                    if (MissionTime.Now.ToSeconds >= (respondingAgent._initialTime + respondingAgent._timeDelay))
                    {
                        if (MBRandom.RandomFloatRanged(0f, 1f) <= _percentage)
                        {
                            respondingAgent._agent.MakeVoice(respondingAgent._voice, SkinVoiceManager.CombatVoiceNetworkPredictionType.NoPrediction);
                        }

                        // Make sure the voice line is reused if still charging
                        if (
                            respondingAgent._rsFormation._currentMovement.Equals(MovementOrder.MovementOrderCharge)
                                && !Mission.Current.GetMissionBehaviour<BattleEndLogic>().PlayerVictory
                                && _respondingAgents.FindLast(queuedAgent => queuedAgent._agent == respondingAgent._agent) == respondingAgent
                       )
                        {
                            // While the formation is still charging and the player has not won,
                            // the soldier's latest entry is rearmed instead of removed, so each
                            // soldier keeps one yell every 2 to 4 seconds until the order changes
                            // or the agent goes inactive.
                            respondingAgent._initialTime = MissionTime.Now.ToSeconds;
                            respondingAgent._timeDelay = MBRandom.RandomFloatRanged(2f, 4f);
                        }
                        else
                        {
                            // Non-charging entries are removed here. So are older entries for the
                            // same agent, because only the agent's last queued entry passes the
                            // FindLast check; this leaves at most one looping yell per soldier.
                            _respondingAgents.Remove(respondingAgent);
                        }

                    }
                }
            }
        }

        /// <summary>
        /// If the file is missing, the defaults are kept. Any exception during reading is
        /// swallowed, and fields already assigned keep their new values. A key missing from the
        /// JSON yields 0 for that field, so a missing percentage means no agent passes the roll.
        /// </summary>
        private void LoadConfig()
        {
            if (!File.Exists(_configPath))
                return;

            try
            {
                _percentage = JsonConvert.DeserializeObject<RSConfig>(File.ReadAllText(_configPath)).PercentageToRespond;
                _minResponseTime = JsonConvert.DeserializeObject<RSConfig>(File.ReadAllText(_configPath)).MinResponseDelay;
                _maxResponseTime = JsonConvert.DeserializeObject<RSConfig>(File.ReadAllText(_configPath)).MaxResponseDelay;

                // A value outside 0 to 100 is held at the nearer end, so _percentage ends up
                // from 0 to 1 after the division.
                _percentage = MBMath.ClampFloat(_percentage, 0f, 100f);
                
                // The config gives a percentage (100 means everyone) but the roll in
                // ProcessSelectedAgents/ProcessResponders draws from 0 to 1, so it is scaled here; 75
                // becomes 0.75, letting about three in four agents speak.
                _percentage /= 100f;
            }
            catch
            {
            }
        }
    }

    /// <summary>
    /// A snapshot of one formation's orders, target position and facing direction, kept as
    /// previous/current pairs. ProcessOrders refreshes the current fields and copies them to
    /// previous when it acts on a difference.
    /// </summary>
    public class RSFormation
    {
        public Formation _formation;
        public FormationClass _index;
        public MovementOrder _previousMovement;
        public MovementOrder _currentMovement;
        public FacingOrder _previousFacing;
        public FacingOrder _currentFacing;
        public ArrangementOrder _previousArrangement;
        public ArrangementOrder _currentArrangement;
        public FiringOrder _previousFiring;
        public FiringOrder _currentFiring;
        public RidingOrder _previousRiding;
        public RidingOrder _currentRiding;
        public float _previousX;
        public float _previousY;
        public float _currentX;
        public float _currentY;
        public Vec2 _previousFacingDirection;
        public Vec2 _currentFacingDirection;
        /// <summary>
        /// While true, a change in facing direction can fire a response. It is false whenever the
        /// facing order is look-at-enemy at registration or when a change is handled.
        /// </summary>
        public bool _canBarkFacingEnemy;

        /// <summary>
        /// Sets previous equal to current for every pair, so no difference exists until the live
        /// orders change after registration.
        /// </summary>
        public RSFormation(
            Formation formation
            , FormationClass index
            , float initialX
            , float initialY
            , Vec2 initialDirection
            , MovementOrder initialMovement
            , FacingOrder initialFacing
            , ArrangementOrder initialArrangement
            , FiringOrder initialFiring
            , RidingOrder initialRiding
        )
        {
            _formation = formation;
            _index = index;
            _currentMovement = initialMovement;
            _currentFacing = initialFacing;
            _currentArrangement = initialArrangement;
            _currentFiring = initialFiring;
            _currentRiding = initialRiding;

            // NaN coordinates become 0 for the same reason as in ProcessOrders: NaN never compares
            // equal, so it would register as a change on every tick.
            if (float.IsNaN(initialX) || float.IsNaN(initialY))
            {
                _currentX = 0;
                _currentY = 0;
            }
            else
            {
                _currentX = initialX;
                _currentY = initialY;
            }

            _currentFacingDirection = initialDirection;
            _previousX = _currentX;
            _previousY = _currentY;
            _previousMovement = _currentMovement;
            _previousFacing = _currentFacing;
            _previousArrangement = _currentArrangement;
            _previousFiring = _currentFiring;
            _previousRiding = _currentRiding;
            _previousFacingDirection = _currentFacingDirection;
            _canBarkFacingEnemy = !_currentFacing.Equals(FacingOrder.FacingOrderLookAtEnemy);
        }
    }

    /// <summary>
    /// A queued order response. Its time fields have setters so ProcessResponders can rearm the
    /// entry while the formation keeps charging.
    /// </summary>
    public class RespondingAgent
    {
        public Agent _agent { get; set; }
        public double _initialTime { get; set; }
        /// <summary>
        /// Seconds after _initialTime before the voice plays. It is drawn from the configured
        /// range, or from 2 to 4 seconds when rearmed during a charge.
        /// </summary>
        public double _timeDelay { get; set; }
        public SkinVoiceManager.SkinVoiceType _voice { get; set; }
        public RSFormation _rsFormation { get; set; }

        public RespondingAgent(
            Agent agent
            , double initialTime
            , double delay
            , SkinVoiceManager.SkinVoiceType voice
            , RSFormation rsFormation)
        {
            _agent = agent;
            _initialTime = initialTime;
            _timeDelay = delay;
            _voice = voice;
            _rsFormation = rsFormation;
        }
    }

    /// <summary>
    /// A queued selection response. It has no formation reference and is never rearmed.
    /// </summary>
    public class SelectedAgent
    {
        public Agent _agent { get; set; }
        public double _initialTime { get; set; }
        public double _timeDelay { get; set; }
        public SkinVoiceManager.SkinVoiceType _voice { get; set; }

        public SelectedAgent(Agent agent, double initialTime, double delay, SkinVoiceManager.SkinVoiceType voice)
        {
            _agent = agent;
            _initialTime = initialTime;
            _timeDelay = delay;
            _voice = voice;
        }
    }

    /// <summary>
    /// Maps config.json keys to values. The percentage is written on a 0 to 100 scale, and the
    /// delays are in seconds.
    /// </summary>
    internal class RSConfig
    {
        [JsonProperty("percentageToRespond")]
        public float PercentageToRespond { get; set; }

        [JsonProperty("minResponseDelay")]
        public float MinResponseDelay { get; set; }

        [JsonProperty("maxResponseDelay")]
        public float MaxResponseDelay { get; set; }
    }
}
