/*
 * Holds the player's identity, XP level, currencies, hints and energy as static state, which
 * Initialize loads once from the global value store and from Lua settings. Each setter writes the
 * new value back to the store and refreshes whichever UI panel is present, and each Modify method
 * refuses a change that would drop below zero. Energy refills through a named scheduler event: the
 * setter starts it while energy is below the cap and stops it otherwise, and each tick calls
 * EnergyTimerFinished. Stars are different, because they are stored per chapter and are only
 * usable while a chapter is loaded.
 */
using System;
using Game.UI;
using ObleNia;
using ObleNia.Chapters;
using ObleNia.Tools;
using UnityEngine;

namespace Game
{
	public static class Player
	{
		public const string EnergyTimerEventName = "EnergyTimerEvent";

		public static string Id { get; private set; }

		private static ScoreNormalizer _xpHandler = new ScoreNormalizer();
		private static int _gold;
		private static int _diamonds;
		private static int _hints;
		private static int _multiHints;

		private static int _energyCap; //max power
		private static int _energy; //current power
		private static int _energyFillTime;
		private static EventScheduler.Event _energyTimeEvent;
		/// <summary>
		/// Guards Initialize so that handler registration and timer setup happen only once.
		/// </summary>
		private static bool _inited;

		public static void Initialize(bool newUserInit = false)
		{
			if (_inited)
			{
				Debug.LogError("Player class already initialized!");
				return;
			}

			InitInt(newUserInit);

			_inited = true;
		}

		private static void InitInt(bool newUserInit)
		{
			if (newUserInit)
			{
				Id = Guid.NewGuid().ToString();
				DataAccess.Instance.GlobalValueSet("user_id", Id);
			}
			else
			{
				RestoreIdFromDb();
			}

			double xpArrLenLua;
			ObleNia.LuaAppScriptReflection.LuaHelper.CallFunction("extern_GetUserXpTableLenth", out xpArrLenLua);
			var initialValue = DataAccess.Instance.GlobalValueGetAs<double>("xp_level", 0);
			// The XP table length and its values come from Lua. The callback shifts the 0-based
			// index to Lua's 1-based index, so index 0 reads entry 1.
			_xpHandler.Initialize(false, initialValue, (int) xpArrLenLua, index =>
			{
				double value;
				ObleNia.LuaAppScriptReflection.LuaHelper.CallFunction("extern_GetUserXpValue", out value, index + 1);
				return (long) value;
			});

			// The cap must be known before the energy checks below. _energyTimeEvent must also be
			// assigned before anything uses the Energy setter, because the setter reads it.
			_energyCap = GetEnergyCap(newUserInit);
			_energyFillTime = (int) ObleNia.LuaAppScriptReflection.LuaHelper.LuaObject.GetNumber("game_settings.AddEnergyPerTime");

			_energy = DataAccess.Instance.GlobalValueGetAs("energy", 0);
			_gold = DataAccess.Instance.GlobalValueGetAs("gold", 0);
			_diamonds = DataAccess.Instance.GlobalValueGetAs("diamonds", 0);
			_hints = DataAccess.Instance.GlobalValueGetAs("hints", 0);
			_multiHints = DataAccess.Instance.GlobalValueGetAs("multi_hints", 0);

			HandlersHolder.Instance.AddHandler(EnergyTimerEventName, EnergyTimerFinished);
			_energyTimeEvent = EventScheduler.Instance.GetOrAddEvent(EnergyTimerEventName, EnergyTimerEventName, 0, true);
			// If the timer was already running, ticks it has accumulated are collected and applied
			// at once. Otherwise a refill is started only when energy is below the cap.
			if (_energyTimeEvent.IsActive())
			{
				var count = _energyTimeEvent.GetAndResetHandlerCallsCount(EnergyTimerEventName);
				if (count > 0)
				{
					EnergyTimerFinished(count);
				}
			}
			else if (_energy < _energyCap)
			{
				EventScheduler.Instance.StartEvent(EnergyTimerEventName, _energyFillTime);
			}
		}

		public static void RestoreIdFromDb()
		{
			Id = (string) DataAccess.Instance.GlobalValueGet("user_id", "error_id!");
		}

		public static void AddXp(int value)
		{
			if (value <= 0)
			{
				Debug.LogError("Invalid XP value: " + value);
				return;
			}

			// CurrentValue is a 0-based level that may carry a fraction, and the cast keeps the
			// whole level: 2.7 gives 2, which Level shows as 3.7 and LevelInt as 3.
			var prLvl = (int) _xpHandler.CurrentValue;

			_xpHandler.AddScore(value);
			DataAccess.Instance.GlobalValueSet("xp_level", _xpHandler.CurrentValue);

			UpdateEnergyCap();

			if (TopPanelMap.Instance) TopPanelMap.Instance.UpdateXpLevel();

			// если новый уровень, то сообщаем карте, но только когда она активна
			if (prLvl < (int) _xpHandler.CurrentValue)
			{
				// When a map scene is loaded, Lua is notified immediately and the stored flag is
				// skipped. Otherwise player_new_level is saved so the event can be picked up
				// later.
				if (ChaptersManager.Instance.CurChapter != null)
				{
					var scr = ChaptersManager.Instance.CurChapter.MapScene;
					if (scr != null)
					{
						scr.LuaHelper.CallFunction("extern_OnNewPlayerLevel");
						return;
					}
				}

				DataAccess.Instance.GlobalValueSet("player_new_level", true);
			}
		}

		public static void UpdateEnergyCap(bool newUserInit = false)
		{
			_energyCap = GetEnergyCap(newUserInit);

			if (TopPanelMap.Instance)
			{
				TopPanelMap.Instance.UpdateEnergyBarCapacity();
			}

			if (Energy < _energyCap) //update timer
			{
				// Reassigning runs the setter again, which starts the refill timer now that energy
				// is below the possibly raised cap.
				Energy = Energy;
			}
		}

