// Stand-in for the game's own classes, which can't be had here: the scene's prefabs, the incinerator
// piece and its lightning, players, inventories, containers, the inventory window, logout and
// translations. Only what PocketObliterator, its host program and its tests call; no network, no
// saving. (No `using System`: it would make UnityEngine's Object and Random ambiguous.)
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();

    public GameObject GetPrefab(string name) => m_prefabs.Find(prefab => prefab.name == name);
}

public class Incinerator : MonoBehaviour
{
    public GameObject m_lightingAOEs;
}

public class Aoe : MonoBehaviour
{
    public float m_radius;
    public HitData.DamageTypes m_damage;
}

public class Piece : MonoBehaviour
{
    public Sprite m_icon;
}

public enum DamageModifier { Normal, Resistant, Weak, Immune }

public struct DamageModifiers
{
    public DamageModifier m_lightning;
}

public class HitData
{
    public struct DamageTypes
    {
        public float m_lightning;
    }

    public Vector3 m_point, m_dir;
    public bool m_ignorePVP;
    public DamageTypes m_damage;

    public HitData Clone() => (HitData)MemberwiseClone();

    public void ApplyResistance(DamageModifiers modifiers, out DamageModifier significantModifier)
    {
        significantModifier = modifiers.m_lightning;
        m_damage.m_lightning *= significantModifier switch
        {
            DamageModifier.Resistant => 0.5f,
            DamageModifier.Weak => 1.5f,
            DamageModifier.Immune => 0f,
            _ => 1f,
        };
    }

    /// <summary>The stand-in's own rule: armor takes half its value off the damage, never below 0.</summary>
    public void ApplyArmor(float armor) => m_damage.m_lightning = System.Math.Max(0f, m_damage.m_lightning - armor / 2f);

    public float GetTotalDamage() => m_damage.m_lightning;
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public float m_health = 100f, m_armor;
    public DamageModifiers m_damageModifiers;
    public Inventory m_inventory = new("Inventory", null, 8, 4);

    public static List<Player> GetAllPlayers() => FindObjectsOfType<Player>().ToList();

    public bool IsDead() => m_health <= 0f;
    public float GetHealth() => m_health;
    public Vector3 GetCenterPoint() => transform.position + Vector3.up;
    public DamageModifiers GetDamageModifiers() => m_damageModifiers;
    public float GetBodyArmor() => m_armor;
    public Inventory GetInventory() => m_inventory;

    /// <summary>The hit after resistance and armor lowers the health; dead at 0.</summary>
    public void Damage(HitData hit)
    {
        hit = hit.Clone();
        hit.ApplyResistance(m_damageModifiers, out _);
        hit.ApplyArmor(m_armor);
        m_health = System.Math.Max(0f, m_health - hit.GetTotalDamage());
    }
}

/// <summary>Width x height slots, one stack a slot.</summary>
public class Inventory
{
    public readonly string m_name;
    public readonly int m_width, m_height;
    readonly List<ItemDrop.ItemData> items = new();

    public Inventory(string name, Sprite background, int width, int height)
    {
        m_name = name;
        m_width = width;
        m_height = height;
    }

    public bool CanAddItem(ItemDrop.ItemData item) => items.Count < m_width * m_height;

    public bool AddItem(ItemDrop.ItemData item)
    {
        if (!CanAddItem(item)) return false;
        items.Add(item);
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => items.Remove(item);
    public void RemoveAll() => items.Clear();
    public List<ItemDrop.ItemData> GetAllItems() => items;
    public int NrOfItemsIncludingStacks() => items.Sum(item => item.m_stack);
}

public class ItemDrop : MonoBehaviour
{
    public class ItemData
    {
        public string m_name;
        public int m_stack;
    }

    public ItemData m_itemData;

    /// <summary>A pickup of the item, lying in the world at the position.</summary>
    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var go = new GameObject(item.m_name);
        go.transform.localPosition = position;
        var drop = go.AddComponent<ItemDrop>();
        drop.m_itemData = new ItemData { m_name = item.m_name, m_stack = amount };
        return drop;
    }
}

public class Container : MonoBehaviour
{
    Inventory m_inventory = new("Chest", null, 4, 2);
    /// <summary>The owner record; a bare container has none, and no one owns it.</summary>
    public Player m_owner;
    public bool m_inUse;

    public Inventory GetInventory() => m_inventory;

    public bool IsOwner() => m_owner != null && m_owner == Player.m_localPlayer;

    public void SetInUse(bool inUse) => m_inUse = inUse;

    /// <summary>Moves what fits to the taker; true when anything moved.</summary>
    public bool TakeAll(Player taker)
    {
        var moved = false;
        foreach (var item in m_inventory.GetAllItems().ToList())
        {
            if (!taker.GetInventory().AddItem(item)) continue;
            m_inventory.RemoveItem(item);
            moved = true;
        }
        return moved;
    }

    /// <summary>The local player's stacks of items already inside are added onto those.</summary>
    public void StackAll()
    {
        var carried = Player.m_localPlayer.GetInventory();
        foreach (var item in carried.GetAllItems().ToList())
        {
            var inside = m_inventory.GetAllItems().Find(other => other.m_name == item.m_name);
            if (inside == null) continue;
            inside.m_stack += item.m_stack;
            carried.RemoveItem(item);
        }
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    /// <summary>The player tab, holding the tiles "Armor" and "Weight".</summary>
    public RectTransform m_player;
    public Container m_currentContainer;
    public bool m_visible;

    public bool IsContainerOpen() => m_currentContainer != null;

    /// <summary>Opens the window; a container is shown only when the player owns it.</summary>
    public void Show(Container container, int activeGroup)
    {
        m_visible = true;
        if (container == null || !container.IsOwner()) return;
        m_currentContainer = container;
        container.SetInUse(true);
    }

    /// <summary>Closes the window and the container, not through CloseContainer.</summary>
    public void Hide()
    {
        m_visible = false;
        Close();
    }

    public void CloseContainer() => Close();

    void Close()
    {
        if (m_currentContainer) m_currentContainer.SetInUse(false);
        m_currentContainer = null;
    }
}

public class Game : MonoBehaviour
{
    /// <summary>The local player leaves: its object is destroyed.</summary>
    public void Logout()
    {
        if (!Player.m_localPlayer) return;
        Destroy(Player.m_localPlayer.gameObject);
        Player.m_localPlayer = null;
    }
}

public class Localization
{
    public static Localization instance;
    /// <summary>Words by their key without the $.</summary>
    public Dictionary<string, string> m_translations = new();

    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", word => m_translations.TryGetValue(word.Groups[1].Value, out var said) ? said : word.Value);
}
