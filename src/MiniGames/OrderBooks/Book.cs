/*
 * Wraps one book sprite and its see-through ghost sprite for the shelf puzzle: it tints and locks
 * books, zooms a picked-up book about its centre, and snaps a book back into a shelf slot. All
 * tweens go through one animation handler shared by every book and grouped under the book sprite,
 * so putting a book back cancels a zoom that is still running. The handler must be set through
 * InitBookAnimationHandler before a book is taken off the shelf; putting a book back also works
 * while it is still unset.
 */
using ObleNia;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.OrderBooks

{
    /// <summary>
    /// Класс, описывающий книгу
    /// </summary>
    public class Book
    {
        #region Данные

        public SceneItemSprite book;
        private readonly SceneItemSprite _diaphanousBook;
        private readonly float _zoom;
        private readonly float _zoomTime;
        /// <summary>
        /// Static, so a single handler serves every Book instance; it stays null until
        /// InitBookAnimationHandler runs.
        /// </summary>
        static private IAnimationHandler _animationHandler;

        #endregion

        public Book(SceneItemSprite book, SceneItemSprite diaphanousBook, float zoom, float zoomTime)
        {
            this.book = book;
            _diaphanousBook = diaphanousBook;
            _zoom = zoom;
            _zoomTime = zoomTime;
        }

        // задание обработчика анимации
        // animationHandler - обработчик анимации
        public static void InitBookAnimationHandler(IAnimationHandler animationHandler)
        {
            _animationHandler = animationHandler;
        }

        // сброс состояния книги
        public void ResetBook()
        {
            book.Color = Color.white;
        }

        // блокировка книги
        public void LockBook()
        {
            // Equal red, green and blue values below one give the locked book a grey tint, and its
            // ghost is hidden.
            book.Color = new Color(0.56f, 0.56f, 0.56f, 1);
            ShowDiaphanousBook(false);
        }

        // блокировка книги; pos - Позиция книги
        public void LockBook(Vector2 pos)
        {
            LockBook();
            book.Position = pos;
        }

        // берет книгу с полки; pointerPos - Позиция указателя
        public void TakeTheBookOffTheShell(Vector2 pointerPos)
        {
            Vector2 size = _zoom * Vector2.one;
            // Moves the corner back by half the growth so the book grows about its centre: a
            // 40×120 book at zoom 1.5 grows by 20×60 and its corner moves by 10×30.
            Vector2 pos = this.book.Position - this.book.Size * (_zoom - 1) * 0.5f;
            // The grip point sits on the book's horizontal centre at the pointer's height; the
            // tween recomputes it relative to the moving corner each frame so the cursor keeps
            // holding the same spot.
            Vector2 posHotSpot = new Vector2(this.book.Position.x + this.book.Size.x * 0.5f, pointerPos.y);
            var animBook = LeanTween.value(this.book.GameObject, x => { this.book.Scale = x; }, this.book.Scale, size, _zoomTime);
            var animBookPos = LeanTween.value(this.book.GameObject, x =>
            {
                this.book.Position = x;
                this.book.HotSpot = posHotSpot - x;
            }, this.book.Position, pos, _zoomTime);
            _animationHandler.RegisterEx(animBook, book);
            _animationHandler.RegisterEx(animBookPos, book);
            ShowDiaphanousBook(true);
        }

        // помещает книгу на полку; pos - Позиция книги
        public void PutTheBookOnTheShelf(Vector2 pos)
        {
            // The null check lets the puzzle lay out books during setup, before any handler is
            // set; cancelling the book's group stops an unfinished zoom from overwriting the
            // position and scale set below.
            if (_animationHandler != null && _animationHandler.IsGroupExists(book))
                _animationHandler.CancelGroup(book);
            this.book.Position = pos;
            this.book.Scale = Vector2.one;
            _diaphanousBook.Position = pos;
            ShowDiaphanousBook(false);
            SelectTheBook(false);
        }

        // выделяет книгу; select - Выделить
        public void SelectTheBook(bool select)
        {
            this.book.HighlightIntensity = !select ? 0 : 13f / 16;
        }

        // Показывает диафаннную картинку книги; show - Показать
        public void ShowDiaphanousBook(bool show)
        {
            _diaphanousBook.Active = show;
        }
    }
}
