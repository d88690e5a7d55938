/*
 * Shows one location's name, its play-mode icon, and mirror and lock markers on the endless map.
 * Each of five play modes has a normal and a "Dis" icon object. _setPlayMode turns all ten off
 * except the one matching the mode, using the "Dis" variant when bw is true. SetPlayMode and
 * SetLocked configure the icons for an open and a locked location.
 */
using System;
using Game.ChapterTasks;
using Game.Helpers;
using ObleNia;
using ObleNia.Chapters;
using ObleNia.UI;
using UnityEngine;

namespace Game.Locations.Map
{
    public class EmLocInfoHandler : MonoBehaviour
    {
        [SerializeField]
        protected GartevikText nameText;

        [SerializeField]
        protected GameObject playModeNamesGo;

        [SerializeField]
        protected GameObject playModeNamesDisGo;

        [SerializeField]
        protected GameObject playModeAnagramsGo;

        [SerializeField]
        protected GameObject playModeAnagramsDisGo;

        [SerializeField]
        protected GameObject playModeShapesGo;

        [SerializeField]
        protected GameObject playModeShapesDisGo;

        [SerializeField]
        protected GameObject playModeFlashlightGo;

        [SerializeField]
        protected GameObject playModeFlashlightDisGo;

        [SerializeField]
        protected GameObject playModeTimeGo;

        [SerializeField]
        protected GameObject playModeTimeDisGo;

        [SerializeField]
        protected GameObject mirrorIcon;

        [SerializeField]
        protected GameObject lockIcon;

        protected void Awake()
        {}

        public void SetLocationName(string locName)
        {
            nameText.text = locName;
        }

        /// <summary>
        /// The lock icon is always hidden here, so calling this after SetLocked makes the location
        /// appear open again.
        /// </summary>
        public void SetPlayMode(HoPlayMode mode, bool mirror, bool bw)
        {
            _setPlayMode(mode, bw);

            mirrorIcon.SetActive(mirror);
            lockIcon.SetActive(false);
        }

        public void SetLocked()
        {
            // HoPlayMode.Count is none of the five modes tested, so every mode icon goes off.
            _setPlayMode(HoPlayMode.Count, false);

            mirrorIcon.SetActive(false);
            lockIcon.SetActive(true);
        }

        /// <summary>
        /// Example: LimitedTime with bw true activates only playModeTimeDisGo and turns the other
        /// nine off.
        /// </summary>
        protected void _setPlayMode(HoPlayMode mode, bool bw)
        {
            playModeNamesGo.SetActive(mode == HoPlayMode.Names && !bw);
            playModeNamesDisGo.SetActive(mode == HoPlayMode.Names && bw);

            playModeAnagramsGo.SetActive(mode == HoPlayMode.Anagrams && !bw);
            playModeAnagramsDisGo.SetActive(mode == HoPlayMode.Anagrams && bw);

            playModeShapesGo.SetActive(mode == HoPlayMode.Shapes && !bw);
            playModeShapesDisGo.SetActive(mode == HoPlayMode.Shapes && bw);

            playModeFlashlightGo.SetActive(mode == HoPlayMode.Flashlight && !bw);
            playModeFlashlightDisGo.SetActive(mode == HoPlayMode.Flashlight && bw);

            playModeTimeGo.SetActive(mode == HoPlayMode.LimitedTime && !bw);
            playModeTimeDisGo.SetActive(mode == HoPlayMode.LimitedTime && bw);
        }
    }
}
