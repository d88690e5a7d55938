using UnityEngine;

namespace MiniGames.OrderBooks
{
    /// <summary>
    /// Класс, описывающий позиция для книги на полке
    /// </summary>
    public class BookPlace
    {
        #region Данные

        /// <summary>
        /// Index into the books list of the book currently standing in this place. The puzzle is
        /// solved when it equals the place's own index.
        /// </summary>
        public int bookNumber;
        public Rect placeRect;
        public bool bookLock;

        #endregion

        public BookPlace(Rect placeRect, bool bookLock)
        {
            this.placeRect = placeRect;
            this.bookLock = bookLock;
        }

        // сброс состояния
        public void ResetBookPlace(int n)
        {
            bookNumber = n;
        }
    }
}
