// A stand-in for HarmonyX's UnpatchSelf (the Harmony that BepInEx ships has it as a method): an extension over
// Lib.Harmony that removes only the patches made under this Harmony instance's id. It sits in the global
// namespace, so it is found wherever Harmony is named in full, as the method would be.
public static class HarmonyXExtensions
{
    public static void UnpatchSelf(this HarmonyLib.Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
