using System.Collections.Generic;
using UnityEngine;
using ObleNia;
using ObleNia.Scene.SceneItems;

namespace MiniGames.LiquidMeasure
{
    public class Beaker
    {
        public List<SceneItemSprite> beakers; // Мензурки
        public int fill; // Колличество жидкости
        public int maxFill; // Максимальная заполняемость   
        
        private SceneItemSprite _shadow; // Тень мензурки    
        private SceneItemSprite _tablet; //Таблетка
        private SceneItemSprite _naklTablet; //Накладываемая таблетка
        private SceneItemSprite _reagent; //Реагент

        private float _effectTime; //Время эффекта
        private Vector2 _effectOffset; //Смещение эффекта 
        private float _effectRotate; //угол поворота эффекта 
        private static IAnimationHandler _animationHandler;

        public Beaker(List<SceneItemSprite> beakers, int maxFill, SceneItemSprite shadow, SceneItemSprite tablet, SceneItemSprite naklTablet, SceneItemSprite reagent)
        {
            this.beakers = beakers;
            this.maxFill = maxFill;
            _shadow = shadow;
            _tablet = tablet;
            _naklTablet = naklTablet;
            _reagent = reagent;

            _effectTime = 1; // Время эффектов
            _effectOffset = new Vector2(0, -60); // Смещение эффекта 
            _effectRotate = 30; // угол поворота эффекта 
        }

        public static void InitBeakerAnimationHandler(IAnimationHandler animationHandler)
        {
            _animationHandler = animationHandler;
        }

        /// <summary>
        /// Hides every fill sprite except the current one, from 0 to maxFill inclusive, so beakers
        /// must hold maxFill + 1 sprites.
        /// </summary>
        public void ResetBeaker(int curFill) //Метод спрятает ненужные бутылки.
        {
            fill = curFill;
            for (int i = 0; i <= maxFill; i++) {
                if (i != fill) beakers[i].Active = false;
            }
            // Скроем все элементы еффекта
            if (_tablet != null) {
                _tablet.Alpha = 1;
                // Undoes the rotation left by UseTablet before the tablet is hidden.
                _tablet.SetAngleSelf(new Vector2(0.5f, 0.5f), 0f);
                _tablet.Active = false;
            }

            if (_naklTablet != null)
            {
                _naklTablet.Active = false;
            }

            if (_reagent != null)
            {
                _reagent.Alpha = 1;
                _reagent.Active = false;
            }
        }

        public void Fill(int n) //Метод наполняет мензурку определённым объёмом.
        {
            // Hides the old fill level before showing the new one, so only one sprite is visible;
            // n must lie between 0 and maxFill.
            beakers[fill].Active = false;
            fill = n;
            beakers[fill].Active = true;
        }

        public void SetBeakerOnCursor() 
        {
            // The beaker ignores clicks while carried, so a click can never hit the beaker being
            // carried.
            beakers[fill].Disabled = true; //Делает мензурку неактивной для кликов
            _shadow.Active = false; //Скрывает тень
        }

        public void DropBeakerFromCursor()
        {
            beakers[fill].Disabled = false; //Делает мензурку активной для кликов (На курсоре мензурки нет)
            _shadow.Active = true; //Показывает тень
        }
        
        public void UseTablet()
        {
            // Only _tablet is checked, so beakers that have a tablet must also have _naklTablet
            // and _reagent.
            if (_tablet != null)
            {
                _tablet.Active = true;
                _naklTablet.Active = true;
                // Rotates around the sprite centre, given as a fraction of its size.
                Vector2 center = new Vector2(0.5f, 0.5f);
                // Выключим поле с таблеткой
                var alpha = LeanTween.value(_tablet.GameObject, x => _tablet.Alpha = x, _tablet.Alpha, 0, _effectTime);
                // Двигаем таблетку на смещение эффекта
                var scrollDownReagent = LeanTween.value(_tablet.GameObject, x => _tablet.Position = x, _tablet.Position, _tablet.Position + _effectOffset, _effectTime);
                // Поворачиваем таблеткой вокруг своей оси
                var angleTablet = LeanTween.value(_tablet.GameObject, x => _tablet.SetAngleSelf(center, x), 0, _effectRotate, _effectTime);
                // Регистрируем анимацию выключения таблетки
                _animationHandler.RegisterEx(alpha, "UseTablet");
                // Регистрируем анимацию движения таблетки
                _animationHandler.RegisterEx(scrollDownReagent, "UseTablet");
                // Регистрируем анимацию поворота таблетки 
                _animationHandler.RegisterEx(angleTablet, "UseTablet");

                // Включаем картинку цвета реагента
                _reagent.Active = true;
                // Fades from zero, so the reagent colour appears while the tablet fades out over
                // the same _effectTime of 1.
                _reagent.Alpha = 0;
                // Анимируем воявление поля с цветом реагента
                var reagentAlpha = LeanTween.value(_reagent.GameObject, x => _reagent.Alpha = x, _reagent.Alpha, 1, _effectTime);
                // Регистрируем анимацию воявления поля с цветом реагента
                _animationHandler.RegisterEx(reagentAlpha, "UseTablet");
            }
        }
    }
}
