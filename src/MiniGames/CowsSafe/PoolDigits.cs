/*
 * Keeps the pre-placed sprite clones for one digit as a reuse pool. Awake wraps each clone in a
 * Digit and pushes it; PopDigit activates and hands out the oldest free one, and
 * Digit.ReturnToPool deactivates it and puts it at the back. Awake fills the pool, so the other
 * methods need it to have run first.
 */
using System.Collections.Generic;
using ObleNia.Scene.SceneItems;
using UnityEngine;

namespace MiniGames.CowsSafe
{
    public class PoolDigits : MonoBehaviour
    {
        public List<SceneItemSprite> clones;
        public SceneItemSprite Item { get; private set; }
        
        private SpriteRenderer _renderer;
        private List<Digit> _pool;

        public void ResetStates()
        {
            // Hides the pool's own sprite and any clone still shown; it leaves _pool as it is, and
            // only ReturnToPool refills it.
            _renderer.enabled = false;
            for (int i = 0, count = clones.Count; i < count; i++)
            {
                SceneItemSprite clone = clones[i];
                if (clone.Active)
                {
                    clone.Active = false;
                }
            }
        }

        public Digit PopDigit()
        {
            // Gives null once every clone is out, so a digit typed more times than its clone count
            // has none left.
            if (_pool.Count > 0)
            {
                Digit result = _pool[0];
                result.Active = true;
                _pool.RemoveAt(0);
                return result;
            }

            return null;
        }

        public void Push(Digit digit)
        {
            // No duplicate check, so a digit pushed twice can later be popped twice.
            digit.Active = false;
            _pool.Add(digit);
        }

        private void Awake()
        {
            Item = GetComponent<SceneItemSprite>();
            _renderer = GetComponent<SpriteRenderer>();
            _pool = new List<Digit>(clones.Count);

            for (int i = 0; i < clones.Count; i++)
            {
                Push(new Digit(this, clones[i]));
            }
        }

        /// <summary>
        /// Ties one clone to the pool that owns it, so ReturnToPool needs no pool argument.
        /// </summary>
        public class Digit
        {
            public bool Active {
                get { return _item.Active; }
                set { _item.Active = value; }
            }

            public SceneItemSprite Item {
                get { return _item; }
            }
            
            private readonly PoolDigits _pool;
            private readonly SceneItemSprite _item;
            
            public Digit(PoolDigits pool, SceneItemSprite item)
            {
                _pool = pool;
                _item = item;
            }
            
            public void ReturnToPool()
            {
                _pool.Push(this);
            }
        }
    }
}
