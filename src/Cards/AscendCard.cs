/*
 * Defines a common card that halves the gravity force of whoever takes it. OnAddCard makes the
 * only change to the player. The other overrides supply the card's fixed title, description, art
 * name, rarity, stat line, theme and mod tag.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JokeCards.Cards
{
    /// <summary>
    /// Halves the gravity of the player who picks it.
    /// </summary>
    public class AscendCard : CustomCard
    {
        internal static string cardName = "ASCEND";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers)
        {
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This multiplies the current value instead of setting it, so copies stack: from 1,
            // one copy gives 0.5 and a second gives 0.25.
            gravity.gravityForce *= 0.5f;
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
            return "Feel lighter than ever.";
        }
        protected override GameObject GetCardArt()
        {
            // The art is looked up by the asset name "C_Ascend" in JokeCards.ArtAssets, so this
            // string must match the stored asset exactly.
            return JokeCards.ArtAssets.LoadAsset<GameObject>("C_Ascend");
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
                    // positive is true, so the lower gravity is presented as a gain. The "-50%"
                    // text is fixed and describes one copy, not the stacked total.
                    positive = true,
                    stat = "Gravity",
                    amount = "-50%",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.ColdBlue;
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
