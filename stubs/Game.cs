// Stand-in for the game that loads JokeCards: plain players, guns, stats with their defaults and reset,
// the card choice, card bars and the giving of cards, in the layout that JokeCards reads. GameHost.LoadScene
// is the stand-in's own call that loads a scene of players and the singletons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using InControl;
using ModdingUtils.Extensions;
using Photon.Pun;
using UnboundLib.Cards;
using UnboundLib.Utils;
using UnityEngine;

public static class GameHost
{
    /// <summary>Destroys the scene (all but what is kept on load) and loads one of players with the singletons.</summary>
    public static void LoadScene(int playerCount)
    {
        foreach (GameObject g in GameObject.all.Where(g => g.transform.parent == null && !g.kept).ToList()) UnityEngine.Object.Destroy(g);
        new GameObject("PlayerManager", typeof(PlayerManager));
        GameObject choice = new GameObject("CardChoice", typeof(CardChoice));
        for (int i = 0; i < 5; i++) new GameObject("Slot" + i, choice.transform).transform.localPosition = new Vector3(5f * i - 10f, 0f, 0f);
        new GameObject("CardChoiceVisuals", typeof(CardChoiceVisuals));
        GameObject bars = new GameObject("CardBarHandler", typeof(CardBarHandler));
        for (int i = 0; i < playerCount; i++)
        {
            GameObject gun = new GameObject("Gun", typeof(Gun), typeof(GunAmmo), typeof(Holdable));
            new GameObject("Barrel", gun.transform);
            GameObject stocks = new GameObject("Stocks", gun.transform);
            for (int s = 0; s < 4; s++) new GameObject("Stock" + s, stocks.transform, typeof(SpriteMask), typeof(SpriteRenderer));

            GameObject p = new GameObject("Player" + i, typeof(Player), typeof(CharacterData), typeof(CharacterStatModifiers), typeof(HealthHandler),
                typeof(Gravity), typeof(Block), typeof(Holding), typeof(PhotonView), typeof(GeneralInput));
            for (int c = 0; c < 5; c++) new GameObject("Part" + c, p.transform);
            new GameObject("Legs", p.transform.GetChild(3), typeof(LegRaycasters));
            new GameObject("TextHolder", p.transform.GetChild(4));
            p.GetComponent<Holding>().holdable = gun.GetComponent<Holdable>();

            Player player = p.GetComponent<Player>();
            player.playerID = i;
            player.colorMax = new Color(0.2f * i + 0.2f, 0.5f, 0.8f, 1f);
            player.colorMin = new Color(0.1f * i + 0.1f, 0.2f, 0.4f, 1f);
            player.savedFace = new PlayerFace { eyeID = i, mouthID = i + 1 };
            player.GetFaceOffline();
            player.data.playerActions = i == 0 ? PlayerActions.CreateWithKeyboardBindings() : PlayerActions.CreateWithControllerBindings();
            PlayerManager.instance.players.Add(player);
            new GameObject("Bar", new GameObject("CardBar" + i, bars.transform, typeof(CardBar)).transform);
        }
        CardBarHandler.instance.cardBars = bars.GetComponentsInChildren<CardBar>();
    }

    /// <summary>Puts the public value fields of a stats object back to those of a new one.</summary>
    internal static void ResetToDefaults(object stats)
    {
        object defaults = Activator.CreateInstance(stats.GetType());
        foreach (FieldInfo f in stats.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(f => f.FieldType.IsValueType))
        {
            f.SetValue(stats, f.GetValue(defaults));
        }
    }
}

public class PlayerManager : MonoBehaviour
{
    public static PlayerManager instance;
    public List<Player> players = new List<Player>();
    private void Awake() => instance = this;
}

public class PlayerFace
{
    public int eyeID, mouthID, detailID, detail2ID;
    public Vector2 eyeOffset, mouthOffset, detailOffset, detail2Offset;

    private static PlayerFace CopyFace(PlayerFace face) => (PlayerFace)face.MemberwiseClone();
}

public class Player : MonoBehaviour
{
    public int playerID;
    public CharacterData data;
    /// <summary>Stand-in: the colours and the face last set, and the face saved in the player's settings.</summary>
    public Color colorMax, colorMin;
    public PlayerFace face, savedFace;

    private void Awake() => data = GetComponent<CharacterData>();

    public void GetFaceOffline() => face = savedFace;

    [PunRPC]
    public void RPCA_SetFace(int eyeID, Vector2 eyeOffset, int mouthID, Vector2 mouthOffset, int detailID, Vector2 detailOffset, int detail2ID, Vector2 detail2Offset)
    {
        face = new PlayerFace { eyeID = eyeID, eyeOffset = eyeOffset, mouthID = mouthID, mouthOffset = mouthOffset, detailID = detailID, detailOffset = detailOffset, detail2ID = detail2ID, detail2Offset = detail2Offset };
    }

