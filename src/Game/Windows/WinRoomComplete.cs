/*
 * Plays the level-complete summary as a chain of tweened stages: caption, score, time bonus,
 * summary line, total, an optional boost bonus and star progress. SetupAnimationQueue queues the
 * stages, and the completion callback of each stage calls StartNextAnimation to run the next; once
 * the queue is empty it is nulled and AnimationEnd runs. Subclasses override
 * CustomPrepareAnimation, SetupAnimationQueue and AnimationEnd to change which panels start hidden
 * and which stages run. ScoreRecord turns a tween's 0-to-1 value into a displayed score, and stars
 * that fly off are tracked so OnDestroy can remove any still in flight.
 */
using System.Collections.Generic;
using ObleNia.Audio;
using ObleNia.ResourceSystem;
using ObleNia.UI;
using UnityEngine;
using UnityEngine.UI;
using ObleNia.Windows;
using Game.Helpers;
using Game.Locations.Map;
using System;

namespace Game.Windows
{
    // 4.5.^ Complete level window
    public class WinRoomComplete : WinBase
    {
        [SerializeField]
        protected Text scoreText;

        [SerializeField]
        protected Text bonusScoreText;

        [SerializeField]
        protected Text sumText;

        [SerializeField]
        protected StarsHelper starsHelper;

        [SerializeField]
        protected GameObject x2Go;

        [SerializeField]
        protected CanvasGroup captionPanel;

        [SerializeField]
        protected GameObject scorePanel;

        [SerializeField]
        protected GameObject bonusScorePanel;

        [SerializeField]
        protected GameObject totalScorePanel;

        [SerializeField]
        protected GartevikImage summaryLine;

        [SerializeField]
        protected GameObject progressPanel;

        /// <summary>
        /// Null before setup and after the last stage; StartNextAnimation only warns if called in
        /// either state.
        /// </summary>
        protected Queue<Action> animQueue;

        // sounds
        protected ITrack trackCount;

        protected ITrack trackFlyStar;

        protected int score;

        protected int bonusScore;

        protected float startProgress;

        protected float endProgress;

        /// <summary>
        /// Extra points from the multiplier; it stays 0 when the multiplier is 1, and then the
        /// boost stages are skipped.
        /// </summary>
        protected int boostScore;

        /// <summary>
        /// Stage durations in seconds; TimeShowScore is 0, so the base score appears at once.
        /// </summary>
        protected const float TimeShowCaption = 0.2f;
        protected const float TimeShowScore = 0f;
        protected const float TimeShowTimeScore = 0.8f;
        protected const float TimeShowLine = 0.2f;
        protected const float TimeShowTotalScore = 0.3f;
        protected const float TimeShowBoostX2Logo = 0.15f;
        protected const float TimeShowBoostX2Score =0.8f;
        protected const float TimeShowStars = 1.5f;
        protected const float TimeFlyStar = 0.9f;

        // Caption animation
        protected float captionEndY;

        // List of already flying stars
        // needed to handle unexpected closing the window
        protected HashSet<GameObject> flyingStars = new HashSet<GameObject>();

        protected override void Initialize(params object[] args)
        {
            // Expected args: room card, score, bonus, start progress and multiplier.
            var room = (SceneItemLocCardAbstract)args[0];
            // Window args come from Lua, so numbers are longs or doubles.
            score = (int)Convert.ToDouble(args[1]);
            bonusScore = (int)Convert.ToDouble(args[2]);

            // Example: score 1200, bonus 300 and multiplier 2 give 1500 * (2 - 1) = 1500 boost
            // points.
            boostScore = (score + bonusScore) * ((int)Convert.ToDouble(args[4]) - 1);

            startProgress = (float)Convert.ToDouble(args[3]);
            // The end value is read from the room card now, while the start value comes from the
            // arguments.
            endProgress = room.Progress;

            InitAnimation();
        }

        protected void InitAnimation()
        {
            // Tracks are fetched before any stage runs, because PlaySndAddScore and the star
            // flight use them.
            trackCount = SoundPlayer.Instance.GetTrack("common:count");
            trackFlyStar = SoundPlayer.Instance.GetTrack("common:fly_star");

            // Panels are hidden before the queue is built and the first stage starts.
            CommonPrepareAnimation();
            CustomPrepareAnimation();
            SetupAnimationQueue();
            StartNextAnimation();
        }

        protected void CommonPrepareAnimation()
        {
            scorePanel.SetActive(false);
            bonusScorePanel.SetActive(false);
            totalScorePanel.SetActive(false);
            summaryLine.gameObject.SetActive(false);
            // The OK button stays hidden until a later stage shows it.
            btnOk.gameObject.SetActive(false);
        }

