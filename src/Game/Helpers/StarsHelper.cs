/*
 * Shows a fractional progress value on a row of stars. Stars below the whole part are shown done,
 * the star at the whole part shows the fraction on its slider with a percentage label, and stars
 * above it are shown empty.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using UnityEngine.Events;

// ReSharper disable once CheckNamespace
namespace Game.Helpers
{
    public class StarsHelper : MonoBehaviour
    {
        [Serializable]
        protected struct Star
        {
            public GameObject starEmpty;
            public GameObject starDone;
            public Slider starProgress;
            public GameObject starProgressGlow;
            public Text starProgressText;
        }

        [SerializeField]
        protected List<Star> starsArray;

        public void SetProgress(float progress)
        {
            int starsTotal = starsArray.Count;
            int starsCompleted;

            // Example: with three stars, 1.4 gives one done star, the second at 0.4 with "40%",
            // and the third empty; 3.0 gives three done stars and no slider.
            if (progress > 0)
            {
                starsCompleted = (int) progress;
                if (starsCompleted < starsTotal)
                {
                    float fillStarsProgress = progress - starsCompleted;
                    var star = starsArray[starsCompleted];
                    star.starProgress.value = fillStarsProgress;
                    starsArray[starsCompleted].starProgressText.text = (Math.Round(fillStarsProgress*100)).ToString(CultureInfo.InvariantCulture) + "%";
                }
                else if (starsCompleted > starsTotal)
                {
                    // Values past the last star are clamped, so every star is shown done.
                    starsCompleted = starsTotal;
                }
            }
            else
            {
                // Zero or negative progress shows every star empty and no slider, since every
                // index is greater than -1.
                starsCompleted = -1;
            }

            for (int starId = 0; starId < starsTotal; starId++)
            {
                var star = starsArray[starId];
                star.starDone.SetActive(starId < starsCompleted);
                star.starEmpty.SetActive(starId > starsCompleted);

                // The slider's parent object is what gets shown or hidden.
                star.starProgress.transform.parent.gameObject.SetActive(starId == starsCompleted);
            }
        }

        public GameObject GetDoneStarObject(int index)
        {
            // Indexes past the end give null.
            return index >= starsArray.Count ? null : starsArray[index].starDone;
        }

        public int StarsCount { get { return starsArray.Count; } }

    }
}
