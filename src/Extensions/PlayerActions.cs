/*
 * Adds an Earthquake action to every PlayerActions set and fires it. A constructor postfix creates
 * the action through the set's non-public CreatePlayerAction. Keyboard and controller factory
 * postfixes give it default bindings, which relies on the constructor postfix having run first. A
 * GeneralInput.Update postfix checks the press each frame and deals damage when the player's stats
 * allow casting.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using HarmonyLib;
using InControl;
using JokeCards.Cards;
using UnityEngine;

namespace JokeCards.Extensions
{

    [Serializable]
    public class PlayerActionsAdditionalData
    {
        public PlayerAction earthquake;

        public PlayerActionsAdditionalData()
        {
            earthquake = null;
        }
    }

    public static class PlayerActionsExtension
    {
        /// <summary>
        /// Weak table, so entries end with their PlayerActions.
        /// </summary>
        public static readonly ConditionalWeakTable<PlayerActions, PlayerActionsAdditionalData> data = new ConditionalWeakTable<PlayerActions, PlayerActionsAdditionalData>();
        public static PlayerActionsAdditionalData GetAdditionalData(this PlayerActions playerActions)
        {
            return data.GetOrCreateValue(playerActions);
        }

        public static void AddData(this PlayerActions playerActions, PlayerActionsAdditionalData value)
        {
            try
            {
                data.Add(playerActions, value);
            }
            catch (Exception) { }
        }
    }

    [HarmonyPatch(typeof(PlayerActions), MethodType.Constructor)]
    class PlayerActionsPatchConstructor
    {
        private static void Postfix(PlayerActions __instance)
        {
            // Traverse calls CreatePlayerAction by name, so the action is made by the set itself
            // under the name "Earthquake".
            __instance.GetAdditionalData().earthquake = Traverse.Create(__instance).Method("CreatePlayerAction", "Earthquake").GetValue<PlayerAction>();
        }
    }

    [HarmonyPatch(typeof(PlayerActions), "CreateWithKeyboardBindings")]
    class PlayerActionsPatchCreateWithKeyboardBindings
    {
        private static void Postfix(PlayerActions __result)
        {
            // Assumes earthquake is already set by the constructor postfix; otherwise this call
            // would hit a null reference.
            __result.GetAdditionalData().earthquake.AddDefaultBinding(Key.E);
        }
    }

    [HarmonyPatch(typeof(PlayerActions), "CreateWithControllerBindings")]
    class PlayerActionsPatchCreateWithControllerBindings
    {
        private static void Postfix(PlayerActions __result)
        {
            __result.GetAdditionalData().earthquake.AddDefaultBinding(InputControlType.Action4);
        }
    }

    [HarmonyPatch(typeof(GeneralInput), "Update")]
    class GeneralInputPatchUpdate
    {
        /// <summary>
        /// When a player who can cast presses its earthquake input, every other player standing on the
        /// ground takes the card's damage.
        /// </summary>
        private static void Postfix(GeneralInput __instance)
        {
            CharacterData data = __instance.GetComponent<CharacterData>();
            PlayerAction earthquake = data.playerActions.GetAdditionalData().earthquake;
            // WasPressed is true only on the frame the press starts, so holding the input casts
            // once.
            if (earthquake == null || !earthquake.WasPressed || !data.stats.GetAdditionalData().canCastEarthquake) return;
            // Excludes the caster and any player not touching the ground at that moment.
            foreach (Player player in PlayerManager.instance.players.Where(p => p != data.player && p.data.isGrounded))
            {
                // The damage vector is purely vertical, with magnitude EarthquakeCard.damage,
                // applied at the victim's own position.
                player.GetComponent<HealthHandler>().TakeDamage(new Vector2(0f, EarthquakeCard.damage), player.transform.position);
            }
        }
    }
}
