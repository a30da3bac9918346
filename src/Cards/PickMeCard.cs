/*
 * Defines a common card that adds a PickMePlayerEffect to the picker on each pick. In Start, the
 * effect gets or adds the player's PlayerTextEffect, adds the card name as a text and keeps the
 * handle it gets back. In OnDestroy it passes that handle to RemoveText, so each effect takes away
 * only its own text.
 */
using JokeCards.Monobehaviours;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace JokeCards.Cards
{
    /// <summary>
    /// Makes the player ask to be picked, above its head.
    /// </summary>
    public class PickMeCard : CustomCard
    {
        internal static string cardName = "PICK ME";

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers)
        {
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // A new component is added per pick, so two picks add two texts to the one
            // PlayerTextEffect that they share.
            player.gameObject.AddComponent<PickMePlayerEffect>();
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
            return "Everyone will know.";
        }
        protected override GameObject GetCardArt()
        {
            return JokeCards.ArtAssets.LoadAsset<GameObject>("C_PickMe");
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            return null;
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }
        public override string GetModName()
        {
            return JokeCards.ModAbbr;
        }

        internal static void callback(CardInfo card)
        {
        }

        /// <summary>
        /// Shows "PICK ME" above the player's head while it is there.
        /// </summary>
        internal class PickMePlayerEffect : MonoBehaviour
        {
            private PlayerTextEffect textEffect;
            private PlayerTextEffect.Text text;

            private void Start()
            {
                // Several PickMe effects on the same player share one PlayerTextEffect, which is
                // why this is get-or-add rather than add.
                textEffect = gameObject.GetOrAddComponent<PlayerTextEffect>();
                // The static cardName, "PICK ME", doubles as the shown text. The returned handle
                // is what RemoveText needs later.
                text = textEffect.AddText(cardName);
            }

            private void OnDestroy()
            {
                // textEffect is null if Start never ran. It also compares equal to null once its
                // component has been destroyed, for example when it goes first as the whole player
                // is torn down.
                if (textEffect != null)
                {
                    textEffect.RemoveText(text);
                }
            }
        }
    }
}