    public void FullReset()
    {
        data.stats.ResetStats();
        GetComponent<Holding>().holdable.GetComponent<Gun>().ResetStats();
    }
}

public class CharacterData : MonoBehaviour
{
    public Player player;
    public CharacterStatModifiers stats;
    public PhotonView view;
    public PlayerActions playerActions;
    public List<CardInfo> currentCards = new List<CardInfo>();
    public float maxHealth = 100f;
    public float health = 100f;
    public int jumps = 1;
    public bool isGrounded = true;

    private void Awake()
    {
        player = GetComponent<Player>();
        stats = GetComponent<CharacterStatModifiers>();
        view = GetComponent<PhotonView>();
    }
}

public class CharacterStatModifiers : MonoBehaviour
{
    public float movementSpeed = 1f;
    private CharacterData data;

    private void Awake() => data = GetComponent<CharacterData>();

    private void Start() { }

    public void ResetStats()
    {
        foreach (object stats in new object[] { this, data, GetComponent<Gravity>(), GetComponent<Block>() }) GameHost.ResetToDefaults(stats);
    }
}

public class Gravity : MonoBehaviour
{
    public float gravityForce = 1f;
}

public class Block : MonoBehaviour
{
    public float cdMultiplier = 1f;
    public int additionalBlocks;
}

public class HealthHandler : MonoBehaviour
{
    /// <summary>
    /// This stub only takes the damage vector's length off health and never checks for death. The
    /// game's HealthHandler kills the player when health runs out.
    /// </summary>
    public void TakeDamage(Vector2 damage, Vector2 position) => GetComponent<CharacterData>().health -= damage.magnitude;
}

public class Holding : MonoBehaviour
{
    public Holdable holdable;
}

public class Holdable : MonoBehaviour { }

public class LegRaycasters : MonoBehaviour
{
    public float force = 1000f;
}

public class Gun : MonoBehaviour
{
    public float damage = 1f;
    public float attackSpeed = 0.3f;
    public float projectileSpeed = 1f;
    public int bursts;
    public float timeBetweenBullets;
    public float spread;
    public SoundImplementation.SoundGun soundGun;

    private void Awake() => soundGun = new SoundImplementation.SoundGun(this);

    public void ResetStats()
    {
        GameHost.ResetToDefaults(this);
        GameHost.ResetToDefaults(GetComponentInChildren<GunAmmo>());
    }
}

public class GunAmmo : MonoBehaviour
{
    public float reloadTimeMultiplier = 1f;
    public int maxAmmo = 3;
}

namespace SoundImplementation
{
    public class SoundGun
    {
        private Gun parentGun;
        /// <summary>Stand-in: how many shots have sounded.</summary>
        public int shotsPlayed;

        internal SoundGun(Gun gun) => parentGun = gun;

        /// <summary>
        /// In this stub a shot only raises the counter, whereas the game's SoundGun plays the gun's
        /// shot sound.
        /// </summary>
        public void PlayShot() => shotsPlayed++;
    }
}

public class ProjectileHit : MonoBehaviour
{
    public Player ownPlayer;
    public float damage = 55f;
    public float force;

    private void Start() { }
}

public class GeneralParticleSystem : MonoBehaviour
{
    public ParticleSettings particleSettings = new ParticleSettings();
    public float simulationSpeed = 1f;

    public class ParticleSettings
    {
        public Color color = Color.white;
    }
}

public class PlayerActions : PlayerActionSet
{
    /// <summary>
    /// Both of these return actions with no bindings in this stub, whereas the game's versions set
    /// up keyboard or controller bindings.
    /// </summary>
    public static PlayerActions CreateWithKeyboardBindings() => new PlayerActions();
    public static PlayerActions CreateWithControllerBindings() => new PlayerActions();
}

public class GeneralInput : MonoBehaviour
{
    /// <summary>
    /// This is empty in this stub, so no input reaches the player. The game's GeneralInput reads
    /// the player's actions every frame.
    /// </summary>
    private void Update() { }
}

public class CardCategory : ScriptableObject { }

public class CardThemeColor
{
    public enum CardThemeColorType { TechWhite, ColdBlue, DestructiveRed, EvilPurple }
}

public class CardInfoStat
{
    public enum SimpleAmount { notAssigned }

    public bool positive;
    public string stat;
    public string amount;
    public SimpleAmount simepleAmount;
}

public class CardInfo : MonoBehaviour
{
    public enum Rarity { Common, Uncommon, Rare }

    public string cardName;
    public Rarity rarity;
    public CardThemeColor.CardThemeColorType colorTheme;
    public CardInfoStat[] cardStats;
    public CardCategory[] categories = new CardCategory[0];
    public CardInfo sourceCard;

