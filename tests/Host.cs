using System.Collections.Generic;
using System.Linq;
using UnboundLib;
using UnityEngine;
using Xunit;

// The plug-in patches with Harmony once per process: every test shares it and runs alone.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JokeCards.Tests
{
    /// <summary>Loads the plug-in as the example does, once, and plays the host's part for the tests.</summary>
    internal static class Host
    {
        static Host()
        {
            GameHost.LoadScene(2);
            GameObject loader = new GameObject("BepInEx_Manager");
            Object.DontDestroyOnLoad(loader);
            loader.AddComponent<JokeCards>();
            Time.Frame();
        }

        /// <summary>A new scene with the plug-in loaded, run until the players' colours are saved.</summary>
        internal static void Scene(int players = 2)
        {
            GameHost.LoadScene(players);
            Frames(0.1f);
        }

        internal static void Frames(float seconds)
        {
            for (int i = 0; i < Mathf.RoundToInt(seconds / 0.02f); i++) Time.Frame();
        }

        internal static Player Player(int id) => PlayerManager.instance.players[id];

        internal static Gun Gun(int id) => Player(id).GetComponent<Holding>().holdable.GetComponent<Gun>();

        internal static List<GameObject> Offered => (List<GameObject>)CardChoice.instance.GetFieldValue("spawnedCards");

        internal static string Name(GameObject card) => card.GetComponent<CardInfo>().cardName;

        /// <summary>Offers the named cards first, then runs a frame so that the offered cards start.</summary>
        internal static void Offer(int player, params string[] cardNames)
        {
            CardChoice.instance.StartPick(player, cardNames);
            Time.Frame();
        }

        /// <summary>Offers the card to the player, who highlights it and picks it.</summary>
        internal static void Pick(int player, string cardName)
        {
            Offer(player, cardName);
            CardChoice.instance.Highlight(0);
            Time.Frame();
            CardChoice.instance.Pick(Offered[0], true);
            Time.Frame();
        }
    }
}
