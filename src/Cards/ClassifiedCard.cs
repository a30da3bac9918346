/*
 * Defines an uncommon card that sets three things when taken. It marks the picker as classified in
 * the extra data of its stat modifiers and swaps its face for classifiedFace through
 * PlayerVisuals. It also flags the gun as silenced in the gun's extra data and hangs a Sight
 * object on the gun. The nested Sight component owns the child object it creates and destroys it
 * along with itself.
 */
using JokeCards.Extensions;
using JokeCards.Utils;
using UnboundLib;
using UnboundLib.Cards;
using UnityEngine;

namespace JokeCards.Cards
{
    /// <summary>
    /// Puts a black bar over the player's eyes, silences its gun and gives the gun a sight.
    /// </summary>
    public class ClassifiedCard : CustomCard
    {
        internal static string cardName = "CLASSIFIED";
        /// <summary>
        /// The face worn while the stats' isClassified is set: a black bar over the eyes.
        /// </summary>
        internal static PlayerFace classifiedFace = new PlayerFace { eyeID = 0, mouthID = 0, detailID = 13, detailOffset = new Vector2(0f, 0.4f) };

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers)
        {
        }
        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            characterStats.GetAdditionalData().isClassified = true;
            PlayerVisuals.CallInheritFace(player, classifiedFace);
            gun.GetAdditionalData().isSilenced = true;
            // GetOrAddComponent keeps one Sight per gun, so taking the card a second time makes no
            // second sight object.
            gun.gameObject.GetOrAddComponent<Sight>();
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
            return "You saw nothing. You heard nothing.";
        }
        protected override GameObject GetCardArt()
        {
            return JokeCards.ArtAssets.LoadAsset<GameObject>("C_Classified");
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Uncommon;
        }
        protected override CardInfoStat[] GetStats()
        {
            // Returns null, so no stat lines are given for this card.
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
        }

        /// <summary>
        /// Shows a sight on the gun while it is there.
        /// </summary>
        internal class Sight : MonoBehaviour
        {
            /// <summary>
            /// This child object is created in Awake and owned by this component. OnDestroy removes
            /// it, so it does not outlive the component.
            /// </summary>
            private GameObject sight;

            private void Awake()
            {
                sight = new GameObject("Sight", typeof(SpriteRenderer));
                // Parenting the object to the gun makes the sight follow the gun's position and
                // rotation.
                sight.transform.parent = gameObject.transform;
            }

            private void OnDestroy()
            {
                // This is needed when only the Sight component is removed. Destroying the whole
                // gun object would take the child with it anyway, but removing just this component
                // would not.
                Destroy(sight);
            }
        }
    }
}
