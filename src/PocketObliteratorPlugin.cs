/*
 * Plugin entry point: Awake stores the instance and logger, binds the configuration, then applies
 * every Harmony patch in this assembly.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace PocketObliterator;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
public class PocketObliteratorPlugin : BaseUnityPlugin
{
    public const string PluginGuid = "com.braderix.pocketobliterator";
    public const string PluginName = "PocketObliterator";
    public const string PluginVersion = "0.1.0";

    internal static PocketObliteratorPlugin Instance { get; private set; }
    internal static ManualLogSource Log { get; private set; }

    void Awake()
    {
        Instance = this;
        Log = Logger;
        // Settings are bound before patching because the patched methods read these entries.
        Settings.Bind(Config);
        new Harmony(PluginGuid).PatchAll(typeof(PocketObliteratorPlugin).Assembly);
        Logger.LogInfo($"{PluginName} {PluginVersion} loaded. Open your inventory and click the Obliterator.");
    }
}
