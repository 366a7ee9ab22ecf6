// The start: does the host's part, the world and the mod loader, then plays the player's actions
// read from standard input, one a line, and prints what each did.
using System;
using System.Linq;
using PocketObliterator;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

var world = World.Build();
var gui = world.Gui;
// As the loader does: the plugin becomes a component of an active object, so its Awake runs.
var plugin = new GameObject("BepInEx_Manager").AddComponent<PocketObliteratorPlugin>();

string line;
while ((line = Console.ReadLine()) != null)
{
    // Splitting at the first space only keeps the rest whole: "set Offset X = 40" gives the action
    // "set" and the rest "Offset X = 40". A blank line gives the action "", which does nothing.
    var words = line.Trim().Split(' ', 2);
    var rest = words.Length > 1 ? words[1].Trim() : "";
    // Read again for each line, because logout sets the local player to null and destroys its
    // object.
    var player = Player.m_localPlayer;
    // The bool conversion turns a destroyed container into null here, so a window still pointing
    // at a destroyed container counts as having none open.
    var open = gui.m_currentContainer ? gui.m_currentContainer : null;
    try
    {
        switch (words[0])
        {
            case "":
                break;
            case "tab":
                gui.Show(null, 1);
                Console.WriteLine("inventory open");
                break;
            case "click":
                // The tile is found by name under the player tab. Each ?. gives null instead of
                // throwing when there is no tile.
                var click = gui.m_player.Find("PocketObliterator")?.Find("Click")?.GetComponent<Button>();
                if (click == null) Console.WriteLine("no Obliterator tile: open the inventory first");
                else click.onClick.Invoke();
                Console.WriteLine($"open container: {Title(gui.m_currentContainer)}");
                break;
            case "put":
                // This takes the first carried stack whose name matches exactly, so "put wood"
                // finds nothing when the stack is named "Wood". With no player, the item is null.
                var item = player ? player.GetInventory().GetAllItems().Find(carried => carried.m_name == rest) : null;
                if (open == null) Console.WriteLine("no container open");
                else if (item == null) Console.WriteLine($"you carry no {rest}");
                else if (!open.GetInventory().AddItem(item)) Console.WriteLine($"{Title(open)} is full");
                else
                {
                    // The stack leaves the player only after the container took it, so a full
                    // container leaves it carried.
                    player.GetInventory().RemoveItem(item);
                    Console.WriteLine($"put {item.m_name} x{item.m_stack} into {Title(open)}");
                }
                break;
            case "chest":
                // Show opens the chest only for its owner, the local player. After logout, the
                // window opens with no container and this prints none.
                gui.Show(world.Chest, 1);
                Console.WriteLine($"open container: {Title(gui.m_currentContainer)}");
                break;
            case "close":
                gui.CloseContainer();
                Console.WriteLine("container closed");
                break;
            case "esc":
                gui.Hide();
                Console.WriteLine("inventory closed");
                break;
            case "takeall":
                Console.WriteLine(open == null || !player ? "no container open" : $"take all: {open.TakeAll(player)}");
                break;
            case "stackall":
                if (open == null || !player) Console.WriteLine("no container open");
                else
                {
                    open.StackAll();
                    Console.WriteLine("stack all pressed");
                }
                break;
            case "logout":
                world.Game.Logout();
                Console.WriteLine("logged out");
                break;
            case "hp":
                // float.TryParse uses the current culture, unlike the set action, whose conversion
                // is culture-invariant. The value printed is the one just assigned.
                if (!player || !float.TryParse(rest, out var health)) Console.WriteLine("hp wants a number, and a player");
                else Console.WriteLine($"your health: {player.m_health = health}");
                break;
            case "set":
                var setting = rest.Split('=', 2);
                // "Offset X = 40" splits at its first "=" into "Offset X " and " 40", and both are
                // trimmed. A missing "=" or an unknown key lists the keys instead.
                if (setting.Length < 2 || !plugin.Config.Entries.TryGetValue(setting[0].Trim(), out var entry))
                    Console.WriteLine($"no such setting; there are: {string.Join(", ", plugin.Config.Entries.Keys)}");
                else
                {
                    // The text is converted to the type of the setting's default and kept within
                    // its range. For a number setting, "abc" throws FormatException and an int too
                    // large throws OverflowException, and both are caught below.
                    entry.SetSerializedValue(setting[1].Trim());
                    Console.WriteLine($"{setting[0].Trim()} = {entry.BoxedValue}");
                }
                break;
            case "look":
                Look();
                break;
            default:
                Console.WriteLine($"unknown action '{words[0]}': tab, click, put NAME, chest, close, esc, takeall, stackall, logout, hp N, set KEY = VALUE, look");
                break;
        }
    }
    catch (Exception error) when (error is FormatException or OverflowException)
    {
        Console.WriteLine($"'{line}': that value does not fit the setting");
    }
}

// Inventory names are translation keys. "$piece_incinerator" reads "Obliterator" through the
// world's table, while "Chest" has no $ key and stays as it is.
string Title(Container container) =>
    container ? Localization.instance.Localize(container.GetInventory().m_name) : "none";

string Items(Inventory inventory) =>
    string.Join(", ", inventory.GetAllItems().Select(item => $"{item.m_name} x{item.m_stack}").DefaultIfEmpty("nothing"));

void Look()
{
    // Only players on live, active objects are listed, so a logged-out player no longer appears.
    foreach (var each in Player.GetAllPlayers())
        Console.WriteLine($"{each.gameObject.name} at {each.transform.position}: {each.GetHealth():0.##} hp{(each.IsDead() ? ", dead" : "")}");
    if (Player.m_localPlayer) Console.WriteLine($"you carry: {Items(Player.m_localPlayer.GetInventory())}");
    Console.WriteLine($"inventory {(gui.m_visible ? "open" : "closed")}; open container: {Title(gui.m_currentContainer)}" +
        (gui.m_currentContainer ? $" holding {Items(gui.m_currentContainer.GetInventory())}" : ""));
    foreach (var drop in UnityEngine.Object.FindObjectsOfType<ItemDrop>())
        Console.WriteLine($"on the ground at {drop.transform.position}: {drop.m_itemData.m_name} x{drop.m_itemData.m_stack}");
    // Every live collider on an active object counts as a strike. The prefabs sit under the
    // inactive "Prefabs" object, so they are not listed.
    foreach (var strike in UnityEngine.Object.FindObjectsOfType<Collider>())
        Console.WriteLine($"lightning {strike.gameObject.name} at {strike.transform.position}, collider {(strike.enabled ? "on" : "off")}: " +
            string.Join(", ", strike.gameObject.GetComponentsInChildren<Aoe>(true)
                .Select(aoe => $"Aoe radius {aoe.m_radius} damage {aoe.m_damage.m_lightning} {(aoe.enabled ? "on" : "off")}")));
    var tile = gui.m_player.Find("PocketObliterator");
    if (tile == null) Console.WriteLine("no Obliterator tile");
    else
        Console.WriteLine($"tile '{tile.Find("ac_text").GetComponent<TMP_Text>().text}' with icon " +
            $"'{tile.Find("armor_icon").GetComponent<Image>().sprite.name}' at {tile.localPosition}");
}
