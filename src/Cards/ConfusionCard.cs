/*
 * Defines an uncommon card that changes nothing on its picker but reacts while it is being
 * offered. SetupCard gives it OnFlipEffect's category, and callback puts a ConfusionFlipEffect on
 * the card object. When that effect's Selected runs, it reads the positions of the slots under
 * CardChoice and draws a different order for them. It then moves every slot, and every offered
 * card found standing on a slot, to the new positions.
 */
using System.Collections.Generic;
using System.Linq;
using JokeCards.Monobehaviours;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace JokeCards.Cards
{
    /// <summary>
    /// Offered card that, when highlighted, shuffles the card slots and the cards in them.
    /// </summary>
    public class ConfusionCard : CustomCard
    {
        internal static string cardName = "CONFUSION";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers)
        {
            // This replaces any categories the card already had with this single one.
            cardInfo.categories = new CardCategory[]
            {
                OnFlipEffect.onFlipEffectCategory
            };
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
        }
        public override void OnRemoveCard()
        {
        }
        protected override string GetTitle()
        {
            return cardName;
        }
        protected override string GetDescription()
        {
            return "Wait, which one did you want?";
        }
        protected override GameObject GetCardArt()
        {
            return JokeCards.ArtAssets.LoadAsset<GameObject>("C_Confusion");
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        protected override CardInfoStat[] GetStats()
        {
            return null;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.EvilPurple;
        }
        public override string GetModName()
        {
            return JokeCards.ModAbbr;
        }

        internal static void callback(CardInfo card)
        {
            // GetOrAddComponent keeps a single effect on the card even if callback runs more than
            // once for it.
            card.gameObject.GetOrAddComponent<ConfusionFlipEffect>();
        }

        /// <summary>
        /// On highlight, the card slots trade places at random, at least two of them, and each offered
        /// card moves with its slot.
        /// </summary>
        internal class ConfusionFlipEffect : OnFlipEffect
        {
            /// <summary>
            /// This is the tolerance in world units for matching a card to a slot. A card further
            /// than 1e-6 from every slot gets index -1 from FindIndex and is left in place.
            /// </summary>
            private const float eps = 1e-6f;

            public override void Selected()
            {
                Transform slots = CardChoice.instance.transform;
                // Positions are listed in child order, so index i is slot child i throughout the
                // method.
                List<Vector3> positions = Enumerable.Range(0, slots.childCount).Select(i => slots.GetChild(i).position).ToList();
                // shuffled starts as the very same list, so the SequenceEqual test is true and the
                // loop body runs at least once.
                List<Vector3> shuffled = positions;
                // The order is redrawn until it differs from the original. With distinct slot
                // positions, a different order means at least two slots change places.
                while (shuffled.SequenceEqual(positions))
                {
                    // OrderBy draws one random key per position and sorts by it, giving a random
                    // order of the slot positions.
                    shuffled = positions.OrderBy(p => UnityEngine.Random.Range(0f, 1f)).ToList();
                }

                // Each offered card keeps the slot it stands at, found before any slot moves.
                Dictionary<GameObject, int> cardSlots = ((List<GameObject>)CardChoice.instance.GetFieldValue("spawnedCards"))
                    .Where(c => c != null)
                    .ToDictionary(c => c, c => positions.FindIndex(p => Vector3.Distance(p, c.transform.position) <= eps));
                // Slot i moves to the i-th shuffled position. For example, positions A, B, C
                // shuffled to C, A, B put slot 0 at C, slot 1 at A and slot 2 at B.
                for (int i = 0; i < positions.Count; i++)
                {
                    slots.GetChild(i).position = shuffled[i];
                }
                // Cards that matched no slot (index -1) are skipped. A card that stood at slot 1
                // moves to shuffled[1], which is slot 1's new place, so each card stays on its own
                // slot.
                foreach (KeyValuePair<GameObject, int> cardSlot in cardSlots.Where(c => c.Value >= 0))
                {
                    cardSlot.Key.transform.position = shuffled[cardSlot.Value];
                }
            }

            /// <summary>
            /// Nothing is undone when the card is unhighlighted: the slots stay where Selected left
            /// them.
            /// </summary>
            public override void Unselected() { }
        }
    }
}
