/*
 * Pairs a currency type with an amount and gathers such pairs in a list type, which
 * CurrencyHelper.ConvertToCurrencyOperations fills from Lua tables.
 */
using System.Collections;
using System.Collections.Generic;
using NLua;

namespace Game
{
    public struct CurrencyOperation
    {
        public CurrencyType type;
        public int value;

        public CurrencyOperation(CurrencyType type, int value)
        {
            this.type = type;
            this.value = value;
        }
    }

    /// <summary>
    /// A plain List of operations; the constructors only pass a capacity or a source collection on
    /// to the base list.
    /// </summary>
    public class CurrencyOperations : List<CurrencyOperation>
    {
        public CurrencyOperations()
        {
        }
        public CurrencyOperations(int capacity) : base(capacity)
        {
        }
        public CurrencyOperations(IEnumerable<CurrencyOperation> collection) : base(collection)
        {
        }
    }
}
