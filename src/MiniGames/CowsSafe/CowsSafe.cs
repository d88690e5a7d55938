/*
 * Runs a code-guessing safe puzzle. A secret of maxLength distinct digits is drawn, and the player
 * types digits on scene buttons. Each submitted guess is copied into a history row, with every
 * digit colored by whether it is in the right place, elsewhere in the secret, or absent. Entered
 * and history digits are sprites borrowed from one PoolDigits per digit value and handed back when
 * the entry is cleared or the puzzle resets. The _attempt field doubles as the phase: 0 to
 * maxAttempts-1 while guessing, -1 once solved with the handle waiting, and -2 when finished.
 */
using System.Collections.Generic;
using Game.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.CowsSafe
{
    public class CowsSafe : GameLocation
    {
        /// <summary>
        /// Keypad item names start with this four-character prefix, and OnClickItem cuts exactly
        /// four characters, so the two must stay in step; the rest of the name is read as enter,
        /// del or a digit.
        /// </summary>
        private const string ButtonTag = "btn_";
        private const string ButtonEnterTag = "enter";
        private const string ButtonDelTag = "del";
        public Color32 colorGood = new Color32(0x18, 0xED, 0x17, 0xFF);
        public Color32 colorMiddle = new Color32(0xED, 0xED, 0x17, 0xFF);
        public Color32 colorBad = new Color32(0xED, 0x18, 0x17, 0xFF);
        public SceneItemSprite cursor;
        public SceneItemSprite handle;
        public SceneItemSprite codeOk;
        public SceneItemSprite codeFailed;
        /// <summary>
        /// One pool per digit value, indexed by the digit, so bigDigits[7] supplies sprites for 7;
        /// pools 9 and 0 also fix the entry row's origin and slot spacing.
        /// </summary>
        public PoolDigits[] bigDigits;
        /// <summary>
        /// Same indexing as bigDigits, used for the history rows, whose origin and spacing come
        /// from pools 9 and 0.
        /// </summary>
        public PoolDigits[] smallDigits;
        /// <summary>
        /// Row separators, one shown per submitted guess; lines[0] and lines[1] also give the
        /// vertical step between history rows.
        /// </summary>
        public SceneItemSprite[] lines;
        public SceneItemSprite[] buttons;
        [Range(1, 10)] public int maxLength = 5;
        [Range(1, 10)] public int maxAttempts = 7;
        /// <summary>
        /// Typed digits in order; _codeBig holds the sprite for each at the same index, so both
        /// must grow and shrink together.
        /// </summary>
        private string _code = string.Empty;
        private string _rightCode = string.Empty;
        private List<PoolDigits.Digit> _codeBig;
        /// <summary>
        /// Sprites of every submitted guess, kept until the next reset so they can be returned to
        /// their pools.
        /// </summary>
        private List<PoolDigits.Digit> _codeSmall;
        private Vector2 _historyBasePos;
        private float _historyDx;
        private float _historyDy;
        private Vector2 _enterBasePos;
        private Vector2 _cursorBasePos;
        private float _enterDx;
        private float _cursorTime;
        /// <summary>
        /// Index of the current guess row while guessing; -1 means solved and waiting for the
        /// handle click, -2 means all input is ignored.
        /// </summary>
        private int _attempt;
        protected override void _onInit()
        {
            base._onInit();
            InitPuzzle();
        }

        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }
        
        private void InitPuzzle()
        {
            // Entry slots are anchored at the right edge of pool 9's sprite and stepped by the x
            // distance from pool 9 to pool 0; with equal widths, slot 0 lands on pool 9's x and
            // slot 1 on pool 0's x.
            _enterBasePos = bigDigits[9].Item.Position + new Vector2(bigDigits[9].Item.Size.x, 0f);
            _cursorBasePos = cursor.Position;
            _enterDx = bigDigits[0].Item.Position.x - bigDigits[9].Item.Position.x;
            _historyBasePos = smallDigits[9].Item.Position + new Vector2(smallDigits[9].Item.Size.x, 0f);
            _historyDx = smallDigits[0].Item.Position.x - smallDigits[9].Item.Position.x;
            // Row step between history lines, so lines needs at least two entries.
            _historyDy = lines[1].Position.y - lines[0].Position.y;

            for (int i = 0; i < lines.Length; i++)
            {
                lines[i].Active = false;
            }
            
            // Sprites still out from a previous round are returned before the list is replaced, or
            // they would stay off the pool.
            if (_codeBig != null && _codeBig.Count > 0)
            {
                for (int i = 0; i < _codeBig.Count; i++)
                {
                    _codeBig[i].ReturnToPool();
                }
            }

            _codeBig = new List<PoolDigits.Digit>(maxLength);
            int count = bigDigits.Length;
            for (int i = 0; i < count; i++)
            {
                bigDigits[i].ResetStates();
            }

            if (_codeSmall != null && _codeSmall.Count > 0)
            {
                for (int i = 0; i < _codeSmall.Count; i++)
                {
                    _codeSmall[i].ReturnToPool();
                }
            }

            // Room for every digit of every guess, e.g. 5 digits times 7 attempts gives 35.
            _codeSmall = new List<PoolDigits.Digit>(maxLength * maxAttempts);
            count = smallDigits.Length;
            for (int i = 0; i < count; i++)
            {
                smallDigits[i].ResetStates();
            }

            _code = string.Empty;
            _attempt = 0;

            handle.Active = false;
            
            codeOk.Active = false;
            codeFailed.Active = false;
            
            GenerateCode();
        }
        
        protected override void _onUpdate()
        {
            base._onUpdate();
            // The timer wraps within 0 to 1 second, so the cursor is visible for the first half of
            // each second and only while the entry still has room.
            _cursorTime = Mathf.Repeat(_cursorTime + Time.deltaTime, 1f);
            cursor.Active = _code.Length < maxLength && (_cursorTime < 0.5f);
        }
        
        protected override bool OnClickItem(ISceneItem item)
        {
            if (base.OnClickItem(item))
                return true;

            // Once finished, every click other than those the base class takes is refused.
            if (_attempt == -2)
                return false;
            
            string itemName = item.Name;

            // After a correct guess only the handle counts; the phase moves to -2 before
            // OnPuzzleWin so a second click does nothing.
            if (_attempt == -1)
            {
                if (string.CompareOrdinal(itemName, "handle") != 0)
                    return false;
                
                _attempt = -2;
                OnPuzzleWin();
                return true;
            }
            
            bool codeChanged = false;
            // True for any keypad item, and returned as the result whether or not the press
            // changed anything.
            bool needPlayClick = (string.CompareOrdinal(itemName.Substring(0, 4), ButtonTag) == 0);
            if (needPlayClick)
            {
                itemName = itemName.Substring(4);

                if (string.CompareOrdinal(itemName, ButtonEnterTag) == 0 && _attempt < maxAttempts)
                {
                    // Enter only acts on a full entry; a partial one just plays the digit click.
                    if (_code.Length == maxLength)
                    {
                        SoundPlay("click_enter");
                        MagicStars.Hide(item);

                        // The final attempt's row gets no separator line.
                        if (_attempt < maxAttempts - 1)
                        {
                            lines[_attempt].Active = true;
                        }
                        
                        for (int i = 0; i < _code.Length; i++)
                        {
                            // Each big sprite is returned here, so the Clear further down only
                            // drops references that are already back in their pools.
                            _codeBig[i].ReturnToPool();
                            Color32 itemColor = colorBad;
                            
                            // Secret digits are distinct, so IndexOf finds the single place a
                            // digit can be. With secret 40721 and guess 47381, 4 is good, 7 (found
                            // at 2, typed at 1) is middle, 3 and 8 are bad, and 1 is good.
                            int indexOfLetter = _rightCode.IndexOf(_code[i]);
                            if (indexOfLetter >= 0)
                            {
                                itemColor = indexOfLetter == i ? colorGood : colorMiddle;
                            }

                            // A digit character becomes its pool index, e.g. '7' - '0' = 7.
                            int needPoolIndex = _code[i] - '0';
                            PoolDigits needPool = smallDigits[needPoolIndex];
                            PoolDigits.Digit digit = needPool.PopDigit();
                            digit.Item.Color = itemColor;
                            // Column i follows the same right-edge anchoring as the entry row, and
                            // the row is offset by one row step per attempt.
                            digit.Item.Position = _historyBasePos + new Vector2(i * _historyDx - digit.Item.Size.x, _attempt * _historyDy);
                            
                            _codeSmall.Add(digit);
                        }

                        if (string.CompareOrdinal(_code, _rightCode) == 0)
                        {
                            SoundPlay("win");
                            handle.SetAngleSelf(new Vector2(0.5f, 0.5f), 30);
                            handle.Active = true;
                            MagicStars.Show(handle, "1");
                            
                            codeOk.Active = true;
                            // The entry is left on screen and the phase waits for a click on the
                            // handle.
                            _attempt = -1;
                        }
                        else
                        {
                            // A wrong guess uses up an attempt; once the count reaches maxAttempts
                            // the puzzle fails instead of clearing the entry.
                            _attempt += 1;
                            if (_attempt < maxAttempts)
                            {
                                _code = string.Empty;
                                _codeBig.Clear();
                                codeChanged = true;
                            }
                            else
                            {
                                SoundPlay("fail");
                                codeFailed.Active = true;
                                _attempt = -2;
                                
                                // Failure is reported once to the Lua side.
                                LuaHelper.CallFunction("extern_OnFalseChoice");
                            }
                        }
                    }
                    else
                    {
                        SoundPlay("click_digit");
                    }
                }
                else if (string.CompareOrdinal(itemName, ButtonDelTag) == 0)
                {
                    if (!string.IsNullOrEmpty(_code))
                    {
                        // Leaving a full entry removes the stars that were shown on buttons[0]
                        // when it filled.
                        if (_code.Length == maxLength)
                        {
                            MagicStars.Hide(buttons[0]);
                        }
                        int idx = (_code.Length - 1);
                        _code = _code.Substring(0, idx);
                        // After shortening, _code.Length is the old last index, e.g. 407 becomes
                        // 40 and _codeBig[2] is returned and removed.
                        _codeBig[_code.Length].ReturnToPool();
                        _codeBig.RemoveAt(_code.Length);
                        SoundPlay("click_digit");
                        
                        codeChanged = true;
                    }
                }
                else if(_code.Length < maxLength)
                {
                    // The first remaining character selects the pool, e.g. btn_3 gives 3 and
                    // bigDigits[3].
                    PoolDigits needPool = bigDigits[itemName[0] - '0'];
                    PoolDigits.Digit digit = needPool.PopDigit();
                    _code += itemName;
                    _codeBig.Add(digit);
                    // New slot index is Length - 1, placed with the anchoring computed in
                    // InitPuzzle.
                    digit.Item.Position = _enterBasePos + new Vector2((_code.Length - 1) * _enterDx - digit.Item.Size.x, 0f);
                    digit.Item.Color = colorGood;

                    if (_code.Length == maxLength)
                    {
                        MagicStars.Show(buttons[0], "1");
                    }

                    SoundPlay("click_digit");
                    codeChanged = true;
                }
            }

            if (codeChanged)
            {
                // The cursor sits one slot step per typed digit to the right of its scene
                // position.
                cursor.Position = _cursorBasePos + new Vector2(_code.Length * _enterDx, 0f);
            }
            
            return needPlayClick;
        }

        private void GenerateCode()
        {
            List<int> digits = new List<int>
            {
                0,
                1,
                2,
                3,
                4,
                5,
                6,
                7,
                8,
                9
            };
            
            _rightCode = string.Empty;
            
            // Shuffle digits
            int n = digits.Count;
            // Fisher-Yates shuffle: each pass swaps position n with a random position from 0 to n,
            // giving every order of the ten digits the same chance.
            while (n > 1) {
                n--;
                int k = UnityEngine.Random.Range(0, n + 1);
                int value = digits[k];
                digits[k] = digits[n];
                digits[n] = value;
            }

            // Pass length code
            for (int i = 0, count = Mathf.Min(digits.Count, maxLength); i < count; i++)
            {
                // Taking the first maxLength shuffled digits yields that many distinct digits,
                // e.g. 5 gives something like 40721.
                _rightCode += digits[i].ToString();
            }
        }
        
        private void OnPuzzleWin()
        {
            SoundPlay("safe_opened");

            MagicStars.Hide(handle);
            handle.Active = false;
            codeOk.Active = false;
            
            HideDigits();
            DisableButtons();
            
            // Success is reported to the Lua side after the board is hidden and disabled.
            LuaHelper.CallFunction("extern_OnPuzzleSolved");
        }
        
        protected override void _solve()
        {
            // Covers a win already found but not yet opened: the handle is hidden here and, with
            // _attempt at -1, the method stops at the range check.
            if (handle.Active)
            {
                MagicStars.Hide(handle);
                handle.Active = false;
                codeOk.Active = false;
                SoundPlay("safe_opened");
            }

            // True only when _attempt is outside 0 to maxAttempts-1, e.g. -1 clamps to 0 and -2
            // clamps to 0, so a solved or failed puzzle is left alone.
            if (_attempt != Mathf.Clamp(_attempt, 0, maxAttempts-1))
                return;

            if (_attempt < maxAttempts - 1)
            {
                lines[_attempt].Active = true;
            }
            
            // The partial entry is returned and the secret is written into the current history row
            // in the good color, as if it had been guessed.
            for (int i = 0; i < _codeBig.Count; i++)
            {
                _codeBig[i].ReturnToPool();
            }
            _codeBig.Clear();
            
            //Добавляем правильный код в маленькую строку
            _code = _rightCode;
            for (int i = 0; i < _code.Length; i++)
            {
                int needPoolIndex = _code[i] - '0';
                PoolDigits needPool = smallDigits[needPoolIndex];
                PoolDigits.Digit digit = needPool.PopDigit();
                digit.Item.Color = colorGood;
                digit.Item.Position = _historyBasePos + new Vector2(i * _historyDx - digit.Item.Size.x, _attempt * _historyDy);
                            
                _codeSmall.Add(digit);
            }
            //Перемещаем курсов вправо
            cursor.Position = _cursorBasePos + new Vector2(_code.Length * _enterDx, 0f);

            SoundPlay("safe_opened");

            HideDigits();
            DisableButtons();
            
            // Solved phase, so further solve calls and key presses are refused.
            _attempt = -1;
        }

        private void HideDigits()
        {
            int count = bigDigits.Length;
            for (int i = 0; i < count; i++)
            {
                // Hides each pool's own sprite and the separator lines, not the borrowed clones.
                bigDigits[i].Item.Active = false;
            }

            count = smallDigits.Length;
            for (int i = 0; i < count; i++)
            {
                smallDigits[i].Item.Active = false;
            }

            count = lines.Length;
            for (int i = 0; i < count; i++)
            {
                lines[i].Active = false;
            }
        }

        private void DisableButtons()
        {
            int count = buttons.Length;
            for (int i = 0; i < count; i++)
            {
                // Marks every button disabled, which ends keypad input after a win or solve.
                buttons[i].Disabled = true;
            }
        }
    }
}
