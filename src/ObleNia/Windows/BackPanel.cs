/*
 * Reports pointer enter and exit on this UI object through onPtrEnterExit, passing 0 on enter and
 * -1 on exit.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ObleNia.Windows
{
	public class BackPanel : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public System.Action<int> onPtrEnterExit;

		public void OnPointerEnter(PointerEventData eventData)
		{
			onPtrEnterExit(0);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			onPtrEnterExit(-1);
		}
	}
}
