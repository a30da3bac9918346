/*
 * When the pointer enters a card-bar button showing the THINK FAST card, finds the owning player
 * by the position of the button's bar, looks up the stat that player saved for this card slot,
 * shows it on the bar's preview card and freezes its timer art after a delay that shrinks as the
 * saved value nears its maximum.
 */
using HarmonyLib;
using JokeCards.Cards;
using JokeCards.Extensions;
using UnityEngine;
using System.Linq;
using System;
using UnboundLib;

namespace JokeCards.Cards
{
    [HarmonyPatch(typeof(CardBarButton), "OnPointerEnter")]
    [System.Serializable]
    internal class CardBarButtonPatchOnPointerEnter
    {
        private static void Postfix(CardBarButton __instance)
        {
            // The name is compared case-insensitively, and the method returns early for every
            // other card.
            if (((CardInfo)__instance.GetFieldValue("card")).cardName.ToLower() != ThinkFastCard.cardName.ToLower()) return;
            // This slot number is matched against the second element of each saved stat key.
            int indx = __instance.gameObject.transform.GetSiblingIndex() - 1;
            // The player is found by the position of this button's parent bar in the handler's
            // private bar array, not by any field on the button.
            int playerID = Array.IndexOf((CardBar[]) CardBarHandler.instance.GetFieldValue("cardBars"), __instance.gameObject.transform.parent.GetComponent<CardBar>());
            Player player = null;
            foreach (Player p in PlayerManager.instance.players)
            {
                if (p.playerID == playerID)
                {
                    player = p;
                    break;
                }
            }
            if (player == null) return;

            // The method returns early when the bar currently shows no preview card.
            if ((GameObject) __instance.GetComponentInParent<CardBar>().GetFieldValue("currentCard") == null) return;
            ThinkFastCard.ThinkFastVisualEffect effect = ((GameObject) __instance.GetComponentInParent<CardBar>().GetFieldValue("currentCard")).GetComponent<ThinkFastCard.ThinkFastVisualEffect>();
            if (effect == null) return;
            
            foreach ((ThinkFastCard.ThinkFastVisualEffect.Stat stat, int i) in player.data.stats.GetAdditionalData().thinkFastStats.Keys.ToArray())
            {
                if (i != indx) continue;
                
                effect.ForceDisplayStat(stat, player.data.stats.GetAdditionalData().thinkFastStats[(stat, i)]);
                Vector2 minmax = ThinkFastCard.ThinkFastVisualEffect.StatMinMax(stat);
                float val = player.data.stats.GetAdditionalData().thinkFastStats[(stat, i)];
                float timeFactor = Mathf.Clamp01((val - minmax[0]) / (minmax[1] - minmax[0]));
                // For HP (range 0.1 to 3), a saved 1.55 gives timeFactor 0.5 and a delay of
                // RoundToInt(2.5) = 2 seconds. A saved 3 gives no delay, so the timer freezes at
                // once.
                effect.StartCoroutine(effect.StopArt(Mathf.RoundToInt(ThinkFastCard.ThinkFastVisualEffect.maxTime * (1f - timeFactor))));
                break;
            }
        }
    }
}
