/*
 * Defines the THINK FAST card. When flipped during card choice, it shows one random stat whose
 * bonus drains from the stat's maximum toward its minimum over five seconds. When the card is
 * picked, the owning client reads the value reached at that moment and sends it to every client.
 * Each client applies it to the player's gun, block, health or movement and stores it under the
 * key (stat, card count). A removal callback later rebuilds that table from oldThinkFastStats,
 * dropping the removed slot and moving higher slots down, and the card-bar hover patch reads the
 * table back for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using System.Collections;
using UnboundLib;
using JokeCards.Extensions;
using JokeCards.Monobehaviours;
using CardChoiceSpawnUniqueCardPatch.CustomCategories;
using UnboundLib.Cards;
using Photon.Pun;
using ModdingUtils.Utils;

namespace JokeCards.Cards
{
    public class ThinkFastCard : CustomCard
    {
        /// <summary>
        /// The hover patch also uses this name to recognise the card, comparing it
        /// case-insensitively.
        /// </summary>
        internal static string cardName = "THINK FAST";

        /// <summary>
        /// Runs 0.25 s after a card removal. It reapplies every old saved stat whose slot differs
        /// from indx, then rebuilds thinkFastStats from oldThinkFastStats with slots above indx
        /// moved down by one.
        /// </summary>
        internal static void OnRemoveCallback(Player player, CardInfo card, int indx)
        {
            Unbound.Instance.ExecuteAfterSeconds(0.25f, () =>
            {
                foreach ((ThinkFastVisualEffect.Stat stat, int i) in player.data.stats.GetAdditionalData().oldThinkFastStats.Keys.Where(key => key.Item2 != indx).ToArray())
                {
                    ApplyStat(player, stat, player.data.stats.GetAdditionalData().oldThinkFastStats[(stat, i)]);
                }

                // Maps each saved slot to its slot after removal. With indx 2 and saved slots 1
                // and 3, slot 1 stays 1 and slot 3 becomes 2.
                Dictionary<int, int> idxMapping = new Dictionary<int, int>();
                foreach ((ThinkFastVisualEffect.Stat stat, int i) in player.data.stats.GetAdditionalData().oldThinkFastStats.Keys.ToArray())
                {
                    idxMapping[i] = i;
                }

                for (int j = 0; j < idxMapping.Keys.Count; j++)
                {
                    // The keys are copied to an array and read by position rather than enumerated,
                    // because the loop assigns into the same dictionary.
                    int idx = idxMapping.Keys.ToArray()[j];
                    int i = idxMapping[idx];

                    idxMapping[idx] = i > indx ? i - 1 : i;
                }

                // Drops the removed slot's entries so they are not carried into the rebuilt table.
                foreach ((ThinkFastVisualEffect.Stat stat, int i) in player.data.stats.GetAdditionalData().oldThinkFastStats.Keys.ToArray())
                {
                    if (i == indx)
                    {
                        player.data.stats.GetAdditionalData().oldThinkFastStats.Remove((stat, indx));
                    }
                }
                
                // The table is replaced rather than edited, so no key under a pre-shift slot
                // number remains. oldThinkFastStats keeps its original slot numbers.
                player.data.stats.GetAdditionalData().thinkFastStats = new Dictionary<(ThinkFastVisualEffect.Stat, int), float>();
                foreach ((ThinkFastVisualEffect.Stat stat, int i) in player.data.stats.GetAdditionalData().oldThinkFastStats.Keys.ToArray())
                {
                    player.data.stats.GetAdditionalData().thinkFastStats[(stat, idxMapping[i])] = player.data.stats.GetAdditionalData().oldThinkFastStats[(stat, i)];
                }
            });
        }

        /// <summary>
        /// Records the value under (stat, slot). A second save for the same pair overwrites the
        /// first.
        /// </summary>
        internal static void SaveStat(Player player, ThinkFastVisualEffect.Stat stat, float value, int idx)
        {
            player.data.stats.GetAdditionalData().thinkFastStats[(stat, idx)] = value;
        }

        public override void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers)
        {
            cardInfo.categories = new CardCategory[]
            {
                OnFlipEffect.onFlipEffectCategory,
                CustomCardCategories.CanDrawMultipleCategory,
                CustomCardCategories.instance.CardCategory("NoRemove"),
                CustomCardCategories.instance.CardCategory("NoRandom"),
                CustomCardCategories.instance.CardCategory("NoPreGamePick"),
            };

            ModdingUtils.Extensions.CardInfoExtension.GetAdditionalData(cardInfo).canBeReassigned = false;
        }

        public override void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats)
        {
            // Only the client owning this card's view reports the pick. The RPC then reaches all
            // clients, including this one.
            if (!gameObject.GetComponent<PhotonView>().IsMine) return;
            ThinkFastVisualEffect visualEffect = gameObject.GetComponent<ThinkFastVisualEffect>();
            if (visualEffect == null) return;
            ThinkFastVisualEffect.Stat stat = visualEffect.GetStat();
            // This is the value at this instant, so picking later in the five-second drain yields
            // a smaller bonus.
            float val = visualEffect.GetStatValue();
            // The stat travels as a byte, and the player's current card count serves as the slot
            // key.
            gameObject.GetComponent<PhotonView>().RPC("RPCA_ApplyThinkFastStats", RpcTarget.All, player.playerID, player.data.view.ControllerActorNr, (byte) stat,
                val, player.data.currentCards.Count);
        }

        [PunRPC]
        private void RPCA_ApplyThinkFastStats(int playerID, int actorID, byte _stat, float val, int index)
        {
            // Each client resolves the player from both actor and player IDs, then applies and
            // saves the same values, which keeps stats in step across clients.
            Player player = ModdingUtils.Utils.FindPlayer.GetPlayerWithActorAndPlayerIDs(actorID, playerID);
            ThinkFastVisualEffect.Stat stat = (ThinkFastVisualEffect.Stat) _stat;
            ApplyStat(player, stat, val);
            SaveStat(player, stat, val, index);
        }

        /// <summary>
        /// For multiplicative stats, HP, damage, projectile speed and movement speed are multiplied
        /// by val. Reload and Block multiply their multiplier by 1/val, so val 2 halves it, and
        /// attack speed is divided by val. Additive stats add val rounded to an int, so a negative
        /// val lowers the count.
        /// </summary>
        internal static void ApplyStat(Player player, ThinkFastVisualEffect.Stat stat, float val)
        {
            Gun gun = player.GetComponent<Holding>().holdable.GetComponent<Gun>();
            CharacterData data = player.GetComponent<CharacterData>();
            Block block = player.GetComponent<Block>();
            GunAmmo gunAmmo = gun.GetComponentInChildren<GunAmmo>();
            CharacterStatModifiers characterStats = player.GetComponent<CharacterStatModifiers>();

            switch (stat)
            {
                case ThinkFastVisualEffect.Stat.HP:
                    data.maxHealth *= val;
                    break;
                case ThinkFastVisualEffect.Stat.Reload:
                    gunAmmo.reloadTimeMultiplier *= 1f / val;
                    break;
                case ThinkFastVisualEffect.Stat.Block:
                    block.cdMultiplier *= 1f / val;
                    break;
                case ThinkFastVisualEffect.Stat.Damage:
                    gun.damage *= val;
                    break;
                case ThinkFastVisualEffect.Stat.AttackSpeed:
                    gun.attackSpeed /= val;
                    break;
                case ThinkFastVisualEffect.Stat.ProjectileSpeed:
                    gun.projectileSpeed *= val;
                    break;
                case ThinkFastVisualEffect.Stat.MovementSpeed:
                    characterStats.movementSpeed *= val;
                    break;
                case ThinkFastVisualEffect.Stat.Ammo:
                    gunAmmo.maxAmmo += Mathf.RoundToInt(val);
                    break;
                case ThinkFastVisualEffect.Stat.Bullets:
                    gun.bursts += Mathf.RoundToInt(val);
                    // A zero gap between bullets or zero spread is raised to 0.05, so the added
                    // bursts get a nonzero gap and spread.
                    if (gun.timeBetweenBullets == 0) gun.timeBetweenBullets += 0.05f;

                    if (gun.spread == 0) gun.spread += 0.05f;
                    break;
                case ThinkFastVisualEffect.Stat.Blocks:
                    block.additionalBlocks += Mathf.RoundToInt(val);
                    break;
                case ThinkFastVisualEffect.Stat.Jumps:
                    data.jumps += Mathf.RoundToInt(val);
                    break;
            }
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
            return "The clock is ticking...";
        }

        public override string GetModName()
        {
            return JokeCards.ModAbbr;
        }

        protected override GameObject GetCardArt()
        {
            return JokeCards.ArtAssets.LoadAsset<GameObject>("C_ThinkFast");
        }

        protected override CardInfo.Rarity GetRarity()
        {
            return CardInfo.Rarity.Common;
        }

        protected override CardInfoStat[] GetStats()
        {
            // Shows ??? because the real stat is only chosen when the card flips.
            return new CardInfoStat[]
            {
                new CardInfoStat
                {
                    positive = true,
                    stat = "???",
                    amount = "???",
                    simepleAmount = CardInfoStat.SimpleAmount.notAssigned
                }
            };
        }

        protected override CardThemeColor.CardThemeColorType GetTheme()
        {
            return CardThemeColor.CardThemeColorType.TechWhite;
        }

        /// <summary>
        /// Registers OnRemoveCallback with ModdingUtils and makes sure the card object carries the
        /// visual effect component. GetOrAddComponent avoids adding a second copy.
        /// </summary>
        internal static void callback(CardInfo card)
        {
            ModdingUtils.Utils.Cards.instance.AddOnRemoveCallback(OnRemoveCallback);
            card.gameObject.GetOrAddComponent<ThinkFastVisualEffect>();
        }

        /// <summary>
        /// Selected starts the drain, and Update redraws the value and colour each frame while the
        /// choice screen shows. The static helpers give each stat's range, neutral point, label and
        /// text form, and the hover patch reuses them.
        /// </summary>
        internal class ThinkFastVisualEffect : OnFlipEffect
        {
            private static Color negativeColor = new Color(0.6981f, 0.326f, 0.326f, 1f);
            private static Color positiveColor = new Color(0.4654f, 0.6038f, 0.3902f, 1f);
            private static Color neutralColor = new Color(0.8208f, 0.8208f, 0.8208f, 1f);

            /// <summary>
            /// The number of seconds for the value to drain from maximum to minimum. The hover
            /// patch also scales its freeze delay by it.
            /// </summary>
            internal const float maxTime = 5f;
            /// <summary>
            /// The number of seconds after the flip at which Update starts stopping the timer art.
            /// </summary>
            private const float animTime = 8.5f;

            /// <summary>
            /// Sent over the network cast to byte, so values must stay below 256.
            /// </summary>
            internal enum Stat : int
            {
                HP,
                Reload,
                Block,
                Damage,
                AttackSpeed,
                ProjectileSpeed,
                MovementSpeed,
                Ammo,
                Bullets,
                Blocks,
                Jumps
            }

            private PhotonView view;

            /// <summary>
            /// Set by the first Selected call and cleared on disable or destroy, so the drain
            /// starts once per activation.
            /// </summary>
            private bool flipped = false;

            /// <summary>
            /// Holds Time.time at the flip, and stays -1 until the first flip.
            /// </summary>
            private float startTime = -1f;

            private TMPro.TextMeshProUGUI ValueTxt = null;
            private TMPro.TextMeshProUGUI StatTxt = null;
            private Stat stat;

            /// <summary>
            /// Caches the child texts named Value and Stat. Each stays null if no such child
            /// exists.
            /// </summary>
            private void Start()
            {
                view = gameObject.GetComponent<PhotonView>();
                TMPro.TextMeshProUGUI[] txts = gameObject.GetComponentsInChildren<TMPro.TextMeshProUGUI>();
                ValueTxt = txts.Where(obj => obj.gameObject.name == "Value").FirstOrDefault();
                StatTxt = txts.Where(obj => obj.gameObject.name == "Stat").FirstOrDefault();
            }

            public override void Selected()
            {
                if (flipped) return;
                if ((bool) CardChoiceVisuals.instance.GetFieldValue("isShowinig"))
                {
                    // Every client draws a stat locally. Only the owner shows its choice and
                    // pushes it to the others, whose RPCO_SyncStat then replaces their own.
                    stat = PickNewStat();
                    if (view.IsMine)
                    {
                        StatTxt.text = StatAsString(stat);
                        // The display starts at the stat's maximum, for example +200.00% for HP.
                        ValueTxt.text = StatValueAsString(stat, StatMinMax(stat)[1]);
                        ValueTxt.color = positiveColor;
                        // Sent to RpcTarget.Others because the owner has already set its own text.
                        view.RPC("RPCO_SyncStat", RpcTarget.Others,(byte) stat);
                    }
                }

                flipped = true;
                startTime = Time.time;
                StartCoroutine(Play());
            }
            [PunRPC]
            private void RPCO_SyncStat(byte _stat)
            {
                // Overwrites the locally drawn stat with the owner's.
                stat = (Stat) _stat;
                StatTxt.text = StatAsString(stat);
                ValueTxt.text = StatValueAsString(stat, StatMinMax(stat)[1]);
                ValueTxt.color = positiveColor;
            }

            private IEnumerator Play()
            {
                // Waits frame by frame until a child animator whose object name contains Timer
                // exists, then calls Play on it.
                yield return new WaitUntil(() =>
                {
                    Animator[] allAnimators = gameObject.GetComponentsInChildren<Animator>();
                    Animator animator = allAnimators.Where(obj => obj.gameObject.name.Contains("Timer")).FirstOrDefault();
                    return animator != null;
                });

                Animator[] allAnimators = gameObject.GetComponentsInChildren<Animator>();
                Animator animator = allAnimators.Where(obj => obj.gameObject.name.Contains("Timer")).FirstOrDefault();

                animator.Play(0);
            }

            public override void Unselected()
            {
            }

            private void Update()
            {
                // Reads CardChoiceVisuals' private isShowinig flag by reflection. Nothing is
                // redrawn outside the choice screen.
                if ((bool) CardChoiceVisuals.instance.GetFieldValue("isShowinig"))
                {
                    if (!flipped) return;
                    ValueTxt.text = CurrentStatValueAsString(stat);
                    ValueTxt.color = CurrentStatColor();
                    // From animTime on, StopArt is started on each frame this branch runs.
                    if (Time.time >= startTime + animTime)
                    {
                        StartCoroutine(StopArt());
                    }
                }
            }

            private void OnDisable()
            {
                // Clearing the flag lets the card flip and drain again after it is re-enabled.
                flipped = false;
            }

            private void OnDestroy()
            {
                flipped = false;
            }

            /// <summary>
            /// Looks the text children up itself instead of using Start's cache. It shows a fixed
            /// value with its colour rather than the draining one.
            /// </summary>
            internal void ForceDisplayStat(Stat stat, float val)
            {
                TMPro.TextMeshProUGUI[] txts = gameObject.GetComponentsInChildren<TMPro.TextMeshProUGUI>();
                ValueTxt = txts.Where(obj => obj.gameObject.name == "Value").FirstOrDefault();
                StatTxt = txts.Where(obj => obj.gameObject.name == "Stat").FirstOrDefault();
                StatTxt.text = StatAsString(stat);
                ValueTxt.text = StatValueAsString(stat, val);
                ValueTxt.color = StatColor(stat, val);
            }

            /// <summary>
            /// Waits until the Timer animator exists, waits delay seconds of real time (unaffected
            /// by time scale), then disables the animator to freeze the timer art in place.
            /// </summary>
            internal IEnumerator StopArt(float delay = 0f)
            {
                yield return new WaitUntil(() =>
                {
                    Animator[] allAnimators = gameObject.GetComponentsInChildren<Animator>();
                    Animator animator = allAnimators.Where(obj => obj.gameObject.name.Contains("Timer")).FirstOrDefault();
                    return animator != null;
                });

                Animator[] allAnimators = gameObject.GetComponentsInChildren<Animator>();
                Animator animator = allAnimators.Where(obj => obj.gameObject.name.Contains("Timer")).FirstOrDefault();

                if (delay > 0f)
                {
                    yield return new WaitForSecondsRealtime(delay);
                }

                animator.enabled = false;
            }

            /// <summary>
            /// Multiplicative stats print their distance from 1 as a percentage with two decimals:
            /// 0.4 gives -60.00% and 1.55 gives +55.00%. Additive stats print a signed rounded
            /// count, so -2 gives -2.
            /// </summary>
            internal static string StatValueAsString(Stat stat, float val)
            {
                string txt = "";
                if (StatIsMultiplicative(stat))
                {
                    float neutral = StatNeutral(stat);
                    if (val >= neutral)
                    {
                        txt += "+" + String.Format("{0:0.00}", (val - neutral) * 100f) + "%";
                    }
                    else
                    {
                        txt += "-" + String.Format("{0:0.00}", (neutral - val) * 100f) + "%";
                    }
                }
                else
                {
                    float neutral = StatNeutral(stat);
                    if (val >= neutral)
                    {
                        txt += "+" + Mathf.RoundToInt(val);
                    }
                    else
                    {
                        txt += "-" + Mathf.RoundToInt(Mathf.Abs(val));
                    }
                }

                return txt;
            }

            private string CurrentStatValueAsString(Stat stat)
            {
                float val = CurrentStatValue(stat);
                return StatValueAsString(stat, val);
            }

            /// <summary>
            /// timeFactor runs from 1 at the flip to 0 after maxTime, so the value slides from
            /// maximum to minimum and then holds. For Ammo (-5 to 10), one second in gives a factor
            /// of 0.8 and a value of 7. Additive stats are rounded to whole numbers.
            /// </summary>
            private float CurrentStatValue(Stat stat)
            {
                float timeFactor = 1f - Mathf.Clamp01((Time.time - startTime) / maxTime);
                Vector2 minmax = StatMinMax(stat);
                float val = Mathf.Lerp(minmax[0], minmax[1], timeFactor);
                if (!StatIsMultiplicative(stat)) val = Mathf.RoundToInt(val);
                return val;
            }

            /// <summary>
            /// Blends grey toward green by how far val sits between neutral and the maximum, or
            /// toward red by how far it sits toward the minimum. HP 2 is halfway, since (2-1)/(3-1)
            /// = 0.5. Color.Lerp clamps the factor.
            /// </summary>
            internal static Color StatColor(Stat stat, float val)
            {
                Vector2 minmax = StatMinMax(stat);
                float neutral = StatNeutral(stat);
                if (val >= neutral)
                {
                    float valFactor = (val - neutral) / (minmax[1] - neutral);
                    return Color.Lerp(neutralColor, positiveColor, valFactor);
                }
                else
                {
                    float valFactor = (neutral - val) / (neutral - minmax[0]);
                    return Color.Lerp(neutralColor, negativeColor, valFactor);
                }
            }

            private Color CurrentStatColor()
            {
                float val = CurrentStatValue(stat);
                
                return StatColor(stat, val);
            }


            /// <summary>
            /// Sorts the enum values by a random key and takes the first, giving each of the eleven
            /// stats an equal chance.
            /// </summary>
            internal static Stat PickNewStat()
            {
                return Enum.GetValues(typeof(Stat))
                    .Cast<Stat>()
                    .OrderBy(_ => UnityEngine.Random.Range(0f, 1f))
                    .ToArray()[0];
            }

            /// <summary>
            /// Gives the range of the drain. Multiplicative stats are factors around 1 and additive
            /// ones are counts around 0. Any other value falls back to 0 to 1.
            /// </summary>
            internal static Vector2 StatMinMax(Stat stat)
            {
                switch (stat)
                {
                    case Stat.HP:
                        return new Vector2(0.1f, 3f);
                    case Stat.Reload:
                        return new Vector2(0.1f, 3f);
                    case Stat.Block:
                        return new Vector2(0.1f, 3f);
                    case Stat.Damage:
                        return new Vector2(0.1f, 2f);
                    case Stat.AttackSpeed:
                        return new Vector2(0.1f, 2f);
                    case Stat.ProjectileSpeed:
                        return new Vector2(0.1f, 3f);
                    case Stat.MovementSpeed:
                        return new Vector2(0.1f, 3f);
                    case Stat.Ammo:
                        return new Vector2(-5f, 10f);
                    case Stat.Bullets:
                        return new Vector2(-2f, 4f);
                    case Stat.Blocks:
                        return new Vector2(-2f, 5f);
                    case Stat.Jumps:
                        return new Vector2(-2f, 5f);
                    default:
                        return new Vector2(0f, 1f);
                }
            }

            /// <summary>
            /// The point separating gains from losses: a factor of 1 for multiplicative stats and 0
            /// for additive ones.
            /// </summary>
            internal static float StatNeutral(Stat stat)
            {
                if (StatIsMultiplicative(stat))
                    return 1f;
                return 0f;
            }

            internal Stat GetStat()
            {
                return stat;
            }

            /// <summary>
            /// Returns the value reached at the moment of the call, which OnAddCard reads when the
            /// card is picked.
            /// </summary>
            internal float GetStatValue()
            {
                return CurrentStatValue(stat);
            }

            internal static string StatAsString(Stat stat)
            {
                switch (stat)
                {
                    case Stat.HP:
                        return "HP";
                    case Stat.Reload:
                        return "Reload Speed";
                    case Stat.Block:
                        return "Block Cooldown Speed";
                    case Stat.Damage:
                        return "Damage";
                    case Stat.AttackSpeed:
                        return "Attack Speed";
                    case Stat.ProjectileSpeed:
                        return "Projectile Speed";
                    case Stat.MovementSpeed:
                        return "Movement Speed";
                    case Stat.Ammo:
                        return "Ammo";
                    case Stat.Bullets:
                        return "Bullets";
                    case Stat.Blocks:
                        return "Blocks";
                    case Stat.Jumps:
                        return "Jumps";
                    default:
                        return "";
                }
            }

            /// <summary>
            /// Decides text form, rounding and neutral point. Any other value counts as
            /// multiplicative.
            /// </summary>
            internal static bool StatIsMultiplicative(Stat stat)
            {
                switch (stat)
                {
                    case Stat.HP:
                        return true;
                    case Stat.Reload:
                        return true;
                    case Stat.Block:
                        return true;
                    case Stat.Damage:
                        return true;
                    case Stat.AttackSpeed:
                        return true;
                    case Stat.ProjectileSpeed:
                        return true;
                    case Stat.MovementSpeed:
                        return true;
                    case Stat.Ammo:
                        return false;
                    case Stat.Bullets:
                        return false;
                    case Stat.Blocks:
                        return false;
                    case Stat.Jumps:
                        return false;
                    default:
                        return true;
                }
            }
        }
    }
}
