/*
 * BepInEx plugin entry that wires the mod into the game. Awake applies every Harmony patch class
 * in this assembly. Start registers credits, loads the art asset bundle, and builds each card type
 * with its callback. It also adds two game-mode hooks: at game start they record the card-choice
 * slot positions, and at each pick start they put them back.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using JokeCards.Cards;
using UnboundLib;
using UnboundLib.Cards;
using UnboundLib.GameModes;
using UnityEngine;
using Jotunn.Utils;


namespace JokeCards
{
    // These are the mods required for our mod to work
    [BepInDependency("com.willis.rounds.unbound")]
    [BepInDependency("pykess.rounds.plugins.playerjumppatch")]
    [BepInDependency("pykess.rounds.plugins.legraycasterspatch")]
    [BepInDependency("pykess.rounds.plugins.cardchoicespawnuniquecardpatch")]
    [BepInDependency("pykess.rounds.plugins.moddingutils")]
    [BepInDependency("pykess.rounds.plugins.demonicpactpatch")]
    [BepInDependency("com.dk.rounds.plugins.zerogpatch")]
    
    // Declares our mod to Bepin
    [BepInPlugin(ModId, ModName, "1.1.0")]
    // The game our mod is associated with
    [BepInProcess("Rounds.exe")]
    public class JokeCards : BaseUnityPlugin
    {
        private const string ModId = "jw.io.rounds.yetanothercustomcardmod";
        private const string ModName = "Yet Another Custom Card Mod";
        internal const string ModAbbr = "YACCM";
        
        /// <summary>
        /// Stays null when the bundle fails to load; Start only logs the failure and card building
        /// continues.
        /// </summary>
        internal static AssetBundle ArtAssets;

        void Awake()
        {
            // PatchAll finds every HarmonyPatch class in this assembly, so the patches in the
            // other files take effect only through this call.
            new Harmony(ModId).PatchAll();
        }
        
        private void Start()
        {
            

            Unbound.RegisterCredits(ModName, new string[] { "CardMaker" }, new string[] { "source code" }, new string[] { "https://www.youtube.com/watch?v=dQw4w9WgXcQ" });

            // load AssetBundle
            ArtAssets = AssetUtils.LoadAssetBundleFromResources("jokeassetbundle", typeof(JokeCards).Assembly);
            if (ArtAssets == null)
            {
                Debug.Log("Failed to load asset bundle");
            }

            // Each BuildCard registers a card type with Unbound, passing the card's own static
            // callback.
            CustomCard.BuildCard<AscendCard>(AscendCard.callback);
            CustomCard.BuildCard<ClassifiedCard>(ClassifiedCard.callback);
            CustomCard.BuildCard<PickMeCard>(PickMeCard.callback);
            CustomCard.BuildCard<WIDECard>(WIDECard.callback);
            CustomCard.BuildCard<LankyCard>(LankyCard.callback);
            CustomCard.BuildCard<ThinkFastCard>(ThinkFastCard.callback);
            CustomCard.BuildCard<HurryUpCard>(HurryUpCard.callback);
            CustomCard.BuildCard<EarthquakeCard>(EarthquakeCard.callback);
            CustomCard.BuildCard<ConfusionCard>(ConfusionCard.callback);

            // Positions are captured once per game and restored at every pick phase in that game.
            GameModeManager.AddHook(GameModeHooks.HookGameStart, SaveCardPos);
            GameModeManager.AddHook(GameModeHooks.HookPlayerPickStart, RestoreCardPos);

        }

        /// <summary>
        /// Indexed by child order of CardChoice's transform, matching the loop in RestoreCardPos.
        /// </summary>
        private List<Vector3> cardPositions = new List<Vector3>();

        IEnumerator SaveCardPos(IGameModeHandler gm)
        {
            // A new list per game drops positions from the previous game.
            cardPositions = new List<Vector3>();
            foreach (Transform child in CardChoice.instance.transform)
            {
                cardPositions.Add(child.position);
            }

            yield break;
        }
        
        IEnumerator RestoreCardPos(IGameModeHandler gm)
        {
            // Example: 5 saved positions and 6 children; the sixth index throws, the catch
            // swallows it, and that child keeps its position.
            for (int i = 0; i < CardChoice.instance.transform.childCount; i++)
            {
                try
                {
                    CardChoice.instance.transform.GetChild(i).position = cardPositions[i];
                }
                catch { }
            }

            yield break;
        }
    }
}
