/*
 * Runs a year-picking puzzle: a selector sprite marks the chosen year button, filter buttons
 * switch which single Filter is shown, and the match button checks the chosen year against
 * correctButton, then plays sounds and calls Lua handlers. _onInit builds the filters from the
 * serialized filterConnections, and InitPuzzle, which also runs on reset, selects the first year
 * and the first filter.
 */
using System;
using System.Collections.Generic;
using Game.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;


namespace MiniGames.Filters
{
	public class Filters : GameLocation
	{
		[Serializable]
		public struct FilterConnection
		{
			public string name;
			public List<SceneItemSprite> connection;
		}
		public List<SceneItemSprite> yearButtons;
		public SceneItemSprite correctButton;
		public List<FilterConnection> filterConnections;
		
		
		private SceneItemSprite _sel;
		/// <summary>
		/// Offset of the selector from the first year button, reused to place it over any other
		/// button; it stays zero when there are no year buttons.
		/// </summary>
		private Vector2 _offsSel;
		private int _curYearButton;
		private SceneItemSprite _matchButton;
		private List<Filter> _filters;
		private int _curFilter;

		protected override void _onInit()
		{
			base._onInit();

			_sel = (SceneItemSprite) GetItem("btn_sel");
			var count = yearButtons.Count;
			if (count > 0)
			{
				_offsSel = _sel.Position - yearButtons[0].Position;
			}

			// Must come before the loop, because each Filter constructor reads the correct
			// button's name.
			Filter.Init((SceneItemSprite) GetItem("letter_text"), correctButton);
			
			count = filterConnections.Count;
			_filters = new List<Filter>(count);
			string filterPrefix = "filt_";
			for (var i = 0; i < count; i++)
			{
				// A connection named n maps to the items "filt_" + n and n + "_btn".
				var item = (SceneItemSprite) GetItem(filterPrefix + filterConnections[i].name);
				var btn = (SceneItemSprite) GetItem(filterConnections[i].name + "_btn");
				_filters.Add(new Filter(item, btn, filterConnections[i].connection));
			}

			_matchButton = (SceneItemSprite) GetItem("match");

			InitPuzzle();
		}

		protected override void _resetState()
		{
			base._resetState();
			InitPuzzle();
		}

		private void InitPuzzle()
		{
			_curYearButton = 0;
			// Needs at least one year button and one filter, since index 0 of both is used.
			_sel.Position = yearButtons[_curYearButton].Position + _offsSel;

			for (var i = _filters.Count - 1; i >= 0; i--)
				_filters[i].HideFilter();

			_curFilter = 0;
			_filters[_curFilter].ShowFilter();
		}

		protected override bool OnClickItem(ObleNia.Scene.SceneItems.ISceneItem item)
		{
			if (base.OnClickItem(item))
				return true;

			for (var i = _filters.Count - 1; i >= 0; i--)
			{
				// Names match case-insensitively, and filter buttons are checked before year
				// buttons; clicking the current one still plays the sound and consumes the click.
				if (String.Equals(item.Name, _filters[i].filterButton.Name, StringComparison.OrdinalIgnoreCase))
				{
					if (i != _curFilter)
					{
						_filters[_curFilter].HideFilter();
						_curFilter = i;
						_filters[_curFilter].ShowFilter();
					}
					SoundPlay("change_filter");
					return true;
				}
			}

			for (var i = yearButtons.Count - 1; i >= 0; i--)
			{
				if (String.Equals(item.Name, yearButtons[i].Name, StringComparison.OrdinalIgnoreCase))
				{
					if (i != _curYearButton)
					{
						_sel.Position = yearButtons[i].Position + _offsSel;
						_curYearButton = i;
					}
					SoundPlay("change_year");
					return true;
				}
			}
			
			if (String.Equals(item.Name, _matchButton.Name, StringComparison.OrdinalIgnoreCase))
			{
				// The check compares names, not references.
				if (String.Equals(yearButtons[_curYearButton].Name, correctButton.Name, StringComparison.OrdinalIgnoreCase))
				{
					TrueChoice();
				}
				else
				{
					FalseChoice();
				}
				SoundPlay("submit_click");
				return true;
			}
			return false;
		}
		
		private void TrueChoice()
		{
			SoundPlay("success");
			LuaHelper.CallFunction("extern_OnTrueChoice");
		}

		private void FalseChoice()
		{
			SoundPlay("error");
			LuaHelper.CallFunction("extern_OnFalseChoice");
		}
		
		protected override void _solve()
		{
			_sel.Position = correctButton.Position + _offsSel;
			// If correctButton is not among yearButtons, only the selector moves and
			// _curYearButton keeps its old value.
			var idx = yearButtons.IndexOf(correctButton);
			if (idx >= 0)
				_curYearButton = idx;
		}
	}
}
