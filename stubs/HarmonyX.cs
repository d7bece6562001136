// Stands in for the two HarmonyX members that Lib.Harmony lacks; both hand on to Lib.Harmony.
using System;

namespace HarmonyLib;

/// <summary>
/// HarmonyX's PatchAll(Type) and UnpatchSelf on Lib.Harmony's Harmony.
/// </summary>
public static class HarmonyXExtensions
{
    /// <summary>
    /// Applies the patches that one annotated class declares.
    /// </summary>
    public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();

    /// <summary>
    /// Removes every patch made under this instance's id.
    /// </summary>
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}
