/*
 * Keeps extra per-character state for the card effects, attached to each CharacterStatModifiers
 * through a weak table and created on first use by GetAdditionalData. A postfix on Start runs a
 * coroutine that waits until the player's colors exist and then records them once as defaults. A
 * prefix on ResetStats copies the current ThinkFast stats, inherited face and inherited colors
 * into the matching old fields. It then clears the current values, the classified flag and the
 * earthquake flag, and calls PlayerVisuals.RestorePlayerVisuals. That call reads the saved default
 * colors, so the Start coroutine must have stored them before any reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using JokeCards.Cards;
using JokeCards.Utils;
using ModdingUtils.Extensions;
using UnityEngine;
using UnboundLib;

namespace JokeCards.Extensions
{
    /// <summary>
    /// Mostly paired fields: the current value, and an old value that ResetStats fills with the
    /// state from just before the reset.
    /// </summary>
    public class CharacterStatModifiersAdditionalData
    {
        // thinkfast
        internal Dictionary<(ThinkFastCard.ThinkFastVisualEffect.Stat, int), float> thinkFastStats;
        /// <summary>
        /// Written only by the ResetStats prefix, as a separate copy of thinkFastStats, so the new
        /// empty dictionary that follows leaves it untouched.
        /// </summary>
        internal Dictionary<(ThinkFastCard.ThinkFastVisualEffect.Stat, int), float> oldThinkFastStats;

        // earthquake
        public bool canCastEarthquake;

        // visuals
        internal PlayerFace inheritedFace;
        internal PlayerFace oldInheritedFace;
        internal Color? inheritedColorMax;
        internal Color? oldInheritedColorMax;
        internal Color? inheritedColorMin;
        internal Color? oldInheritedColorMin;
        /// <summary>
        /// Set once by SaveColors and never cleared by ResetStats; RestorePlayerVisuals reads them
        /// with .Value.
        /// </summary>
        internal Color? defaultColorMax;
        internal Color? defaultColorMin;

        // classified
        internal bool isClassified;


        public CharacterStatModifiersAdditionalData()
        {
            thinkFastStats = new Dictionary<(ThinkFastCard.ThinkFastVisualEffect.Stat, int), float>();
            oldThinkFastStats = new Dictionary<(ThinkFastCard.ThinkFastVisualEffect.Stat, int), float>();
            canCastEarthquake = false;
            inheritedFace = null;
            oldInheritedFace = null;
            inheritedColorMax = null;
            oldInheritedColorMax = null;
            inheritedColorMin = null;
            oldInheritedColorMin = null;
            defaultColorMax = null;
            defaultColorMin = null;
            isClassified = false;
        }
    }


    public static class CharacterStatModifiersExtension
    {
        /// <summary>
        /// Entries do not keep their CharacterStatModifiers alive; an entry goes away when its key
        /// is collected.
        /// </summary>
        public static readonly ConditionalWeakTable<CharacterStatModifiers, CharacterStatModifiersAdditionalData> data =
            new ConditionalWeakTable<CharacterStatModifiers, CharacterStatModifiersAdditionalData>();

        public static CharacterStatModifiersAdditionalData GetAdditionalData(this CharacterStatModifiers characterstats)
        {
            // On first access for an instance, GetOrCreateValue builds the parameterless
            // constructor's all-cleared state.
            return data.GetOrCreateValue(characterstats);
        }

        public static void AddData(this CharacterStatModifiers characterstats, CharacterStatModifiersAdditionalData value)
        {
            try
            {
                // Add throws if the instance already has an entry; the catch swallows it, so
                // existing data is kept and value is discarded.
                data.Add(characterstats, value);
            }
            catch (Exception) { }
        }

        [HarmonyPatch(typeof(CharacterStatModifiers), "Start")]
        private class CharacterStatModifiersPatchStart
        {
            // colors save
            private static void Postfix(CharacterStatModifiers __instance)
            {
                // Started on the Unbound instance rather than on the stats object.
                Unbound.Instance.StartCoroutine(SaveColors(__instance));
            }

            // if player's colors are broken due to whatever reason this covers that
            private static IEnumerator SaveColors(CharacterStatModifiers characterStatModifiers)
            {
                // Polls once per frame. Data is read through reflection, and a color still equal
                // to default (all components 0) counts as not yet ready.
                yield return new WaitUntil(() =>
                    characterStatModifiers != null && (CharacterData)characterStatModifiers.GetFieldValue("data") != null && ((CharacterData)characterStatModifiers.GetFieldValue("data")).player != null && ((CharacterData)characterStatModifiers.GetFieldValue("data")).player.GetColorMax() != default && ((CharacterData)characterStatModifiers.GetFieldValue("data")).player.GetColorMin() != default);


                // Only the first completed wait records defaults, so a later Start never
                // overwrites them.
                if(!characterStatModifiers.GetAdditionalData().defaultColorMax.HasValue){
                    characterStatModifiers.GetAdditionalData().defaultColorMax = ((CharacterData)characterStatModifiers.GetFieldValue("data")).player.GetColorMax();
                    characterStatModifiers.GetAdditionalData().defaultColorMin = ((CharacterData)characterStatModifiers.GetFieldValue("data")).player.GetColorMin();
                }

                yield break;
            }

        }

        [HarmonyPatch(typeof(CharacterStatModifiers), "ResetStats")]
        private class CharacterStatModifiersPatchResetStats
        {
            private static void Prefix(CharacterStatModifiers __instance)
            {
                // classified restore
                __instance.GetAdditionalData().isClassified = false;

                // THINKFAST
                __instance.GetAdditionalData().oldThinkFastStats =
                    new Dictionary<(ThinkFastCard.ThinkFastVisualEffect.Stat, int), float>(
                        __instance.GetAdditionalData().thinkFastStats);
                // Replaced with a fresh dictionary after the copy above.
                __instance.GetAdditionalData().thinkFastStats =
                    new Dictionary<(ThinkFastCard.ThinkFastVisualEffect.Stat, int), float>();

                // EARTHQUAKE
                __instance.GetAdditionalData().canCastEarthquake = false;

                // VISUALS
                // old face
                __instance.GetAdditionalData().oldInheritedFace =
                    __instance.GetAdditionalData().inheritedFace != null
                        ? (PlayerFace)typeof(PlayerFace).InvokeMember("CopyFace",
                            System.Reflection.BindingFlags.InvokeMethod |
                            System.Reflection.BindingFlags.Static |
                            System.Reflection.BindingFlags.NonPublic, null, null,
                            new object[] { __instance.GetAdditionalData().inheritedFace })
                        : null;

                // default face
                __instance.GetAdditionalData().inheritedFace = null;

                // old color
                __instance.GetAdditionalData().oldInheritedColorMax = __instance.GetAdditionalData().inheritedColorMax;
                __instance.GetAdditionalData().oldInheritedColorMin = __instance.GetAdditionalData().inheritedColorMin;

                // default color
                __instance.GetAdditionalData().inheritedColorMax = null;
                __instance.GetAdditionalData().inheritedColorMin = null;
                // Runs after isClassified is set false, so the classified face is not reapplied
                // here.
                PlayerVisuals.RestorePlayerVisuals(((CharacterData)__instance.GetFieldValue("data")).player);
            }
        }
    }
}