        protected virtual void CustomPrepareAnimation()
        {
            x2Go.SetActive(false);
            progressPanel.SetActive(false);
        }

        protected virtual void SetupAnimationQueue()
        {
            animQueue = new Queue<Action>();
            animQueue.Enqueue(StartAnimCaption);
            animQueue.Enqueue(StartAnimScore);
            animQueue.Enqueue(StartAnimTimeScore);
            animQueue.Enqueue(StartAnimShowline);
            animQueue.Enqueue(StartAnimTotalscore);
            animQueue.Enqueue(StartAnimStars);
        }

        protected void StartNextAnimation()
        {
            if (animQueue == null)
            {
                Debug.LogWarningFormat("{0}: Something wrong with animation queue!", GetType());
                return;
            }

            if (animQueue.Count > 0)
            {
                animQueue.Dequeue().Invoke();
            }
            else
            {
                // The queue is nulled before AnimationEnd, so any further call only logs a warning
                // and returns.
                animQueue = null;
                AnimationEnd();
            }
        }

        protected virtual void AnimationEnd()
        {
        }

        #region Stages
        protected void StartAnimCaption()
        {
            // The caption starts transparent at y 0 and slides to its laid-out y while fading in;
            // only the move tween chains the next stage, and both tweens share one duration.
            captionPanel.alpha = 0;

            var rt = captionPanel.GetComponent<RectTransform>();
            var pos = rt.anchoredPosition;
            // Keeps the designed y before it is overwritten.
            captionEndY = pos.y;
            pos.y = 0;
            rt.anchoredPosition = pos;

            LeanTween.alphaCanvas(captionPanel, 1, TimeShowCaption);
            LeanTween.moveY(rt, captionEndY, TimeShowCaption).setEase(LeanTweenType.easeOutSine).setOnComplete(StartNextAnimation);
        }

        protected void StartAnimScore()
        {
            scorePanel.SetActive(true);

            var scoreHandler = new ScoreRecord(scoreText);
            // Incremental is false and the duration is 0, so UpdateScore shows the end value
            // straight away.
            scoreHandler.SetScore(0, score);

            LeanTween.value(scorePanel, value => scoreHandler.UpdateScore(value), 0, 1, TimeShowScore).setOnComplete(StartNextAnimation);
        }

        protected void StartAnimTimeScore()
        {
            bonusScorePanel.SetActive(true);

            var scoreHandler = new ScoreRecord(bonusScoreText);
            scoreHandler.SetScore(0, bonusScore);
            // Counts up: at p 0.5 with a bonus of 300 the text shows 150. Every update tries the
            // count sound, which restarts only once it has stopped.
            scoreHandler.Incremental = true;
            LeanTween.value(bonusScorePanel, value =>
            {
                scoreHandler.UpdateScore(value);
                PlaySndAddScore();
            }, 0, 1, TimeShowTimeScore).setOnComplete(StartNextAnimation); 
        }

        protected void StartAnimShowline()
        {
            summaryLine.gameObject.SetActive(true);

            summaryLine.fillAmount = 0f;
            LeanTween.value(summaryLine.gameObject, value => summaryLine.fillAmount = value, 0, 1, TimeShowLine).setOnComplete(StartNextAnimation);
        }

        protected void StartAnimTotalscore()
        {
            totalScorePanel.SetActive(true);

            var scoreHandler = new ScoreRecord(sumText);
            // Not incremental, so the text jumps to score plus bonus.
            scoreHandler.SetScore(0, score + bonusScore);

            LeanTween.value(totalScorePanel, value => scoreHandler.UpdateScore(value), 0, 1, TimeShowTotalScore).setOnComplete(() =>
            {
                // The boost steps run through callbacks rather than the queue and end in
                // StartNextAnimation, so the stars stage follows on either path.
                if (boostScore > 0)
                    StartAnimBoostX2Logo(scoreHandler);
                else
                    StartNextAnimation();
            });
        }

        protected void StartAnimBoostX2Logo(ScoreRecord scoreHandler)
        {
            x2Go.SetActive(true);
            var img = x2Go.GetComponent<GartevikImage>();
            var co = img.color;
            // The logo starts fully transparent before its alpha tween to 1.
            co.a = 0;
            img.color = co;

            LeanTween.alpha(x2Go.transform as RectTransform, 1, TimeShowBoostX2Logo).setOnComplete(() =>
            {
                scoreHandler.Incremental = true;
                StartAnimBoostX2Score(scoreHandler);
            });
        }

