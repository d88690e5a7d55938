/*
 * Serializable playback settings for one playlist entry: the name used to look up its block,
 * frames per second, loop count, and reverse and ping-pong flags.
 */
using System;
using UnityEngine;


namespace ObleNia.Scene.SceneItems.Animation
{
    [Serializable]
    public class AnimationBlockSettings : IAnimationBlockSettings
    {
        [SerializeField] protected string name;
        [SerializeField] private int _fps;
        [SerializeField] private int _loops;
        [SerializeField] private bool _reverse;
        [SerializeField] private bool _pingPong;


        public string Name { get { return name; } }

        public int Fps
        {
            get { return _fps; }
            set
            {
                // Values below 1 are rejected here; AnimationBlock.Play uses 1 / Fps as the frame
                // delay.
                if (value < 1)
                {
                    throw new ArgumentException("fps");
                }
                _fps = value;
            }
        }

        /// <summary>
        /// A Loops value of 0 makes AnimationBlock repeat without end.
        /// </summary>
        public int Loops { get { return _loops; } set { _loops = value; } }
        public bool Reverse { get { return _reverse; } set { _reverse = value; } }
        public bool PingPong { get { return _pingPong; } set { _pingPong = value; } }
    }
}
