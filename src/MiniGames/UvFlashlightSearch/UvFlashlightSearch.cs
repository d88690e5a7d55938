/*
 * Runs a search in which the player moves a flashlight over a map, revealing a hidden picture
 * through a mask and finding a set number of places. _onInit builds the flashlight, one Label per
 * place and an alpha-mask material for the picture, and InitPuzzle, also run by _resetState, sets
 * the start state. The cursor, drag and inventory overrides move the flashlight between inventory,
 * cursor and scene, and _flashlightInScene tracks where it is. While it is active on the visible
 * map, _onUpdate feeds the mask offset to the material and the mask center to each label. Clicking
 * places counts finds until all are found and FinishPuzzle ends the puzzle.
 */
using System.Collections.Generic;
using UnityEngine;

using ObleNia;
using ObleNia.Scene.SceneItems;
using ObleNia.ResourceSystem;
using ObleNia.InputSystem;

using Game.Scene;

namespace MiniGames.UvFlashlightSearch
{
    public class UvFlashlightSearch : GameLocation
    {
        /// <summary>
        /// Number of places to find. _onInit creates exactly this many labels, and a win needs all
        /// of them marked.
        /// </summary>
        public int placesCount;
        /// <summary>
        /// Prefix of place item names. Place i, counted from 1, is looked up as this prefix plus i,
        /// so "place" gives place1, place2 and so on.
        /// </summary>
        public string strPlaceName;
        public SceneItemSprite map;
        public SceneItemSprite flashDeviceLie;
        /// <summary>
        /// Passed with markLimit to Label.Init and used nowhere else here.
        /// </summary>
        public float fullVisibleRadius;
        public float markLimit;
        /// <summary>
        /// When true the flashlight starts in the inventory and is put back there on focus loss.
        /// When false it starts in the scene.
        /// </summary>
        public bool flashlightInInventory;
        /// <summary>
        /// When true, each place also gets an ispyN effect item, which is played on a successful
        /// mark and skipped on solve.
        /// </summary>
        public bool markLabelWithEffect;

        SceneItemSprite _hiddenPicture;

        SceneItemText _text;
        string _localeText;

        /// <summary>
        /// Holds the cursor device, the mask item and the optional lying device that is shown when
        /// the flashlight is not in use.
        /// </summary>
        Flashligh _flashligh;
        List<Label> _labels;
        /// <summary>
        /// Count of places marked by clicking. It is compared with _labels.Count to detect the win.
        /// </summary>
        int _foundLabels;
        /// <summary>
        /// True while the flashlight is out of the inventory, whether on the cursor, lying or
        /// placed on the map. Clicks on places are only checked while it is true.
        /// </summary>
        bool _flashlightInScene;

        /// <summary>
        /// Per-renderer material of the hidden picture. It stays null when the AlphaMask material
        /// fails to load, and every shader update below is then skipped.
        /// </summary>
        Material _hpMaterial;
        /// <summary>
        /// Cached shader property id, so _onUpdate does not look the name up every frame.
        /// </summary>
        int _idOffsetMask;