    /// <summary>
    /// Highlighting does nothing to the card in this stub, whereas in the game this call changes
    /// how the selected card is shown.
    /// </summary>
    [PunRPC]
    public void RPCA_ChangeSelected(bool setSelected) { }
}

public class ApplyCardStats : MonoBehaviour
{
    /// <summary>Gives this card to the player of that ID.</summary>
    public void Pick(int pickerID)
    {
        Player player = PlayerManager.instance.players.First(p => p.playerID == pickerID);
        Give(player, GetComponent<CustomCard>());
        AddToHand(player, GetComponent<CardInfo>().sourceCard ?? GetComponent<CardInfo>());
    }

    internal static void Give(Player player, CustomCard card)
    {
        Gun gun = player.GetComponent<Holding>().holdable.GetComponent<Gun>();
        card.OnAddCard(player, gun, gun.GetComponentInChildren<GunAmmo>(), player.data, player.GetComponent<HealthHandler>(), player.GetComponent<Gravity>(), player.GetComponent<Block>(), player.data.stats);
    }

    internal static void AddToHand(Player player, CardInfo card)
    {
        player.data.currentCards.Add(card);
        CardBarHandler.instance.cardBars[player.playerID].AddCard(card);
    }
}

public class CardChoice : MonoBehaviour
{
    public static CardChoice instance;
    public int pickrID = -1;
    internal List<GameObject> spawnedCards = new List<GameObject>();
    private GameObject selected;

    private void Awake() => instance = this;

    /// <summary>
    /// Stand-in: offers a pick to the player, one card a slot: the named cards first, then cards drawn
    /// from the active ones with no category that the picker has blacklisted.
    /// </summary>
    public void StartPick(int pickerID, params string[] cardNames)
    {
        pickrID = pickerID;
        List<CardCategory> blacklist = PlayerManager.instance.players.First(p => p.playerID == pickerID).data.stats.GetAdditionalData().blacklistedCategories;
        List<CardInfo> allowed = CardManager.activeCards.Where(c => !c.categories.Intersect(blacklist).Any()).ToList();
        for (int i = 0; i < transform.childCount; i++)
        {
            CardInfo card = i < cardNames.Length
                ? CardManager.activeCards.First(c => c.cardName == cardNames[i])
                : allowed.OrderBy(c => UnityEngine.Random.Range(0f, 1f)).First();
            spawnedCards.Add(Spawn(card.gameObject, transform.GetChild(i).position, default));
        }
        CardChoiceVisuals.instance.isShowinig = true;
    }

    private GameObject Spawn(GameObject objToSpawn, Vector3 pos, Quaternion rot)
    {
        GameObject card = Instantiate(objToSpawn);
        card.transform.position = pos;
        card.SetActive(true);
        card.GetComponent<CardInfo>().sourceCard = objToSpawn.GetComponent<CardInfo>();
        return card;
    }

    /// <summary>Stand-in: the picker highlights the offered card at that index.</summary>
    public void Highlight(int index)
    {
        if (selected) selected.GetComponent<CardInfo>().RPCA_ChangeSelected(false);
        selected = spawnedCards[index];
        selected.GetComponent<CardInfo>().RPCA_ChangeSelected(true);
    }

    public void Pick(GameObject pickedCard, bool clear)
    {
        pickedCard.GetComponent<ApplyCardStats>().Pick(pickrID);
        CardChoiceVisuals.instance.isShowinig = false;
        foreach (GameObject card in spawnedCards) Destroy(card);
        spawnedCards.Clear();
    }
}

public class CardChoiceVisuals : MonoBehaviour
{
    public static CardChoiceVisuals instance;
    internal bool isShowinig;
    private void Awake() => instance = this;
}

public class CardBarHandler : MonoBehaviour
{
    public static CardBarHandler instance;
    internal CardBar[] cardBars;
    private void Awake() => instance = this;
}

public class CardBar : MonoBehaviour
{
    internal GameObject currentCard;

    public void AddCard(CardInfo card) => new GameObject("CardButton", transform, typeof(CardBarButton)).GetComponent<CardBarButton>().card = card;

    public void ClearBar()
    {
        foreach (Transform button in transform.children.Skip(1).ToList()) Destroy(button.gameObject);
    }
}

public class CardBarButton : MonoBehaviour
{
    internal CardInfo card;

    /// <summary>Shows a copy of the card over the bar.</summary>
    public void OnPointerEnter()
    {
        CardBar bar = GetComponentInParent<CardBar>();
        Destroy(bar.currentCard);
        bar.currentCard = Instantiate(card.gameObject);
        bar.currentCard.SetActive(true);
    }
}
