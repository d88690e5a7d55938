/*
 * Fills a chapter progress dialog from a Lua table with synopsis text, a personage portrait and
 * rewards, and animates a bar from the previous percentage to the new one. The portrait sprite is
 * loaded under the "p_progress" group with this window as owner, and OnDestroy releases the whole
 * group. The table is disposed once it has been read, so it must not be used after SetData.
 */
using Game.Helpers;
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using ObleNia.Windows;
using NLua;
using System;
using Game.Windows.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Windows
{
	public class WinProgress : WinBase
	{
	    [SerializeField]
	    protected GartevikImage persImage;

		[SerializeField]
		protected Text synopsisText;

		[SerializeField]
		protected Text progressText;

		[SerializeField]
		protected Slider progressSlider;

		[SerializeField]
		protected RewardsPanel rewardsPanel;

		protected const float ProgressBarSpeed = 0.03f;

		public void SetData(LuaTable table, float prevProgress)
		{
			synopsisText.text = LocaleManager.Instance.GetString(ChaptersManager.Instance.CurChapterName, (string)table["synopsis"]);
			// Lua numbers arrive as long or double and are cut down to a whole percent.
			var progress = (int)Convert.ToDouble(table["progress"]);

			// Defaults to "alex" when the table has no "pers" entry.
			var pers = "alex";
			var persObject = table["pers"];
			if (persObject != null)
			  pers=(string)persObject;
			var persSkinName = ChaptersManager.Instance.CurChapter.GetPersonageOutfit(pers);
		        
			var manager = ResManagerProvider.GetManager<IGraphSpriteResManager>();
			var persResName = "p_progress:" + persSkinName;
			// Loads only if this owner does not already hold the sprite, so repeated SetData calls
			// do not load it twice.
			if (!manager.HasResource(persResName, this))
			{
				manager.LoadResource(persResName, this);
			}
			persImage.SetSprite(persResName);

			rewardsPanel.AddRewardFromLuaTable(table);
			// destroy lua object since we have finished with it
			table.Dispose();

			Action<float> setProgress = value =>
			{
				// The value is a percent from 0 to 100, while the slider takes 0 to 1.
				progressText.text = (int)value + "%";
				progressSlider.value = value / 100f;
			};

			setProgress(prevProgress);
			// The duration grows with the gain: going from 40 to 70 percent takes 30 * 0.03 = 0.9
			// seconds.
			LeanTween.value(this.gameObject, value => setProgress(value), prevProgress, progress, (progress - prevProgress)*ProgressBarSpeed);
		}

	    protected override void OnDestroy()
	    {
	        _onClose();
	        base.OnDestroy();
	    }

        protected void _onClose()
        {
            var manager = ResManagerProvider.GetManager<IGraphSpriteResManager>();
            manager.UnLoadResourceByGroup("p_progress", this);
        }
	}
}
