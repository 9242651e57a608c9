// Stand-in for the one HarmonyX member the plug-in calls that Lib.Harmony lacks; it hands on to
// Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
