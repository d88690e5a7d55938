/*
 * Pairs one filter sprite and its button with the sprites it connects to. Showing the filter tints
 * those connections, and also the shared letter sprite if one connection matches the correct year;
 * hiding it restores opaque white. The letter and correct-year sprites are static and set by Init,
 * which must run before any Filter is constructed.
 */
using System;
using System.Collections.Generic;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.Filters
{
	public class Filter
	{
		public SceneItemSprite filterButton;

		private SceneItemSprite _filter;
		private List<SceneItemSprite> _connections;
		private bool _haveRightYear;
		private static SceneItemSprite _letter;
		private static SceneItemSprite _rightYear;

		public Filter(SceneItemSprite filter, SceneItemSprite filterButton, List<SceneItemSprite> connections)
		{
			_filter = filter;
			this.filterButton = filterButton;
			_haveRightYear = false;

			// The prefix is the correct button's name up to "_btn"; that name must contain "_btn",
			// or Substring throws on the -1 index.
			var yearLength = _rightYear.Name.IndexOf("_btn", StringComparison.Ordinal);
			var rightYearName = _rightYear.Name.Substring(0, yearLength);

			_connections = connections;
			for (var i = _connections.Count - 1; i >= 0; i--)
			{
				if (_connections[i].Name.StartsWith(rightYearName))
				{
					_haveRightYear = true;
				}
			}
		}

		public static void Init(SceneItemSprite letter, SceneItemSprite rightYear)
		{
			_letter = letter;
			_rightYear = rightYear;
		}

		public void ShowFilter()
		{
			SetActiveFilter(true);
		}

		public void HideFilter()
		{
			SetActiveFilter(false);
		}

		private void SetActiveFilter(bool val)
		{
			_filter.Active = val;
			// Shown gives colour (1, 0.5, 0.5, 0.5); hidden gives (1, 1, 1, 1).
			var col = !val ? 1f : 0.5f;
			for (var i = _connections.Count - 1; i >= 0; i--)
			{
				_connections[i].Color = new Color(1f, col, col, col);
			}
			if (_haveRightYear)
			{
				_letter.Color = new Color(1f, col, col, col);
			}
		}
	}
}
