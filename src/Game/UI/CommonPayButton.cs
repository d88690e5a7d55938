/*
 * Pay button that shows a label plus an optional cost and currency icon, and can fade its color
 * block, label, cost text and icon together by one alpha factor. SetAlpha captures each original
 * color on its first call and always scales from those originals, so repeated fades do not
 * compound.
 */
using Game.Helpers;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI
{
    [AddComponentMenu("UI/HA/CommonPayButton")]
    public class CommonPayButton : GartevikButton
    {
        [SerializeField]
        protected Text          mainTextObj;
        [SerializeField]
        protected Text          costTextObj;
        [SerializeField]
        protected GartevikImage    imageObj;

        #region Internal vars
        /// <summary>
        /// Nullable so that no value means the original has not been captured yet. Once set they
        /// are never refreshed, so color changes made elsewhere afterwards are overwritten by the
        /// next SetAlpha.
        /// </summary>
        ColorBlock?     _defaultClorBlock   = null;
        Color?          _defaultMainTextObjColor  = null;
        Color?          _defaultCostTextObjColor  = null;
        Color?          _defaultImageObjColor     = null;
        #endregion
           
        /// <summary>
        /// With the default arguments value is 0, so the cost text and icon are hidden and only the
        /// label shows.
        /// </summary>
        public void SetParams(string mainText, CurrencyType currencyType = CurrencyType.Unknown, int value = 0)
        {
            this.mainTextObj.text = mainText;
            this.SetParams(currencyType, value);
        }

        public void SetParams(CurrencyType currencyType, int value)
        {
            // Zero or negative values hide the cost text and icon. currencyType is used only for
            // positive values, as a key into Constants.Currency for the icon name.
            if (value > 0) {
                costTextObj.gameObject.SetActive(true);
                imageObj.gameObject.SetActive(true);
                this.costTextObj.text = Helpers.Tools.NumberToString(value);
                imageObj.SetSprite(Constants.Currency[currencyType].IconName, "common", ObleNia.ResourceSystem.ResourceType.UISprite);
            } else {
                costTextObj.gameObject.SetActive(false);
                imageObj.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Changes only the text. It does not show the cost objects if an earlier SetParams hid
        /// them.
        /// </summary>
        public void SetValue(int value)
        {
            this.costTextObj.text = Helpers.Tools.NumberToString(value);
        }

        public void SetAlpha(float alpha)
        {
            if (!_defaultClorBlock.HasValue) {
                _defaultClorBlock = colors;
            }
            // Example: original normal alpha 1, SetAlpha(0.5) gives 0.5, and a second
            // SetAlpha(0.5) still gives 0.5, not 0.25; SetAlpha(1) restores the originals. Only
            // these four tint colors are scaled, and the rest of the block keeps its captured
            // values.
            ColorBlock final = _defaultClorBlock.Value;
            Color color = final.disabledColor;
            color.a *= alpha;
            final.disabledColor = color;
            color = final.highlightedColor;
            color.a *= alpha;
            final.highlightedColor = color;
            color = final.normalColor;
            color.a *= alpha;
            final.normalColor = color;
            color = final.pressedColor;
            color.a *= alpha;
            final.pressedColor = color;
            colors = final;

            if (!_defaultMainTextObjColor.HasValue) {
                _defaultMainTextObjColor = this.mainTextObj.color;
            }
            color = _defaultMainTextObjColor.Value;
            color.a *= alpha;
            this.mainTextObj.color = color;

            if (!_defaultCostTextObjColor.HasValue) {
                _defaultCostTextObjColor = this.costTextObj.color;
            }
            color = _defaultCostTextObjColor.Value;
            color.a *= alpha;
            this.costTextObj.color = color;

            if (!_defaultImageObjColor.HasValue) {
                _defaultImageObjColor = this.imageObj.color;
            }
            color = _defaultImageObjColor.Value;
            color.a *= alpha;
            this.imageObj.color = color;
        }
    }
}
