using System;
using System.Linq;
using CardChoiceSpawnUniqueCardPatch.CustomCategories;
using HarmonyLib;
using UnityEngine;

namespace JokeCards.Monobehaviours
{
    
    /// <summary>
    /// Subclasses go on card objects. They only get called when the card also carries
    /// onFlipEffectCategory.
    /// </summary>
    public abstract class OnFlipEffect : MonoBehaviour
    {
        // used to automatically enable and disable whatever when OnFlipAnimate is played on the card with the attached component
        public static CardCategory onFlipEffectCategory = CustomCardCategories.instance.CardCategory("__OnFlipEffect__");

        public abstract void Selected();

        public abstract void Unselected();
    }


    [Serializable]
    [HarmonyPatch(typeof(CardInfo), "RPCA_ChangeSelected")]
    class CardInfoPatchRPCA_ChangeSelected
    {
        // patching the method that triggers onflip animation meaning I can manually adjust behaviour of it
        static void Prefix(CardInfo __instance, bool setSelected)
        {
            // Checking the category first avoids a component lookup on every card without it.
            if (__instance.categories.Contains(OnFlipEffect.onFlipEffectCategory))
            {
                if (__instance.gameObject.GetComponent<OnFlipEffect>() != null)
                {
                    if (setSelected)
                    {
                        __instance.gameObject.GetComponent<OnFlipEffect>().Selected();
                    }
                    else
                    {
                        __instance.gameObject.GetComponent<OnFlipEffect>().Unselected();
                    }
                }
            }

        }
    }
}
