// Stand-in for the one member that the loader's own Harmony build has on top of the Lib.Harmony package.
namespace HarmonyLib;

public static class HarmonyExtensions
{
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
