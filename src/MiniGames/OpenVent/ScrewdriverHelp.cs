using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.OpenVent
{
    /// <summary>
    /// Реализует помощь в разборе решетки вентиляции. 
    /// Анимациии пальца показывающей как вращать винт отверткой.
    /// Анимации отвертки, для разборки решетки в определеннои месте.
    /// </summary>
    public class ScrewdriverHelp
    {
        #region Данные

        private SceneItemSprite _screwdriver;
        private SceneItemSprite _finger;
        private readonly float _timeWaiting;
        private readonly float _timeAppearance;
        private readonly float _timeMovement;
        private readonly float _timeRotate;
        private readonly Vector2 _offsetMove;
        private readonly float _offsetScrewdriverY;
        private readonly Vector2 _offsetRotate;
        private readonly Vector2 _offsetCenterRotate;
        private readonly Vector2 _initPosScrewdriver;
        private Vector2 _startPosition;
        private Vector2 _stopPosition;
        private Vector2[] _pathRotate;
        private Vector2[] _curPathRotate;
        private IAnimationHandler _animationHandler;

        #endregion

        // screwdriver - Отвертка;
        // finger - Палец показывающий как вращать винт;
        // timeWaiting - Время ожидания, до показа анимации помощи;
        // timeAppearance - Время показа и исчезновения объектов;
        // timeMovement - Время перемещения анимированых объекта;
        // timeRotate - Время вращения анимации показывает както круг - пальцем;
        // posScrew - Координаты сентра решетки;
        // pointMove - Конечная точка, куда должен перемещаться анимированый объект;
        // screwdriverHeight - Высота (наклон) отвертки к рабочей поверхности;
        // pointRotate - Точка, вращения пальца
        public ScrewdriverHelp(SceneItemSprite screwdriver, SceneItemSprite finger, float timeWaiting, float timeAppearance, float timeMovement, float timeRotate, Vector2 posScrew, Vector2 pointMove, float screwdriverHeight,
            Vector2 pointRotate)
        {
            _screwdriver = screwdriver;
            _finger = finger;
            _timeWaiting = timeWaiting;
            _timeAppearance = timeAppearance;
            _timeMovement = timeMovement;
            _timeRotate = timeRotate;
            _initPosScrewdriver = _screwdriver.Position;
            // Offset of the screwdriver's end point from the screw centre, lowered by the sprite
            // height. Adding it to any later centre reproduces the same relative motion.
            _offsetMove = pointMove - new Vector2(0, _screwdriver.Size.y) - posScrew;
            // Vertical shift that puts the screwdriver's resting height above its start point.
            // ShowEffectScrewdriver adds it, and the overload without a position subtracts it
            // first.
            _offsetScrewdriverY = screwdriverHeight - _screwdriver.Size.y;
            // The finger's placement relative to the screw, kept so that the animation can be
            // moved to another screw centre.
            _offsetRotate = _finger.Position - posScrew;
            // Vector from the rotation point to the screw centre. Its length is the radius of the
            // finger's circular path.
            _offsetCenterRotate = posScrew - pointRotate;
            float r = _offsetCenterRotate.magnitude;
            int step = 5;
            // Path points are spaced 5 degrees apart: ptcStart = -90/5 = -18 and ptcCount = 360/5
            // = 72, so the indices run from -18 to 53 and cover one full turn.
            int ptcStart = -90 / step;
            int ptcCount = 360 / step;
            int ptcEnd = ptcStart + ptcCount;
            _pathRotate = new Vector2[ptcCount];
            _curPathRotate = new Vector2[ptcCount];
            for (int i = ptcStart; i < ptcEnd; i++)
            {
                // The first point sits at -90 degrees, that is (0, -r), so the circle starts
                // straight below the centre and each point is an offset relative to it.
                float angle = i * step * Mathf.Deg2Rad;
                _pathRotate[i - ptcStart] = r * new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
            }
        }

        // animationHandler - Обработчик анимаций
        public void InitScrewdriverHelpAnimationHandler(IAnimationHandler animationHandler)
        {
            _animationHandler = animationHandler;
        }

        // скрывает помощь
        public void ResetScrewdriverHelp()
        {
            _screwdriver.Alpha = 1;
            _screwdriver.Active = false;
            _finger.Alpha = 1;
            _finger.Active = false;
        }

        // centerScrew - Координаты сентра решетки;
        // posScrewdriver - Позиция отвертки, где показывать анимацию;

        // запуск эффекта отвертки с точки
        public void ShowEffectScrewdriver(Vector2 centerScrew, Vector2 posScrewdriver)
        {
            // Cancels a running screwdriver loop before a new one starts, because otherwise two
            // Move chains would fight over Position.
            if (_animationHandler.IsGroupExists(_screwdriver))
            {
                _animationHandler.CancelGroup(_screwdriver);
            }
            _startPosition = posScrewdriver + new Vector2(0, _offsetScrewdriverY);
            _stopPosition = centerScrew + _offsetMove;
            // The screwdriver starts invisible. Alpha is faded in by ShowScrewdriver only when the
            // delayed move actually begins.
            _screwdriver.Position = _startPosition;
            _screwdriver.Active = true;
            _screwdriver.Alpha = 0;
            Move();
        }

        // запуск эффекта отвертки из своей позиции
        // fromActivate - При запуске из активации, смещение не нужно
        public void ShowEffectScrewdriver(Vector2 centerScrew, bool fromActivate = false)
        {
            // When the call does not come from activation, the start is lifted an extra 1.5 sprite
            // heights above the initial position.
            Vector2 offsetPos = !fromActivate ? 1.5f * new Vector2(0, _screwdriver.Size.y) : Vector2.zero;
            Vector2 posScrewdriver = _initPosScrewdriver - offsetPos - new Vector2(0, _offsetScrewdriverY);
            ShowEffectScrewdriver(centerScrew, posScrewdriver);
        }

        // перемещает отвертку
        private void Move()
        {
            LTDescr descr = LeanTween.value(_screwdriver.GameObject, x => { _screwdriver.Position = x; }, _startPosition, _stopPosition, _timeMovement);
            descr.setDelay(_timeWaiting);
            descr.setOnStart(ShowScrewdriver);
            // The completion callback HideScrewdriver calls Move again, so the hint loops until
            // the group is cancelled.
            _animationHandler.RegisterEx(descr, _screwdriver, HideScrewdriver);
        }

        // показ отвертки
        private void ShowScrewdriver()
        {
            LTDescr descr = LeanTween.value(_screwdriver.GameObject, x => { _screwdriver.Alpha = x; }, _screwdriver.Alpha, 1, _timeAppearance);
            _animationHandler.RegisterEx(descr, "alphaObj");
        }

        // скрываем отвертку
        private void HideScrewdriver(SceneItemSprite item, bool forced)
        {
            // A forced end comes from cancellation. Returning here stops the loop instead of
            // restarting it.
            if(forced) 
                return;
            LTDescr descr = LeanTween.value(_screwdriver.GameObject, x => { _screwdriver.Alpha = x; }, _screwdriver.Alpha, 0, _timeAppearance);
            _animationHandler.RegisterEx(descr, "alphaObj");
            // The next cycle waits _timeWaiting again, because Move applies the delay on every
            // pass.
            Move();
        }

        // запуск эффекта пальца с начальной точки
        // isDelay - Запуск с задержкой
        public void ShowEffectFinger(Vector2 centerScrew, bool isDelay)
        {
            if (_animationHandler.IsGroupExists(_finger))
            {
                _animationHandler.CancelGroup(_finger);
            }
            // The finger's start is kept in a local value, so the screwdriver's start value
            // stays intact for its next pass.
            Vector2 fingerStart = centerScrew + _offsetRotate + _offsetCenterRotate;
            _finger.Position = fingerStart;
            _finger.Active = true;
            _finger.Alpha = 0;
            // The circle points are rebuilt around the current start, so the path follows
            // whichever screw centre was given.
            for (int i = _curPathRotate.Length - 1; i >= 0; i--)
            {
                _curPathRotate[i] = new Vector2(fingerStart.x, fingerStart.y) + _pathRotate[i];
            }
            Rotate(isDelay);
        }

        // вращение пальца
        // isDelay - Запуск с задержкой
        private void Rotate(bool isDelay)
        {
            // The tween runs over array indices, from 0 to the last index, in half of _timeRotate.
            // With setRepeat(2) it plays twice, so one full pass takes _timeRotate.
            var descr = LeanTween.value(_finger.GameObject, CurPathRotate, 0, _curPathRotate.Length - 1, _timeRotate * 0.5f);
            descr.setRepeat(2);
            descr.setOnStart(ShowHideFinger);
            if (isDelay)
            {
                descr.setDelay(_timeWaiting);
            }
            // When the tween completes, СontinueHelp restarts the rotation with a delay, which
            // keeps the hint looping.
            _animationHandler.RegisterEx(descr, _finger, СontinueHelp);
        }

        // задает новую позицию расположения пальца;
        // x - позиция расположения пальца в массиве
        private void CurPathRotate(float x)
        {
            // The tween value is a float index. It is rounded to the nearest path point, and it
            // stays within 0..Length-1 because those are the tween bounds.
            int position = Mathf.RoundToInt(x);
            _finger.Position = _curPathRotate[position];
        }

        // показ - скрытие пальца
        private void ShowHideFinger()
        {
            LTDescr descr = LeanTween.value(_finger.GameObject, x => { _finger.Alpha = x; }, _finger.Alpha, 1, _timeAppearance);
            _animationHandler.RegisterEx(descr, "alphaObj");
            descr = LeanTween.value(_finger.GameObject, x => { _finger.Alpha = x; }, 1, 0, _timeAppearance);
            // The fade-out is timed to finish exactly at the end of the rotation (_timeRotate).
            // This assumes _timeAppearance is not greater than _timeRotate.
            descr.setDelay(_timeRotate - _timeAppearance);
            _animationHandler.RegisterEx(descr, "alphaObj");
        }

        // продолжает эффект вращения пальца
        private void СontinueHelp(SceneItemSprite item, bool forced)
        {
            if(forced) 
                return;
            Rotate(true);
        }

        // отменяет эффект; withFade - С затуханием
        public void HideEffect(bool withFade = false)
        {
            CancelEffect(_screwdriver, withFade);
            CancelEffect(_finger, withFade);
            // The fade tweens live in a shared "alphaObj" group apart from each item's group, so
            // they have to be cancelled separately.
            if (_animationHandler.IsGroupExists("alphaObj"))
                _animationHandler.CancelGroup("alphaObj");
        }

        // отменяет анимацию объекта
        private void CancelEffect(SceneItemSprite item, bool withFade)
        {
            if (_animationHandler.IsGroupExists(item))
            {
                _animationHandler.CancelGroup(item);
                if (withFade)
                {
                    LTDescr descr = LeanTween.value(item.GameObject, x => { item.Alpha = x; }, item.Alpha, 0, _timeAppearance);
                    // With a fade, the item is hidden only after the fade finishes, whether it
                    // ends normally or is forced.
                    _animationHandler.RegisterEx(descr, item, (it, forced) => { item.Active = false; });
                }
                else
                {
                    item.Active = false;
                }
            }
        }

        // запущен эффект помощи
        public bool IsEffect()
        {
            // Reports true while any movement, rotation or fade tween of the hint is still
            // registered.
            return _animationHandler.IsGroupExists(_screwdriver) || _animationHandler.IsGroupExists(_finger) || _animationHandler.IsGroupExists("alphaObj");
        }
    }
}
