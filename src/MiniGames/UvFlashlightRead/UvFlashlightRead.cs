/*
 * Runs a puzzle in which the player moves a flashlight over a map to reveal a hidden text sprite,
 * scoring how much of a grid of marks laid over that text the light has swept. _onInit builds the
 * mark grid, and InitPuzzle (also run on reset) puts the hidden text on a masking material fed
 * with the mask sprite's texture and rect. Input handlers move the device between inventory,
 * cursor and scene, keeping _flashlightInScene in step and clamping the device inside the location
 * after each drop. Each update passes the mask offset to the shader, checks every mark and
 * refreshes the percentage text. Reaching finishViewPart calls FinishPuzzle, which restores the
 * sprite's own material and parks the flashlight.
 */
using UnityEngine;
using MiniGames.UvFlashlightSearch;
using ObleNia.Scene.SceneItems;
using ObleNia;
using ObleNia.InputSystem;
using ObleNia.Scene;
using ObleNia.ResourceSystem;

namespace MiniGames.UvFlashlightRead
{

    public class UvFlashlightRead : Game.Scene.GameLocation
    {
        public SceneItemSprite map;
        public SceneItemSprite flashDeviceLie;
        private SceneItemSprite _hiddenText;
        private SceneItemText _text;
        
        public int horMarkCount;
        public int vertMarkCount;
        /// <summary>
        /// Owns the device, its light mask and the optional lying copy, and supplies the mask
        /// centre and radius used to test marks.
        /// </summary>
        private Flashligh _flashligh;
        
        /// <summary>
        /// Format string from the locale, filled with a percentage each time the progress text is
        /// refreshed.
        /// </summary>
        private string _localeText;
        /// <summary>
        /// Cached shader property ID, so the per-frame SetVector call avoids a string lookup.
        /// </summary>
        private int _idOffsetMask;
        private System.Collections.Generic.List<Mark> _marks;
        /// <summary>
        /// Percentage of marks found, floored to a whole number in 0..100 and compared directly
        /// against finishViewPart.
        /// </summary>
        private float _viewPart;
        public float finishViewPart;
        public bool flashlightInInventory;
        /// <summary>
        /// True while the device is out of the inventory and belongs to the scene; it decides
        /// whether dropping or leaving must give the item back to the inventory.
        /// </summary>
        private bool _flashlightInScene;
        /// <summary>
        /// Per-renderer material instance that receives the mask offset; it stays null when the
        /// AlphaMask material fails to load, which turns off the shader updates in _onUpdate.
        /// </summary>
        private Material _htMaterial;

        protected override void _onInit()
        {
            base._onInit();
            
            _flashligh = new Flashligh((SceneItemSprite) GetItem("flash_device"), (SceneItemSprite) GetItem("flash_mask"), flashDeviceLie);
            _hiddenText = (SceneItemSprite) GetItem("hidden_text");
            // The marks form a grid of horMarkCount columns by vertMarkCount rows; both counts
            // need to be at least 2, or the spacing below divides by zero.
            int marksCount = horMarkCount * vertMarkCount;
            _marks = new System.Collections.Generic.List<Mark>(marksCount);
            Vector2 texSimplePos = _hiddenText.Position;
            // The spacing spans the whole size, so the outer marks sit on the edges; with 3
            // columns over a width of 300, dx is 150 and the marks sit at x offsets 0, 150 and
            // 300.
            float dx = _hiddenText.Size.x / (horMarkCount - 1);
            float dy = _hiddenText.Size.y / (vertMarkCount - 1);

            for (int i = 0; i < marksCount; i++)
            {
                // Index i maps row-major: column i % horMarkCount, row i / horMarkCount; with 3
                // columns, i = 4 gives column 1, row 1.
                _marks.Add(new Mark(new Vector2(texSimplePos.x + i % horMarkCount * dx, texSimplePos.y + i / horMarkCount * dy)));
            }

            _localeText = Locale.GetString("FORMAT_STR");
            _text = (SceneItemText) GetItem("text");
            _idOffsetMask = Shader.PropertyToID("_OffsetMask");
            // Runs after _text and _idOffsetMask are set, because InitPuzzle writes to both.
            InitPuzzle();
        }

        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }

