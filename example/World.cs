// The host's part: a small world built from the stand-ins in stubs/, as the game holds it when the
// player opens the inventory. The example program and the tests both start from it.
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class World
{
    public readonly Sprite Icon = new() { name = "incinerator icon" };
    public InventoryGui Gui;
    public ZNetScene Scene;
    public Player Player, Near, Far;
    public Container Chest;
    public Game Game;

    public static World Build()
    {
        var world = new World();
        Localization.instance = new Localization();
        Localization.instance.m_translations["piece_incinerator"] = "Obliterator";

        // The player tab: the tile "Armor" with its icon and text, and "Weight" below it.
        world.Gui = InventoryGui.instance = new GameObject("InventoryGui").AddComponent<InventoryGui>();
        world.Gui.m_player = (RectTransform)Add("Player", world.Gui.gameObject, default, typeof(RectTransform)).transform;
        var armor = Add("Armor", world.Gui.m_player.gameObject, default, typeof(RectTransform), typeof(Image));
        Add("armor_icon", armor, default, typeof(RectTransform), typeof(Image)).GetComponent<Image>().sprite =
            new Sprite { name = "armor icon" };
        var text = Add("ac_text", armor, default, typeof(RectTransform), typeof(TMP_Text)).GetComponent<TMP_Text>();
        text.text = "10";
        text.fontSize = 18f;
        Add("Weight", world.Gui.m_player.gameObject, new Vector3(0f, -80f, 0f), typeof(RectTransform), typeof(Image));

        // The prefabs, kept under an inactive object, as assets are out of the world: the incinerator
        // piece with its lightning ring of two Aoe, and the bare lightning.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        world.Scene = ZNetScene.instance = new GameObject("ZNetScene").AddComponent<ZNetScene>();
        var ring = Add("fx_incinerator_lightning", prefabs, default, typeof(Collider));
        Aoe(ring, "outer ring", 4f, 30f);
        Aoe(ring, "inner ring", 1.5f, 60f);
        var incinerator = Add("incinerator", prefabs, default, typeof(Incinerator), typeof(Piece));
        incinerator.GetComponent<Incinerator>().m_lightingAOEs = ring;
        incinerator.GetComponent<Piece>().m_icon = world.Icon;
        var bare = Add("lightningAOE", prefabs, default, typeof(Collider));
        Aoe(bare, "ring", 3f, 20f);
        world.Scene.m_prefabs.AddRange(new[] { Add("piece_chest", prefabs, default), incinerator, bare });

        world.Player = Player.m_localPlayer = MakePlayer("You", default);
        world.Player.m_armor = 10f;
        world.Player.m_inventory = new Inventory("Inventory", null, 4, 2);
        foreach (var (name, stack) in new[] { ("Wood", 20), ("Stone", 15), ("Resin", 8), ("Flint", 6), ("Coins", 50) })
            world.Player.m_inventory.AddItem(new ItemDrop.ItemData { m_name = name, m_stack = stack });
        world.Near = MakePlayer("Near", new Vector3(3f, 0f, 0f));
        world.Far = MakePlayer("Far", new Vector3(30f, 0f, 0f));

        world.Chest = Add("Chest", null, new Vector3(0f, 0f, 2f), typeof(Container)).GetComponent<Container>();
        world.Chest.m_owner = world.Player;
        foreach (var (name, stack) in new[] { ("Wood", 10), ("Amber", 2), ("Bronze", 3) })
            world.Chest.GetInventory().AddItem(new ItemDrop.ItemData { m_name = name, m_stack = stack });

        world.Game = new GameObject("Game").AddComponent<Game>();
        return world;
    }

    static GameObject Add(string name, GameObject parent, Vector3 at, params System.Type[] components)
    {
        var go = new GameObject(name, components);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.transform.localPosition = at;
        return go;
    }

    static void Aoe(GameObject lightning, string name, float radius, float damage)
    {
        var aoe = Add(name, lightning, default, typeof(Aoe)).GetComponent<Aoe>();
        aoe.m_radius = radius;
        aoe.m_damage.m_lightning = damage;
    }

    static Player MakePlayer(string name, Vector3 at) => Add(name, null, at, typeof(Player)).GetComponent<Player>();
}
