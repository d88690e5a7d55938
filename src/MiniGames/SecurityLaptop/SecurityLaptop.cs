using UnityEngine;
using System.Collections.Generic;
using Game.Scene;
using ObleNia.Scene.SceneItems;
using ObleNia.InputSystem;
using ObleNia;

namespace MiniGames.SecurityLaptop
{
    /// <summary>
    /// Головний клас для логіки міні гри Laptop
    /// </summary>
    public class SecurityLaptop : GameLocation
    {
        /// <summary>
        /// Screen shown after the enter item is clicked; clicks on cameras are handled only while
        /// it is active.
        /// </summary>
        public SceneItemSprite playScreen;

        public SceneItemSprite enter;

        /// <summary>
        /// Камери на екрані
        /// </summary>
        public LaptopCamera[] cameras;

        /// <summary>
        /// Набор значків для камер 
        /// </summary>
        public SceneItemSprite[] symbols1, symbols2;

        /// <summary>
        /// Набор спрайтів, які будуть з'являватися на екрані поряд із значком
        /// </summary>
        public SceneItemSprite[] popup1, popup2;

        /// <summary>
        /// Cameras in the order they were initialized; the index in this list equals the ID passed
        /// to Initialize, so _cameras[id] finds a camera by ID.
        /// </summary>
        private List<LaptopCamera> _cameras;

        private int _cameraCount;
        private int _symbolsCount;
        /// <summary>
        /// Лічильник пар для знаходження всіх зображень.
        /// </summary>
        private int _matchCounter;
        /// <summary>
        /// Лічильник для співпадіння пари.
        /// </summary>
        private int _pairCounter;

        /// <summary>
        /// IDs of cameras currently showing their symbol, fed by OnTurn; consumed two at a time for
        /// comparison.
        /// </summary>
        private List<int> _camsOn;
        /// <summary>
        /// IDs selected by the player in the current attempt; at most two are accepted before it is
        /// cleared when a pair is compared.
        /// </summary>
        private List<int> _camsPair;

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

        protected override void _solve()
        {
            enter.Active = false;
            playScreen.Active = true;

            //знаходиться тільки дві операції - це перевірити всі проставлені зображення в вікнах і завершити гру 
            for (int i = 0; i < _cameras.Count; i++)
            {
                _cameras[i].Cheat();
            }
            // Set to 1 so the single MatchEventHandler call below brings both counters to zero and
            // fires the win.
            _pairCounter = 1;
            _matchCounter = 1;
            MatchEventHandler(null);
        }

        protected override void _onActivate()
        {
            base._onActivate();

            LaptopCamera.OnTurn += TurnEventHandler;
            LaptopCamera.OnMatch += MatchEventHandler;

            ActivatePuzzle();
        }

        protected override void _onDeactivate()
        {
            LaptopCamera.OnTurn -= TurnEventHandler;
            LaptopCamera.OnMatch -= MatchEventHandler;

            base._onDeactivate();
        }

        /// <summary>
        /// Якщо натиснули на сцені але не на якийсь об'єкт
        /// </summary>
        /// <param name="item"></param>
        protected override void OnClick(ISceneItem item)
        {
            // Only empty-space clicks on the active play screen with pairs still left are treated
            // as camera clicks; everything else goes to the base handler.
            if (!playScreen.Active || _matchCounter == 0 || item != null)
            {
                base.OnClick(item);
                return;
            }

            Vector2 pointer = InputManager.Instance.PointerPosition;
            //перебираем ячейки, ищем где был клик
            for (int i = 0; i < _cameras.Count; i++)
            {
                LaptopCamera camera = _cameras[i];
                if (camera.Rect.Contains(pointer))
                {
                    // A third camera cannot be selected until the current pair has been compared
                    // and the list cleared.
                    if (camera.locked == false && _camsPair.Count < 2)
                    {
                        SoundPlay("cam_select");
                        camera.TurnOff = !camera.TurnOff;

                        // Clicking the same camera again deselects it, so the list stays free of
                        // duplicates.
                        if (!_camsPair.Contains(camera.ID))
                        {
                            _camsPair.Add(camera.ID);
                        }
                        else
                        {
                            _camsPair.Remove(camera.ID);
                        }
                        return;
                    }
                    // Clicks on locked cameras, or with two already chosen, fall through to the
                    // base handler.
                    break;
                }
            }

            base.OnClick(null);
        }

