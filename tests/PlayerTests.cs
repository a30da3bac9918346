/*
 * Facts for the plug-in's patched reset methods and added data: ResetStats on the stat modifiers
 * and on the gun, FullReset on the player, and PlayerTextEffect. Extra per-object state is read
 * through the GetAdditionalData extension, including the THINK FAST tables keyed by a (Stat, int)
 * tuple.
 */
using JokeCards.Cards;
using JokeCards.Extensions;
using JokeCards.Monobehaviours;
using JokeCards.Utils;
using UnityEngine;
using Xunit;
using Stat = JokeCards.Cards.ThinkFastCard.ThinkFastVisualEffect.Stat;

namespace JokeCards.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void StatsResetMovesThinkFastValuesToTheOldTableAndRestoresColoursAndFace()
        {
            Host.Scene();
            Player player = Host.Player(1);
            // The colours are saved before they are overwritten, so the check after the reset can
            // compare against them.
            Color colorMax = player.colorMax, colorMin = player.colorMin;
            PlayerVisuals.CallInheritColor(player, Color.red, Color.red);
            PlayerVisuals.CallInheritFace(player, ClassifiedCard.classifiedFace);
            // The value 2 is stored under the key (Stat.HP, 0), the same tuple that is read back
            // from the old table after the reset.
            ThinkFastCard.SaveStat(player, Stat.HP, 2f, 0);
            Assert.Equal(Color.red, player.colorMax);
            Assert.Equal(ClassifiedCard.classifiedFace.detailID, player.face.detailID);

            // After this reset the current table is empty and its entry sits in oldThinkFastStats,
            // the colours are back, and face is the same object as savedFace.
            player.data.stats.ResetStats();
            Assert.Empty(player.data.stats.GetAdditionalData().thinkFastStats);
            Assert.Equal(2f, player.data.stats.GetAdditionalData().oldThinkFastStats[(Stat.HP, 0)]);
            Assert.Equal(colorMax, player.colorMax);
            Assert.Equal(colorMin, player.colorMin);
            Assert.Same(player.savedFace, player.face);
        }

        [Fact]
        public void GunFlagsSilenceShotsAndScaleDamageUntilTheGunResets()
        {
            Host.Scene();
            Gun gun = Host.Gun(0);
            gun.GetAdditionalData().isSilenced = true;
            gun.GetAdditionalData().forceDamageIndependentOfSize = true;
            gun.soundGun.PlayShot();
            Assert.Equal(0, gun.soundGun.shotsPlayed);
            ProjectileHit owned = Projectile(Host.Player(0));
            ProjectileHit unowned = Projectile(null);
            // The frame lets both bullets run Start, the ProjectileHit method that PluginTests
            // lists as patched, before their values are read.
            Time.Frame();
            // At scale 2, the owned bullet's damage goes from 110 to 55, halved, and its force
            // from 1000 to 250, a quarter. The unowned bullet keeps 110.
            Assert.Equal(55f, owned.damage);
            Assert.Equal(250f, owned.force);
            Assert.Equal(110f, unowned.damage);

            gun.ResetStats();
            Assert.False(gun.GetAdditionalData().isSilenced);
            Assert.False(gun.GetAdditionalData().forceDamageIndependentOfSize);
            gun.soundGun.PlayShot();
            // After ResetStats both flags are false, and the same shot is now counted once.
            Assert.Equal(1, gun.soundGun.shotsPlayed);
        }

        private static ProjectileHit Projectile(Player owner)
        {
            ProjectileHit hit = new GameObject("Bullet", typeof(ProjectileHit)).GetComponent<ProjectileHit>();
            hit.ownPlayer = owner;
            hit.damage = 110f;
            hit.force = 1000f;
            hit.transform.localScale = new Vector3(2f, 2f, 2f);
            return hit;
        }

        [Fact]
        public void FullResetPutsLegForceAndTheGunsStockMasksBack()
        {
            Host.Scene();
            Player player = Host.Player(0);
            LegRaycasters legs = player.GetComponentInChildren<LegRaycasters>();
            legs.force = 5f;
            // Child 1 of the gun holds the stock objects; each one has its mask turned off and its
            // renderer turned on, so the reset has something to restore.
            Transform stocks = Host.Gun(0).transform.GetChild(1);
            foreach (Transform stock in stocks)
            {
                stock.GetComponent<SpriteMask>().enabled = false;
                stock.GetComponent<SpriteRenderer>().enabled = true;
            }

            player.FullReset();
            Assert.Equal(1000f, legs.force);
            // After FullReset stock 0 is inactive, and stocks 2 and 3 have the mask on and the
            // renderer off; stock 1 is not checked.
            Assert.False(stocks.GetChild(0).gameObject.activeSelf);
            for (int i = 2; i < 4; i++)
            {
                Assert.True(stocks.GetChild(i).GetComponent<SpriteMask>().enabled);
                Assert.False(stocks.GetChild(i).GetComponent<SpriteRenderer>().enabled);
            }
        }

        [Fact]
        public void TextEffectJoinsColouredTextsAndGoesWithItsLastText()
        {
            Host.Scene();
            PlayerTextEffect effect = Host.Player(0).gameObject.AddComponent<PlayerTextEffect>();
            PlayerTextEffect.Text first = effect.AddText("A", Color.red, true);
            PlayerTextEffect.Text second = effect.AddText("B");
            Host.Frames(0.1f);
            // Each text gets a leading space and a color tag with RGBA hex; "B" was added without
            // a colour and comes out white.
            Assert.Equal(" <color=#FF0000FF>A</color> <color=#FFFFFFFF>B</color>", effect.textObj.GetComponent<TMPro.TextMeshPro>().text);

            effect.RemoveText(first);
            Assert.NotNull(Host.Player(0).GetComponent<PlayerTextEffect>());
            // Removing the first text keeps the component, but removing the last one destroys both
            // the component and its text object.
            effect.RemoveText(second);
            Assert.Null(Host.Player(0).GetComponent<PlayerTextEffect>());
            // Assert.False relies on Unity's bool conversion, which is false once the object is
            // destroyed.
            Assert.False(effect.textObj);
        }
    }
}
