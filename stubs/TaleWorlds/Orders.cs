// Stand-in for the game's API (TaleWorlds.MountAndBlade orders): plain, only what the module and the
// host's part use. Orders compare by kind: two moves to different points are equal.
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public abstract class KindOrder
    {
        private readonly string _kind;

        protected KindOrder(string kind)
        {
            _kind = kind;
        }

        public static bool operator ==(KindOrder a, KindOrder b) => Equals(a, b);

        public static bool operator !=(KindOrder a, KindOrder b) => !Equals(a, b);

        public override bool Equals(object obj) => obj is KindOrder other && other.GetType() == GetType() && other._kind == _kind;

        public override int GetHashCode() => _kind.GetHashCode();
    }

    public class MovementOrder : KindOrder
    {
        private static readonly Vec2 NoPosition = new Vec2(float.NaN, float.NaN);

        public static readonly MovementOrder MovementOrderAdvance = new MovementOrder("Advance", NoPosition);
        public static readonly MovementOrder MovementOrderCharge = new MovementOrder("Charge", NoPosition);
        public static readonly MovementOrder MovementOrderFallBack = new MovementOrder("FallBack", NoPosition);
        public static readonly MovementOrder MovementOrderStop = new MovementOrder("Stop", NoPosition);
        public static readonly MovementOrder MovementOrderRetreat = new MovementOrder("Retreat", NoPosition);

        private readonly Vec2 _position;

        private MovementOrder(string kind, Vec2 position) : base(kind)
        {
            _position = position;
        }

        public static MovementOrder MovementOrderMove(Vec2 position) => new MovementOrder("Move", position);

        /// <summary>The stand-in moves nobody, so the followed agent is not kept.</summary>
        public static MovementOrder MovementOrderFollow(Agent agent) => new MovementOrder("Follow", NoPosition);

        /// <summary>The point of a move; NaN for orders without one.</summary>
        public Vec2 GetPosition(Formation formation) => _position;
    }

    public class FacingOrder : KindOrder
    {
        /// <summary>There is no enemy here, so facing it is one fixed direction.</summary>
        public static readonly FacingOrder FacingOrderLookAtEnemy = new FacingOrder("LookAtEnemy", new Vec2(0f, 1f));

        private readonly Vec2 _direction;

        private FacingOrder(string kind, Vec2 direction) : base(kind)
        {
            _direction = direction;
        }

        public static FacingOrder FacingOrderLookAtDirection(Vec2 direction) => new FacingOrder("LookAtDirection", direction);

        /// <summary>
        /// Both arguments are ignored and the stored direction is returned, unlike the game, where
        /// facing the enemy is worked out from the formation when asked.
        /// </summary>
        public Vec2 GetDirection(Formation formation, Agent agent) => _direction;
    }

    public class ArrangementOrder : KindOrder
    {
        public static readonly ArrangementOrder ArrangementOrderLine = new ArrangementOrder("Line");
        public static readonly ArrangementOrder ArrangementOrderShieldWall = new ArrangementOrder("ShieldWall");

        private ArrangementOrder(string kind) : base(kind)
        {
        }
    }

    public class FiringOrder : KindOrder
    {
        public static readonly FiringOrder FiringOrderFireAtWill = new FiringOrder("FireAtWill");
        public static readonly FiringOrder FiringOrderHoldYourFire = new FiringOrder("HoldYourFire");

        private FiringOrder(string kind) : base(kind)
        {
        }
    }

    public class RidingOrder : KindOrder
    {
        public static readonly RidingOrder RidingOrderMount = new RidingOrder("Mount");
        public static readonly RidingOrder RidingOrderDismount = new RidingOrder("Dismount");

        private RidingOrder(string kind) : base(kind)
        {
        }
    }
}
