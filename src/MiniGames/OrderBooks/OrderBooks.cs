/*
 * Runs the shelf-ordering puzzle: books listed in lockBooks stay fixed, the others are dealt into
 * random free slots, and the player wins once every slot holds the book with its own index. Each
 * BookPlace records which book it holds, so picking up, hovering and dropping all work through
 * slot indices: _curBookPlace is the slot the carried book came from and _curSelectPlace the slot
 * under it. A click lifts a book onto the cursor, the per-frame update highlights the slot under
 * the book's centre, and a second click or drag release either swaps the carried book with that
 * slot's book or returns it.
 */
using System.Collections.Generic;
using Game.Helpers;
using Game.Scene;
using ObleNia.InputSystem;
using ObleNia.Scene;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.OrderBooks
{
    /// <summary>
    /// Мини-игра по расстановке книг.
    /// </summary>
    public class OrderBooks : GameLocation
    {
        #region Данные

        /// <summary>
        /// Books are named by 1-based number in the scene and in lockBooks, but kept by 0-based
        /// index in the lists.
        /// </summary>
        public int booksCount;
        public List<int> lockBooks;
        public float zoom;
        public float zoomTime;
        private List<Book> _books;
        private List<Book> _lockedBooks;
        private List<BookPlace> _bookPlaces;
        /// <summary>
        /// -1 while no book is carried; otherwise the slot the carried book was lifted from.
        /// </summary>
        private int _curBookPlace;
        /// <summary>
        /// -1 when nothing is targeted or the target is a locked slot.
        /// </summary>
        private int _curSelectPlace;
        private bool _isWin;

        #endregion

        protected override void _onInit()
        {
            base._onInit();
            SceneItemMask mask = (SceneItemMask) GetItem("@m_book");
            _books = new List<Book>(booksCount);
            _bookPlaces = new List<BookPlace>(booksCount);
            _lockedBooks = new List<Book>(lockBooks.Count);
            for (int i = 0; i < booksCount; i++)
            {
                // Pads one-digit numbers with a zero: index 0 gives book01 and index 9 gives
                // book10.
                string nameBook = i >= 9 ? "book" + (i + 1) : "book0" + (i + 1);
                Book book = new Book((SceneItemSprite) GetItem(nameBook), (SceneItemSprite) GetItem(nameBook + "_diaphanous"), zoom, zoomTime);
                Vector2 posBook = book.book.Position;
                bool bookLock = lockBooks.Contains(i + 1);
                // Each slot takes its place from the book's layout position and its size from the
                // shared mask item, so slot order follows the scene's book order.
                BookPlace bookPlace = new BookPlace(new Rect(posBook, mask.Size), bookLock);
                if (bookLock)
                    _lockedBooks.Add(book);
                _books.Add(book);
                _bookPlaces.Add(bookPlace);
            }
            InitPuzzle();
        }
        
        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }

        // начальная инициализация головоломки.
        private void InitPuzzle()
        {
            // Collects the indices of unlocked books that still need a slot.
            List<int> booksId = new List<int>(booksCount);
            for (int i = 0; i < booksCount; i++)
            {
                _books[i].ResetBook();
                // A locked book stays in its own slot, which already counts as solved for that
                // slot.
                if (lockBooks.Contains(i + 1))
                {
                    _books[i].LockBook();
                    _bookPlaces[i].ResetBookPlace(i);
                }
                else
                {
                    booksId.Add(i);
                }
            }
            for (int i = 0; i < booksCount; i++)
            {
                if (!_bookPlaces[i].bookLock)
                {
                    // Draws a random remaining unlocked book for each free slot and removes it
                    // from the pool, so each book is dealt once; free slots and unlocked books are
                    // chosen by the same lockBooks test, so the pool empties exactly.
                    int n = Random.Range(0, booksId.Count);
                    _bookPlaces[i].ResetBookPlace(booksId[n]);                    
                    _books[booksId[n]].PutTheBookOnTheShelf(_bookPlaces[i].placeRect.position);
                    booksId.RemoveAt(n);
                }
            }
            // Clears any carry and target and allows clicks again.
            _curBookPlace = -1;
            _curSelectPlace = -1;
            _isWin = false;
        }

        protected override void _onActivate()
        {
            base._onActivate();
            // Books receive their handler only on activation, so a book can be lifted only after
            // this.
            Book.InitBookAnimationHandler(AnimationHandler);
        }
        
        protected override void _onFocusLost()
        {
            base._onFocusLost();
            // If focus is lost while a book is carried, it goes back to the slot it came from and
            // any highlight on a target book is removed.
            if (_curBookPlace >= 0)
            {
                DropItemFromCursor(CursorItemDropTypes.Drop);
                int curBookId = _bookPlaces[_curBookPlace].bookNumber;
                Book curBook = _books[curBookId];
                curBook.PutTheBookOnTheShelf(_bookPlaces[_curBookPlace].placeRect.position);
                if (_curSelectPlace >= 0 && _curSelectPlace != _curBookPlace)
                    _books[_bookPlaces[_curSelectPlace].bookNumber].SelectTheBook(false);
                _curBookPlace = -1;
                _curSelectPlace = -1;
            }
        }
        
        // Обработка клика по предмету
        protected override bool OnClickItem(ISceneItem item)
        {
            if (base.OnClickItem(item)) //обработан default
                return true;

            // Clicks are ignored after a win or while a book is already carried.
            if (_isWin || _curBookPlace >= 0)
                return false;

            for (int i = _books.Count - 1; i >= 0; i--)
            {
                if (item.NameEquals(_books[i].book.Name))
                {
                    // A locked book opens a conversation instead of being lifted, and the click
                    // still counts as handled.
                    foreach (Book book in _lockedBooks)
                    {
                        if (item.NameEquals(book.book.Name))
                        {
                            PopupConversation.Start("DiaryLocked", LuaHelper);
                            return true;
                        }
                    }
                    SetItemOnCursor(item);
                    _books[i].TakeTheBookOffTheShell(InputManager.Instance.PointerPosition);
                    SoundPlay("book_take");
                    // Finds the slot holding book i so a later drop knows where the book came
                    // from; the target starts as that same slot.
                    for (int j = _bookPlaces.Count - 1; j >= 0; j--)
                    {
                        if (_bookPlaces[j].bookNumber == i)
                        {
                            _curBookPlace = j;
                            _curSelectPlace = j;
                            break;
                        }
                    }
                    return true;
                }
            }
            
            return false;
        }
        
        protected override void OnDragBegin(ISceneItem item)
        {
            base.OnDragEnd(item);
            if (item != null)
                OnClickItem(item);
        }
        
        protected override bool OnClickWithItemOnCursor()
        {
            if (_curBookPlace >= 0)
            {
                int curBookId = _bookPlaces[_curBookPlace].bookNumber;
                Book curBook = _books[curBookId];
                // The slot is chosen by the centre of the zoomed book, not by the pointer.
                Vector2 curPos = curBook.book.Position + curBook.book.Size * 0.5f;
                int bookPlace = -1;
                
                for (int i = _bookPlaces.Count - 1; i >= 0; i--)
                {
                    // Only unlocked slots qualify, and each range is half-open, so a centre lying
                    // exactly on a shared edge belongs to the right-hand slot.
                    if (!_bookPlaces[i].bookLock && curPos.x >= _bookPlaces[i].placeRect.xMin && curPos.x < _bookPlaces[i].placeRect.xMax)
                    {
                        bookPlace = i;
                        break;
                    }
                }
                
                DropItemFromCursor(CursorItemDropTypes.Drop);
                
                // Dropping on another free slot swaps the two books: book 3 carried from slot 1
                // and dropped on slot 4, which holds book 0, leaves book 3 in slot 4 and book 0 in
                // slot 1.
                if (bookPlace >= 0 && _curBookPlace != bookPlace)
                {
                    int diffBookId = _bookPlaces[bookPlace].bookNumber;
                    _bookPlaces[bookPlace].bookNumber = curBookId;
                    curBook.PutTheBookOnTheShelf(_bookPlaces[bookPlace].placeRect.position);
                    _bookPlaces[_curBookPlace].bookNumber = diffBookId;
                    _books[diffBookId].PutTheBookOnTheShelf(_bookPlaces[_curBookPlace].placeRect.position);
                    SoundPlay("book_swap");
                    _isWin = true;
                    // A win needs every slot i to hold book i, and it is only checked after a
                    // swap.
                    for (int i = _bookPlaces.Count - 1; i >= 0; i--)
                    {
                        if (i != _bookPlaces[i].bookNumber)
                        {
                            _isWin = false;
                            break;
                        }
                    }
                    if (_isWin)
                    {
                        SoundPlay("win");
                        OnPuzzleWin(false);
                    }
                }
                else
                {
                    // With no free slot under the book, or with its own slot, the book returns to
                    // where it came from.
                    curBook.PutTheBookOnTheShelf(_bookPlaces[_curBookPlace].placeRect.position);
                    SoundPlay("book_put");
                }
                _curBookPlace = -1;
                return true;
            }

            return base.OnClickWithItemOnCursor();
        }
        
        protected override void OnDragEnd(ISceneItem item)
        {
            base.OnDragEnd(item);
            // Releasing a drag with the book still on the cursor is handled like a click.
            if (ItemOnCursor != null)
                OnClickWithItemOnCursor();
        }
        
        protected override void _onUpdate()
        {
            base._onUpdate();
            // Tracks which slot lies under the carried book's centre each frame and changes
            // highlights only when that slot changes.
            if (!_isWin && _curBookPlace >= 0)
            {
                Book curBook = _books[_bookPlaces[_curBookPlace].bookNumber];
                Vector2 curPos = curBook.book.Position + curBook.book.Size * 0.5f;
                for (int i = _bookPlaces.Count - 1; i >= 0; i--)
                {
                    if (curPos.x >= _bookPlaces[i].placeRect.xMin && curPos.x < _bookPlaces[i].placeRect.xMax)
                    {
                        if (i != _curSelectPlace)
                        {
                            if (_curSelectPlace >= 0)
                            {
                                // Leaving another slot removes its book's highlight; leaving the
                                // origin slot hides the carried book's ghost.
                                if (_curSelectPlace != _curBookPlace)
                                    _books[_bookPlaces[_curSelectPlace].bookNumber].SelectTheBook(false);
                                else if (i != _curBookPlace)
                                    curBook.ShowDiaphanousBook(false);
                            }
                            // An unlocked target highlights its book, or shows the ghost when it
                            // is the origin slot; a locked target leaves no selection.
                            if (!_bookPlaces[i].bookLock)
                            {
                                if (i != _curBookPlace)
                                    _books[_bookPlaces[i].bookNumber].SelectTheBook(true);
                                else
                                    curBook.ShowDiaphanousBook(true);
                                _curSelectPlace = i;
                            }
                            else
                            {
                                _curSelectPlace = -1;
                            }
                        }
                        // Stops at the first slot whose range holds the centre, whether or not the
                        // selection changed.
                        break;
                    }
                }
            }
        }
        
        // сообщает о завершении игры; solve - Была выполнена автоматическая игра
        private void OnPuzzleWin(bool solve)
        {
            for (int i = _books.Count - 1; i >= 0; i--)
            {
                // Every book is marked disabled once the puzzle ends.
                _books[i].book.Disabled = true;
            }
            // Reports completion to the script side, with solve true only for the automatic path.
            LuaHelper.CallFunction("extern_OnPuzzleSolved", solve);
        }

        protected override void _solve()
        {
            // Does nothing when the player has already won.
            if (!_isWin)
            {
                for (int i = _books.Count - 1; i >= 0; i--)
                {
                    if (!_bookPlaces[i].bookLock)
                    {
                        // Moves each unlocked book i to slot i and locks it, producing the
                        // finished arrangement directly instead of through swaps.
                        _books[i].LockBook(_bookPlaces[i].placeRect.position);
                    }
                }
                _isWin = true;
                OnPuzzleWin(true);
            }
        }
        
    }
}
