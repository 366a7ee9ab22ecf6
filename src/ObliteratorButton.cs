/*
 * Adds a clickable Obliterator tile to the inventory's player panel and keeps it in place. Ensure
 * runs after each InventoryGui.Show and returns early when a child named TileName already exists,
 * so the tile is built once per panel. It clones the Armor tile, swaps in the Incinerator piece's
 * icon and localized name, and lays a transparent button over it that calls Obliterator.Open. It
 * then places the tile at the Armor–Weight midpoint plus the configured offsets, which Reposition
 * reapplies whenever they change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PocketObliterator;

/// <summary>
/// A tile on the player tab, between Armor and Weight: cloned from the armor tile
/// with the real Obliterator's own icon. Built once per inventory instance, whenever
/// the tile is missing when the inventory shows.
/// </summary>
static class ObliteratorButton
{
    /// <summary>
    /// Name given to the cloned tile; Ensure's duplicate check and Reposition both find the tile by
    /// this name.
    /// </summary>
    internal const string TileName = "PocketObliterator";

    /// <summary>
    /// Cached once found; it stays null while no scene exists, so Icon retries on later calls.
    /// </summary>
    static Sprite icon;

    internal static Transform Tile
    {
        get
        {
            var gui = InventoryGui.instance;
            if (gui == null || gui.m_player == null) return null;
            return gui.m_player.Find(TileName);
        }
    }

    internal static void Ensure(InventoryGui gui)
    {
        var player = gui == null ? null : gui.m_player;
        if (player == null || player.Find(TileName) != null) return;

        // Both tiles are required: the new tile is cloned from Armor and placed relative to both.
        var armor = player.Find("Armor") as RectTransform;
        var weight = player.Find("Weight") as RectTransform;
        if (armor == null || weight == null)
        {
            PocketObliteratorPlugin.Log.LogWarning(
                "Inventory layout changed: armor/weight tiles not found, no Obliterator button.");
            return;
        }

        // The clone copies the Armor tile's children, so the lookups below find its icon and
        // caption; either one is skipped if it is missing.
        var go = Object.Instantiate(armor.gameObject, player);
        go.name = TileName;

        var art = go.transform.Find("armor_icon")?.GetComponent<Image>();
        var sprite = Icon();
        // Without a sprite, the clone keeps the armor icon.
        if (art != null && sprite != null) art.sprite = sprite;

        // The label shows the piece's own name, shrunk to fit the tile.
        var caption = go.transform.Find("ac_text")?.GetComponent<TMP_Text>();
        if (caption != null)
        {
            caption.text = Localization.instance.Localize("$piece_incinerator");
            // Auto-sizing between 8 and the caption's original size shrinks the localized name to
            // fit, and it never grows past the tile's normal text size.
            caption.enableAutoSizing = true;
            caption.fontSizeMax = caption.fontSize;
            caption.fontSizeMin = 8f;
        }

        // A full-size, fully transparent Image on top gives the Button a hit area covering the
        // whole tile and leaves the cloned art visible.
        var click = new GameObject("Click", typeof(RectTransform), typeof(Image), typeof(Button));
        click.transform.SetParent(go.transform, false);
        var rt = (RectTransform)click.transform;
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = Vector2.zero;
        rt.offsetMax = Vector2.zero;
        click.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0f);
        click.GetComponent<Button>().onClick.AddListener(Obliterator.Open);

        Place(go.transform as RectTransform, armor, weight);
    }

    /// <summary>Re-centre on the airgap between Armor and Weight (also when the offsets change).</summary>
    internal static void Reposition()
    {
        var gui = InventoryGui.instance;
        if (gui == null || gui.m_player == null) return;
        var button = gui.m_player.Find(TileName) as RectTransform;
        var armor = gui.m_player.Find("Armor") as RectTransform;
        var weight = gui.m_player.Find("Weight") as RectTransform;
        if (button != null && armor != null && weight != null) Place(button, armor, weight);
    }

    static void Place(RectTransform tile, RectTransform armor, RectTransform weight)
    {
        // Example: Armor at (-60, 0) and Weight at (60, 0) give a gap of (0, 0); with Offset X 10
        // and Offset Y -5 the tile lands at (10, -5, 0).
        var gap = Vector3.Lerp(armor.localPosition, weight.localPosition, 0.5f);
        tile.localPosition = gap + new Vector3(
            Settings.ButtonOffsetX.Value, Settings.ButtonOffsetY.Value, 0f);
    }

    static Sprite Icon()
    {
        if (icon != null) return icon;
        var scene = ZNetScene.instance;
        if (scene == null) return null;

        foreach (var prefab in scene.m_prefabs)
        {
            // Takes the icon from the first registered prefab that has both an Incinerator and a
            // Piece component.
            if (prefab == null || prefab.GetComponent<Incinerator>() == null) continue;
            var piece = prefab.GetComponent<Piece>();
            if (piece == null) continue;
            icon = piece.m_icon;
            break;
        }
        return icon;
    }
}
