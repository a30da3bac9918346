using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnboundLib.Cards;
using UnboundLib.Utils;
using UnityEngine;
using static UnityEngine.Random;

namespace JokeCards.Cards
{
    /// <summary>
    /// Not registered: the Spawn patch that swaps in HURRY UP is the one nested in HurryUpCard.
    /// </summary>
    [System.Serializable]
    class CardChoicePatchSpawn
    {
        // the position is changed by 1/2*(e-05) for larger multiplayer game UIs, so check for the last decimal
        private const float eps = 1e-06f;

        static void Prefix(CardChoice __instance, ref GameObject objToSpawn, Vector3 pos, Quaternion rot)
        {
            if (__instance.gameObject.transform.childCount > 1 &&
                Vector3.Distance(__instance.gameObject.transform.GetChild(__instance.gameObject.transform.childCount - 1).position, pos) <= eps)
            {
                // Reads CardManager's private static activeCards by reflection; the swap needs the
                // joke card to be enabled there, matched by name.
                if (((ObservableCollection<CardInfo>)typeof(CardManager).GetField("activeCards", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).Select(
                        c => c.cardName).Contains(HurryUpCard.card.cardName) && Random.Range(0f, 1f) <=
                    HurryUpCard.prob)
                {
                    // Swapping the ref argument makes Spawn create the joke card in place of the
                    // offered one.
                    objToSpawn = HurryUpCard.card.gameObject;
                }
            }
        }
    }
}
