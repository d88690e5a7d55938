/*
 * A serializable record of one graphics profile: a name, a resource format, a target resolution
 * and a Ppu value. The values are set only by the constructor and read through getters. The
 * serialized private fields let Unity store a profile inside other assets.
 */
namespace ObleNia.ResourceSystem
{
    using System;
    using UnityEngine;

    [Serializable]
    public class GraphProfile
    {
        [SerializeField] private string _name;
        [SerializeField] private GraphResourcesFormats _format;
        [SerializeField] private Vector2 _resolution;
        [SerializeField] private float _ppu;

        /// <summary>
        /// No validation is done here. Any resolution or Ppu, including zero or negative values, is
        /// stored as given.
        /// </summary>
        public GraphProfile(string name, Vector2 resolution, GraphResourcesFormats format, float ppu)
        {
            _name = name;
            _format = format;
            _resolution = resolution;
            _ppu = ppu;
        }

        public string Name
        {
            get { return _name; }
        }

        public GraphResourcesFormats Format
        {
            get { return _format; }
        }

        public Vector2 Resolution
        {
            get { return _resolution; }
        }

        public float Ppu
        {
            get { return _ppu; }
        }
    }
}
