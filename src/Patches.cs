using HarmonyLib;

namespace PocketObliterator;

/// <summary>Add the tile whenever the inventory shows, and treat switching away from our container as a close.</summary>
[HarmonyPatch(typeof(InventoryGui), "Show", typeof(Container), typeof(int))]
static class ShowPatch
{
    static void Prefix(InventoryGui __instance, Container container)
    {
        // Closing straight into another container (a chest next to us) would skip
        // our close path: treat the switch as a close first.
        if (Obliterator.IsOurs(__instance.m_currentContainer) && container != __instance.m_currentContainer)
            Obliterator.CloseAndObliterate();
    }

    static void Postfix(InventoryGui __instance)
    {
        // Discard runs before Ensure, and Ensure does not depend on it.
        Obliterator.DiscardIfClosed(__instance);
        ObliteratorButton.Ensure(__instance);
    }
}

/// <summary>
/// Hide() closes every open window, ours included: obliterate before it goes,
/// then drop the container.
/// </summary>
[HarmonyPatch(typeof(InventoryGui), "Hide")]
static class HidePatch
{
    static void Prefix(InventoryGui __instance)
    {
        // Prefix, so the container's contents are still readable before Hide clears
        // m_currentContainer.
        if (Obliterator.IsOurs(__instance.m_currentContainer)) Obliterator.CloseAndObliterate();
    }

    static void Postfix(InventoryGui __instance) => Obliterator.DiscardIfClosed(__instance);
}

/// <summary>Same for closing the container window through CloseContainer.</summary>
[HarmonyPatch(typeof(InventoryGui), "CloseContainer")]
static class CloseContainerPatch
{
    static void Prefix(InventoryGui __instance)
    {
        if (Obliterator.IsOurs(__instance.m_currentContainer)) Obliterator.CloseAndObliterate();
    }

    static void Postfix(InventoryGui __instance) => Obliterator.DiscardIfClosed(__instance);
}

/// <summary>Logging out with the Obliterator open hands everything back first.</summary>
[HarmonyPatch(typeof(Game), "Logout")]
static class LogoutPatch
{
    static void Prefix()
    {
        // Items go back before the player object is torn down, so they are not lost along with the
        // container.
        if (Obliterator.Current != null) Obliterator.ReturnItems(Player.m_localPlayer);
    }
}

// The local player always owns our container.
[HarmonyPatch(typeof(Container), "IsOwner")]
static class ContainerIsOwnerPatch
{
    /// <summary>
    /// Returning false skips the original method, so the container never checks ownership through
    /// the network state it does not have.
    /// </summary>
    static bool Prefix(Container __instance, ref bool __result)
    {
        if (!Obliterator.IsOurs(__instance)) return true;
        __result = true;
        return false;
    }
}

/// <summary>
/// Marking in use would go through network data that our bare container lacks, so the call is
/// skipped for ours.
/// </summary>
[HarmonyPatch(typeof(Container), "SetInUse")]
static class ContainerSetInUsePatch
{
    static bool Prefix(Container __instance) => !Obliterator.IsOurs(__instance);
}

// Taking all or stacking all never applies to our container.
[HarmonyPatch(typeof(Container), "TakeAll")]
static class ContainerTakeAllPatch
{
    static bool Prefix(Container __instance, ref bool __result)
    {
        if (!Obliterator.IsOurs(__instance)) return true;
        __result = false; // nothing to take: it is the obliterator's, not yours to take back
        return false;
    }
}

/// <summary>
/// Stack All is skipped for our container, so its items are never moved out that way.
/// </summary>
[HarmonyPatch(typeof(Container), "StackAll")]
static class ContainerStackAllPatch
{
    static bool Prefix(Container __instance) => !Obliterator.IsOurs(__instance);
}
