/*
 * A process-wide, lock-guarded map from Lua states to their object translators, so any state can
 * reach the translator registered for it or for its main state.
 */
using System.Collections.Generic;
using KeraLua;

namespace NLua
{
	/// <summary>Class track down of lua state and object translator</summary>
	class ObjectTranslatorPool
	{
		public static ObjectTranslatorPool Instance
		{
			get
			{
				return instance;
			}
		}

		#region private things

		private static volatile ObjectTranslatorPool instance = new ObjectTranslatorPool();

		private Dictionary<LuaState, ObjectTranslator> translators = new Dictionary<LuaState, ObjectTranslator>();

		public ObjectTranslatorPool()
		{
		}

		#endregion

		public void Add(LuaState luaState, ObjectTranslator translator)
		{
			lock (translators)
				translators.Add(luaState, translator);
		}

		public ObjectTranslator Find(LuaState luaState)
		{
			lock (translators)
			{
				ObjectTranslator found;
				if (translators.TryGetValue(luaState, out found))
					return found;

				// On a miss, the lookup retries with the main state that LuaNetGetMainState
				// returns for this state, and returns null if neither was added.
				LuaState main = KeraLua.Lua.LuaNetGetMainState(luaState);
				if (translators.TryGetValue(main, out found))
					return found;

				return null;
			}
		}

		public void Remove(LuaState luaState)
		{
			lock (translators)
				translators.Remove(luaState);
		}
	}
}
