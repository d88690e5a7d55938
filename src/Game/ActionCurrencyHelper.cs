/*
 * Converts currency operations to a comma-separated "type=value" string and parses that string
 * back. Reward applies each parsed entry as a currency change and sends a matching economy
 * statistics event. ToString writes the same format that Reward reads, so actions can store a
 * reward as plain text and apply it later.
 */
using System.Text;
using Game.Analytics;
using Game.Helpers;
using UnityEngine;

namespace Game
{
    public static class ActionCurrencyHelper
    {
        public static string ToString(CurrencyOperations operations)
        {
            var sb = new StringBuilder();
            foreach (var operation in operations)
            {
                // A comma goes before every entry except the first, so two operations give
                // "X=5,Y=10" with no trailing comma.
                if (sb.Length > 0)
                {
                    sb.Append(',');
                }
                sb.AppendFormat("{0}={1}", operation.type, operation.value);
            }
            return sb.ToString();
        }

        public static void Reward(string serializedData, string eventSuffix) 
        {
            var statistics = Statistics.Instance;

            var operationInfos = serializedData.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries); 
            var currencyTypeType = typeof(CurrencyType);
            foreach (var operationInfo in operationInfos)
            {
                // Every entry must contain '=' with a type name before it and an integer after it.
                // An entry that fails to parse throws, and the entries applied before it stay
                // applied.
                int separatorIndex = operationInfo.IndexOf('=');

                var type = (CurrencyType)System.Enum.Parse(currencyTypeType, operationInfo.Substring(0, separatorIndex));
                int value = int.Parse(operationInfo.Substring(separatorIndex + 1));
                
                CurrencyHelper.ModifyCurrency(type, value);
                statistics.SendEconomyEventByType(type, value, eventSuffix);
            }            
        }
    }
}
