// Stand-in for ModdingUtils, a modding library that JokeCards builds on: a small working replacement of
// the members it calls. Cards.RemoveCardFromPlayer is the host's call that removes one card from a hand.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ModdingUtils.Extensions;
using UnboundLib.Cards;
using UnityEngine;

namespace ModdingUtils.Extensions
{
    public class CardInfoAdditionalData
    {
        public bool canBeReassigned = true;
    }

    public static class CardInfoExtension
    {
        private static readonly ConditionalWeakTable<CardInfo, CardInfoAdditionalData> data = new ConditionalWeakTable<CardInfo, CardInfoAdditionalData>();
        public static CardInfoAdditionalData GetAdditionalData(this CardInfo cardInfo) => data.GetOrCreateValue(cardInfo);
    }

    public class StatsAdditionalData
    {
        public List<CardCategory> blacklistedCategories = new List<CardCategory>();
    }

    public static class StatsExtension
    {
        private static readonly ConditionalWeakTable<CharacterStatModifiers, StatsAdditionalData> data = new ConditionalWeakTable<CharacterStatModifiers, StatsAdditionalData>();
        public static StatsAdditionalData GetAdditionalData(this CharacterStatModifiers stats) => data.GetOrCreateValue(stats);
    }

    public static class PlayerExtension
    {
        public static Color GetColorMax(this Player player) => player.colorMax;
        public static Color GetColorMin(this Player player) => player.colorMin;
    }
}

namespace ModdingUtils.MonoBehaviours
{
    /// <summary>Colours its player.</summary>
    public class ColorEffect : MonoBehaviour
    {
        public void SetColorMax(Color color) => GetComponentInParent<Player>().colorMax = color;
        public void SetColorMin(Color color) => GetComponentInParent<Player>().colorMin = color;
    }
}

namespace ModdingUtils.Utils
{
    public static class FindPlayer
    {
        public static Player GetPlayerWithActorAndPlayerIDs(int actorID, int playerID) =>
            PlayerManager.instance.players.FirstOrDefault(p => p.data.view.ControllerActorNr == actorID && p.playerID == playerID);
    }

    public class Cards
    {
        public static readonly Cards instance = new Cards();
        private readonly List<Action<Player, CardInfo, int>> removeCallbacks = new List<Action<Player, CardInfo, int>>();

        public void AddOnRemoveCallback(Action<Player, CardInfo, int> callback) => removeCallbacks.Add(callback);

        /// <summary>
        /// For the host: removes the card at that index from the player's hand. The player is fully reset
        /// once and given back the other cards (a card that cannot be reassigned only returns to the hand
        /// and bar), then the callbacks are called.
        /// </summary>
        public void RemoveCardFromPlayer(Player player, int idx)
        {
            List<CardInfo> hand = player.data.currentCards.ToList();
            player.FullReset();
            player.data.currentCards.Clear();
            CardBarHandler.instance.cardBars[player.playerID].ClearBar();
            for (int i = 0; i < hand.Count; i++)
            {
                if (i == idx) continue;
                if (hand[i].GetAdditionalData().canBeReassigned) ApplyCardStats.Give(player, hand[i].GetComponent<CustomCard>());
                ApplyCardStats.AddToHand(player, hand[i]);
            }
            foreach (Action<Player, CardInfo, int> callback in removeCallbacks) callback(player, hand[idx], idx);
        }
    }
}
