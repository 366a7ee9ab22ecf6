using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace PocketObliterator;

/// <summary>
/// The fake piece: a container that exists only while the inventory window shows it.
/// Put anything in; the moment the container closes, everything in it is destroyed
/// and the lightning strikes, the way the real Obliterator does it.
/// </summary>
static class Obliterator
{
    /// <summary>
    /// 6 by 4 gives 24 slots.
    /// </summary>
    internal const int Width = 6;
    internal const int Height = 4;

    // Inventory.m_name is what the inventory is *titled* when opened, so the Incinerator's
    // own name gives the player their own incinerator.
    const string InventoryName = "$piece_incinerator";

    /// <summary>
    /// The container's inventory field is written through reflection, so it breaks if the field is
    /// renamed.
    /// </summary>
    static readonly AccessTools.FieldRef<Container, Inventory> InventoryField =
        AccessTools.FieldRefAccess<Container, Inventory>("m_inventory");

    /// <summary>The inventory-backed incinerator, or null when closed. Open/close is the only
    /// lifecycle: nothing exists once the inventory closes.</summary>
    internal static Container Current { get; private set; }

    internal static bool IsOurs(Container container) =>
        container != null && container == Current;

    /// <summary>True while our container is the one open in the inventory window.</summary>
    internal static bool IsOpen =>
        Current != null && InventoryGui.instance != null &&
        InventoryGui.instance.IsContainerOpen() &&
        InventoryGui.instance.m_currentContainer == Current;

    internal static Inventory Items => Current == null ? null : InventoryField(Current);

    internal static void Open()
    {
        var gui = InventoryGui.instance;
        var player = Player.m_localPlayer;
        if (gui == null || player == null) return;

        // Only one container lives at a time; a leftover is destroyed before a new one is made.
        Discard();

        var go = new GameObject("PocketObliterator");
        // Kept inactive so Container's own Awake and network setup never run on this bare object.
        go.SetActive(false);
        // Parented to the player so the container is destroyed along with the player object.
        go.transform.SetParent(player.transform, false);

        var container = go.AddComponent<Container>();
        InventoryField(container) = new Inventory(InventoryName, null, Width, Height);
        Current = container;

        // The 1 is passed through to InventoryGui.Show as its int argument.
        gui.Show(container, 1);
    }

    /// <summary>The inventory is closing (Hide, CloseContainer, or another container replacing ours).
    /// Everything inside is destroyed, and the lightning strikes once if anything was there.</summary>
    internal static void CloseAndObliterate()
    {
        var items = Items;
        var player = Player.m_localPlayer;
        if (items == null) return;

        // With no player, ReturnItems only empties the container, and the items are lost.
        if (player == null || player.IsDead())
        {
            // Logging out or dying must never eat the player's items.
            ReturnItems(player);
            return;
        }

        // Counted before RemoveAll, because afterwards the count is always zero; an empty close
        // gives no strike.
        int count = items.NrOfItemsIncludingStacks();
        items.RemoveAll();
        if (count > 0) Lightning.Strike(player);
    }

    /// <summary>InventoryGui.Show can replace the current container without going through Hide.</summary>
    internal static void DiscardIfClosed(InventoryGui gui)
    {
        // Runs after Show, Hide and CloseContainer so a container no longer on screen does not
        // linger.
        if (Current != null && gui != null && gui.m_currentContainer != Current) Discard();
    }

    /// <summary>Last-resort recovery: items go back to the player, or drop at their feet.</summary>
    internal static void ReturnItems(Player player)
    {
        var items = Items;
        if (items == null) return;

        // Iterates over a copy because RemoveItem changes the list being walked.
        foreach (var item in new List<ItemDrop.ItemData>(items.GetAllItems()))
        {
            items.RemoveItem(item);
            if (player == null) continue;
            var inventory = player.GetInventory();
            // Anything that does not fit is dropped near the player's chest with a small random
            // scatter, so items do not stack on one point.
            if (!inventory.CanAddItem(item) || !inventory.AddItem(item))
                ItemDrop.DropItem(item, item.m_stack,
                    player.transform.position + Vector3.up + Random.insideUnitSphere * 0.5f,
                    Quaternion.identity);
        }
    }

    static void Discard()
    {
        // Destroy is deferred to the end of the frame, while Current is cleared at once.
        if (Current != null) Object.Destroy(Current.gameObject);
        Current = null;
    }
}
