/*
 * Xunit facts that load a fresh scene through Host, have player 0 pick one joke card, and check
 * its effect on the player, the gun or the card slots. Each fact then calls FullReset or triggers
 * a game-mode hook and checks that the effect is gone. Host.Pick offers the card, highlights it
 * and picks it, running a frame after each step. Because the facts share one loaded plug-in, each
 * one starts from Host.Scene so that earlier picks do not carry over.
 */
using System.Linq;
using InControl;
using JokeCards.Cards;
using JokeCards.Monobehaviours;
using UnboundLib.GameModes;
using UnityEngine;
using Xunit;

namespace JokeCards.Tests
{
    public class CardTests
    {
        [Fact]
        public void AscendHalvesGravityUntilAFullReset()
        {
            Host.Scene();
            Host.Pick(0, AscendCard.cardName);
            // The value after FullReset shows that gravity starts at 1, so one pick halves it to
            // 0.5.
            Assert.Equal(0.5f, Host.Player(0).GetComponent<Gravity>().gravityForce);
            Host.Player(0).FullReset();
            Assert.Equal(1f, Host.Player(0).GetComponent<Gravity>().gravityForce);
        }

        [Fact]
        public void ClassifiedHidesTheEyesSilencesTheGunAndPutsASightOnItUntilAFullReset()
        {
            Host.Scene();
            Host.Pick(0, ClassifiedCard.cardName);
            PlayerFace face = Host.Player(0).face;
            // Both face parts go into one tuple so a single assertion checks the detail and its
            // offset together.
            Assert.Equal((ClassifiedCard.classifiedFace.detailID, ClassifiedCard.classifiedFace.detailOffset), (face.detailID, face.detailOffset));
            Gun gun = Host.Gun(0);
            gun.soundGun.PlayShot();
            // One shot was played, so a count of 0 shows that the silenced gun did not register
            // it.
            Assert.Equal(0, gun.soundGun.shotsPlayed);
            Assert.NotNull(gun.GetComponent<ClassifiedCard.Sight>());
            // The sight exists twice, as a component on the gun and as a child named "Sight" with
            // a SpriteRenderer, and the reset checks below expect both to be gone.
            Assert.NotNull(gun.transform.Find("Sight").GetComponent<SpriteRenderer>());

            Host.Player(0).FullReset();
            Assert.Null(gun.GetComponent<ClassifiedCard.Sight>());
            Assert.Null(gun.transform.Find("Sight"));
        }

        [Fact]
        public void PickMeShowsItsTextOverThePlayerUntilAFullReset()
        {
            Host.Scene();
            Player player = Host.Player(0);
            Host.Pick(0, PickMeCard.cardName);
            // 0.1 s is 5 frames of 0.02 s, so the text effect has frames to build its text object
            // before it is read.
            Host.Frames(0.1f);
            // The path, child 4 of the player and then its first child, depends on the player
            // hierarchy of the loaded scene.
            Transform textHolder = player.transform.GetChild(4).GetChild(0);
            Assert.Equal("<color=#FFFFFFFF>PICK ME</color>", textHolder.GetChild(0).GetComponent<TMPro.TextMeshPro>().text);

            player.FullReset();
            Assert.Null(player.GetComponent<PickMeCard.PickMePlayerEffect>());
            Assert.Null(player.GetComponent<PlayerTextEffect>());
            // A child count of 0 means the text object was removed from the holder, not just
            // hidden.
            Assert.Equal(0, textHolder.childCount);
        }

        [Fact]
        public void WideDoublesWidthEachPickUntilAFullReset()
        {
            Host.Scene();
            Host.Pick(0, WIDECard.cardName);
            Host.Pick(0, WIDECard.cardName);
            // Two picks from scale 1 take x from 1 to 2 to 4, so each pick doubles the width and y
            // and z stay at 1.
            Assert.Equal(new Vector3(4f, 1f, 1f), Host.Player(0).transform.localScale);
            Host.Player(0).FullReset();
            Assert.Equal(Vector3.one, Host.Player(0).transform.localScale);
        }

        [Fact]
        public void LankyDoublesHeightAndLegForceUntilAFullReset()
        {
            Host.Scene();
            Host.Pick(0, LankyCard.cardName);
            LegRaycasters legs = Host.Player(0).GetComponentInChildren<LegRaycasters>();
            Assert.Equal(new Vector3(1f, 2f, 1f), Host.Player(0).transform.localScale);
            // Leg force starts at 1000, as the value after the reset shows, and one pick doubles
            // it.
            Assert.Equal(2000f, legs.force);
            Host.Player(0).FullReset();
            Assert.Equal(Vector3.one, Host.Player(0).transform.localScale);
            Assert.Equal(1000f, legs.force);
        }

        [Fact]
        public void EarthquakeKeyDamagesGroundedOpponentsOnlyWithTheCard()
        {
            Host.Scene(3);
            // With three players and player 2 in the air, player 1 is the only grounded opponent
            // of the picker, so the expected health is 100, 100 minus damage, 100.
            Host.Player(2).data.isGrounded = false;
            PlayerAction.Press(Key.E);
            Time.Frame();
            // Pressing E before the card is picked leaves every player at 100, so the key does
            // nothing without the card.
            Assert.All(PlayerManager.instance.players, p => Assert.Equal(100f, p.data.health));

            Host.Pick(0, EarthquakeCard.cardName);
            PlayerAction.Press(Key.E);
            Time.Frame();
            Assert.Equal(new[] { 100f, 100f - EarthquakeCard.damage, 100f }, PlayerManager.instance.players.Select(p => p.data.health));
        }

        [Fact]
        public void ConfusionShufflesTheSlotsWithTheirCardsUntilTheNextPickStart()
        {
            Host.Scene();
            Transform slots = CardChoice.instance.transform;
            Vector3[] saved = Enumerable.Range(0, slots.childCount).Select(i => slots.GetChild(i).position).ToArray();
            // Game start runs the plug-in's game-start hooks, which PluginTests shows include
            // SaveCardPos, before the card is offered.
            GameModeManager.TriggerHook(GameModeHooks.HookGameStart);
            Host.Offer(0, ConfusionCard.cardName);
            CardChoice.instance.Highlight(0);
            Vector3[] shuffled = Enumerable.Range(0, slots.childCount).Select(i => slots.GetChild(i).position).ToArray();
            Assert.NotEqual(saved, shuffled);
            // The sequences differ in slot order but match once sorted by x, so the slots traded
            // places instead of moving to new ones.
            Assert.Equal(saved.OrderBy(p => p.x), shuffled.OrderBy(p => p.x));
            // Each offered card sits at its slot's new position, so the cards moved with their
            // slots.
            Assert.Equal(shuffled, Host.Offered.Select(c => c.transform.position));

            GameModeManager.TriggerHook(GameModeHooks.HookPlayerPickStart);
            Assert.Equal(saved, Enumerable.Range(0, slots.childCount).Select(i => slots.GetChild(i).position));
        }
    }
}
