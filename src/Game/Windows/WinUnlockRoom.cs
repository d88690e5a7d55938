/*
 * Explains what a location needs before it can be unlocked, and always loads its preview. A card
 * whose exact type is SceneItemLocCard gets a star price on the pay button, which is wired to
 * OnOkPressed, and the Ok button is hidden. Any other card is cast to SceneItemEmLocCard and shows
 * the level it requires, with the pay button hidden.
 */
using Game.Locations.Map;
using Game.UI;
using ObleNia;
using ObleNia.Windows;
using Game.Windows.Common;
using UnityEngine;

namespace Game.Windows
{
	public class WinUnlockRoom : WinBase
	{
        [SerializeField]
		protected LocationPreview preview;
        [SerializeField]
		protected UnityEngine.UI.Text infoText;
        [SerializeField]
        protected CommonPayButton btnUnlock;

        public void SetCardData(SceneItemLocCardAbstract card)
        {
	        // This checks the exact type, so a subclass of SceneItemLocCard takes the else branch
	        // and must cast to SceneItemEmLocCard.
	        if (card.GetType() == typeof(SceneItemLocCard))
	        {
		        btnOk.gameObject.SetActive(false);
		        btnUnlock.onClick.AddListener(OnOkPressed);
		        var scene = (SceneItemLocCard)card;
		        var localeText = Locale.GetString("TEXT_STARS");
		        infoText.text = localeText.FArgs(card.GetLocalizedName());
		        btnUnlock.SetParams(Locale.GetString("UNLOCK_BUTTON"), CurrencyType.Stars,
			        scene.GetUnlockStarCost());
	        }
	        else
	        {
		        btnUnlock.gameObject.SetActive(false);
		        var scene = (SceneItemEmLocCard)card;
		        var localeText = Locale.GetString("TEXT_LEVEL");
		        infoText.text = localeText.FArgs(card.GetLocalizedName(), scene.GetUnlockLevel());
	        }
	        preview.Load(card.Name, true);
        }
    }
}
