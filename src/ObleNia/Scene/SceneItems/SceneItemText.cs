using System;
using UnityEngine;

using ObleNia.UI;

namespace ObleNia.Scene.SceneItems
{
    /// <summary>
    /// The required and fetched component is GartevikText. Size reads its rect
    /// transform.
    /// </summary>
    [RequireComponent(typeof(GartevikText))]
    public class SceneItemText : SceneItemAbstract
    {
        private GartevikText _gartevikText;

        public SceneItemText()
        {
        }

        public GartevikText TextComponent
        {
            get
            {
                return _gartevikText;
            }
        }

        public override SceneItemType Type
        {
            get
            {
                return SceneItemType.Text;
            }
        }

        public override Vector2 Size
        {
            get
            {
                // For example, sizeDelta (200,50) at scale (0.5,1) gives (100,50); TextComponent
                // is null until OrderedInit runs.
                var textSize = (TextComponent as GartevikText).rectTransform.sizeDelta;
                return new Vector2(textSize.x * Scale.x, textSize.y * Scale.y);
            }
        }

        public override void OrderedInit()
        {
            base.OrderedInit();
            _gartevikText = GetComponent<GartevikText>();
        }
    }
}
