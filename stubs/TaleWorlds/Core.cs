// Stand-in for the game's API (TaleWorlds.Core): plain, only what the module and the host's part use.
namespace TaleWorlds.Core
{
    public enum FormationClass
    {
        Infantry,
        Ranged,
        Cavalry,
        HorseArcher
    }

    public enum WeaponClass
    {
        Undefined
    }
}