        protected override void _onInit()
        {
            base._onInit();

            // Kept in a local because the mask sprite also feeds the material setup further down.
            SceneItemSprite flashMask = (SceneItemSprite)GetItem("flash_mask");
            _flashligh = new Flashligh(
                (SceneItemSprite)GetItem("flash_device"),
                flashMask,
                flashDeviceLie);

            // Label settings are static, so they are set once before any Label is built.
            Label.Init(fullVisibleRadius, markLimit);

            _labels = new List<Label>(placesCount);
            for (int i = 0; i < placesCount; ++i)
            {
                // Effect items are fetched only when markLabelWithEffect is set. Otherwise each
                // label gets null.
                SceneItemSprite effectItem = null;
                if (markLabelWithEffect)
                {
                    effectItem = (SceneItemSprite)GetItem("ispy" + (i + 1));
                }

                _labels.Add(new Label(
                    GetItem(strPlaceName + (i + 1)),
                    (SceneItemSprite)GetItem("marker" + (i + 1)),
                    effectItem));
            }
            
            // Formatted with the found count and the total in InitPuzzle and OnClickItem.
            _localeText = Locale.GetString("FORMAT_STR");
            _text = (SceneItemText)GetItem("text");
            _hiddenPicture = (SceneItemSprite)GetItem("hidden_picture");

            // The alpha-mask material is optional. If it does not load, the hidden picture keeps
            // its own material and _hpMaterial stays null.
            Material mat = AssetBundlesManager.Instance.Load<Material>("Assets/GameData/shaders/AlphaMask.mat");
            if(mat != null)
            {
                LoadedSprite ls = _hiddenPicture.GetComponent<GartevikSprite>().GetLoadedSprite;

                // Assigning Renderer.material and then reading it back gives a per-renderer
                // instance, so the properties set below affect only this picture.
                _hiddenPicture.GetComponent<Renderer>().material = mat;

                // When the loaded sprite's material keeps its alpha in a separate _AlphaTex, that
                // texture and the keyword are carried over to the new material.
                if (ls.spriteMaterial.IsKeywordEnabled("SEPARATE_ALPHA_ENABLED"))
                {
                    Texture hpAlphaTex = ls.spriteMaterial.GetTexture("_AlphaTex");

                    _hpMaterial = _hiddenPicture.GetComponent<Renderer>().material;
                    if (_hpMaterial != null)
                    {
                        _hpMaterial.EnableKeyword("SEPARATE_ALPHA_ENABLED");
                        _hpMaterial.SetTexture("_AlphaTex", hpAlphaTex);
                    }
                }
                else
                    _hpMaterial = _hiddenPicture.GetComponent<Renderer>().material;

                if (_hpMaterial != null)
                {
                    Rect spriteRect = _hiddenPicture.GetComponent<SpriteRenderer>().sprite.rect;
                    // Sprite rects are in texture pixels. They tell the shader where the picture,
                    // and below the mask, sit inside their textures.
                    _hpMaterial.SetVector("_MainTexRect", new Vector4(spriteRect.x, spriteRect.y, spriteRect.width, spriteRect.height));

                    Sprite maskSprite = flashMask.GetComponent<SpriteRenderer>().sprite;
                    Texture maskTex;
                    
                    // The choice follows the hidden picture's keyword. With separate alpha the
                    // mask's own _AlphaTex is used; otherwise the mask sprite's main texture is
                    // used.
                    if (ls.spriteMaterial.IsKeywordEnabled("SEPARATE_ALPHA_ENABLED"))
                        maskTex = flashMask.GetComponent<GartevikSprite>().GetLoadedSprite.spriteMaterial.GetTexture("_AlphaTex");
                    else
                        maskTex = maskSprite.texture;
                    _hpMaterial.SetTexture("_MaskTex", maskTex);

                    Rect maskRect = maskSprite.rect;
                    _hpMaterial.SetVector("_MaskTexRect", new Vector4(maskRect.x, maskRect.y, maskRect.width, maskRect.height));
                }
            }
            // Looked up whether or not the material loaded. It is only used when _hpMaterial is
            // not null.
            _idOffsetMask = Shader.PropertyToID("_OffsetMask");
            
            // Runs the same reset as _resetState, so a fresh location and a reset one start alike.
            InitPuzzle();
        }
        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }
        void InitPuzzle()
        {
            // The flashlight starts in the scene exactly when it is not configured to start in the
            // inventory.
            _flashligh.ResetFlashlight(flashlightInInventory);
            _flashlightInScene = !flashlightInInventory;

            for (int i = _labels.Count - 1; i >= 0; --i)
            {
                _labels[i].ResetLabel();
            }
            // Labels and the counter are reset before the text is written, so it shows zero found
            // out of the full count.
            _foundLabels = 0;

            _text.TextComponent.text = TextUtils.FArgs(_localeText, _foundLabels, _labels.Count);

            _hiddenPicture.Active = false;
            if (_hpMaterial != null)
            {
                // (2,2) uses the same units as the offset _onUpdate writes: mask position minus
                // picture position, divided by picture size. So it places the mask two picture
                // sizes away from the picture's position.
                _hpMaterial.SetVector(_idOffsetMask, new Vector4(2, 2, 0, 0));
            }
        }

        protected override void _onActivate()
        {
            base._onActivate();

            // Labels share a static animation handler, so it is set from this location each time
            // it activates.
            Label.InitLabelAnimationHandler(AnimationHandler);
        }

        protected override void _onFocus()
        {
            base._onFocus();

            // The cursor priority override is applied only while the map is showing. _onFocusLost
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

            // Cleanup runs only if the flashlight is out of the inventory and no lying device is
            // currently shown. That means the device is on the cursor or placed on the map.
            if (_flashlightInScene &&
                ((_flashligh.deviceLie != null && !_flashligh.deviceLie.Active) || _flashligh.deviceLie == null))
            {
                _flashligh.device.Active = false;
                _hiddenPicture.Active = false;
                for (int i = _labels.Count - 1; i >= 0; --i)
                {
                    _labels[i].HideLabel();
                }
                // In inventory mode the device returns to the inventory. Otherwise the lying
                // device is shown again, if one exists.
                if (flashlightInInventory)
                {
                    _flashlightInScene = false;
                    inventory.Add(_flashligh.device.Name);
                }
                else if(_flashligh.deviceLie != null)
                {
                    _flashligh.deviceLie.Active = true;
                }
            }
        }

