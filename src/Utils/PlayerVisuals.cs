/*
 * Sends color and face changes for a player to every client through Unbound RPCs, keyed by player
 * ID and controller actor number. Receivers rebuild the Color or PlayerFace from its fields,
 * record it in the stats additional data, and apply it. Colors are applied with a ColorEffect
 * component. Faces are applied through the Photon view's RPCA_SetFace, which only the owning
 * client sends. RestorePlayerVisuals puts back the saved default colors and the face, and
 * reapplies the classified face when the player is flagged.
 */
using UnityEngine;
using ModdingUtils.Extensions;
using ModdingUtils.MonoBehaviours;
using UnboundLib.Networking;
using UnboundLib;
using JokeCards.Extensions;
using System.Reflection;
using JokeCards.Cards;
using Photon.Pun;

namespace JokeCards.Utils
{
    internal static class PlayerVisuals
    {
        internal static void RestorePlayerVisuals(Player player)
        {
            // Requires SaveColors to have stored defaults; .Value on an empty Color? throws
            // InvalidOperationException.
            CallInheritColor(player, CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).defaultColorMax.Value, CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).defaultColorMin.Value);
            // Reset outfit explicitly since this isn't done properly without a gun
            player.GetFaceOffline();
            // Reapplied after GetFaceOffline so the classified face is not overwritten by the
            // reload.
            if (CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).isClassified)
            {
                CallInheritFace(player, ClassifiedCard.classifiedFace);
            }
        }

        internal static void RestoreAllPlayerVisuals()
        {
            foreach (Player p in PlayerManager.instance.players)
            {
                RestorePlayerVisuals(p);
            }
        }

        // COLORS
        internal static void CallInheritColor(Player player, Color colorMax, Color colorMin)
        {
            // Colors go out as eight separate floats and are rebuilt by RPCA_InheritColor on each
            // client.
            NetworkingManager.RPC(typeof(PlayerVisuals), nameof(RPCA_InheritColor), player.playerID, player.data.view.ControllerActorNr, colorMax.r, colorMax.g, colorMax.b, colorMax.a, colorMin.r, colorMin.g, colorMin.b, colorMin.a);
        }

        private static void InheritColor(Player player, Color colorMax, Color colorMin)
        {
            CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).inheritedColorMax = colorMax;
            CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).inheritedColorMin = colorMin;

            // AddComponent adds a new ColorEffect on each call.
            ColorEffect colorEffect = player.gameObject.AddComponent<ColorEffect>();
            colorEffect.SetColorMax(colorMax);
            colorEffect.SetColorMin(colorMin);
        }

        [UnboundRPC]
        private static void RPCA_InheritColor(int playerID, int actorID, float rMax, float gMax, float bMax, float aMax, float rMin, float gMin, float bMin, float aMin)
        {
            // The player is looked up by both IDs, matching the pair sent by CallInheritColor.
            Player player = ModdingUtils.Utils.FindPlayer.GetPlayerWithActorAndPlayerIDs(actorID, playerID);
            Color colorMax = new Color(rMax, gMax, bMax, aMax);
            Color colorMin = new Color(rMin, gMin, bMin, aMin);
            InheritColor(player, colorMax, colorMin);
        }

        // FACES
        internal static void CallInheritFace(Player player, PlayerFace playerFace)
        {
            // Face fields are sent one by one and rebuilt into a new PlayerFace on receive.
            NetworkingManager.RPC(typeof(PlayerVisuals), nameof(RPCA_InheritFace), player.playerID, player.data.view.ControllerActorNr, playerFace.eyeID, playerFace.eyeOffset, playerFace.mouthID, playerFace.mouthOffset, playerFace.detailID, playerFace.detailOffset, playerFace.detail2ID, playerFace.detail2Offset);
        }

        private static void InheritFace(Player player, PlayerFace playerFace)
        {
            // Stores a copy made by the non-public static CopyFace, so later changes to the passed
            // face do not alter the stored one.
            CharacterStatModifiersExtension.GetAdditionalData(player.data.stats).inheritedFace = (PlayerFace)typeof(PlayerFace).InvokeMember("CopyFace", BindingFlags.InvokeMethod | BindingFlags.Static | BindingFlags.NonPublic, null, null, new object[] { playerFace });


            // Every client runs this, but only the owner sends RPCA_SetFace, so the face is
            // broadcast once.
            if (player.data.view.IsMine)
            {
                player.data.view.RPC(
                        "RPCA_SetFace",
                        RpcTarget.All,
                        new object[] { playerFace.eyeID, playerFace.eyeOffset, playerFace.mouthID, playerFace.mouthOffset, playerFace.detailID, playerFace.detailOffset, playerFace.detail2ID, playerFace.detail2Offset }
                     );
            }
        }


        /// <summary>
        /// The defaults give 0 IDs and zero offsets for any field not sent.
        /// </summary>
        [UnboundRPC]
        private static void RPCA_InheritFace(int playerID, int actorID, int eyeID = 0, Vector2 eyeOffset = default, int mouthID = 0, Vector2 mouthOffset = default, int detailID = 0, Vector2 detailOffset = default, int detail2ID = 0, Vector2 detail2Offset = default)
        {
            Player player = ModdingUtils.Utils.FindPlayer.GetPlayerWithActorAndPlayerIDs(actorID, playerID);
            PlayerFace playerFace = new PlayerFace
            {
                eyeID = eyeID,
                eyeOffset = eyeOffset,
                mouthID = mouthID,
                mouthOffset = mouthOffset,
                detailID = detailID,
                detailOffset = detailOffset,
                detail2ID = detail2ID,
                detail2Offset = detail2Offset
            };

            InheritFace(player, playerFace);
        }

    }
}
