/*
 * An action that stores a currency reward and applies it on completion. The constructors that
 * build a reward turn the operations into the "type=value" string and serialize it together with
 * the analytics event suffix into Parameters. The string constructor accepts such stored
 * Parameters as they are. Execute does nothing, so Complete alone deserializes the pair and passes
 * it to ActionCurrencyHelper.Reward.
 */
using Game.Helpers;
using ObleNia.Actions.Classes;
using NLua;
using UnityEngine;

namespace Game
{
    public class RewardAction : ActionBase
    {
        public RewardAction(string tag, LuaTable table, string eventSuffix)
        {
            Tag = tag;
            string operations = ActionCurrencyHelper.ToString(CurrencyHelper.ConvertToCurrencyOperations(table));

            Parameters = ParamsSerializer.Serialize(new object[]{ operations, eventSuffix });                                    
        }

        public RewardAction(string tag, CurrencyOperations table, string eventSuffix)
        {
            Tag = tag;
            string operations = ActionCurrencyHelper.ToString(table);

            Parameters = ParamsSerializer.Serialize(new object[] { operations, eventSuffix });
        }

        /// <summary>
        /// The parameters must be in the two-element form the other constructors serialize.
        /// </summary>
        public RewardAction(string tag, string parameters) 
        {
            Tag = tag;        
            Parameters = parameters;
        }

        public override bool IsInstant
        {
            get { return false; }
        }

        public override bool IsRecoverable
        {
            get { return true; }
        }

        protected override void Execute()
        { 
        }

        public override void Complete()
        {
            // objects[0] is the operations string and objects[1] is the event suffix, in the order
            // the constructors serialized them.
            var objects = ParamsSerializer.Deserialize(Parameters);            
            ActionCurrencyHelper.Reward((string)objects[0], (string)objects[1]);
            Debug.LogFormat("RewardAction: [{0}] Modify currency: {1}", Tag, Parameters);
            base.Complete();
        }
    }
}
