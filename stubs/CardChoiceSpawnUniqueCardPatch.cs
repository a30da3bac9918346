// Stand-in for CardChoiceSpawnUniqueCardPatch's custom categories: one CardCategory object per name.
using System.Collections.Generic;

namespace CardChoiceSpawnUniqueCardPatch.CustomCategories
{
    public class CustomCardCategories
    {
        public static readonly CustomCardCategories instance = new CustomCardCategories();
        public static CardCategory CanDrawMultipleCategory => instance.CardCategory("CanDrawMultiple");
        private readonly Dictionary<string, CardCategory> categories = new Dictionary<string, CardCategory>();

        public CardCategory CardCategory(string categoryName)
        {
            if (!categories.TryGetValue(categoryName, out CardCategory category))
            {
                categories[categoryName] = category = new CardCategory { name = categoryName };
            }
            return category;
        }
    }
}