        private void InitPuzzle()
        {
            _flashligh.ResetFlashlight(flashlightInInventory);
            // A flashlight that is not started from the inventory counts as lying in the scene.
            _flashlightInScene = !flashlightInInventory;

            for (int i = _marks.Count - 1; i >= 0 ; i--)
            {
                _marks[i].ResetMark();
            }

            _viewPart = 0f;
            // Progress text starts at 0 percent.
            _text.TextComponent.text = TextUtils.FArgs(_localeText, _viewPart);
            _hiddenText.Active = false;
            SceneItemSprite mask = _flashligh.mask;
            LoadedSprite htLoadedSprite = _hiddenText.GetComponent<GartevikSprite>().GetLoadedSprite;
            
            // The hidden text is drawn through this masking material while the puzzle runs;
            // FinishPuzzle puts the sprite's own material back.
            Material puzzMaterial = AssetBundlesManager.Instance.Load<Material>("Assets/GameData/shaders/AlphaMask.mat");
            if (puzzMaterial != null)
            {
                _hiddenText.GetComponent<Renderer>().material = puzzMaterial;
                // When the sprite stores alpha in a separate texture, that texture and the keyword
                // are copied onto the new material so transparency still renders.
                if (htLoadedSprite.spriteMaterial.IsKeywordEnabled("SEPARATE_ALPHA_ENABLED"))
                {
                    var alpha = htLoadedSprite.spriteMaterial.GetTexture("_AlphaTex");
                    // Reading Renderer.material gives this renderer its own material instance, so
                    // the per-frame parameter changes do not touch the shared asset.
                    _htMaterial = _hiddenText.GetComponent<Renderer>().material;
                    if (_htMaterial != null)
                    {
                        _htMaterial.EnableKeyword("SEPARATE_ALPHA_ENABLED");
                        _htMaterial.SetTexture("_AlphaTex", alpha);
                    }
                }
                else
                {
                    _htMaterial = _hiddenText.GetComponent<Renderer>().material;
                }

                if (_htMaterial != null)
                {
                    var sprite = _hiddenText.GetComponent<SpriteRenderer>().sprite;
                    var htRect = sprite.rect;
                    // Sprite rects are in texture pixels; the shader gets the sub-rects of the
                    // hidden text and the mask inside their atlas textures.
                    _htMaterial.SetVector("_MainTexRect", new Vector4(htRect.x, htRect.y, htRect.width, htRect.height));
                    
                    var maskSprite = mask.GetComponent<SpriteRenderer>().sprite;
                    var mRect = maskSprite.rect;
                    // With separate alpha, the mask's own alpha texture serves as the mask;
                    // otherwise the mask sprite's main texture does.
                    _htMaterial.SetTexture("_MaskTex", htLoadedSprite.spriteMaterial.IsKeywordEnabled("SEPARATE_ALPHA_ENABLED") ? mask.GetComponent<GartevikSprite>().GetLoadedSprite.spriteMaterial.GetTexture("_AlphaTex") : maskSprite.texture);
                    _htMaterial.SetVector("_MaskTexRect", new Vector4(mRect.x, mRect.y, mRect.width, mRect.height));

                    // Starts the mask offset at two full hidden-text sizes in the normalized units
                    // _onUpdate uses, until the first update sets the real offset.
                    _htMaterial.SetVector(_idOffsetMask, new Vector4(2f, 2f, 0f, 0f));
                }
            }
        }

        protected override void _onFocus()
        {
            base._onFocus();

            // The cursor priority override is installed only while the map is shown; _onFocusLost
            // clears it.
            if (map.Active)
            {
                ChangeFlashlightView();
            }
        }

        protected override void _onFocusLost()
        {
            base._onFocusLost();

            GameCursor.OverrideItemOnCursorChoicePriority = null;

            // Acts only when the flashlight belongs to the scene and no lying copy is showing,
            // that is, while the device is in use and not parked.
            if (_flashlightInScene && ((_flashligh.deviceLie != null && !_flashligh.deviceLie.Active) || _flashligh.deviceLie == null))
            {
                _flashligh.device.Active = false;
                _hiddenText.Active = false;

                // A flashlight that came from the inventory goes back there; otherwise the lying
                // copy reappears in its place.
                if (flashlightInInventory)
                {
                    _flashlightInScene = false;
                    inventory.Add(_flashligh.device.Name, false);
                }
                else
                {
                    if (_flashligh.deviceLie != null)
                    {
                        _flashligh.deviceLie.Active = true;
                    }
                }
            }
        }

