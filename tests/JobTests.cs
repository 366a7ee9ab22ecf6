/*
 * Runs the plugin against the example's world under xUnit. The static fields are set in written
 * order: first the load log, then the plugin, whose Awake writes into that log, then a snapshot of
 * the non-public statics of Lightning, ObliteratorButton and Obliterator as load left them. Before
 * each test, the constructor does five things in turn. It restores the settings, points the
 * console at a fresh log, destroys the old world's active roots but keeps the plugin's, restores
 * the snapshot and builds a new world. The helpers open the window, click the tile and move stacks
 * in, so most tests only close the window and check what followed.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PocketObliterator.Tests;

/// <summary>
/// The plugin is loaded once, as the loader does, and its patches stay. Each test starts on a
/// fresh world like the example's: the earlier one destroyed, the plugin's static state and its
/// settings back as at load. One class, so the tests run one at a time.
/// </summary>
public class JobTests
{
    /// <summary>
    /// This must stay above Plugin, because static initializers run in written order. Load hands
    /// this writer to Console.SetOut, which rejects null.
    /// </summary>
    static readonly StringWriter LoadLog = new();
    static readonly PocketObliteratorPlugin Plugin = Load();
    /// <summary>
    /// The snapshot is taken after Plugin, so it holds the values Awake left. Readonly and const
    /// fields are skipped and never reset.
    /// </summary>
    static readonly (FieldInfo, object)[] StaticsAtLoad = new[] { typeof(Lightning), typeof(ObliteratorButton), typeof(Obliterator) }
        .SelectMany(type => type.GetFields(BindingFlags.Static | BindingFlags.NonPublic))
        .Where(field => !field.IsInitOnly && !field.IsLiteral)
        .Select(field => (field, field.GetValue(null))).ToArray();

    readonly StringWriter log = new();
    readonly World world;

    public JobTests()
    {
        // Going through BoxedValue means each value that actually changes raises SettingChanged,
        // as a user's change would.
        foreach (var entry in Plugin.Config.Entries.Values) entry.BoxedValue = entry.DefaultValue;
        // Each test gets a new writer, so its log holds only its own output.
        System.Console.SetOut(log);
        // Only transforms on active objects are found. The old world's inactive Prefabs root
        // stays, but FindObjectsOfType never returns it.
        foreach (var root in Object.FindObjectsOfType<Transform>())
            if (root.parent == null && !root.GetComponent<PocketObliteratorPlugin>()) Object.Destroy(root.gameObject);
        // The snapshot is restored before the world is built, so each test starts from the mod's
        // state at load.
        foreach (var (field, value) in StaticsAtLoad) field.SetValue(null, value);
        world = World.Build();
    }

    static PocketObliteratorPlugin Load()
    {
        System.Console.SetOut(LoadLog);
        // The new object is active, so AddComponent runs the plugin's Awake.
        return new GameObject("BepInEx_Manager").AddComponent<PocketObliteratorPlugin>();
    }

    Inventory Carried => world.Player.GetInventory();
    static Transform Tile => ObliteratorButton.Tile;
    /// <summary>
    /// The world's own colliders sit under the inactive Prefabs object, so this lists only
    /// lightning copies placed in the world.
    /// </summary>
    Collider[] Strikes => Object.FindObjectsOfType<Collider>();

    /// <summary>
    /// This goes through the text conversion and the range, as the example's set action does.
    /// </summary>
    void Set(string key, string value) => Plugin.Config.Entries[key].SetSerializedValue(value);

    /// <summary>The inventory opens, the tile is clicked, and the named stacks go in.</summary>
    Container OpenPocket(params string[] names)
    {
        world.Gui.Show(null, 1);
        // Clicking needs the tile, which the Show above provides, and whatever container the click
        // opens is taken as the pocket.
        Tile.Find("Click").GetComponent<Button>().onClick.Invoke();
        var pocket = world.Gui.m_currentContainer;
        foreach (var item in names.Select(name => Carried.GetAllItems().Find(item => item.m_name == name)))
        {
            Carried.RemoveItem(item);
            pocket.GetInventory().AddItem(item);
        }
        return pocket;
    }

    /// <summary>
    /// Strike puts one Wood stack in, then hides the window, which is one of the closes that
    /// strike.
    /// </summary>
    void Strike()
    {
        OpenPocket("Wood");
        world.Gui.Hide();
    }

    [Fact]
    public void J1_LoadingBindsTheSettingsAndAppliesEveryPatch()
    {
        Assert.Contains("[Info: PocketObliterator] PocketObliterator 0.1.0 loaded.", LoadLog.ToString());
        Assert.Equal(new[] { "Strike", "Damage", "Damage multiplier", "Can kill you", "Shock bystanders", "Offset X", "Offset Y" },
            Plugin.Config.Entries.Keys);
        Assert.Equal(new object[] { true, true, 1f, false, false, 0, 0 }, Plugin.Config.Entries.Values.Select(entry => entry.BoxedValue));
        Assert.Equal(8, Harmony.GetAllPatchedMethods()
            .Count(method => Harmony.GetPatchInfo(method).Owners.Contains(PocketObliteratorPlugin.PluginGuid)));
        world.Gui.Show(null, 1);
        Assert.NotNull(Tile);
    }

    [Fact]
    public void J2_ShowingTheInventoryAddsOneTileMidwayBetweenArmorAndWeight()
    {
        world.Gui.Show(null, 1);
        world.Gui.Show(null, 1);
        Assert.Single(world.Gui.m_player.gameObject.GetComponentsInChildren<Transform>(true),
            child => child.gameObject.name == "PocketObliterator");
        Assert.Same(world.Icon, Tile.Find("armor_icon").GetComponent<Image>().sprite);
        var caption = Tile.Find("ac_text").GetComponent<TMP_Text>();
        Assert.Equal(("Obliterator", true, 18f, 8f), (caption.text, caption.enableAutoSizing, caption.fontSizeMax, caption.fontSizeMin));
        var click = (RectTransform)Tile.Find("Click");
        Assert.Equal((Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero, 0f),
            (click.anchorMin, click.anchorMax, click.offsetMin, click.offsetMax, click.GetComponent<Image>().color.a));
        // -40 is midway between Armor at 0 and Weight at -80.
        Assert.Equal(new Vector3(0f, -40f, 0f), Tile.localPosition);
    }

    [Fact]
    public void J2_WithoutTheWeightTileAWarningAndNoTile()
    {
        Object.Destroy(world.Gui.m_player.Find("Weight").gameObject);
        world.Gui.Show(null, 1);
        Assert.Null(Tile);
        Assert.Contains("[Warning: PocketObliterator] Inventory layout changed", log.ToString());
    }

    [Fact]
    public void J3_OffsetsMoveTheTileAtOnceWithinTheirRange()
    {
        world.Gui.Show(null, 1);
        Set("Offset X", "40");
        Set("Offset Y", "-999");
        // Offset X of 40 moves x from 0 to 40. Offset Y of -999 lands at -340, which is -40 plus
        // -300, so the range holds it at -300.
        Assert.Equal(new Vector3(40f, -340f, 0f), Tile.localPosition);
    }

    [Fact]
    public void J4_ClickingOpensANewSixByFourContainerAndDiscardsTheLeftover()
    {
        var first = OpenPocket();
        var inventory = first.GetInventory();
        Assert.Equal(("$piece_incinerator", 6, 4), (inventory.m_name, inventory.m_width, inventory.m_height));
        Tile.Find("Click").GetComponent<Button>().onClick.Invoke();
        Assert.NotSame(first, world.Gui.m_currentContainer);
        Assert.False(first);
    }

    [Theory]
    [InlineData("Hide")]
    [InlineData("CloseContainer")]
    [InlineData("Show chest")]
    public void J5_EveryWayOfClosingDestroysTheItemsAndStrikesOnce(string close)
    {
        var pocket = OpenPocket("Wood", "Stone");
        var inside = pocket.GetInventory();
        if (close == "Hide") world.Gui.Hide();
        else if (close == "CloseContainer") world.Gui.CloseContainer();
        else world.Gui.Show(world.Chest, 1);
        Assert.Empty(inside.GetAllItems());
        Assert.Single(Strikes);
        Assert.False(pocket);
    }

    [Fact]
    public void J5_AnEmptyCloseStrikesNothing()
    {
        OpenPocket();
        world.Gui.Hide();
        Assert.Empty(Strikes);
        Assert.Equal(100f, world.Player.GetHealth());
    }

    [Fact]
    public void J6_AHarmlessCopyOfTheRingAppearsAndTheWidestAoeShocksAfterResistanceAndArmor()
    {
        world.Player.m_damageModifiers.m_lightning = DamageModifier.Resistant;
        Strike();
        var strike = Assert.Single(Strikes);
        Assert.Equal(("fx_incinerator_lightning", world.Player.transform.position, false),
            (strike.gameObject.name, strike.transform.position, strike.enabled));
        Assert.All(strike.gameObject.GetComponentsInChildren<Aoe>(true),
            aoe => Assert.Equal((0f, false), (aoe.m_damage.m_lightning, aoe.enabled)));
        Assert.Equal(90f, world.Player.GetHealth()); // the outer ring's 30, halved, less half the armor of 10
        // Near stands 3 away, inside the outer ring's radius of 4, but Shock bystanders is off by
        // default.
        Assert.Equal(100f, world.Near.GetHealth());
    }

    [Fact]
    public void J6_WithoutAnIncineratorTheBareLightningStrikes()
    {
        world.Scene.m_prefabs.RemoveAll(prefab => prefab.GetComponent<Incinerator>());
        Strike();
        Assert.Equal("lightningAOE", Assert.Single(Strikes).gameObject.name);
        Assert.Equal(85f, world.Player.GetHealth()); // its 20, less 5 for the armor
    }

    [Fact]
    public void J6_WithNoPrefabAWarningAndTheDefaultRingShocks()
    {
        world.Scene.m_prefabs.Clear();
        Set("Shock bystanders", "true");
        Strike();
        Assert.Empty(Strikes);
        Assert.Contains("[Warning: PocketObliterator] Obliterator lightning prefab not found", log.ToString());
        Assert.Equal(95f, world.Player.GetHealth()); // 10, less 5 for the armor
        Assert.Equal(100f, world.Near.GetHealth()); // 3 away, outside the radius of 2.42
    }

    [Theory]
    [InlineData("Strike", "false", 0, 100f)]
    [InlineData("Damage", "false", 1, 100f)]
    [InlineData("Damage multiplier", "0.5", 1, 90f)]
    public void J6_SettingsTurnOffTheStrikeOrScaleItsDamage(string key, string value, int strikes, float health)
    {
        Set(key, value);
        var inside = OpenPocket("Wood").GetInventory();
        world.Gui.Hide();
        Assert.Empty(inside.GetAllItems());
        Assert.Equal(strikes, Strikes.Length);
        // With no resistance, the outer ring's 30 times 0.5 is 15, and less 5 for armor leaves 90.
        // With Damage off, the strike still appears but health stays at 100.
        Assert.Equal(health, world.Player.GetHealth());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void J6_OnlyCanKillYouLetsTheStrikeTakeTheLastHealth(bool canKill)
    {
        Set("Can kill you", canKill.ToString());
        world.Player.m_health = 10f;
        Strike();
        // The strike's 25 after armor exceeds the 10 health, so without Can kill you the health
        // stops just above 1.
        if (canKill) Assert.True(world.Player.IsDead());
        else Assert.InRange(world.Player.GetHealth(), 1f, 1.01f);
    }

    [Fact]
    public void J6_BystandersInsideTheRingAreShockedButNeverKilled()
    {
        Set("Shock bystanders", "true");
        Set("Can kill you", "true");
        world.Near.m_health = 20f;
        Strike();
        // Near has no armor and would take 30 of its 20, yet it is left just above 1 even with Can
        // kill you on. Far, 30 away, is outside every ring.
        Assert.InRange(world.Near.GetHealth(), 1f, 1.01f);
        Assert.Equal(100f, world.Far.GetHealth());
    }

    [Fact]
    public void J7_ADeadPlayerGetsTheItemsBackAndWhatDoesNotFitIsDropped()
    {
        OpenPocket("Wood", "Stone");
        // There are eight slots. Wood and Stone went in, leaving three of the five starting
        // stacks, and the four Junk make seven. So Wood takes the last slot and Stone has to drop.
        for (int i = 0; i < 4; i++) Carried.AddItem(new ItemDrop.ItemData { m_name = "Junk", m_stack = 1 });
        world.Player.m_health = 0f;
        world.Gui.Hide();
        Assert.Contains(Carried.GetAllItems(), item => item.m_name == "Wood");
        var drop = Assert.Single(Object.FindObjectsOfType<ItemDrop>());
        Assert.Equal(("Stone", 15), (drop.m_itemData.m_name, drop.m_itemData.m_stack));
        Assert.InRange(Vector3.Distance(drop.transform.position, world.Player.transform.position + Vector3.up), 0f, 0.5f);
        Assert.Empty(Strikes);
    }

    [Fact]
    public void J7_LoggingOutHandsTheItemsBackBeforeThePlayerGoes()
    {
        var player = world.Player;
        OpenPocket("Wood");
        world.Game.Logout();
        Assert.Contains(player.GetInventory().GetAllItems(), item => item.m_name == "Wood");
        // The player object is gone after logout, yet its inventory already holds the Wood.
        Assert.False(player);
    }

    [Fact]
    public void J8_ThePocketContainerIsGuardedAndAChestIsNot()
    {
        Assert.False(new GameObject("bare").AddComponent<Container>().IsOwner());
        var pocket = OpenPocket("Wood");
        Carried.AddItem(new ItemDrop.ItemData { m_name = "Wood", m_stack = 5 });
        Assert.True(pocket.IsOwner());
        Assert.False(pocket.m_inUse);
        Assert.False(pocket.TakeAll(world.Player));
        pocket.StackAll();
        // StackAll left the pocket's 20 Wood unchanged, and the 5 carried Wood stayed with the
        // player.
        Assert.Equal(new[] { 20 }, pocket.GetInventory().GetAllItems().Select(item => item.m_stack));
        Assert.Contains(Carried.GetAllItems(), item => item.m_name == "Wood");

        world.Gui.Show(world.Chest, 1);
        Assert.True(world.Chest.m_inUse);
        world.Chest.StackAll();
        // The chest's 10 Wood plus the 5 carried make 15.
        Assert.Equal(15, world.Chest.GetInventory().GetAllItems().Find(item => item.m_name == "Wood").m_stack);
        // The four stacks still carried plus the chest's three make seven, within the eight slots,
        // so all of them move.
        Assert.True(world.Chest.TakeAll(world.Player));
        Assert.Empty(world.Chest.GetInventory().GetAllItems());
    }
}
