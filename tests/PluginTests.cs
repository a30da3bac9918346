/*
 * Facts for the plug-in's start-up and hooks. The first reads back the Harmony patches owned by
 * the plug-in's id, the nine active cards in order, and the names of the game-start and pick-start
 * hooks. The others check that Spawn has a single prefix, that pick start restores slots to where
 * the latest game start saved them, and that highlighting calls the flip effect only for cards in
 * its category.
 */
using System.Linq;
using HarmonyLib;
using JokeCards.Cards;
using UnboundLib.GameModes;
using UnboundLib.Utils;
using UnityEngine;
using Xunit;

namespace JokeCards.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Only patches owned by this id are counted, so patches from other plug-ins in the process
        /// do not change the list.
        /// </summary>
        private const string HarmonyId = "jw.io.rounds.yetanothercustomcardmod";

        [Fact]
        public void StartAppliesPatchesBuildsNineCardsAndAddsHooks()
        {
            Host.Scene();
            // The names are sorted so the comparison does not depend on Harmony's order; a
            // constructor appears as ".ctor", hence "PlayerActions..ctor".
            string[] patched = Harmony.GetAllPatchedMethods()
                .Where(m => Harmony.GetPatchInfo(m).Owners.Contains(HarmonyId))
                .Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n).ToArray();
            Assert.Equal(new[]
            {
                "CardBarButton.OnPointerEnter", "CardChoice.Pick", "CardChoice.Spawn", "CardInfo.RPCA_ChangeSelected",
                "CharacterStatModifiers.ResetStats", "CharacterStatModifiers.Start", "GeneralInput.Update", "Gun.ResetStats",
                "Player.FullReset", "PlayerActions..ctor", "PlayerActions.CreateWithControllerBindings",
                "PlayerActions.CreateWithKeyboardBindings", "ProjectileHit.Start", "SoundGun.PlayShot"
            }, patched);
            Assert.Equal(new[] { "ASCEND", "CLASSIFIED", "PICK ME", "WIDE", "LANKY", "THINK FAST", "HURRY UP", "EARTHQUAKE", "CONFUSION" },
                CardManager.activeCards.Select(c => c.cardName));
            // The order matters: DisallowPlayers is added to game start before SaveCardPos.
            Assert.Equal(new[] { "DisallowPlayers", "SaveCardPos" }, GameModeManager.hooks[GameModeHooks.HookGameStart].Select(h => h.Method.Name));
            Assert.Equal(new[] { "RestoreCardPos" }, GameModeManager.hooks[GameModeHooks.HookPlayerPickStart].Select(h => h.Method.Name));
        }

        [Fact]
        public void OnlyOneSpawnPrefixOfThePlugin()
        {
            HarmonyLib.Patches spawn = Harmony.GetPatchInfo(AccessTools.Method(typeof(CardChoice), "Spawn"));
            Assert.Single(spawn.Prefixes, p => p.owner == HarmonyId);
        }

        [Fact]
        public void PickStartPutsSlotsBackWhereTheLastGameStartFoundThem()
        {
            Host.Scene();
            Transform slot = CardChoice.instance.transform.GetChild(0);
            GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
            slot.position = new Vector3(3f, 3f, 0f);
            // The second game start saves (3, 3) over the first one's position, and pick start
            // then restores that value instead of the scene's starting position.
            GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
            slot.position = new Vector3(7f, 7f, 0f);
            GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);
            Assert.Equal(new Vector3(3f, 3f, 0f), slot.position);
        }

        [Fact]
        public void HighlightCallsTheOnFlipEffectOnlyOfCardsInItsCategory()
        {
            Host.Scene();
            Host.Offer(0, ThinkFastCard.cardName, ThinkFastCard.cardName);
            // With no categories, the second card is outside the effect's category, so
            // highlighting it leaves its Stat text empty.
            Host.Offered[1].GetComponent<CardInfo>().categories = new CardCategory[0];
            CardChoice.instance.Highlight(1);
            Assert.Equal("", Stat(Host.Offered[1]));
            CardChoice.instance.Highlight(0);
            Assert.NotEqual("", Stat(Host.Offered[0]));
        }

        internal static string Stat(GameObject card) =>
            card.GetComponentsInChildren<TMPro.TextMeshProUGUI>().First(t => t.gameObject.name == "Stat").text;
    }
}