        protected override bool OnClickItem(ISceneItem item)
        {
            if (item.Id == enter.Id)
            {
                SoundPlay("enter");
                enter.Active = false;

                playScreen.Active = true;
                for (int i = 0; i < _cameras.Count; i++)
                {
                    _cameras[i].ShowDisplay();
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Ініціалізаціі змінних, перемішування зображень
        /// </summary>
        private void InitPuzzle()
        {
            _cameraCount = cameras.Length;
            _symbolsCount = symbols1.Length;

            // An odd camera count leaves the last camera without a symbol: 5 cameras give 2 pairs
            // and only 4 are initialized.
            int pairCount = _cameraCount / 2;

            List<int> list = new List<int>(_cameraCount);

            int i = 0;

            _matchCounter = 0;
            for (int num = 0; num < pairCount; num++)
            {
                // One expected match per pair; MatchEventHandler counts it down to zero for the
                // win.
                _matchCounter++; //счетчик пар, необходимых для угадывания - сам заполняется при заполнении ячеек
                //заполняем по паре ячеек - индекс из первого набора и соответствующий ему из второго
                i = num % _symbolsCount;

                list.Add(i);
                list.Add(i + _symbolsCount);
            }

            int halfCount = list.Count;
            _cameras = new List<LaptopCamera>(halfCount);
            for (int j = 0; j < halfCount; j++)
            {
                // Draws without replacement, so every index in the list is handed to exactly one
                // camera.
                int extract = UnityEngine.Random.Range(0, list.Count);
                int value = list[extract];
                list.RemoveAt(extract);

                LaptopCamera myOption = cameras[j];

                bool countPairOne = value < _symbolsCount;
                // The value is mapped back to the 0-based symbol index, so both halves of a pair
                // share the same symbolID.
                int op2 = countPairOne ? value : value - _symbolsCount;
                SceneItemSprite mySimbeePair = countPairOne ? symbols1[op2] : symbols2[op2];
                SceneItemSprite myScreenPair = countPairOne ? popup1[op2] : popup2[op2];
                myOption.Initialize(j, mySimbeePair, myScreenPair, op2);

                _cameras.Add(myOption);
            }

            playScreen.Active = false;
            _camsOn = new List<int>(_cameraCount);
            _camsPair = new List<int>(_cameraCount);
        }

        /// <summary>
        /// Метод который раздает обработчик для анимации и плавного выключения
        /// </summary>
        private void ActivatePuzzle()
        {
            for (int i = 0; i < _cameras.Count; i++)
            {
                _cameras[i].SetAnimationHandler(AnimationHandler);
            }
        }

        /// <summary>
        /// Метод который добавляет/убирает ID камеры которая взаимодействовала с пользователем 
        /// кликнула на камеру или убрала - если набирается пара - 2 камеры им следует дать блок и переключить.
        /// </summary>
        /// <param name="sender"> ссылка на компонент с которой работали </param>
        /// <param name="turnOff"> флаг выключения </param>
        private void TurnEventHandler(LaptopCamera sender, bool turnOff)
        {
            if (!turnOff && !_camsOn.Contains(sender.ID))
            {
                _camsOn.Add(sender.ID);
            }
            else if (turnOff && _camsOn.Contains(sender.ID))
            {
                _camsOn.Remove(sender.ID);
            }

            // A second camera turning on ends the selection, so the player can start the next
            // pair.
            if (_camsOn.Count == 2)
            {
                _camsPair.Clear();
            }

            if (_camsOn.Count > 1)
            {
                // вытаскиваем камеры по очереди по 2 - если они равны - то блокируем их, если они не равны - то после их проигрывания текста - выключаем и запускаем 
                // стартовую анимацию для данной камеры
                int pairCount = _camsOn.Count / 2;
                // Cameras are compared in the order they turned on; an odd leftover stays in
                // _camsOn waiting for its partner.
                for (int i = pairCount; i > 0; i--)
                {
                    LaptopCamera one = _cameras[_camsOn[0]];
                    _camsOn.RemoveAt(0); //1-я убираем

                    LaptopCamera two = _cameras[_camsOn[0]];
                    _camsOn.RemoveAt(0); // 2-я убираем, ведь в кол-ве элементов 2 спрайта

                    if (one.symbolID == two.symbolID)
                    {
                        //если пара совпала
                        SoundPlay("cam_match");
                        // Each matched camera reports OnMatch once, so adding 2 lets the two
                        // reports bring the counter back to zero.
                        _pairCounter += 2;
                        one.PlayGoodEffect();
                        two.PlayGoodEffect();
                    }
                    else
                    {
                        SoundPlay("cam_mismatch");
                        one.PlayFailEffect();
                        two.PlayFailEffect();
                    }
                }
            }
        }

        /// <summary>
        /// Метод сравнивания значков, обработчик для камер, при запуске быстро проверить и закрыть мини игру.
        /// </summary>
        /// <param name="sender"></param>
        private void MatchEventHandler(LaptopCamera sender)
        {
            // One match is counted only once both cameras of a pair have reported.
            if (--_pairCounter == 0)
            {
                if (--_matchCounter == 0)
                {
                    OnPuzzleWin();
                }
            }
        }

        private void OnPuzzleWin()
        {
            LuaHelper.CallFunction("extern_OnPuzzleSolved");
        }
    }
}
