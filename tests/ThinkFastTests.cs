/*
 * Facts for the THINK FAST card. Highlighting it rolls a stat, whose shown value slides toward its
 * minimum over time. Picking it applies the value to the player and saves it in thinkFastStats
 * under (stat, 0), and the card bar shows the same stat and value. Removing a card makes the
 * values of the cards that stay apply again.
 */
using System.Collections.Generic;
using System.Linq;
using JokeCards.Cards;
using JokeCards.Extensions;
using Photon.Pun;
using UnboundLib;
using UnityEngine;
using Xunit;
using Stat = JokeCards.Cards.ThinkFastCard.ThinkFastVisualEffect.Stat;
using Effect = JokeCards.Cards.ThinkFastCard.ThinkFastVisualEffect;

namespace JokeCards.Tests
{
    public class ThinkFastTests
    {
        /// <summary>Offers THINK FAST, highlights it and shows the stat as this client's own roll, then waits.</summary>
        private static GameObject Highlight(int player, Stat stat, float seconds)
        {
            Host.Offer(player, ThinkFastCard.cardName);
            CardChoice.instance.Highlight(0);
            GameObject card = Host.Offered[0];
            // The RPC sends the stat as a byte to all clients, so the card shows the chosen stat
            // instead of its random roll.
            card.GetComponent<PhotonView>().RPC("RPCO_SyncStat", RpcTarget.All, (byte)stat);
            Host.Frames(seconds);
            return card;
        }

        private static string Text(GameObject card, string name) =>
            card.GetComponentsInChildren<TMPro.TextMeshProUGUI>().First(t => t.gameObject.name == name).text;

        [Fact]
        public void HighlightRollsAStatWhoseValueSlidesToItsMinimumAndPickAppliesSavesAndShowsIt()
        {
            Host.Scene();
            Host.Offer(0, ThinkFastCard.cardName);
            CardChoice.instance.Highlight(0);
            GameObject card = Host.Offered[0];
            Stat rolled = card.GetComponent<Effect>().GetStat();
            Assert.Equal(Effect.StatAsString(rolled), Text(card, "Stat"));
            // Right after the highlight the value shows bound index 1 of StatMinMax, which is
            // where the slide starts.
            Assert.Equal(Effect.StatValueAsString(rolled, Effect.StatMinMax(rolled)[1]), Text(card, "Value"));

            card = Highlight(0, Stat.Damage, 5.1f);
            // After 5.1 s, which is 255 frames, the Damage value has reached -90.00%.
            Assert.Equal("-90.00%", Text(card, "Value"));
            CardChoice.instance.Pick(card, true);
            Player player = Host.Player(0);
            // Gun damage goes from 1 to 0.1, a 90% cut, checked to 4 decimal places.
            Assert.Equal(0.1f, Host.Gun(0).damage, 4);
            Assert.Equal(0.1f, player.data.stats.GetAdditionalData().thinkFastStats[(Stat.Damage, 0)], 4);

            CardBar bar = ((CardBar[])CardBarHandler.instance.GetFieldValue("cardBars"))[0];
            // Hovering the card bar button shows a card built from the saved value, with the same
            // stat and text.
            bar.transform.GetChild(1).GetComponent<CardBarButton>().OnPointerEnter();
            GameObject shown = (GameObject)bar.GetFieldValue("currentCard");
            Assert.Equal("Damage", Text(shown, "Stat"));
            Assert.Equal("-90.00%", Text(shown, "Value"));
        }

        [Fact]
        public void RemovingACardReappliesTheValuesOfTheCardsThatStay()
        {
            Host.Scene();
            Player player = Host.Player(0);
            CardChoice.instance.Pick(Highlight(0, Stat.HP, 5.1f), true);
            Host.Pick(0, AscendCard.cardName);
            CardChoice.instance.Pick(Highlight(0, Stat.Damage, 5.1f), true);

            // Index 2 is the third pick, the Damage card, so the HP card and ASCEND stay.
            ModdingUtils.Utils.Cards.instance.RemoveCardFromPlayer(player, 2);
            Host.Frames(0.3f);
            Assert.Equal(1f, Host.Gun(0).damage);
            // Damage is back at 1, and maxHealth is 10, the HP multiplier of 0.1 applied to 100;
            // only the HP entry remains in the table.
            Assert.Equal(10f, player.data.maxHealth, 3);
            Assert.Equal(new Dictionary<(Stat, int), float> { [(Stat.HP, 0)] = 0.1f }, player.data.stats.GetAdditionalData().thinkFastStats);
        }
    }
}