        public override void SetItemOnCursor(ISceneItem item, bool hideChildren = true)
        {
            // Names are compared without regard to case, as in the other handlers.
            if (string.Equals(item.Name, _flashligh.device.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                // The hidden text is shown when the device is picked up from the inventory over
                // the map; pickups from the scene show it in OnDragBegin instead.
                if (!_flashlightInScene && map.Active)
                {
                    _hiddenText.Active = true;
                }

                // Centres the hot spot, so the device is held by its middle.
                item.HotSpot = 0.5f * item.Size;
                // Overrides the caller's argument so the device's child items stay visible while
                // it is carried.
                hideChildren = false;
            }

            base.SetItemOnCursor(item, hideChildren);
        }

        protected override bool OnClickWithItemOnCursor()
        {
            if (ItemOnCursor.NameEquals(_flashligh.device.Name) && map.Active)
            {
                // Dropping is followed by clamping, so the device cannot be left outside the
                // location.
                DropItemFromCursor(CursorItemDropTypes.Drop);
                CheckFlashlightPosition();

                if (!_flashlightInScene)
                {
                    // The first placement from the inventory takes the item out of the inventory
                    // view and marks it as owned by the scene.
                    InventoryView.RemoveSelectedItem();
                    _flashlightInScene = true;
                }

                // Returning true consumes the click, so the base handler does not act on it as
                // well.
                return true;
            }

            return base.OnClickWithItemOnCursor();
        }

        protected override void OnDragBegin(ISceneItem item)
        {
            base.OnDragBegin(item);
            // An inventory item picked up by a click is returned first, so the drag does not start
            // with another item already on the cursor.
            if (InventoryView.HasItemSelectedByClick)
            {
                InventoryView.ReturnToInventoryItemOnCursor(false, true);
            }
            
            if (item == null)
                return;
            
            if (string.Equals(item.Name, _flashligh.device.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                SetItemOnCursor(_flashligh.device);
            }
            else if (map.Active && flashDeviceLie != null && string.Equals(item.Name, flashDeviceLie.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                _hiddenText.Active = true;
                _flashligh.TakeDevice(InputManager.Instance.PointerPosition);
                SetItemOnCursor(_flashligh.device);
            }
        }

        protected override void OnDragEnd(ISceneItem item)
        {
            base.OnDragEnd(item);

            if (ItemOnCursor == null)
                return;
            
            if (ItemOnCursor.NameEquals(_flashligh.device.Name))
            {
                DropItemFromCursor(CursorItemDropTypes.Drop);
                CheckFlashlightPosition();
            }
        }

        protected override bool OnClickWithItemOnCursorInInventory()
        {
            if (ItemOnCursor.NameEquals(_flashligh.device.Name))
            {
                // Putting the device into the inventory hides the revealed text and hands
                // ownership back to the inventory.
                _flashlightInScene = false;
                _hiddenText.Active = false;

                inventory.Add(_flashligh.device.Name, false);
                return true;
            }

            return base.OnClickWithItemOnCursorInInventory();
        }

        protected override void _onUpdate()
        {
            base._onUpdate();
            
            // Progress is counted only while the device is out and the map is shown.
            if (_flashligh.device.Active && map.Active)
            {
                if (_htMaterial != null)
                {
                    // The offset is normalized by the hidden text size; a mask 50 units right of a
                    // 200-wide text gives an x of 0.25.
                    var offsetMask = (_flashligh.mask.Position - _hiddenText.Position);
                    offsetMask.x /= _hiddenText.Size.x;
                    offsetMask.y /= _hiddenText.Size.y;
                    _htMaterial.SetVector(_idOffsetMask, new Vector4(offsetMask.x, offsetMask.y, 0f, 0f));
                }

                int marksCount = _marks.Count;
                
                for (int i = 0; i < marksCount; i++)
                {
                    // The mask centre and radius are recomputed and passed to every mark each
                    // frame.
                    _marks[i].Check(_flashligh.MaskCenter(), _flashligh.maskRadius);
                }

                int foundMarks = 0;

                for (int i = 0; i < marksCount; i++)
                {
                    if (_marks[i].isFound)
                        foundMarks++;
                }
                
                // The value is floored to a whole percent: 5 of 12 marks gives 500 / 12 = 41.67,
                // which becomes 41.
                _viewPart = Mathf.FloorToInt(foundMarks * 100f / marksCount);
                // Rescales progress so the text reads 100 at the finish threshold; with _viewPart
                // 41 and finishViewPart 80 it shows 51, and it is clamped to 0..100.
                int viewPartToChange = Mathf.FloorToInt(Mathf.Clamp(_viewPart * 100f / finishViewPart, 0f, 100f));
                _text.TextComponent.text = TextUtils.FArgs(_localeText, viewPartToChange);

                // Checked every frame while the device is out, so the win fires as soon as the
                // threshold is met.
                if (_viewPart >= finishViewPart)
                {
                    OnPuzzleWin();
                }
            }
        }

        public void ChangeFlashlightView()
        {
            // While installed, the flashlight takes the Scene choice priority and every other
            // inventory item keeps Default.
            GameCursor.OverrideItemOnCursorChoicePriority = delegate(IInventoryItem invItem)
            {
                return invItem.NameEquals(_flashligh.device.Name)
                    ? InventoryItemChoicePriority.Scene
                    : InventoryItemChoicePriority.Default;
            };
        }

        protected void CheckFlashlightPosition()
        {
            Vector2 pos = _flashligh.device.Position;
            Vector2 deviceHalfSize = _flashligh.device.Size * 0.5f;
            
            // Keeps the device inside the location: x may run from minus half the width to Size.x
            // minus half the width, y from half the height to Size.y minus the full height; a 100
            // by 60 device in a 1000 by 800 location gets x in [-50, 950] and y in [30, 740].
            if (pos.x < -deviceHalfSize.x)
            {
                pos.x = -deviceHalfSize.x;
            }
            else if (pos.x > Size.x - deviceHalfSize.x)
            {
                pos.x = Size.x - deviceHalfSize.x;
            }
            
            if (pos.y < deviceHalfSize.y)
            {
                pos.y = deviceHalfSize.y;
            }
            else if (pos.y > Size.y - 2f * deviceHalfSize.y)
            {
                pos.y = Size.y - 2f * deviceHalfSize.y;
            }

            _flashligh.device.Position = pos;
        }

        void OnPuzzleWin()
        {
            FinishPuzzle();
            // Only a win earned in play calls the Lua callback; _solve finishes the puzzle without
            // it.
            LuaHelper.CallFunction("extern_OnPuzzleSolved");
        }

        protected override void _solve()
        {
            FinishPuzzle();
        }

        void FinishPuzzle()
        {
            _hiddenText.Active = true;
            // Puts the sprite's own material back, so the whole text shows without the mask.
            _hiddenText.GetComponent<Renderer>().material = _hiddenText.GetComponent<GartevikSprite>().GetLoadedSprite.spriteMaterial;

            _flashlightInScene = false;

            // Clears the cursor: quest items are removed outright, any other item goes back to its
            // origin inactive.
            if (IsItemOnCursor())
            {
                if (ItemOnCursor.IsQuestItem)
                {
                    GameCursor.RemoveItem();
                }
                else
                {
                    DropItemFromCursor(CursorItemDropTypes.DropToOriginAsInactive);
                }
            }

            // The inventory index is read before PutDevice changes the scene.
            int flashInvIndex = inventory.IndexOf(_flashligh.device.Name);
            _flashligh.PutDevice();

            // With a lying copy the flashlight ends up parked in the scene and leaves the
            // inventory; without one it is made sure to be in the inventory.
            if (flashDeviceLie != null)
            {
                SoundPlay("put_flash");
                if (flashInvIndex != -1)
                {
                    inventory.Remove(flashInvIndex);
                }
            }
            else if (flashInvIndex == -1)
            {
                inventory.Add(_flashligh.device.Name, false);
            }
        }
    }
}
