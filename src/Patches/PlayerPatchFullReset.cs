/*
 * Prefix on Player.FullReset that undoes card visuals before the reset runs. It destroys the WIDE
 * and Lanky effect components found on the player or its children, and PickMe effects on the
 * player object itself. It sets the leg raycaster force to 1000 and puts the gun's stock sprite
 * and masks back into one fixed state. Then it reloads the player's face and removes any
 * ClassifiedCard.Sight from the gun.
 */
using System;
using HarmonyLib;
using ModdingUtils.Extensions;
using UnboundLib;
using UnityEngine;
using JokeCards.Cards;

namespace JokeCards.Patches
{
    [Serializable]
    [HarmonyPatch(typeof(Player), "FullReset")]
    class PlayerPatchFullReset
    {
        static void Prefix(Player __instance)
        {
            // GetComponentsInChildren searches the player object and all of its descendants.
            WIDECard.WidePlayerEffect[] widePlayerEffects = __instance.gameObject.GetComponentsInChildren<WIDECard.WidePlayerEffect>();
            foreach (WIDECard.WidePlayerEffect widePlayerEffect in widePlayerEffects)
            {
                if (widePlayerEffect != null)
                {
                    // Destroy takes effect at the end of the frame.
                    UnityEngine.Object.Destroy(widePlayerEffect);
                }
            }

            var lankyPlayerEffects = __instance.gameObject.GetComponentsInChildren<LankyCard.LankyPlayerEffect>();
            foreach (var lankyPlayerEffect in lankyPlayerEffects)
            {
                if (lankyPlayerEffect != null)
                {
                    UnityEngine.Object.Destroy(lankyPlayerEffect);
                }
            }

            // Unlike the two searches above, GetComponents looks only on the player object.
            var pickMePlayerEffects = __instance.gameObject.GetComponents<PickMeCard.PickMePlayerEffect>();
            foreach (var pickMePlayerEffect in pickMePlayerEffects)
            {
                if (pickMePlayerEffect != null)
                {
                    UnityEngine.Object.Destroy(pickMePlayerEffect);
                }
            }

            // The leg raycasters are found under the player's child at index 3.
            __instance.gameObject.transform.GetChild(3).gameObject.GetComponentInChildren<LegRaycasters>().force = 1000;

            // SHIP TEXTURES
            GameObject stocks = __instance.GetComponent<Holding>().holdable.GetComponent<Gun>().gameObject.transform.GetChild(1).gameObject;
            stocks.transform.GetChild(0).gameObject.SetActive(false); // original image
            GameObject mask1 = stocks.transform.GetChild(2).gameObject;
            GameObject mask2 = stocks.transform.GetChild(3).gameObject;
            // Both masks end up with the SpriteMask on and their SpriteRenderer off.
            mask1.GetComponent<SpriteMask>().enabled = true;
            mask1.GetComponent<SpriteRenderer>().enabled = false;

            mask2.GetComponent<SpriteMask>().enabled = true;
            mask2.GetComponent<SpriteRenderer>().enabled = false;
            // SHIP TEXTURES

            // Reset outfit explicitly since this isn't done properly without a gun
            __instance.GetFaceOffline();

            // Only the gun object is checked for a Sight, not its children.
            if (__instance.GetComponent<Holding>().holdable.GetComponent<Gun>().gameObject.GetComponent<ClassifiedCard.Sight>() != null)
            {
                UnityEngine.Object.Destroy(__instance.GetComponent<Holding>().holdable.GetComponent<Gun>().gameObject.GetComponent<ClassifiedCard.Sight>());
            }

        }
    }


}
