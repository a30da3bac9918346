/*
 * Defines a common card that adds a WidePlayerEffect to the picker on each pick. That component
 * doubles the player's x scale in Awake and halves it in OnDestroy. The width is therefore the
 * starting width times two for each such component present.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JokeCards.Cards
{
    /// <summary>
    /// Each pick makes the player twice as wide.
    /// </summary>
    public class WIDECard : CustomCard
    {
        internal static string cardName = "WIDE";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers)
        {
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Each pick adds a separate component, so two picks give four times the width.
            player.gameObject.AddComponent<WidePlayerEffect>();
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
            return "Thicc.";
        }
        protected override GameObject GetCardArt()
        {
            return JokeCards.ArtAssets.LoadAsset<GameObject>("C_Wide");
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    // positive is false, so the wider body is presented as a drawback. The "x2"
                    // text describes one pick, not the stacked total.
                    positive = false,
                    stat = "Width",
                    amount = "x2",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.DestructiveRed;
        }
        public override string GetModName()
        {
            return JokeCards.ModAbbr;
        }

        internal static void callback(CardInfo card)
        {
        }

        /// <summary>
        /// Makes the player twice as wide while it is there.
        /// </summary>
        internal class WidePlayerEffect : MonoBehaviour
        {
            private void Awake()
            {
                Vector3 scale = gameObject.transform.localScale;
                // Only x is scaled; y and z keep their values. From x = 1, one effect gives 2 and
                // two effects give 4.
                gameObject.transform.localScale = new Vector3(scale.x * 2f, scale.y, scale.z);
            }

            private void OnDestroy()
            {
                Vector3 scale = gameObject.transform.localScale;
                // Halving the current x undoes exactly one doubling. Effects can therefore be
                // removed in any order and the width returns to its start, provided nothing else
                // changed x in between.
                gameObject.transform.localScale = new Vector3(scale.x / 2f, scale.y, scale.z);
            }
        }
    }
}
