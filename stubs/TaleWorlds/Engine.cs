// Stand-in for the game's API (TaleWorlds.Engine): plain, only what the module and the host's part use.
namespace TaleWorlds.Engine
{
    public static class SkinVoiceManager
    {
        public enum CombatVoiceNetworkPredictionType
        {
            NoPrediction
        }

        public class SkinVoiceType
        {
            private readonly string _name;

            public SkinVoiceType(string name)
            {
                _name = name;
            }

            public override string ToString() => _name;
        }

        public static class VoiceType
        {
            public static readonly SkinVoiceType HorseRally = new SkinVoiceType("HorseRally");
            public static readonly SkinVoiceType Yell = new SkinVoiceType("Yell");
            public static readonly SkinVoiceType HoldFire = new SkinVoiceType("HoldFire");
            public static readonly SkinVoiceType Dismount = new SkinVoiceType("Dismount");
        }
    }
}
