/*
 * Defines a rare card whose only effect on its picker is to set canCastEarthquake in the extra
 * data of the picker's stat modifiers. Acting on that flag is left to the code that reads it. The
 * damage constant is kept here and shown on the card through GetStats.
 */
using JokeCards.Extensions;
using UnboundLib.Cards;
using UnityEngine;

namespace JokeCards.Cards
{
    /// <summary>
    /// Lets the player shake the ground with its earthquake input: every other player standing on the ground takes damage.
    /// </summary>
    public class EarthquakeCard : CustomCard
    {
        internal static string cardName = "EARTHQUAKE";
        /// <summary>
        /// The damage that each other grounded player takes from one earthquake.
        /// </summary>
        internal const float damage = 30f;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers)
        {
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This is a flag rather than a count, so taking the card twice leaves the same state
            // as taking it once.
            characterStats.GetAdditionalData().canCastEarthquake = true;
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
            return "Press your earthquake key to shake the ground.";
        }
        protected override GameObject GetCardArt()
        {
            return JokeCards.ArtAssets.LoadAsset<GameObject>("C_Earthquake");
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Rare;
        }
        protected override CardInfoStat[] GetStats()
        {
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    // amount is interpolated from damage, so 30f is shown as "30" and the text
                    // stays in step if the constant changes.
                    positive = true,
                    stat = "Damage to grounded foes",
                    amount = $"{damage}",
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
    }
}
