/*
 * Facts for the HURRY UP card: it is kept out of ordinary offers after game start, it is placed in
 * the last slot when its chance comes, and a five-second countdown picks another offered card for
 * the same picker. Its chance lives in the static HurryUpCard.prob, which every fact that changes
 * it sets back to 0.05 in a finally block. This matters because all facts share one process and
 * run one at a time.
 */
using System.Linq;
using JokeCards.Cards;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace JokeCards.Tests
{
    public class HurryUpTests
    {
        /// <summary>Offers four other cards to the player, with HURRY UP's chance set to come.</summary>
        private static GameObject OfferHurryUp(int player)
        {
            // A chance of 1 makes the card certain to appear after the four named cards, in slot
            // index 4.
            HurryUpCard.prob = 1f;
            try
            {
                Host.Offer(player, AscendCard.cardName, WIDECard.cardName, LankyCard.cardName, PickMeCard.cardName);
            }
            finally
            {
                // Setting the chance back even when Offer throws keeps a chance of 1 from leaking
                // into later facts.
                HurryUpCard.prob = 0.05f;
            }
            return Host.Offered[4];
        }

        [Fact]
        public void NotOfferedOnceGameStartBlacklistsIt()
        {
            Host.Scene();
            GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
            Host.Frames(0.6f);
            // With a chance of 0 the chance path cannot add the card, so its absence after 20
            // StartPick calls comes from the game-start hook alone.
            HurryUpCard.prob = 0f;
            try
            {
                for (int i = 0; i < 20; i++) CardChoice.instance.StartPick(0);
            }
            finally
            {
                HurryUpCard.prob = 0.05f;
            }
            Assert.DoesNotContain(HurryUpCard.cardName, Host.Offered.Select(Host.Name));
        }

        [Fact]
        public void SwappedIntoTheLastSlotWhenItsChanceComes()
        {
            Host.Scene();
            Assert.Equal(HurryUpCard.cardName, Host.Name(OfferHurryUp(0)));
            // The first four slots do not hold it, so it takes the last slot instead of being
            // added a second time.
            Assert.DoesNotContain(HurryUpCard.cardName, Host.Offered.Take(4).Select(Host.Name));
        }

        [Fact]
        public void AfterFiveSecondsAnotherOfferedCardIsPickedForTheSamePicker()
        {
            Host.Scene();
            string[] others = { AscendCard.cardName, WIDECard.cardName, LankyCard.cardName, PickMeCard.cardName };
            OfferHurryUp(1);
            CardChoice.instance.Highlight(4);
            // 4.9 s is 245 frames, just under the five-second countdown, so nothing has been
            // picked yet.
            Host.Frames(4.9f);
            Assert.Empty(Host.Player(1).data.currentCards);
            Host.Frames(0.2f);
            // Another 10 frames cross five seconds; player 1 now holds exactly one card, and it is
            // one of the four others, not HURRY UP.
            Assert.Contains(Assert.Single(Host.Player(1).data.currentCards).cardName, others);
            Assert.Empty(Host.Player(0).data.currentCards);
            // A pickrID of -1 shows that the pick ended after the forced pick.
            Assert.Equal(-1, CardChoice.instance.pickrID);
        }

        [Fact]
        public void WhenEveryOfferedCardIsItTheCountdownPicksIt()
        {
            Host.Scene();
            string name = HurryUpCard.cardName;
            // Every slot holds HURRY UP, so the countdown has no other card and must pick it.
            Host.Offer(0, name, name, name, name, name);
            CardChoice.instance.Highlight(2);
            Host.Frames(5.1f);
            Assert.Equal(name, Assert.Single(Host.Player(0).data.currentCards).cardName);
        }

        [Fact]
        public void APickOfItIsRefusedAndSpeedsUpTheCountdown()
        {
            Host.Scene();
            GameObject hurryUp = OfferHurryUp(0);
            CardChoice.instance.Highlight(4);
            // The pick is made directly on HURRY UP and leaves the player with no card.
            CardChoice.instance.Pick(hurryUp, true);
            Assert.Empty(Host.Player(0).data.currentCards);
            TMPro.TextMeshProUGUI title = hurryUp.GetComponentsInChildren<TMPro.TextMeshProUGUI>().First(t => t.gameObject.name == "Text_Name");
            Assert.Equal("<b>NOT ME</b>", title.text);
            Assert.Equal(Color.red, title.color);
            // 3.4 s is 170 frames, well under five seconds, so a card arriving by then shows that
            // the refused pick shortened the countdown.
            Host.Frames(3.4f);
            Assert.Single(Host.Player(0).data.currentCards);
        }
    }
}