		private static int GetEnergyCap(bool newUserInit)
		{
			double playerEnergyCap;
			ObleNia.LuaAppScriptReflection.LuaHelper.CallFunction("game_settings.MaxEnergy", out playerEnergyCap, newUserInit);

			return (int) playerEnergyCap;
		}

		public static bool ModifyEnergy(int modifier)
		{
			// A change that would go negative is rejected and the value is left unchanged. There
			// is no upper clamp, so energy added here can exceed EnergyCap, and the setter then
			// stops the timer.
			if (Energy + modifier < 0)
			{
				return false;
			}

			Energy += modifier;
			return true;
		}

		public static bool ModifyGold(int modifier)
		{
			if (Gold + modifier < 0)
			{
				return false;
			}

			Gold += modifier;
			return true;
		}

		public static bool ModifyDiamonds(int modifier)
		{
			if (Diamonds + modifier < 0)
			{
				return false;
			}

			Diamonds += modifier;
			return true;
		}

		public static bool ModifyStars(int modifier)
		{
			if (Stars + modifier < 0)
			{
				return false;
			}

			Stars += modifier;
			return true;
		}

		public static bool ModifyHints(int modifier)
		{
			if (Hints + modifier < 0)
			{
				return false;
			}

			Hints += modifier;
			return true;
		}

		public static bool ModifyMultiHints(int modifier)
		{
			if (MultiHints + modifier < 0)
			{
				return false;
			}

			MultiHints += modifier;
			return true;
		}

		#region REGION: GETTERS / SETTERS

		public static float Level
		{
			// Level is 1-based and keeps the fractional part, so CurrentValue 0 is level 1.
			get { return (float) _xpHandler.CurrentValue + 1; }
		}

		public static int LevelInt
		{
			get { return (int) _xpHandler.CurrentValue + 1; }
		}

		public static long XpPoints
		{
			get { return _xpHandler.CurrentScore; }
		}

		public static int EnergyCap
		{
			get { return _energyCap; }
		}

		public static int Energy
		{
			get { return _energy; }
			private set
			{
				_energy = value;
				DataAccess.Instance.GlobalValueSet("energy", value);

				// Below the cap, the timer is started only if it is not already running, so an
				// ongoing countdown is not restarted. At or above the cap, it is stopped.
				if (value < EnergyCap)
				{
					if (!_energyTimeEvent.IsActive())
					{
						EventScheduler.Instance.StartEvent(EnergyTimerEventName, _energyFillTime);
					}
				}
				else
				{
					EventScheduler.Instance.StopEvent(EnergyTimerEventName);
				}

				if (TopPanelMap.Instance != null)
				{
					TopPanelMap.Instance.UpdateEnergy();
				}
			}
		}

		public static int Gold
		{
			get { return _gold; }
			private set
			{
				_gold = value;
				DataAccess.Instance.GlobalValueSet("gold", value);

				if (TopPanelMap.Instance)
				{
					TopPanelMap.Instance.UpdateGold();
				}
			}
		}

		public static int Diamonds
		{
			get { return _diamonds; }
			private set
			{
				_diamonds = value;
				DataAccess.Instance.GlobalValueSet("diamonds", value);

				if (TopPanelMap.Instance)
				{
					TopPanelMap.Instance.UpdateDiamonds();
				}
				if (TopPanelRoom.Instance)
				{
					TopPanelRoom.Instance.UpdateDiamonds();
				}
			}
		}

		public static int Stars
		{
			get
			{
				// Stars are kept in per-chapter storage under the current chapter's name. Without
				// a loaded chapter, the getter returns 0 and the setter stores nothing.
				var chName = ChaptersManager.Instance.CurChapterName;
				if (string.IsNullOrEmpty(chName))
				{
					Debug.LogError("Stars number can only be accessible when some chapter loaded!");
					return 0;
				}

				return DataAccess.Instance.ChapterValueGetAs(chName, "stars", 0);
			}
			private set
			{
				var chName = ChaptersManager.Instance.CurChapterName;
				if (string.IsNullOrEmpty(chName))
				{
					Debug.LogError("Stars number can only be modified when some chapter loaded!");
					return;
				}

				DataAccess.Instance.ChapterValueSet(chName, "stars", value);

				if (TopPanelMap.Instance)
				{
					TopPanelMap.Instance.UpdateStars();
				}
			}
		}

		public static int Hints
		{
			get { return _hints; }
			private set
			{
				_hints = value;
				DataAccess.Instance.GlobalValueSet("hints", value);

				if (GamePanel.Instance)
				{
					GamePanel.Instance.UpdateHints();
				}
			}
		}

		public static int MultiHints
		{
			get { return _multiHints; }
			private set
			{
				_multiHints = value;
				DataAccess.Instance.GlobalValueSet("multi_hints", value);

				if (GamePanel.Instance)
				{
					GamePanel.Instance.UpdateMultiHints();
				}
			}
		}

		private static void EnergyTimerFinished(int callNumber)
		{
			if (Energy < EnergyCap)
			{
				// callNumber is the count of elapsed ticks, each worth one energy, and the result
				// is capped: energy 3, cap 5 and 4 ticks give 5.
				Energy = Math.Min(Energy + callNumber, EnergyCap);
			}

			if (TopPanelMap.Instance != null)
			{
				// The displayed countdown is refreshed even when energy was already full.
				TopPanelMap.Instance.SetEnergyTimer(_energyTimeEvent.GetTimeRemains());
			}
		}

		#endregion
	}
}
