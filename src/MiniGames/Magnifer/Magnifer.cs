/*
 * Runs a two-stage puzzle: the player drags a manuscript under a fixed magnifier circle and
 * presses a shoot button to find fragments, then rotates a series of prints to target angles. A
 * larger copy of the manuscript is drawn through a shader whose offset follows each pointer move,
 * so the glass shows the enlarged area beneath it. Each shot marks at most one fragment and
 * refreshes the counter text. _curPrint is -1 in the first stage; CombinePrints starts the prints,
 * whose rotation is driven by pointer listeners, and the last print fades the scene and calls Lua.
 */
using System.Collections.Generic;
using Game.Helpers;
using Game.Scene;
using ObleNia;
using ObleNia.InputSystem;
using ObleNia.ResourceSystem;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.Magnifer
{
    public class Magnifer : GameLocation
    {
        /// <summary>
        /// Name of the small manuscript sprite; the enlarged copy is found under the same name with
        /// _big appended.
        /// </summary>
        public string manuscriptName;
        public int fragmentsCount;
        /// <summary>
        /// Maximum distance in scene units between a fragment's centre and the magnifier centre for
        /// a shot to count that fragment.
        /// </summary>
        public float fragmentRadius;

        /// <summary>
        /// Up to four percentages (width, width, height, height); the Manuscript constructor turns
        /// them into drag limits.
        /// </summary>
        public List<float> manuscriptBorders;

        public float flashTime;

        public float printFlyTime;
        /// <summary>
        /// Target angle in degrees for each print index; a release within printAngleTolerance of it
        /// snaps the print and moves on.
        /// </summary>
        public List<float> printAngles;
        public float printAngleTolerance;
        /// <summary>
        /// Within this distance of the print centre, rotation stops and the print is released,
        /// because the pointer angle is unstable near the centre.
        /// </summary>
        public float printDeadZoneRadius;

        public float finalFadeTime;

        private Manuscript _manuscript;
        private List<SceneItemSprite> _prints;

        private SceneItemText _text;
        private string _localeText;

        /// <summary>
        /// Centre of the magnifier mask in scene coordinates; it is used by the fragment checks and
        /// as the shader's glass centre.
        /// </summary>
        private Vector2 _centerMagniferMask;

        private SceneItemMask _shootButton;
        private SceneItemSprite _flash;

        private SceneItemColorRect _fader;

        /// <summary>
        /// -1 in the manuscript stage, then the index of the print on screen, and equal to the
        /// print count once all prints are done.
        /// </summary>
        private int _curPrint;

        /// <summary>
        /// Pointer angle around the print centre at the last applied step, so each update rotates
        /// only by the change since then.
        /// </summary>
        private float _printLastAngle;
        private bool _printIsRotate;

        private Material _material;
        /// <summary>
        /// Cached id of the _SmallOffset shader property, which is set on every pointer move
        /// without a string lookup.
        /// </summary>
        private int _idSmallOffset;

        private PolygonsController _polygonsController;

        /// <summary>
        /// Last pointer position seen by _onUpdate, so frames where the pointer has not moved do no
        /// work.
        /// </summary>
        private Vector2 _lastPointerPosition;

        protected override void _onInit()
        {
            base._onInit();

            var magniferMask = (SceneItemRect) GetItem("@magnifier_mask");
            _centerMagniferMask = magniferMask.Position + 0.5f * magniferMask.Size;

            _shootButton = (SceneItemMask) GetItem("#p_shoot_button");
            _flash = (SceneItemSprite) GetItem("flash");
            _fader = (SceneItemColorRect) GetItem("@fader");

            var fragments = new List<SceneItemRect>(fragmentsCount);
            for (var i = 0; i < fragmentsCount; i++)
            {
                fragments.Add((SceneItemRect) GetItem("@fragment" + (i + 1)));
            }

            var smallM = (SceneItemSprite) GetItem(manuscriptName);
            var bigM = (SceneItemSprite) GetItem(manuscriptName + "_big");

            // Fragment positions are taken relative to where the manuscript sits now, at its
            // layout position.
            _manuscript = new Manuscript(smallM, bigM, fragments, _centerMagniferMask, fragmentRadius,
                manuscriptBorders, Size);

            _localeText = Locale.GetString("FORMAT_STR");
            _text = (SceneItemText) GetItem("text");
            {
                var ls = bigM.GameObject.GetComponent<GartevikSprite>().GetLoadedSprite;
                // If this material does not load, _material stays null and the lens offset is
                // never updated; the rest of the puzzle runs the same.
                var mat = AssetBundlesManager.Instance.Load<Material>("Assets/GameData/shaders/Magnifer.mat");
                if (mat != null)
                {
                    // Reading Renderer.material after this gives the renderer's own instance, so
                    // the properties set below affect only the big manuscript.
                    bigM.GameObject.GetComponent<Renderer>().material = mat;

                    // When the loaded sprite keeps its alpha in a separate texture, that texture
                    // and keyword are copied to the new material, which otherwise would lack that
                    // alpha texture.
                    if (ls.spriteMaterial.IsKeywordEnabled("SEPARATE_ALPHA_ENABLED"))
                    {
                        var t = ls.spriteMaterial.GetTexture("_AlphaTex");

                        _material = bigM.GameObject.GetComponent<Renderer>().material;
                        if (_material != null)
                        {
                            _material.EnableKeyword("SEPARATE_ALPHA_ENABLED");
                            _material.SetTexture("_AlphaTex", t);
                        }
                    }
                    else
                    {
                        _material = bigM.GameObject.GetComponent<Renderer>().material;
                    }

                    if (_material != null)
                    {
                        var s = bigM.GameObject.GetComponent<SpriteRenderer>().sprite;
                        var rt = s.rect;
                        _material.SetVector("_MainTexRect", new Vector4(rt.x, rt.y, rt.width, rt.height));
                        var s2 = smallM.GameObject.GetComponent<SpriteRenderer>().sprite;
                        var rt2 = s2.rect;

                        // Ratio of small to big sprite width in texture pixels; 400 against 1600
                        // gives 0.25.
                        _material.SetFloat("_Ratio", rt2.width / rt.width);
                        // Glass radius as a fraction of the big manuscript's width.
                        _material.SetFloat("_GlassRadius", 0.5f * magniferMask.Size.x / bigM.Size.x);

                        // Magnifier centre relative to the big manuscript, divided by its size:
                        // centre (500,300), position (100,100) and size (800,400) give (0.5,0.5).
                        var v = (Vector3) (_centerMagniferMask - bigM.Position);
                        v.x = v.x / bigM.Size.x;
                        v.y = v.y / bigM.Size.y;
                        _material.SetVector("_GlassCenterOffset", new Vector4(v.x, v.y, 0, 0));
                    }
                }
            }

            _idSmallOffset = Shader.PropertyToID("_SmallOffset");

            _prints = new List<SceneItemSprite>(fragmentsCount);
            for (var i = 0; i < fragmentsCount; i++)
            {
                _prints.Add((SceneItemSprite) GetItem("print" + (i + 1)));
            }

            _polygonsController = GetComponent<PolygonsController>();

            InitPuzzle();
        }

        protected override void _resetState()
        {
            base._resetState();

            InitPuzzle();
        }

        private void InitPuzzle()
        {
            // Returns to the manuscript stage: the flash is invisible, the fader off, the
            // manuscript hidden with no fragments found, the counter set but hidden, and every
            // print hidden and non-interactive.
            _flash.Alpha = 0;
            _fader.Active = false;

            _manuscript.ResetManuscript();

            _text.TextComponent.text =
                TextUtils.FArgs(_localeText, _manuscript.foundFragmentsCount, fragmentsCount);
            _text.Active = false;

            for (var i = _prints.Count - 1; i >= 0; i--)
            {
                var print = _prints[i];
                print.Active = false;
                print.Disabled = true;
            }

            _curPrint = -1;
            _printIsRotate = false;
        }
        
        protected override void _onActivate()
        {
            base._onActivate();

            // Pointer events drive print rotation; they are removed on deactivate so the location
            // stops reacting while inactive.
            InputManager.Events.OnPointerDownEvent.AddListener(OnPointerDown);
            InputManager.Events.OnPointerUpEvent.AddListener(OnPointerUp);
        }

        protected override void _onDeactivate()
        {
            base._onDeactivate();

            InputManager.Events.OnPointerDownEvent.RemoveListener(OnPointerDown);
            InputManager.Events.OnPointerUpEvent.RemoveListener(OnPointerUp);
        }

        protected override void OnDragBegin(ISceneItem item)
        {
            base.OnDragBegin(item);

            // Only the small manuscript can be dragged, and only in the manuscript stage; the grab
            // offset keeps the same point under the pointer.
            if (_curPrint < 0 && item != null)
            {
                if (string.Equals(item.Name, _manuscript.manuscript.Name,
                    System.StringComparison.InvariantCultureIgnoreCase))
                {
                    _manuscript.StartMove(InputManager.Instance.PointerPosition);
                }
            }
        }

        protected override void OnDragEnd(ISceneItem item)
        {
            base.OnDragEnd(item);

            if (_curPrint < 0)
            {
                // After this, Move does nothing until the next StartMove.
                _manuscript.StopMove();
            }
        }

        protected override bool OnClickItem(ISceneItem item)
        {
            if (base.OnClickItem(item)) return true;

            if (string.Equals(item.Name, _shootButton.Name,
                System.StringComparison.InvariantCultureIgnoreCase))
            {
                // Every press flashes from full to zero alpha over flashTime and plays the camera
                // sound, even when no fragment is found.
                _flash.Alpha = 1f;
                var animation = LeanTween.value(_flash.GameObject, x => { _flash.Alpha = x; }, _flash.Alpha, 0,
                    flashTime);
                AnimationHandler.RegisterEx(animation);

                SoundPlay("camera", 1f);

                if (_manuscript.manuscript.Active)
                {
                    // CheckFragments marks at most one fragment per shot; the text is refreshed
                    // only when one was found.
                    if (_manuscript.CheckFragments())
                    {
                        _text.TextComponent.text = TextUtils.FArgs(_localeText, _manuscript.foundFragmentsCount,
                            fragmentsCount);
                        SoundPlay("seal_fragment_found", 1f);

                        if (_manuscript.foundFragmentsCount == fragmentsCount)
                        {
                            AllFrafmentsFound();
                        }
                    }
                }
                else
                {
                    // Shots taken before the manuscript is shown open a conversation instead.
                    PopupConversation.Start("NoScroll", LuaHelper);
                }

                return true;
            }


            return false;
        }

        protected void OnPointerDown(Vector2 position)
        {
            // Rotation starts only when the press lands on the current print's polygon, and the
            // starting angle is the pointer's angle around the print centre.
            if (_curPrint >= 0 && _curPrint < _prints.Count)
            {
                var print = _prints[_curPrint];
                if (_polygonsController.IsIntersectWithTouch(position, print.Id))
                {
                    _printIsRotate = true;
                    _printLastAngle = Helper.FindAngle(print.Position + 0.5f * print.Size, position);

                    SoundPlay("print_grab", 1f);
                }
            }
        }

        protected void OnPointerUp(Vector2 position)
        {
            // Also reached from _onUpdate when the pointer enters the dead zone; a release within
            // tolerance snaps the print to its exact target angle and brings the next one.
            if (_printIsRotate)
            {
                _printIsRotate = false;
                var print = _prints[_curPrint];
                // The difference wraps around 0/360, so a target near 0 matches angles near
                // 360.
                if (Mathf.Abs(Mathf.DeltaAngle(print.Angle, printAngles[_curPrint])) < printAngleTolerance)
                {
                    print.SetAngleSelf(0.5f * Vector2.one, printAngles[_curPrint]);
                    NextPrint();

                    SoundPlay("seal_fragment_found", 1f);
                }
                else
                {
                    SoundPlay("print_release", 1f);
                }
            }
        }

        protected override void _onUpdate()
        {
            base._onUpdate();

            var curPosition = InputManager.Instance.PointerPosition;
            // Nothing is done while the pointer is still, which also means the dead-zone release
            // fires only on a move.
            if (curPosition.Equals(_lastPointerPosition)) return;

            _lastPointerPosition = curPosition;

            if (_curPrint < 0)
            {
                // Move changes the manuscript only while a drag is active. The shader offset is
                // the small manuscript's position minus the big one's, divided by the big size, so
                // the glass shows the matching area.
                _manuscript.Move(curPosition);

                if (_material != null)
                {
                    var v = (Vector4) (_manuscript.manuscript.Position - _manuscript.bigManuscript.Position);
                    v.x = v.x / _manuscript.bigManuscript.Size.x;
                    v.y = v.y / _manuscript.bigManuscript.Size.y;
                    _material.SetVector(_idSmallOffset, v);
                }
            }
            else if (_printIsRotate)
            {
                var print = _prints[_curPrint];
                var center = print.Position + 0.5f * print.Size;
                // Outside the dead zone the print turns by the change in pointer angle since the
                // last step.
                if ((curPosition - center).magnitude > printDeadZoneRadius)
                {
                    var angle = Helper.FindAngle(center, curPosition);
                    var dAngle = angle - _printLastAngle;
                    // The step is wrapped into (-180,180] so crossing 0/360 gives a short turn: a
                    // last angle of 350 and a new one of 10 give -340, corrected to +20.
                    if (dAngle > 180) dAngle = dAngle - 360;
                    else if (dAngle <= -180) dAngle = dAngle + 360;

                    if (!dAngle.Equals(0))
                    {
                        var newAngle = print.Angle + dAngle;
                        // Keeps the print angle within [0,360).
                        if (newAngle >= 360) newAngle -= 360;
                        else if (newAngle < 0) newAngle += 360;

                        _printLastAngle = angle;
                        print.SetAngleSelf(0.5f * Vector2.one, newAngle);
                    }
                }
                else
                {
                    // Inside the dead zone the drag ends as if released here, so the angle check
                    // runs.
                    OnPointerUp(curPosition);
                }
            }
        }

        /// <summary>
        /// Shows the manuscript, its enlarged copy and the counter; shots count fragments only once
        /// the manuscript is active.
        /// </summary>
        public void ShowManuscript()
        {
            _manuscript.ShowManuscript();
            _text.Active = true;
        }

        private void AllFrafmentsFound()
        {
            // Hiding the shoot button stops further shots before Lua is notified.
            _shootButton.Active = false;

            LuaHelper.CallFunction("extern_OnAllFragmentsFound");
        }

        /// <summary>
        /// Leaves the manuscript stage by hiding the manuscript, flash and counter text, then
        /// starts the prints as _curPrint goes from -1 to 0.
        /// </summary>
        public void CombinePrints()
        {
            _manuscript.HideManuscript();

            _flash.Active = false;
            _text.TextComponent.text = string.Empty;

            NextPrint();
        }

        /// <summary>
        /// While prints remain, the next one is moved to y equal to minus its height and flown back
        /// to its layout position in the Move animation group. Each print after the first disables
        /// the previous one and starts tilted by 10 to 20 degrees, positive at odd indexes and
        /// negative at even ones. Past the last print, the fader fades in and Lua is called.
        /// </summary>
        private void NextPrint()
        {
            _curPrint++;

            if (_curPrint < _prints.Count)
            {
                var print = _prints[_curPrint];

                var printPos = print.Position;
                print.Position = new Vector2(printPos.x, -print.Size.y);
                print.Active = true;

                if (_curPrint > 0)
                {
                    _prints[_curPrint - 1].Disabled = true;

                    var angle = (_curPrint % 2 != 1 ? -1 : 1) * Random.Range(10f, 20f);
                    print.SetAngleSelf(0.5f * Vector2.one, angle);
                }

                {
                    var animation = LeanTween.value(print.GameObject, x => { print.Position = x; }, print.Position,
                        printPos, printFlyTime);
                    AnimationHandler.RegisterEx(animation, "Move", (groupName, forced) =>
                    {
                        // A forced finish, such as _solve cancelling the group, only snaps the
                        // print into place. A natural finish enables the print and, for print 0,
                        // immediately brings in print 1, so player rotation starts with print 1.
                        if (forced)
                        {
                            print.Position = printPos;
                        }
                        else
                        {
                            print.Disabled = false;

                            if (_curPrint == 0)
                            {
                                NextPrint();
                            }
                        }
                    });

                    SoundPlay("paper", 1f);
                }
            }
            else
            {
                _prints[_prints.Count - 1].Disabled = true;

                SoundPlay("seal_completed", 1f);

                _fader.Active = true;
                // The fader's configured alpha becomes the fade target, and the fade starts from
                // 0.
                var alpha = _fader.Alpha;
                _fader.Alpha = 0;

                var animation = LeanTween.value(_fader.GameObject, x => { _fader.Alpha = x; }, _fader.Alpha, alpha,
                    finalFadeTime);
                AnimationHandler.RegisterEx(animation, (id, forced) =>
                {
                    // The solved callback runs only when the fade ends naturally.
                    if (!forced)
                    {
                        LuaHelper.CallFunction("extern_OnPuzzleSolved");
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing once the final fade has started. Otherwise it hides the manuscript stage
        /// and cancels any flying print so it snaps into place. It then sets every print to its
        /// target angle and sets _curPrint to the count, so NextPrint runs only the final fade and
        /// callback.
        /// </summary>
        protected override void _solve()
        {
            if (_fader.Active)
                return;

            if (IsItemOnCursor() && ItemOnCursor.IsQuestItem)
            {
                GameCursor.RemoveItem();
            }

            _manuscript.HideManuscript();

            _shootButton.Active = false;

            _flash.Active = false;
            _text.TextComponent.text = string.Empty;

            if (AnimationHandler.IsGroupExists("Move"))
            {
                AnimationHandler.CancelGroup("Move");
            }

            var cntPrints = _prints.Count;

            for (var i = 0; i < cntPrints; i++)
            {
                var print = _prints[i];
                print.Active = true;
                print.SetAngleSelf(0.5f * Vector2.one, printAngles[i]);

                print.Disabled = true;
            }

            _curPrint = cntPrints;

            NextPrint();
        }
    }

    /// <summary>
    /// Owns the draggable small manuscript, its enlarged copy and the fragment positions, and keeps
    /// the drag limits and the count of found fragments.
    /// </summary>
    public class Manuscript
    {
        public SceneItemSprite manuscript;
        public SceneItemSprite bigManuscript;

        public int foundFragmentsCount;

        /// <summary>
        /// Manuscript position minus pointer position at grab time.
        /// </summary>
        private Vector2 _offset;
        private bool _isMove;

        private Vector2 _locationSize;

        private List<Fragment> _fragments;

        private Vector2 _centerMagniferMask;
        private float _fragmentRadius;

        private List<float> _manuscriptBorders;

        public Manuscript(SceneItemSprite manuscript, SceneItemSprite bigManuscript, List<SceneItemRect> fragments,
            Vector2 centerMagniferMask, float fragmentRadius, List<float> manuscriptBorders, Vector2 locationSize)
        {
            this.manuscript = manuscript;
            this.bigManuscript = bigManuscript;

            {
                var countFragments = fragments.Count;
                _fragments = new List<Fragment>(countFragments);
                for (var i = 0; i < countFragments; i++)
                {
                    _fragments.Add(new Fragment(fragments[i], this.manuscript.Position));
                }
            }

            _centerMagniferMask = centerMagniferMask;
            _fragmentRadius = fragmentRadius;

            _locationSize = locationSize;
            {
                // Borders 0 and 1 are scaled by width and 2 and 3 by height, and a missing entry
                // defaults to 90 percent; a width of 1000 and an entry of 20 give 200 units.
                const int separateCount = 4;
                _manuscriptBorders = new List<float>(separateCount);
                var cntVal = manuscriptBorders.Count;
                for (var i = 0; i < separateCount; i++)
                {
                    var percent = i >= cntVal ? 90 : manuscriptBorders[i];
                    var maxSize = i < 2 ? this.manuscript.Size.x : this.manuscript.Size.y;
                    percent = maxSize * percent * 0.01f;

                    _manuscriptBorders.Add(percent);
                }
            }
        }

        public void ResetManuscript()
        {
            manuscript.Active = false;
            bigManuscript.Active = false;

            for (var i = _fragments.Count - 1; i >= 0; i--)
            {
                _fragments[i].ResetFragment();
            }

            _isMove = false;
            foundFragmentsCount = 0;
        }

        public void ShowManuscript()
        {
            manuscript.Active = true;
            bigManuscript.Active = true;
        }

        public void HideManuscript()
        {
            manuscript.Active = false;
            bigManuscript.Active = false;
        }

        public void StartMove(Vector2 pos)
        {
            _offset = manuscript.Position - pos;
            _isMove = true;
        }

        public void Move(Vector2 pos)
        {
            // Each border is how far the manuscript may extend past one edge: [0] past x = 0, [1]
            // past the far x edge, [2] past the far y edge, [3] past y = 0. A rejected move leaves
            // the manuscript in place and rebases the offset, so it follows the pointer from there
            // rather than jumping back.
            if (_isMove)
            {
                var p = pos + _offset;
                if (p.x + _manuscriptBorders[0] >= 0 &&
                    p.x + manuscript.Size.x - _manuscriptBorders[1] < _locationSize.x &&
                    p.y + manuscript.Size.y - _manuscriptBorders[2] < _locationSize.y &&
                    p.y + _manuscriptBorders[3] >= 0)
                {
                    manuscript.Position = p;
                }
                else
                {
                    _offset = manuscript.Position - pos;
                }
            }
        }

        public void StopMove()
        {
            _isMove = false;
        }

        public bool CheckFragments()
        {
            var cnt = _fragments.Count;

            // Fragment centres move with the manuscript. The first unfound fragment within
            // _fragmentRadius of the magnifier centre is marked and the loop stops, so a shot
            // covering two fragments counts one.
            for (var i = 0; i < cnt; i++)
            {
                if (!_fragments[i].found)
                {
                    var fragmentPos = manuscript.Position + _fragments[i].centerOffset;
                    if ((fragmentPos - _centerMagniferMask).magnitude <= _fragmentRadius)
                    {
                        _fragments[i].found = true;

                        foundFragmentsCount++;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// centerOffset comes from layout positions at construction, so the manuscript must still
        /// be at its layout position then.
        /// </summary>
        private class Fragment
        {
            public readonly Vector2 centerOffset;
            public bool found;

            public Fragment(SceneItemRect fragment, Vector2 manuscriptPosition)
            {
                centerOffset = fragment.Position + 0.5f * fragment.Size - manuscriptPosition;
            }

            public void ResetFragment()
            {
                found = false;
            }
        }
    }
}
