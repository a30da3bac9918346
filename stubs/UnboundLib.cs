// Stand-in for UnboundLib, the modding library that JokeCards builds on: a small working replacement
// of the members it calls. Cards are built from a plain card template, game-mode hooks are run by
// GameModeManager.TriggerHook (the host's call), and RPCs run at once, as offline.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reflection;
using BepInEx;
using Photon.Pun;
using TMPro;
using UnboundLib.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace UnboundLib
{
    public class Unbound : BaseUnityPlugin
    {
        private static Unbound instance;
        internal static readonly Dictionary<string, string[]> credits = new Dictionary<string, string[]>();

        /// <summary>The library's own object, kept across scenes; it runs coroutines for others.</summary>
        public static Unbound Instance
        {
            get
            {
                if (!instance)
                {
                    GameObject holder = new GameObject("Unbound");
                    DontDestroyOnLoad(holder);
                    instance = holder.AddComponent<Unbound>();
                }
                return instance;
            }
        }

        /// <summary>
        /// The link texts and URLs are ignored in this stub, unlike UnboundLib, which shows them
        /// with the mod's credits in its menu.
        /// </summary>
        public static void RegisterCredits(string modName, string[] credits, string[] linkTexts, string[] linkURLs) => Unbound.credits[modName] = credits;
    }

    public static class ExtensionMethods
    {
        private static FieldInfo Field(object obj, string name)
        {
            for (Type type = obj.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return field;
            }
            throw new MissingFieldException(obj.GetType().Name, name);
        }

        public static object GetFieldValue(this object obj, string name) => Field(obj, name).GetValue(obj);

        public static void SetFieldValue(this object obj, string name, object value) => Field(obj, name).SetValue(obj, value);

        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component => gameObject.GetComponent<T>() ?? gameObject.AddComponent<T>();

        public static void ExecuteAfterSeconds(this MonoBehaviour behaviour, float delay, Action action) =>
            behaviour.StartCoroutine(After(new object[] { new WaitForSecondsRealtime(delay) }, action));

        public static void ExecuteAfterFrames(this MonoBehaviour behaviour, int frames, Action action) =>
            behaviour.StartCoroutine(After(new object[frames], action));

        private static IEnumerator After(object[] waits, Action action)
        {
            foreach (object wait in waits) yield return wait;
            action();
        }
    }
}

namespace UnboundLib.Cards
{
    public abstract class CustomCard : MonoBehaviour
    {
        public abstract void SetupCard(CardInfo cardInfo, Gun gun, ApplyCardStats cardStats, CharacterStatModifiers statModifiers);
        public abstract void OnAddCard(Player player, Gun gun, GunAmmo gunAmmo, CharacterData data, HealthHandler health, Gravity gravity, Block block, CharacterStatModifiers characterStats);
        public abstract void OnRemoveCard();
        protected abstract string GetTitle();
        protected abstract string GetDescription();
        protected abstract GameObject GetCardArt();
        protected abstract CardInfo.Rarity GetRarity();
        protected abstract CardInfoStat[] GetStats();
        protected abstract CardThemeColor.CardThemeColorType GetTheme();
        public abstract string GetModName();

        /// <summary>
        /// Makes the card from the card template, fills it from the card's overrides, adds it to the active
        /// cards and hands its CardInfo to the callback. The card is kept, inactive, as the prefab of the
        /// copies that the card choice offers.
        /// </summary>
        public static void BuildCard<T>(Action<CardInfo> callback) where T : CustomCard
        {
            GameObject card = new GameObject("Card", typeof(RectTransform), typeof(CardInfo), typeof(ApplyCardStats), typeof(PhotonView), typeof(T));
            new GameObject("Back", card.transform, typeof(RectTransform), typeof(GeneralParticleSystem));
            Transform front = new GameObject("Front", card.transform, typeof(RectTransform)).transform;
            T custom = card.GetComponent<T>();
            new GameObject("Text_Name", front, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = custom.GetTitle().ToUpper();
            new GameObject("EffectText", front, typeof(TextMeshProUGUI)).GetComponent<TextMeshProUGUI>().text = custom.GetDescription();
            new GameObject("Triangle", front, typeof(Image));
            GameObject art = custom.GetCardArt();
            if (art) Instantiate(art, new GameObject("Art", front, typeof(RectTransform)).transform);

            CardInfo cardInfo = card.GetComponent<CardInfo>();
            cardInfo.cardName = custom.GetTitle();
            cardInfo.rarity = custom.GetRarity();
            cardInfo.colorTheme = custom.GetTheme();
            cardInfo.cardStats = custom.GetStats();
            card.name = "__" + custom.GetModName() + "__" + cardInfo.cardName;
            // The gun and stat modifiers arrive as null in this stub, unlike UnboundLib, which
            // passes the Gun and CharacterStatModifiers components of the card it builds.
            custom.SetupCard(cardInfo, null, card.GetComponent<ApplyCardStats>(), null);
            card.SetActive(false);
            DontDestroyOnLoad(card);
            CardManager.activeCards.Add(cardInfo);
            callback?.Invoke(cardInfo);
        }
    }
}

namespace UnboundLib.GameModes
{
    public interface IGameModeHandler { }

    public static class GameModeHooks
    {
        public const string HookGameStart = "GameStart";
        public const string HookPlayerPickStart = "PlayerPickStart";
    }

    public static class GameModeManager
    {
        internal static readonly Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>> hooks = new Dictionary<string, List<Func<IGameModeHandler, IEnumerator>>>();

        public static void AddHook(string key, Func<IGameModeHandler, IEnumerator> action)
        {
            if (!hooks.ContainsKey(key)) hooks[key] = new List<Func<IGameModeHandler, IEnumerator>>();
            hooks[key].Add(action);
        }

        /// <summary>For the host: starts every hook added under the key.</summary>
        public static void TriggerHook(string key)
        {
            foreach (Func<IGameModeHandler, IEnumerator> hook in hooks.GetValueOrDefault(key) ?? new List<Func<IGameModeHandler, IEnumerator>>())
            {
                // Each hook gets a null handler in this stub, unlike UnboundLib, which passes the
                // current game mode handler.
                Unbound.Instance.StartCoroutine(hook(null));
            }
        }
    }
}

namespace UnboundLib.Networking
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnboundRPC : Attribute { }

    public static class NetworkingManager
    {
        /// <summary>Runs the [UnboundRPC] static method of that name at once, as offline.</summary>
        public static void RPC(Type targetType, string methodName, params object[] data) =>
            targetType.GetMethod(methodName, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Invoke(null, data);
    }
}

namespace UnboundLib.Utils
{
    public static class CardManager
    {
        internal static ObservableCollection<CardInfo> activeCards = new ObservableCollection<CardInfo>();
    }
}
