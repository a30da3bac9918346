/*
 * Adds two per-Gun flags, kept in a weak table like the stats data and cleared by a prefix on
 * Gun.ResetStats. A prefix on SoundGun.PlayShot skips the shot sound while isSilenced is set. A
 * postfix on ProjectileHit.Start divides a bullet's damage by its x scale when
 * forceDamageIndependentOfSize is set, and rescales force to keep its ratio to the damage.
 */
using System;
using System.Runtime.CompilerServices;
using HarmonyLib;
using ModdingUtils.Extensions;
using UnboundLib;
using UnityEngine;

// ReSharper disable InconsistentNaming

namespace JokeCards.Extensions
{

    [Serializable]
    public class GunAdditionalData
    {
        public bool isSilenced;
        public bool forceDamageIndependentOfSize;

        public GunAdditionalData()
        {
            isSilenced = false;
            forceDamageIndependentOfSize = false;
        }
    }

    public static class GunExtension
    {
        public static readonly ConditionalWeakTable<Gun, GunAdditionalData> data = new ConditionalWeakTable<Gun, GunAdditionalData>();
        public static GunAdditionalData GetAdditionalData(this Gun gun)
        {
            return data.GetOrCreateValue(gun);
        }

        public static void AddData(this Gun gun, GunAdditionalData value)
        {
            try
            {
                // If the gun already has data, Add throws and the catch keeps the old entry.
                data.Add(gun, value);
            }
            catch (Exception) { }
        }
    }


    [HarmonyPatch(typeof(Gun), "ResetStats")]
    class GunPatchResetStats
    {
        private static void Prefix(Gun __instance)
        {
            __instance.GetAdditionalData().isSilenced = false;
            __instance.GetAdditionalData().forceDamageIndependentOfSize = false;
        }
    }

    [HarmonyPatch(typeof(SoundImplementation.SoundGun), "PlayShot")]
    class GunPatchPlayShot
    {
        private static bool Prefix(SoundImplementation.SoundGun __instance)
        {
            var gun = (Gun)__instance.GetFieldValue("parentGun");
            // A Harmony prefix returning false skips the original PlayShot, so a silenced gun
            // plays no shot sound.
            return !gun.GetAdditionalData().isSilenced;
        }
    }
    
    [HarmonyPatch(typeof(ProjectileHit), "Start")]
    class ProjectileHitPatchStart
    {
        private static void Postfix(ProjectileHit __instance)
        {
            // Reads the flag from the gun held by the bullet's owner; the scale check keeps the
            // damage division from dividing by zero.
            if (__instance.ownPlayer != null
                && __instance.ownPlayer.GetComponent<Holding>().holdable.GetComponent<Gun>().GetAdditionalData()
                    .forceDamageIndependentOfSize && __instance.transform.localScale.x != 0)
            {
                // Example: damage 110, scale 2, force F gives F/4, then damage 55, then F/4·1 =
                // F/4. Net force is multiplied by 1/scale².
                __instance.force /= Mathf.Pow(__instance.damage / 55, 2); 
                __instance.damage /= __instance.transform.localScale.x;
                __instance.force *= Mathf.Pow(__instance.damage / 55, 2); 
            }
        }
    }
}
