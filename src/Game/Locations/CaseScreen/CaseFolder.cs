/*
 * Drives one clickable case tile: SetParams or SetComingSoon switch its child objects to show the
 * locked, unavailable, in-progress or done state, and a pointer click passes the tile to
 * onClickAction.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using static ObleNia.Utils;

namespace Game.Locations.CaseScreen
{
	public class CaseFolder : MonoBehaviour, IPointerClickHandler
	{
		public bool Locked { get; private set; }
		public bool Available { get; private set; }
		/// <summary>
		/// Computed once and cached in _caseName: the serialized caseName if set, otherwise "case"
		/// plus the last two characters of the GameObject name, so an object named "Folder07" gives
		/// "case07".
		/// </summary>
		public string CaseName
		{
			get {
				if (_caseName != null)
				{
					return _caseName;
				}

				if (string.IsNullOrEmpty(caseName))
				{
					_caseName = "case" + name.Substring(name.Length - 2);
				}
				else
				{
					_caseName = caseName;
				}

				return _caseName;
			}
		}

		public Action<CaseFolder> onClickAction;

		private string _caseName = null;

		[SerializeField]
		protected string caseName;

		[SerializeField]
		protected GameObject lockGo;

		[SerializeField]
		protected GameObject playLockGo;

		[SerializeField]
		protected GameObject photoGo;

		[SerializeField]
		protected GameObject titleGo;

		[SerializeField]
		protected GameObject glowGo;

		[SerializeField]
		protected GameObject markGo;

		[SerializeField]
		protected GameObject progressGo;

		[SerializeField]
		protected Text progressText;

		/// <summary>
		/// The lock overrides everything: a locked tile hides photo, title, mark and progress. The
		/// progress counter shows only when the case is unlocked, available and not done, and its
		/// text is written only when unlocked and not done.
		/// </summary>
		public void SetParams(bool locked, bool unavailable, bool done, string progress, string title)
		{
			Locked = locked;
			Available = !unavailable;

			glowGo.SetActive(false);
			lockGo.SetActive(locked);
			playLockGo.SetActive(unavailable && !locked);
			photoGo.SetActive(!locked);
			titleGo.SetActive(!locked);
			markGo.SetActive(locked ? false : done);
			progressGo.SetActive(!locked && !unavailable && !done);

			if (!locked && !done)
			{
				progressText.text = progress;
			}

			titleGo.GetComponent<Text>().text = title;
		}

		/// <summary>
		/// Shows a locked tile with its title in a fixed colour. It leaves Locked and Available
		/// unchanged and never touches playLockGo.
		/// </summary>
		public void SetComingSoon(string title)
		{
			glowGo.SetActive(false);
			photoGo.SetActive(false);
			markGo.SetActive(false);
			progressGo.SetActive(false);
			lockGo.SetActive(true);
			titleGo.SetActive(true);
			var textComp = titleGo.GetComponent<Text>();
			textComp.color = 0xFF9C5C3AU.ColorFromInt();
			textComp.text = title;
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (onClickAction != null)
			{
				onClickAction(this);
			}
		}
	}
}
