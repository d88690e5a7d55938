/*
 * Shows one map location's name, lock state and star progress. Awake collects the star objects
 * under starsGroup into three five-slot lists by child name. SetProgress then shows each star as
 * done, partially filled by a slider, or empty. SetLockByTime, SetLockByStars and SetUnlocked
 * switch between the lock panels, and a star lock also hides the star row.
 */
using System.Collections.Generic;
using Game.Helpers;
using ObleNia;
using UnityEngine;
using UnityEngine.UI;
using GartevikButton = ObleNia.UI.GartevikButton;
using GartevikText = ObleNia.UI.GartevikText;

namespace Game.Locations.Map
{
    public class LocInfoHandler : MonoBehaviour
    {
        public const int MaxStarsCount = 5;
        [SerializeField]
        protected GameObject starsGroup;

        [SerializeField]
        protected GameObject collectableIcon;

        [SerializeField]
        protected GartevikText nameText;

        [SerializeField]
        protected GameObject lockTimeGo;

        [SerializeField]
        protected GartevikText lockTimeText;

        [SerializeField]
        protected GameObject lockStarsGo;

        [SerializeField]
        protected GartevikText lockStarsText;

        protected List<GameObject> starsEmpty;
        protected List<GameObject> starsDone;
        protected List<Slider> starsSliders;

        protected void Awake()
        {
            // The lists are resized to five slots first so children can be stored by index in any
            // order.
            starsEmpty = new List<GameObject>(MaxStarsCount);
            starsEmpty.Resize(MaxStarsCount);
            starsDone = new List<GameObject>(MaxStarsCount);
            starsDone.Resize(MaxStarsCount);
            starsSliders = new List<Slider>(MaxStarsCount);
            starsSliders.Resize(MaxStarsCount);

            Transform t = starsGroup.transform;
            int n = t.childCount;
            for (int i = 0; i < n; i++)
            {
                Transform t2 = t.GetChild(i);
                string curName = t2.name;
                int curIndex = GetStarIndex(curName);

                // Child names pair a prefix with a trailing digit from 1 to 5: "star_d" is done,
                // "star_e" is empty, and "star_p" is progress, whose first child holds the slider.
                if (curName.StartsWith("star_d"))
                {
                    starsDone[curIndex] = t2.gameObject;
                }
                else if (curName.StartsWith("star_e"))
                {
                    starsEmpty[curIndex] = t2.gameObject;
                }
                else if (curName.StartsWith("star_p"))
                {
                    var starProgress = t2.GetChild(0).GetComponent<Slider>();
                    starsSliders[curIndex] = starProgress;
                }
            }
        }

        /// <summary>
        /// Uses only the last character, so "star_d3" maps to index 2; names need a single-digit
        /// suffix.
        /// </summary>
        protected int GetStarIndex(string starName)
        {
            string s = starName.Substring(starName.Length - 1, 1);
            return Utils.Int32ParseFast(s) - 1;
        }

        public void SetLocationName(string locName)
        {
            nameText.text = locName;
        }

        /// <summary>
        /// Leaves starsGroup as it was, unlike SetLockByStars.
        /// </summary>
        public void SetLockByTime()
        {
            lockStarsGo.SetActive(false);
            lockTimeGo.SetActive(true);
        }

        public void SetTimerText(string text)
        {
            lockTimeText.text = text;
        }

        public void SetLockByStars(int stars)
        {
            starsGroup.SetActive(false);

            lockTimeGo.SetActive(false);
            lockStarsGo.SetActive(true);
            lockStarsText.text = Tools.NumberToString(stars);
        }

        public void SetUnlocked()
        {
            starsGroup.SetActive(true);

            lockTimeGo.SetActive(false);
            lockStarsGo.SetActive(false);
        }

        /// <param name="progress">range 0-MaxStarsCount</param>
        public void SetProgress(float progress)
        {
            // Example: 2.4 gives index 2, sets slider 2 to 0.4, and shows stars 0-1 done and 3-4
            // empty. Exactly 5 shows all done with no slider, values above 5 clamp to 5, and 0 or
            // less gives -1 and all empty. A whole number such as 2.0 shows star 2 as a slider at
            // 0.
            int sliderIndex;
            if (progress > 0)
            {
                sliderIndex = (int)progress;
                if (sliderIndex < MaxStarsCount)
                    starsSliders[sliderIndex].value = progress - sliderIndex;
                else if (sliderIndex > MaxStarsCount)
                    sliderIndex = MaxStarsCount;
            }
            else
            {
                sliderIndex = -1;
            }

            for (int i = 0; i < MaxStarsCount; i++)
            {
                starsDone[i].SetActive(i < sliderIndex);
                starsEmpty[i].SetActive(i > sliderIndex);
                // The slider's parent is the "star_p" object, so this toggles the whole partial
                // star.
                starsSliders[i].transform.parent.gameObject.SetActive(i == sliderIndex);
            }
        }

        public void SetCollectible(bool flag)
        {
            collectableIcon.SetActive(flag);
        }
    }
}
