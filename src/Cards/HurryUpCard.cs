/*
 * Slips a card into the card-pick screen that can't be taken the normal way, and picks for the
 * player if they hesitate. A Harmony prefix on CardChoice.Spawn sometimes swaps an offered card
 * for this one. A prefix on CardChoice.Pick blocks picking it and calls Picked on its effect
 * component instead, which speeds up the countdown. Highlighting the card starts the countdown in
 * LetsGoVisualAndFlipEffect; when it reaches zero, a coroutine picks a random other offered card
 * for the same picker, or this card itself with forcePick set. At game start, DisallowPlayers adds
 * the card's __NeverAllowed__ category to each player's blacklist, keeping it out of regular
 * draws.
 */
using UnboundLib.Cards;
using UnityEngine;
using UnboundLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CardChoiceSpawnUniqueCardPatch.CustomCategories;
using JokeCards.Monobehaviours;
using Photon.Pun;
using TMPro;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using UnboundLib.Utils;
using ModdingUtils.Extensions;
using CardChoiceSpawnUniqueCardPatch;

namespace JokeCards.Cards
{
    /// <summary>
    /// Offered card that can't be taken. Highlighting it starts a countdown, and when the
    /// countdown ends another offered card is picked for the player, or this one if no other is offered.
    /// </summary>
    public class HurryUpCard : CustomCard
    {
        internal static string cardName = "HURRY UP";
        internal static CardInfo card = null;
        /// <summary>
        /// Chance per qualifying Spawn call that the spawned card is replaced by this one, checked
        /// in CardChoicePatchSpawn.Prefix only while this card is active in CardManager.
        /// </summary>
        internal static float prob = 0.05f;        
        /// <summary>
        /// Set while the countdown picks this card because no other card is offered; the Pick patch lets that pick through.
        /// </summary>
        internal static bool forcePick = false;

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers)
        {
            // __NeverAllowed__ is the same category DisallowPlayers blacklists for every player at
            // game start; OnFlipEffect.onFlipEffectCategory is the category defined on
            // OnFlipEffect.
            cardInfo.categories = new CardCategory[]
            {
                OnFlipEffect.onFlipEffectCategory,
                CustomCardCategories.instance.CardCategory("__NeverAllowed__"),
                CustomCardCategories.instance.CardCategory("NoRemove"),
                CustomCardCategories.instance.CardCategory("NoRandom"),
                CustomCardCategories.instance.CardCategory("NoPreGamePick"),
                CustomCardCategories.instance.CardCategory("CardManipulation")
            };
            // Stops ModdingUtils from moving this card to another player.
            cardInfo.GetAdditionalData().canBeReassigned = false;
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
            return $"Either you pick one, or <color=\"red\"><b>I</b></color> will.";
        }
        protected override GameObject GetCardArt()
        {
            return JokeCards.ArtAssets.LoadAsset<GameObject>("C_HurryUp");
        }
        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }
        protected override CardInfoStat[] GetStats()
        {
            // Returning null gives the card no stat lines.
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
            // Keeps the registered CardInfo so the Spawn patch can substitute its gameObject and
            // compare card names.
            HurryUpCard.card = card;
            // Added to the card's prefab gameObject, so every instantiated copy carries the
            // countdown and visual effect.
            card.gameObject.GetOrAddComponent<LetsGoVisualAndFlipEffect>();
            // DisallowPlayers runs at the start of each game.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, DisallowPlayers);
        }

        internal class LetsGoVisualAndFlipEffect : OnFlipEffect
        {
            /// <summary>
            /// Gates the countdown in Update; it stays false until the card is first highlighted.
            /// </summary>
            private bool triggered = false;
            /// <summary>
            /// Seconds left, reduced in Update by factor times the frame time.
            /// </summary>
            private float timer = timeToChoose;
            /// <summary>
            /// Speed multiplier for the countdown; Picked multiplies it by 1.5 each time, so two
            /// blocked picks give 2.25.
            /// </summary>
            private float factor = 1f;
            /// <summary>
            /// Non-null once the pick coroutine has started; it is never cleared, so the countdown
            /// starts only once per card.
            /// </summary>
            private Coroutine pickCO = null;

            private static readonly Color backColor = new Color(0.1573f, 0.1373f, 0.1373f, 0.0196f);
            private const float fastspeed = 120f;
            private const float slowspeed = 40f;
            private const float timeToChoose = 5f;

            private TextMeshProUGUI description;
            private TextMeshProUGUI cardName;
            private TextMeshProUGUI countDown;

            private void Start() 
            {
                ChangeBackColor(backColor);
                ChangeParticleSystemSimulationSpeed();
                ChangeRarity();

                TextMeshProUGUI[] texts = this.gameObject.GetComponentsInChildren<TextMeshProUGUI>();
                GameObject desHolder = texts.Where(obj => obj.gameObject.name == "EffectText").FirstOrDefault().gameObject;
                GameObject nameHolder = texts.Where(obj => obj.gameObject.name == "Text_Name").FirstOrDefault().gameObject;

                // Copies the description text object under its grandparent to serve as the
                // countdown label: 575 units lower and three times larger.
                GameObject countDownHolder = UnityEngine.Object.Instantiate(desHolder, desHolder.transform.parent.parent);
                countDownHolder.transform.localPosition = new Vector3(0, -575f, 0);
                countDownHolder.transform.localScale = 3f * Vector3.one;

                this.description = desHolder.GetComponent<TextMeshProUGUI>();
                this.cardName = nameHolder.GetComponent<TextMeshProUGUI>();
                this.countDown = countDownHolder.GetComponent<TextMeshProUGUI>();

                // The label stays empty until Update starts writing the remaining time.
                countDown.text = "";
                countDown.fontSize = 60f;
                countDown.color = Color.white;
            }

            public override void Selected()
            {
                // Only the first highlight starts the countdown; later highlights and Unselected
                // leave it running.
                if (pickCO == null)
                {
                    // Records whose turn it is, so Pick can give up if the turn has moved on when
                    // time runs out.
                    int pickerID = (int)CardChoice.instance.GetFieldValue("pickrID");
                    triggered = true;
                    timer = timeToChoose;
                    factor = 1f;
                    pickCO = this.StartCoroutine(this.Pick(pickerID));
                }
            }

            private IEnumerator Pick(int originalPickerID)
            {
                
                // Waits for Update to drive the timer to zero: 5 seconds at factor 1, or about 3.3
                // seconds after one blocked pick (5 / 1.5).
                yield return new WaitUntil(() => timer <= 0);

                // Gives up if another player now picks or the choice visuals are no longer
                // showing; the field name "isShowinig" is read as it stands.
                if (!((int)CardChoice.instance.GetFieldValue("pickrID") == originalPickerID && (bool)CardChoiceVisuals.instance.GetFieldValue("isShowinig")))
                {
                    yield break;
                }
                // Nothing to pick if every spawned entry has been destroyed.
                if (!((List<GameObject>)CardChoice.instance.GetFieldValue("spawnedCards")).Where(g => g != null).Any())
                {
                    yield break;
                }

                // If every offered card is this card, the first is picked with forcePick set, so
                // the Pick prefix lets it through instead of blocking it again. The flag is
                // cleared right after the call.
                if (((List<GameObject>)CardChoice.instance.GetFieldValue("spawnedCards")).Where(obj => obj.GetComponent<CardInfo>().cardName != HurryUpCard.cardName).Count() == 0)
                {
                    HurryUpCard.forcePick = true;
                    CardChoice.instance.Pick(((List<GameObject>)CardChoice.instance.GetFieldValue("spawnedCards"))[0], false);
                    HurryUpCard.forcePick = false;
                }
                else
                {
                    // Only offered cards other than this one are candidates.
                    var cardsToChooseFrom = ((List<GameObject>)CardChoice.instance.GetFieldValue("spawnedCards")).Where(obj => obj.GetComponent<CardInfo>().cardName != HurryUpCard.cardName).ToList();
                    // Sorting by a fresh random key and taking the first gives each candidate a
                    // chance; with three candidates, each can come out first.
                    CardChoice.instance.Pick(cardsToChooseFrom.OrderBy(c => UnityEngine.Random.Range(0f, 1f)).ToArray()[0], false);
                }
                

                // The picker ID is cleared after the forced pick.
                CardChoice.instance.SetFieldValue("pickrID", -1);
                yield break;
            }

            public override void Unselected() { }

            /// <summary>
            /// Called by the Pick prefix when a player tries to take this card. It keeps the
            /// countdown running faster, turns the label and title red, and tints the particles
            /// red.
            /// </summary>
            public void Picked()
            {
                factor *= 1.5f;
                countDown.color = Color.red;
                cardName.text = "<b>NOT ME</b>";
                cardName.color = Color.red;
                ChangeBackColor(new Color(0.5f, backColor.g, backColor.b, backColor.a));
                // The clock art may not exist yet, so ChangeArt waits for it.
                this.StartCoroutine(ChangeArt());
            }
            internal IEnumerator ChangeArt()
            {
                // Polls every frame until a child Animator whose object name contains "Clock"
                // appears, then searches again to get it.
                yield return new WaitUntil(() =>
                {
                    Animator[] animators = this.gameObject.GetComponentsInChildren<Animator>();
                    Animator found = animators.Where(obj => obj.gameObject.name.Contains("Clock")).FirstOrDefault();
                    return found != null;
                });
                Animator[] allAnimators = this.gameObject.GetComponentsInChildren<Animator>();
                Animator clock = allAnimators.Where(obj => obj.gameObject.name.Contains("Clock")).FirstOrDefault();
                clock.transform.Find("Hand").GetComponent<UnityEngine.UI.Image>().color = Color.red;
                // The hand spins at twice the countdown factor, for example 3 after one blocked
                // pick.
                clock.transform.Find("Hand").GetComponent<Animator>().speed = 2f * factor;
                clock.transform.Find("Face").GetComponent<UnityEngine.UI.Image>().color = Color.red;
                clock.transform.parent.Find("Color").GetComponent<UnityEngine.UI.Image>().color = new Color(0f, 0f, 0f, 0.5f);
            }

            #region Buff Visual
            private void Update()
            {
                // Keeps counting until -1, past zero, so the WaitUntil in Pick sees timer <= 0.
                // The shown value is clamped to the 0–5 range, so the last stretch reads 0.00.
                if (triggered && timer >= -1f)
                {
                    // Two decimals, e.g. 3.217 seconds shows as 3.22.
                    countDown.text = $"{Mathf.Clamp(timer, 0f, timeToChoose):0.00}";
                    timer -= factor * Time.deltaTime;
                }
            }

            private void ChangeBackColor(Color colorToSet)
            {
                // Only particle systems under the card's first child are recolored; systems
                // without particleSettings are skipped.
                foreach (GeneralParticleSystem system in this.gameObject.transform.GetChild(0).GetComponentsInChildren<GeneralParticleSystem>())
                {
                    if (system.particleSettings != null)
                    {
                        system.particleSettings.color = colorToSet;
                    }
                }
            }

            private void ChangeParticleSystemSimulationSpeed()
            {
                // Only the owning client rolls the speed; the RPC sends the result to all clients,
                // so everyone shows the same value.
                if (!this.gameObject.GetComponent<PhotonView>().IsMine)
                {
                    return;
                }
                // An even chance between the fast (120) and slow (40) particle speeds.
                if (UnityEngine.Random.Range(0f, 1f) > 0.5f)
                {
                    this.gameObject.GetComponent<PhotonView>().RPC("RPCA_ChangeParticleSystemSimulationSpeed", RpcTarget.All, fastspeed);
                    return;
                }
                this.gameObject.GetComponent<PhotonView>().RPC("RPCA_ChangeParticleSystemSimulationSpeed", RpcTarget.All, slowspeed);
            }

            [PunRPC]
            private void RPCA_ChangeParticleSystemSimulationSpeed(float speed)
            {
                var allRectTransforms = this.gameObject.GetComponentsInChildren<RectTransform>();
                // Only the first GeneralParticleSystem under the child named "Back" is changed.
                var back = allRectTransforms.Where(obj => obj.gameObject.name == "Back").FirstOrDefault().gameObject;
                var particleSystem = back.GetComponentInChildren<GeneralParticleSystem>();
                particleSystem.simulationSpeed = speed;
            }

            private void ChangeRarity()
            {

                // As with the particle speed, the owner rolls and the RPC shares the result with
                // all clients.
                if (!this.gameObject.GetComponent<PhotonView>().IsMine)
                {
                    return;
                }

                CardInfo.Rarity rarityToApply = CardInfo.Rarity.Common;
                float randomRes = UnityEngine.Random.Range(0f, 1f);

                // With one roll in [0, 1]: up to 2/3 (about 66.7%) gives Common, up to 14/15
                // (about 26.7% more) gives Uncommon, and the remaining 1/15 (about 6.7%) gives
                // Rare. Only the triangle colors change; GetRarity still returns Common.
                if (randomRes <= 2f / 3f)
                {
                    rarityToApply = CardInfo.Rarity.Common;
                }
                else if (randomRes <= 14f / 15f)
                {
                    rarityToApply = CardInfo.Rarity.Uncommon;
                }
                else
                {
                    rarityToApply = CardInfo.Rarity.Rare;
                }
                // The rarity is sent as a byte, which RPCA_ChangeRarity casts back to
                // CardInfo.Rarity.
                this.gameObject.GetComponent<PhotonView>().RPC("RPCA_ChangeRarity", RpcTarget.All, (byte)rarityToApply);

            }

            [PunRPC]
            private void RPCA_ChangeRarity(byte _rarity)
            {

                // Collects the Graphic of every child whose object name contains "triangle",
                // ignoring case.
                var stuffToChange = this.gameObject.GetComponentsInChildren<RectTransform>()
                    .Where(r => r.gameObject.name.ToLower().Contains("triangle"))
                    .Select(r => r.gameObject.GetComponent<UnityEngine.UI.Graphic>())
                    .ToArray();

                Color rarityColor;
                switch ((CardInfo.Rarity)_rarity)
                {
                    case CardInfo.Rarity.Common:
                        rarityColor = new Color(0.0978f, 0.1088f, 0.1321f, 1f);
                        break;
                    case CardInfo.Rarity.Uncommon:
                        rarityColor = new Color(0.1934f, 0.3915f, 0.5189f, 1f);
                        break;
                    case CardInfo.Rarity.Rare:
                        rarityColor = new Color(0.5283f, 0.1969f, 0.4321f, 1f);
                        break;
                    // Values that are not Common, Uncommon or Rare leave the colors unchanged.
                    default:
                        return;
                }
                foreach (var item in stuffToChange)
                {
                    item.color = rarityColor;
                }

            }

            /// <summary>
            /// Stops a pending countdown so a disabled card can't pick afterwards. pickCO stays
            /// set, so a later Selected won't restart it.
            /// </summary>
            private void OnDisable()
            {
                if (pickCO != null)
                {
                    this.StopCoroutine(pickCO);
                }
                
            }

            private void OnDestroy()
            {

            }

            #endregion
        }

        /// <summary>
        /// Priority.First puts this prefix ahead of other Spawn prefixes, so later ones see the
        /// substituted card.
        /// </summary>
        [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.First)]
        [HarmonyLib.HarmonyPatch(typeof(CardChoice), "Spawn")]
        [Serializable]
        class CardChoicePatchSpawn
        {
            private const float eps = 1e-6f;
            static void Prefix(CardChoice __instance, ref GameObject objToSpawn, Vector3 pos, Quaternion rot)
            {
                // A swap is considered only when the CardChoice object has more than one child and
                // its last child sits at the spawn position, within eps.
                if (__instance.gameObject.transform.childCount > 1 && Vector3.Distance(__instance.gameObject.transform.GetChild(__instance.gameObject.transform.childCount - 1).position, pos) <= eps)
                {
                    // Reads CardManager's private static activeCards by reflection, so the card
                    // appears only while it is active.
                    if (((ObservableCollection<CardInfo>)typeof(CardManager).GetField("activeCards", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Select(c => c.cardName).Contains(card.cardName))
                    {
                        if (UnityEngine.Random.Range(0f, 1f) <= prob)
                        {
                            // Replacing the ref argument makes Spawn instantiate this card instead
                            // of the requested one.
                            objToSpawn = HurryUpCard.card.gameObject;
                        }
                    }
                }
            }

            [HarmonyLib.HarmonyPriority(HarmonyLib.Priority.First)]
            [HarmonyLib.HarmonyPatch(typeof(CardChoice), "Pick")]
            [Serializable]
            class CardChoicePatchPick
            {
                private static bool Prefix(CardChoice __instance, GameObject pickedCard)
                {

                    // Blocks the normal pick of this card (returns false), unless the countdown picks it
                    // because no other card is offered. The card reacts with Picked instead.
                    if (pickedCard && !HurryUpCard.forcePick && pickedCard.GetComponentInChildren<CardInfo>().cardName == HurryUpCard.cardName)
                    {
                        // Saved now, because the restore below runs two frames later.
                        int pickerID = __instance.pickrID;
                        pickedCard.GetComponentInChildren<HurryUpCard.LetsGoVisualAndFlipEffect>().Picked();
                        // restore after a couple frames to ensure all checks have run
                        __instance.ExecuteAfterFrames(2, () => __instance.pickrID = pickerID);

                        return false;
                    }

                    return true;
                }
            }
        }
        /// <summary>
        /// Waits half a real-time second after game start, then adds the __NeverAllowed__ category
        /// to the blacklisted categories of every player present.
        /// </summary>
        internal static IEnumerator DisallowPlayers(IGameModeHandler gm)
        {
            yield return new WaitForSecondsRealtime(0.5f);
            foreach (Player player in PlayerManager.instance.players)
            {
                CardCategory blacklisted = CustomCardCategories.instance.CardCategory("__NeverAllowed__");
                player.data.stats.GetAdditionalData().blacklistedCategories.Add(blacklisted);
                
            }
            yield break;
        }
    }
}