        public override void SetItemOnCursor(ISceneItem item, bool hideChildren = true)
        {
            // Names are compared case-insensitively here and in the other handlers.
            if (string.Equals(item.Name, _flashligh.device.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                // Taking the device from the inventory onto the visible map shows the hidden
                // picture. When the device was already in the scene, the picture's state is left
                // as it is.
                if (!_flashlightInScene && map.Active)
                    _hiddenPicture.Active = true;

                // Puts the hot spot at the device's center, so the device is centered on the
                // pointer. Its children are kept visible while it is carried.
                item.HotSpot = 0.5f * item.Size;
                hideChildren = false;
            }

            base.SetItemOnCursor(item, hideChildren);
        }
        
        protected override bool OnClickWithItemOnCursor()
        {
            // A click with the flashlight on the visible map places it. Any other case falls to
            // the base handling.
            if (ItemOnCursor.NameEquals(_flashligh.device.Name) &&
                map.Active)
            {
                DropItemFromCursor();
                // Clamping follows the drop, so the placed device is kept within the location's
                // bounds.
                CheckFlashlightPosition();
                // Only the first placement from the inventory removes the device there. Later
                // moves within the scene leave the inventory alone.
                if (!_flashlightInScene)
                {
                    InventoryView.RemoveSelectedItem();
                    _flashlightInScene = true;
                }
                return true;
            }
            return base.OnClickWithItemOnCursor();
        }

        protected override bool OnClickItem(ISceneItem item)
        {
            // Base handling takes priority. Place clicks are only checked when the base did not
            // consume the click.
            if (base.OnClickItem(item))
                return true;

            bool stateChanged = false;
            if (_flashlightInScene)
            {
                int labelsCount = _labels.Count;
                for (int i = 0; i < labelsCount; ++i)
                {
                    if (string.Equals(item.Name, _labels[i].place.Name, System.StringComparison.OrdinalIgnoreCase))
                    {
                        // MarkLabel decides from the mask center whether this click counts. Only a
                        // true result raises the count, updates the text and plays the sound.
                        if (_labels[i].MarkLabel(_flashligh.MaskCenter()))
                        {
                            if (markLabelWithEffect)
                            {
                                _labels[i].LabelEffect();
                            }

                            _foundLabels++;
                            _text.TextComponent.text = TextUtils.FArgs(_localeText, _foundLabels, _labels.Count);
                            stateChanged = true;
                            SoundPlay("mark");
                        }
                        // At most one label is handled per click. The loop stops at the first name
                        // match, whether or not it was marked.
                        break;
                    }
                }

                // Checked after every place click while the flashlight is in the scene.
                // FinishPuzzle clears _flashlightInScene, which stops this block until the
                // flashlight is taken out again.
                if (_foundLabels == labelsCount)
                {
                    OnPuzzleWin();
                }
            }
            
            return stateChanged;
        }

        protected override void OnDragBegin(ISceneItem item)
        {
            base.OnDragBegin(item);

            // Any item selected in the inventory by click is sent back before a drag starts.
            if (InventoryView.HasItemSelectedByClick)
            {
                InventoryView.ReturnToInventoryItemOnCursor(false, true);
            }

            if (item == null)
                return;

            // Dragging the device itself puts it back on the cursor. Dragging the lying device,
            // only while the map is showing, swaps it for the device at the pointer and shows the
            // hidden picture.
            if(string.Equals(item.Name, _flashligh.device.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                SetItemOnCursor(_flashligh.device);
            }
            else if (map.Active &&
                    flashDeviceLie != null &&
                    string.Equals(item.Name, flashDeviceLie.Name, System.StringComparison.OrdinalIgnoreCase))
            {
                _hiddenPicture.Active = true;
                _flashligh.TakeDevice(InputManager.Instance.PointerPosition);
                SetItemOnCursor(_flashligh.device);
            }
        }
        protected override void OnDragEnd(ISceneItem item)
        {
            base.OnDragEnd(item);
            if (ItemOnCursor == null)
                return;

            // Only a carried flashlight is dropped and clamped on drag end. Other items keep the
            // base behaviour.
            if (ItemOnCursor.NameEquals(_flashligh.device.Name))
            {
                DropItemFromCursor();
                CheckFlashlightPosition();
            }
        }
        protected override bool OnClickWithItemOnCursorInInventory()
        {
            // Clicking the inventory with the flashlight stows it: it leaves the scene, the
            // picture hides and the device name is added back.
            if (ItemOnCursor.NameEquals(_flashligh.device.Name))
            {
                _flashlightInScene = false;
                _hiddenPicture.Active = false;
                inventory.Add(_flashligh.device.Name);
                return true;
            }
            return base.OnClickWithItemOnCursorInInventory();
        }


        protected override void _onUpdate()
        {
            base._onUpdate();

            if (_flashligh.device.Active &&
                map.Active)
            {
                if (_hpMaterial != null)
                {
                    // Normalizes the mask's offset by the picture size. For example, a mask at
                    // (300,200) and a picture at (100,100) with size (400,200) give (0.5,0.5).
                    Vector2 offset = _flashligh.mask.Position - _hiddenPicture.Position;
                    offset.x = offset.x / _hiddenPicture.Size.x;
                    offset.y = offset.y / _hiddenPicture.Size.y;

                    _hpMaterial.SetVector(_idOffsetMask,
                        new Vector4(offset.x, offset.y, 0, 0));
                }
                
                // Each label gets the current mask center and radius every frame while the lit map
                // is showing.
                for (int i = _labels.Count - 1; i >= 0; --i)
                {
                    _labels[i].CheckLabel(_flashligh.MaskCenter(), _flashligh.maskRadius);
                }
            }
        }

        public void ChangeFlashlightView()
        {
            GameCursor.OverrideItemOnCursorChoicePriority = invItem =>
                invItem.NameEquals(_flashligh.device.Name) ? InventoryItemChoicePriority.Scene
                                                            : InventoryItemChoicePriority.Default;
        }
        
        /// <summary>
        /// Clamps the device to the location: x stays in [-half width, Size.x - half width] and y
        /// in [half height, Size.y - full height]. For example, Size (1024,768) and a device of
        /// (100,80) give x in [-50,974] and y in [40,688].
        /// </summary>
        protected void CheckFlashlightPosition()
        {
            Vector2 devicePos = _flashligh.device.Position;
            Vector2 deviceSizeHalf = _flashligh.device.Size * 0.5f;

            if(devicePos.x < -deviceSizeHalf.x)
            {
                devicePos.x = -deviceSizeHalf.x;
            }
            else if (devicePos.x > (Size.x - deviceSizeHalf.x))
            {
                devicePos.x = (Size.x - deviceSizeHalf.x);
            }

            if (devicePos.y < deviceSizeHalf.y)
            {
                devicePos.y = deviceSizeHalf.y;
            }
            else if (devicePos.y > Size.y - 2 * deviceSizeHalf.y)
            {
                devicePos.y = Size.y - 2 * deviceSizeHalf.y;
            }

            _flashligh.device.Position = devicePos;
        }
        private void OnPuzzleWin()
        {
            FinishPuzzle();
            // The Lua hook runs only on a win by play. _solve calls FinishPuzzle directly and
            // skips it.
            LuaHelper.CallFunction("extern_OnPuzzleSolved");
        }

        protected override void _solve()
        {
            // The cursor is emptied first: quest items are removed from it and other items are
            // dropped.
            if (IsItemOnCursor())
            {
                if (ItemOnCursor.IsQuestItem)
                {
                    GameCursor.RemoveItem();
                }
                else
                {
                    DropItemFromCursor();
                }
            }

            // Every label is marked without a position, with its effect skipped. _foundLabels and
            // the text are left unchanged.
            for (int i = _labels.Count - 1; i >= 0; --i)
            {
                Label lab = _labels[i];

                if (markLabelWithEffect)
                {
                    lab.SkipLabelEffect();
                }

                lab.MarkLabel();
            }

            FinishPuzzle();
        }

        private void FinishPuzzle()
        {
            _hiddenPicture.Active = false;
            _flashlightInScene = false;
            int index = inventory.IndexOf(_flashligh.device.Name);
            _flashligh.PutDevice();

            // With a lying device, the flashlight ends on the map and any inventory copy is
            // removed. Without one, it ends in the inventory and is added only if it is not there
            // yet.
            if (flashDeviceLie != null)
            {
                SoundPlay("put_flash");
                if(index != -1)
                {
                    inventory.Remove(index);
                }
            }
            else if(index == -1)
            {
                inventory.Add(_flashligh.device.Name);
            }
        }

    }
}
