using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace ResponsiveSoldiers.Example
{
    /// <summary>
    /// Does the game's part on the stand-in for its API: loads the module from SubModule.xml, starts a
    /// small battle and takes the player's commands from standard input, one a line, ticking the module
    /// once after each.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Every tick hands the module this dt and moves the mission clock by it, so "wait 2"
        /// becomes 40 frames.
        /// </summary>
        private const float FrameTime = 0.05f;

        /// <summary>
        /// Printed whenever a line fails to parse; it lists the words Execute understands.
        /// </summary>
        private const string Commands =
            "commands: select <FormationClass>..., move <x> <y>, charge, advance, fallback, stop, retreat, follow,\n"
            + "  face <x> <y>, faceenemy, arrange line|shieldwall, holdfire, fireatwill, dismount, mount, ai,\n"
            + "  kill <FormationClass> <n>, victory, wait <seconds>, leave, battle";

        // Orders without a value, given to each selected formation.
        private static readonly Dictionary<string, Action<Formation>> _orders = new Dictionary<string, Action<Formation>>
        {
            { "charge", formation => formation.MovementOrder = MovementOrder.MovementOrderCharge },
            { "advance", formation => formation.MovementOrder = MovementOrder.MovementOrderAdvance },
            { "fallback", formation => formation.MovementOrder = MovementOrder.MovementOrderFallBack },
            { "stop", formation => formation.MovementOrder = MovementOrder.MovementOrderStop },
            { "retreat", formation => formation.MovementOrder = MovementOrder.MovementOrderRetreat },
            { "follow", formation => formation.MovementOrder = MovementOrder.MovementOrderFollow(Agent.Main) },
            { "faceenemy", formation => formation.FacingOrder = FacingOrder.FacingOrderLookAtEnemy },
            { "holdfire", formation => formation.FiringOrder = FiringOrder.FiringOrderHoldYourFire },
            { "fireatwill", formation => formation.FiringOrder = FiringOrder.FiringOrderFireAtWill },
            { "dismount", formation => formation.RidingOrder = RidingOrder.RidingOrderDismount },
            { "mount", formation => formation.RidingOrder = RidingOrder.RidingOrderMount },
            { "ai", formation => formation.IsAIControlled = true }
        };

        /// <summary>
        /// The hook is protected, so it is found once by reflection on the base class; Invoke on
        /// that MethodInfo still dispatches to the loaded module's override.
        /// </summary>
        private static readonly MethodInfo _onApplicationTick =
            typeof(MBSubModuleBase).GetMethod("OnApplicationTick", BindingFlags.Instance | BindingFlags.NonPublic);

        /// <summary>
        /// Static, so each Run replaces the module and each StartBattle replaces the battle logic
        /// and formations.
        /// </summary>
        private static MBSubModuleBase _module;
        private static BattleEndLogic _battleEndLogic;
        private static Dictionary<string, Formation> _formations;

        public static void Main()
        {
            Run(Console.In);
        }

        /// <summary>
        /// As the game does: SubModule.xml names the DLL and the class, which is created and gets
        /// OnSubModuleLoad once.
        /// </summary>
        public static MBSubModuleBase LoadModule()
        {
            // Takes the first SubModule element anywhere in the file; the DLL path is read
            // relative to the executable's folder.
            XElement subModule = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "SubModule.xml")).Descendants("SubModule").First();
            Assembly assembly = Assembly.LoadFrom(Path.Combine(AppContext.BaseDirectory, subModule.Element("DLLName").Attribute("value").Value));
            // SubModuleClassType must be a full type name defined in that DLL; the instance is
            // made with its parameterless constructor.
            MBSubModuleBase module = (MBSubModuleBase)Activator.CreateInstance(assembly.GetType(subModule.Element("SubModuleClassType").Attribute("value").Value));
            // This is the only call to OnSubModuleLoad, so each LoadModule gives a fresh instance
            // with its own load, which the tests use to read settings without a battle.
            typeof(MBSubModuleBase).GetMethod("OnSubModuleLoad", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(module, null);
            return module;
        }

        public static void Run(TextReader input)
        {
            _module = LoadModule();
            StartBattle();

            string line;
            // ReadLine gives null at end of input, which ends the run; no command quits.
            while ((line = input.ReadLine()) != null)
            {
                try
                {
                    // Runs of spaces collapse; an empty line leaves no words, so words[0] throws
                    // and the line is treated like any unreadable one.
                    Execute(line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
                    // Only a line that ran costs a frame: after "select Infantry" at 0.00 the next
                    // command runs at 0.05, while an unreadable line skips this tick.
                    Tick();
                }
                catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is OverflowException || e is KeyNotFoundException)
                {
                    // Only these four exception types count as bad input; any other ends the run.
                    // Nothing ticks here, so time stands still.
                    Console.WriteLine(Commands);
                }
            }
        }

        /// <summary>
        /// A new mission with its BattleEndLogic, the player as main agent with his team, and four
        /// formations whose soldiers are named after their formation and number; nothing is selected.
        /// </summary>
        private static void StartBattle()
        {
            // A new mission starts its clock at zero with no behaviours, so no logic or time
            // carries over from a previous battle.
            Mission.Current = new Mission();
            _battleEndLogic = new BattleEndLogic();
            // Registered with the mission, where GetMissionBehaviour<BattleEndLogic> finds it, and
            // also kept in a field so victory can set this same object.
            Mission.Current.AddMissionBehaviour(_battleEndLogic);
            // The selection lives in the team's order controller, so a new Team also means an
            // empty selection.
            Agent.Main = new Agent("Player", new Team(), false, false);

            // Names match ignoring case, so "select ranged" works; the keys in _orders, by
            // contrast, must be lower case.
            _formations = new Dictionary<string, Formation>(StringComparer.OrdinalIgnoreCase);
            AddFormation(FormationClass.Infantry, 4, false, false);
            AddFormation(FormationClass.Ranged, 3, false, true);
            AddFormation(FormationClass.Cavalry, 3, true, false);
            AddFormation(FormationClass.HorseArcher, 2, true, true);
        }

        private static void AddFormation(FormationClass formationClass, int soldiers, bool mounted, bool ranged)
        {
            // Formations sit 10 units apart in the order added: Infantry at x 0, Ranged 10,
            // Cavalry 20, HorseArcher 30.
            Formation formation = new Formation(formationClass, new Vec2(10f * _formations.Count, 0f));
            for (int i = 1; i <= soldiers; i++)
            {
                // Names such as "Ranged 2" are what voice lines print; the flags become HasMount
                // and the equipment's ranged check.
                formation.AddUnit(new Agent(formationClass + " " + i, Agent.Main.Team, mounted, ranged));
            }

            _formations.Add(formationClass.ToString(), formation);
        }

        /// <summary>
        /// Each value is read before anything changes, so a line that cannot be read changes nothing.
        /// </summary>
        private static void Execute(string[] words)
        {
            // SelectedFormations is a get-only live list, so selecting means editing it in place.
            // With no main agent, as after leave, a throwaway list takes the orders and
            // selections.
            List<Formation> selected = Agent.Main?.Team.PlayerOrderController.SelectedFormations ?? new List<Formation>();

            // Orders without a value are tried first; any words after them are ignored, so "charge
            // now" is a charge.
            if (_orders.TryGetValue(words[0], out Action<Formation> order))
            {
                selected.ForEach(order);
                return;
            }

            switch (words[0])
            {
                case "select":
                    // An unknown name throws KeyNotFoundException before the old selection is
                    // touched; duplicates are kept, so "select Ranged Ranged" lists it twice.
                    List<Formation> selection = words.Skip(1).Select(name => _formations[name]).ToList();
                    // A bare "select" would clear the selection and add nothing, so it counts as
                    // bad input.
                    if (selection.Count == 0)
                        throw new FormatException();
                    selected.Clear();
                    selected.AddRange(selection);
                    break;
                case "move":
                    // A missing number throws IndexOutOfRangeException and a bad one
                    // FormatException, both before any formation changes.
                    Vec2 position = ReadVec2(words);
                    selected.ForEach(formation => formation.MovementOrder = MovementOrder.MovementOrderMove(position));
                    break;
                case "face":
                    Vec2 direction = ReadVec2(words);
                    selected.ForEach(formation => formation.FacingOrder = FacingOrder.FacingOrderLookAtDirection(direction));
                    break;
                case "arrange":
                    // Any word but line or shieldwall, matched case-sensitively, is bad input;
                    // with no word at all, words[1] throws.
                    ArrangementOrder arrangement = words[1] == "line" ? ArrangementOrder.ArrangementOrderLine
                        : words[1] == "shieldwall" ? ArrangementOrder.ArrangementOrderShieldWall
                        : throw new FormatException();
                    selected.ForEach(formation => formation.ArrangementOrder = arrangement);
                    break;
                case "kill":
                    // Kills act on the named formation whether or not it is selected.
                    Formation formationHit = _formations[words[1]];
                    int fallen = int.Parse(words[2], CultureInfo.InvariantCulture);
                    // The unit at index 0 dies each time, since Die removes it and the rest shift
                    // down: "kill Ranged 1" leaves Ranged 2 and 3. The count check stops early on
                    // an empty formation, and a count of zero or less kills nobody.
                    for (int i = 0; i < fallen && formationHit.CountOfUnits > 0; i++)
                    {
                        formationHit.GetUnitWithIndex(0).Die();
                    }
                    break;
                case "victory":
                    // Sets the flag on the current battle's logic; battle makes a new object, so a
                    // victory does not carry over.
                    _battleEndLogic.PlayerVictory = true;
                    break;
                case "wait":
                    // Seconds become whole frames by rounding: "wait 1.5" is 30 frames, "wait
                    // 0.01" none, a negative wait none. The loop's own tick then adds one more
                    // frame.
                    int frames = (int)Math.Round(float.Parse(words[1], CultureInfo.InvariantCulture) / FrameTime);
                    for (int i = 0; i < frames; i++)
                    {
                        Tick();
                    }
                    break;
                case "leave":
                    // Later ticks see no mission and leave the clock alone, and later orders land
                    // in a throwaway list.
                    Mission.Current = null;
                    Agent.Main = null;
                    break;
                case "battle":
                    // As in the game, the module sees a frame with no mission before the next one starts.
                    Mission.Current = null;
                    Tick();
                    StartBattle();
                    break;
                default:
                    throw new FormatException();
            }
        }

        private static Vec2 ReadVec2(string[] words)
        {
            // Invariant culture makes "1.5" parse the same whatever the machine's locale.
            return new Vec2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// One frame: the module is ticked at the current mission time, then the clock moves on.
        /// </summary>
        private static void Tick()
        {
            // The module gets the fixed dt and reads the clock before it moves, so it sees the
            // time at which the command ran.
            _onApplicationTick.Invoke(_module, new object[] { FrameTime });
            // With no mission, ticks still reach the module but the clock does not move.
            if (Mission.Current != null)
                Mission.Current.CurrentTime += FrameTime;
        }
    }
}
