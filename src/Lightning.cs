using UnityEngine;

namespace PocketObliterator;

/// <summary>
/// The strike the Obliterator throws when it is closed: the game's own lightning ring,
/// loaded as the real Incinerator's <c>m_lightingAOEs</c> prefab, damaging the closer and
/// any player standing close enough. Same numbers as the actual piece.
/// </summary>
static class Lightning
{
    const string FallbackPrefab = "lightningAOE";

    static GameObject prefab;

    /// <summary>
    /// Used until Resolve finds an Aoe on the prefab; after that the widest Aoe's values replace
    /// them.
    /// </summary>
    static float ringDamage = 10f;
    static float ringRadius = 2.42f;

    /// <summary>
    /// Reading either property triggers the prefab lookup, so the numbers come from the loaded
    /// prefab once the scene exists.
    /// </summary>
    internal static float RingDamage { get { Resolve(); return ringDamage; } }

    internal static float RingRadius { get { Resolve(); return ringRadius; } }

    static bool Resolve()
    {
        // The prefab is cached once found; a failed lookup is retried on the next call because
        // nothing is stored.
        if (prefab) return true;
        var scene = ZNetScene.instance;
        // Before the scene exists nothing can be resolved, and the caller must cope with a false
        // result.
        if (!scene) return false;

        foreach (var registered in scene.m_prefabs)
        {
            var incinerator = registered ? registered.GetComponent<Incinerator>() : null;
            if (incinerator && incinerator.m_lightingAOEs)
            {
                prefab = incinerator.m_lightingAOEs;
                break;
            }
        }

        // Fallback: the lightning as its own bare prefab.
        if (!prefab) prefab = scene.GetPrefab(FallbackPrefab);
        if (!prefab) return false;

        // The damage lives in the Aoe components of the prefab; the widest one sets the ring.
        float biggest = -1f;
        foreach (var aoe in prefab.GetComponentsInChildren<Aoe>(true))
        {
            // Strictly greater, so among equal radii the first Aoe found keeps the damage.
            if (aoe.m_radius <= biggest) continue;
            biggest = aoe.m_radius;
            ringRadius = aoe.m_radius;
            // Only the lightning part of the Aoe damage is copied; other damage types on it are
            // ignored.
            ringDamage = aoe.m_damage.m_lightning;
        }
        return true;
    }

    /// <summary>The lightning ring on the player, then the shock: same AoE as the real Obliterator.</summary>
    internal static void Strike(Player player)
    {
        if (!Settings.Lightning.Value || !player) return;

        // Visual: the prefab with its Aoe neutered, so it cannot damage on its own.
        if (Resolve())
        {
            // The spawned copy is never destroyed here, so the prefab itself must clean up after
            // it plays.
            var strike = Object.Instantiate(prefab, player.transform.position, Quaternion.identity);
            foreach (var aoe in strike.GetComponentsInChildren<Aoe>(true))
            {
                // Zeroing the damage as well as disabling the component keeps the copy harmless
                // even if something re-enables it.
                aoe.m_damage = default;
                aoe.enabled = false;
            }
            foreach (var collider in strike.GetComponentsInChildren<Collider>(true)) collider.enabled = false;
        }
        else
            PocketObliteratorPlugin.Log.LogWarning(
                "Obliterator lightning prefab not found; skipping the visual.");

        // With the multiplier capped at 0 to 2 and the default ring of 10, damage runs from 0 to
        // 20.
        float damage = ringDamage * Settings.DamageMultiplier.Value;
        if (!Settings.DamageEnabled.Value || damage <= 0f) return;

        // Shock runs even when the prefab was not found, using the default ring numbers.
        Shock(player, damage, Settings.CanKill.Value, otherPlayer: false);

        if (!Settings.ShockBystanders.Value) return;
        foreach (var other in Player.GetAllPlayers())
        {
            // Bystanders are never killed, whatever CanKill says, and dead players are skipped.
            if (other != player && !other.IsDead() &&
                Vector3.Distance(other.transform.position, player.transform.position) <= ringRadius)
                Shock(other, damage, canKill: false, otherPlayer: true);
        }
    }

    static void Shock(Player target, float lightning, bool canKill, bool otherPlayer)
    {
        // m_ignorePVP is set only for bystanders, so the hit lands on them regardless of PvP.
        var hit = new HitData { m_point = target.GetCenterPoint(), m_dir = Vector3.up, m_ignorePVP = otherPlayer };
        hit.m_damage.m_lightning = lightning;

        // Non-lethal: shrink the damage until the result (after resistances and armor) spares 1 hp.
        if (!canKill)
        {
            // At 1 hp or less the cap is 0 or below, and the search ends at a damage that deals
            // nothing, so nothing is applied.
            float cap = target.GetHealth() - 1f;
            if (Taken(target, hit, lightning) > cap)
            {
                float low = 0f, high = lightning;
                // 24 halvings shrink the range to about lightning/16 million, which is finer than
                // float damage needs; low always stays on the side that spares 1 hp.
                for (int i = 0; i < 24; i++)
                {
                    float mid = (low + high) / 2f;
                    if (Taken(target, hit, mid) > cap) high = mid; else low = mid;
                }
                hit.m_damage.m_lightning = low;
            }
        }

        if (hit.m_damage.m_lightning > 0f) target.Damage(hit);
    }

    /// <summary>Lightning taken after resistances and armor.</summary>
    internal static float Taken(Player target, HitData hit, float lightning)
    {
        // Tried on a clone so the trial resistances and armor never change the real hit.
        var attempt = hit.Clone();
        attempt.m_damage.m_lightning = lightning;
        attempt.ApplyResistance(target.GetDamageModifiers(), out _);
        attempt.ApplyArmor(target.GetBodyArmor());
        return attempt.GetTotalDamage();
    }
}
