/*
 * Declares the configuration entries that Lightning and ObliteratorButton read, grouped into a
 * lightning section and a button section. Bind must run before any patch fires, since the
 * properties are null until then.
 */
using BepInEx.Configuration;

namespace PocketObliterator;

static class Settings
{
    internal static ConfigEntry<bool> Lightning { get; private set; }
    internal static ConfigEntry<bool> DamageEnabled { get; private set; }
    internal static ConfigEntry<float> DamageMultiplier { get; private set; }
    internal static ConfigEntry<bool> CanKill { get; private set; }
    internal static ConfigEntry<bool> ShockBystanders { get; private set; }
    internal static ConfigEntry<int> ButtonOffsetX { get; private set; }
    internal static ConfigEntry<int> ButtonOffsetY { get; private set; }

    internal static void Bind(ConfigFile config)
    {
        Lightning = config.Bind("1 - Lightning", "Strike", true,
            "Lightning strikes you when the Obliterator closes and destroys what you put in it. " +
            "Off = items just vanish.");
        DamageEnabled = config.Bind("1 - Lightning", "Damage", true,
            "The strike hurts you, like standing next to the real Obliterator. " +
            "Off = the lightning is for show.");
        // The range keeps the multiplier within 0–2; at 0 the scaled damage is 0, so
        // Lightning.Strike still shows the ring but shocks nobody.
        DamageMultiplier = config.Bind("1 - Lightning", "Damage multiplier", 1f,
            new ConfigDescription(
                "1 = the same damage as standing next to the real Obliterator. 0.5 = half, 0 = none.",
                new AcceptableValueRange<float>(0f, 2f)));
        // When off, Shock bisects the lightning amount until the damage after resistances and
        // armor leaves at least 1 hp.
        CanKill = config.Bind("1 - Lightning", "Can kill you", false,
            "Off (default): the strike can never take your last health. " +
            "On: it can, same as the real Obliterator.");
        // Bystanders are players within the ring radius of the closer; they are always shocked
        // with canKill false, whatever Can kill you says.
        ShockBystanders = config.Bind("1 - Lightning", "Shock bystanders", false,
            "Other players standing right next to you also get zapped " +
            "(never lethal, uses the damage settings above). For laughs.");

        ButtonOffsetX = config.Bind("2 - Button", "Offset X", 0,
            new ConfigDescription(
                "Moves the inventory button sideways. The default sits between the armor " +
                "and weight tiles, where a trash can mod would be too.",
                new AcceptableValueRange<int>(-300, 300)));
        ButtonOffsetY = config.Bind("2 - Button", "Offset Y", 0,
            new ConfigDescription(
                "Moves the inventory button up (+) or down (-).",
                new AcceptableValueRange<int>(-300, 300)));

        // Each offset change re-places the existing tile at once; Reposition does nothing if the
        // inventory or tile is absent.
        ButtonOffsetX.SettingChanged += (_, __) => ObliteratorButton.Reposition();
        ButtonOffsetY.SettingChanged += (_, __) => ObliteratorButton.Reposition();
    }
}
