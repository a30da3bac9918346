using System;
using System.Runtime.CompilerServices;
using InControl;

namespace JokeCards.Extensions
{

    /// <summary>
    /// Holds the extra earthquake input binding for each PlayerActions.
    /// </summary>
    [Serializable]
    public class PlayerActionsAdditionalData
    {
        public PlayerAction earthquake;

        public PlayerActionsAdditionalData()
        {
            // Null until a binding is assigned, so readers must handle an unbound action.
            earthquake = null;
        }
    }

    public static class PlayerActionsExtension
    {
        /// <summary>
        /// A weak table keyed on the PlayerActions instance, so the data lives only as long as that
        /// instance.
        /// </summary>
        public static readonly ConditionalWeakTable<PlayerActions, PlayerActionsAdditionalData> data = new ConditionalWeakTable<PlayerActions, PlayerActionsAdditionalData>();
        public static PlayerActionsAdditionalData GetAdditionalData(this PlayerActions playerActions)
        {
            return data.GetOrCreateValue(playerActions);
        }

        public static void AddData(this PlayerActions playerActions, PlayerActionsAdditionalData value)
        {
            try
            {
                data.Add(playerActions, value);
            }
            catch (Exception) { }
        }
    }
}