        protected void StartAnimBoostX2Score(ScoreRecord scoreHandler)
        {
            // Continues from the shown total: 1500 counts up to 3000 with a boost of 1500.
            scoreHandler.SetScore(scoreHandler.EndValue, scoreHandler.EndValue + boostScore);

            LeanTween.value(totalScorePanel, value =>
            {
                scoreHandler.UpdateScore(value);
                PlaySndAddScore();
            }, 0, 1, TimeShowBoostX2Score)
                .setOnComplete(StartNextAnimation);
        }

        protected void StartAnimStars()
        {
            progressPanel.SetActive(true);

            // OK is shown as the stars begin, so the window can close while stars are still
            // flying; OnDestroy cleans these up.
            btnOk.gameObject.SetActive(true);

            starsHelper.SetProgress(startProgress);
            // A start past the last star has nothing to animate, so the stage ends at once.
            if (startProgress > starsHelper.StarsCount)
            {
                StartNextAnimation();
                return;
            }
            
            var starNum = (int)startProgress;
            // The tween is capped at StarsCount. Example: start 1.4, end 3.2, three stars: the
            // value runs from 1.4 to 3.0, starNum starts at 1, crossing 2 launches a copy of
            // GetDoneStarObject(1) and crossing 3 launches one of GetDoneStarObject(2).
            var endWithoutAnimation = Math.Min(endProgress, starsHelper.StarsCount);
            LeanTween.value(progressPanel, value =>
            {
                starsHelper.SetProgress(value);

                // get int part of the value means star number
                if ((int)value > starNum)
                {
                    // instantiate a proper star
                    var starObject = starsHelper.GetDoneStarObject(starNum);
                    var starGo = Instantiate(starObject, WindowsManager.Instance.CanvasRectTransform);
                    flyingStars.Add(starGo);
                    // The copy is parented to the window canvas and placed at the original star's
                    // world position.
                    starGo.transform.position = starObject.transform.position;

                    var dstRt = starGo.transform as RectTransform;
                    // With a centred pivot the copy scales and rotates about its middle; the
                    // half-size shift makes up for the pivot change.
                    dstRt.pivot = ObleNia.Utils.vector2Half;
                    dstRt.anchoredPosition += dstRt.sizeDelta * 0.5f;

                    // animate its flying
                    LeanTween.move(dstRt, WindowsManager.Instance.CanvasSize, TimeFlyStar)
                        .setEase(LeanTweenType.easeInCubic)
                        .setOnComplete(() =>
                        {
                            // The copy leaves the set before it is destroyed, so OnDestroy never
                            // destroys it twice.
                            flyingStars.Remove(starGo);
                            Destroy(starGo);

                            if (trackFlyStar.IsPlaying) {
                                trackFlyStar.Stop(false);
                            }
                        });
                    // Scale and rotation share the move's duration and ease; only the move's
                    // completion destroys the copy and stops the sound.
                    LeanTween.scale(dstRt, new Vector3(0.5f, 0.5f, 1), TimeFlyStar).setEase(LeanTweenType.easeInCubic);
                    LeanTween.rotate(dstRt, -360, TimeFlyStar).setEase(LeanTweenType.easeInCubic);

                    starNum++;

                    // The fly sound is restarted for each launched star.
                    trackFlyStar.Play(1f, false, false, true, null, 0f);
                }
            }, startProgress, endWithoutAnimation, TimeShowStars)
            .setEase(LeanTweenType.easeOutQuad)
            .setOnComplete(StartNextAnimation);
        }
        #endregion

        #region Sound Utils
        protected void PlaySndAddScore()
        {
            // The count sound restarts only after it has finished, so per-frame calls do not stack
            // it.
            if (!trackCount.IsPlaying)
            {
                trackCount.Play(0.6f);
            }
        }
        #endregion

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Stars still flying when the window closes are destroyed here.
            foreach (var go in flyingStars)
                Destroy(go);

            trackCount = null;
        }

        // Calculation of score delta animation
        protected class ScoreRecord
        {
            private Text _textObj;

            /// <summary>
            /// Clears the text so the panel shows nothing until the first update.
            /// </summary>
            public ScoreRecord(Text textObject)
            {
                _textObj = textObject;
                _textObj.text = string.Empty;
            }

            public int StartValue { get; private set; }

            public int EndValue { get; private set; }

            public bool Incremental { get; set; }

            public void SetScore(int start, int end)
            {
                StartValue = start;
                EndValue = end;
            }

            public void UpdateScore(float p)
            {
                // Unity's bool check skips the update once the Text has been destroyed.
                if (_textObj)
                {
                    int score;
                    if (Incremental)
                    {
                        // Example: start 1500, end 3000, p 0.4 gives 1500 + 600 = 2100.
                        score = StartValue + (int)((EndValue - StartValue) * p);
                    }
                    else
                    {
                        score = EndValue;
                    }

                    _textObj.text = Tools.NumberToString(score);
                }
            }
        }
    }
}
