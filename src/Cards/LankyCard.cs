/*
 * Defines a common card that adds a new LankyPlayerEffect to the picker each time it is taken. In
 * Awake, each component doubles the player's vertical scale and the force of the LegRaycasters
 * found under the player's fourth child. In OnDestroy it halves the vertical scale again. The
 * height therefore follows how many of these components are on the player.
 */
using UnboundLib.Cards;
using UnityEngine;

namespace JokeCards.Cards
{
    /// <summary>
    /// Each pick makes the player twice as tall, with legs twice as strong.
    /// </summary>
    public class LankyCard : CustomCard
    {
        internal static string cardName = "LANKY";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers)
        {
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // This uses AddComponent, not get-or-add, so each copy brings its own component. Two
            // picks give four times the height and four times the leg force.
            player.gameObject.AddComponent<LankyPlayerEffect>();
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
            return "Long legs, long life.";
        }
        protected override GameObject GetCardArt()
        {
            return JokeCards.ArtAssets.LoadAsset<GameObject>("C_Lanky");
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
                    positive = false,
                    stat = "Height",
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
        /// Makes the player twice as tall, and its legs push twice as hard, while it is there. The leg
        /// force is put back by the full reset.
        /// </summary>
        internal class LankyPlayerEffect : MonoBehaviour
        {
            private void Awake()
            {
                Vector3 scale = gameObject.transform.localScale;
                // Only y changes; x and z are kept. From a scale of 1, one effect gives 2 and a
                // second gives 4.
                gameObject.transform.localScale = new Vector3(scale.x, scale.y * 2f, scale.z);
                // This relies on the player's child order. GetChild(3) throws if there are fewer
                // than four children, and if no LegRaycasters sits under that child,
                // GetComponentInChildren gives null and the force access throws.
                gameObject.transform.GetChild(3).gameObject.GetComponentInChildren<LegRaycasters>().force *= 2f;
            }

            private void OnDestroy()
            {
                Vector3 scale = gameObject.transform.localScale;
                // Dividing the current y undoes exactly one doubling, so effects can go in any
                // order as long as nothing else changes y in between. The leg force is not touched
                // here.
                gameObject.transform.localScale = new Vector3(scale.x, scale.y / 2f, scale.z);
            }
        }
    }
}
