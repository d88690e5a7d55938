/*
 * Base view for pack buttons: it stores the pack and click callback from Init and forwards clicks,
 * while Subscribe and Unsubscribe do nothing unless a subclass overrides them.
 */
using ObleNia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Game.Bank.UI
{
	public class BuyButton : MonoBehaviour
	{
		[SerializeField]
		protected GartevikButton button;

		public Pack Package { get; private set; }

		protected UnityAction<BuyButton> action;

		public virtual void Init(Pack pack, UnityAction<BuyButton> callback)
		{
			Package = pack;
			action = callback;
		}

		public virtual void Subscribe() { }

		public virtual void Unsubscribe() { }

		/// <summary>
		/// The click listener exists only while the object is enabled, because OnDisable removes
		/// it.
		/// </summary>
		protected void OnEnable()
		{
			button.onClick.AddListener(OnClick);
		}

		protected void OnDisable()
		{
			button.onClick.RemoveListener(OnClick);
		}

		private void OnClick()
		{
			if (action != null) {
				action(this);
			}
		}
	}
}
