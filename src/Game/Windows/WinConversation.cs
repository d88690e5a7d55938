/*
 * Plays a conversation one phrase per click. SetConversation resets the conversation and shows the
 * first phrase, after a begin sound if one is set. Each click sends a statistics event, then
 * either advances or closes the window after the last phrase. SetCurPhrase shows the text, the
 * localized speaker name, a text color from Lua and the speaker's outfit sprite, and can play the
 * end sound a set number of phrases before the end. SetSoundSettings has to be called before
 * SetConversation for the begin sound to play.
 */
using System;
using Game.Analytics;
using Game.ChapterTasks;
using ObleNia;
using ObleNia.Audio;
using ObleNia.Chapters;
using ObleNia.ResourceSystem;
using ObleNia.ResourceSystem.Internal;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

namespace Game.Windows
{
    public class WinConversation : WinBase, IPointerClickHandler
    {
        private static readonly ICompositeKey SoundClick = new CompositeKey("preload:menu_click");

        [SerializeField] protected Text phraseText;
        [SerializeField] protected ObleNia.UI.GartevikImage charImage;
        [SerializeField] protected ObleNia.UI.GartevikImage convImage;
        [SerializeField] protected GameObject panel;

        private Conversation _conv;
        private Action<object, object> _onSetPhraseAction;
        private TaskSoundSettings _taskSoundSettings;
        private SoundPlayer _soundPlayer;
        /// <summary>
        /// Set when the end sound has already played by phrase order, so that OnClose does not play
        /// it again.
        /// </summary>
        private bool _endSoundByOrderIsPlayed;

        /// <summary>
        /// Seconds since the current phrase appeared. It is rounded and reported with each
        /// statistics event.
        /// </summary>
        private float _phraseTimer;

        protected override void Initialize(params object[] args)
        {
            _soundPlayer = SoundPlayer.Instance;
        }

        public void SetConversation(Conversation conv, Action<object, object> onSetPhraseAction = null)
        {
            // An empty conversation is logged and the window is closed at once.
            if (conv.Count == 0)
            {
                Debug.LogError("WinConversation: attempt to set empty conversation!");
                Close();
                return;
            }

            _conv = conv;
            _conv.Reset();
            _onSetPhraseAction = onSetPhraseAction;

            // With a begin sound, the panel stays hidden until the sound's callback shows it
            // together with the first phrase.
            if (_taskSoundSettings && _taskSoundSettings.HasBeginSound)
            {
                panel.SetActive(false);
                _soundPlayer.Play(_taskSoundSettings.BeginSound.FullKey, callback: _ =>
                {
                    panel.SetActive(true);
                    SetCurPhrase();
                });
            }
            else
            {
                SetCurPhrase();
            }
        }

        public void SetImage(string spriteKey)
        {
            // A null or empty key clears the image. Otherwise the key's group and resource name
            // select a sprite from the scene resources.
            if (string.IsNullOrEmpty(spriteKey))
            {
                convImage.ResetSprite();
            }
            else
            {
                var key = new CompositeKey(spriteKey);
                convImage.LoadedSprite = ResManagerProvider.Get<IGraphSceneResource>().GetResource(key.GroupName)
                    .GetLoadedSprite(key.ResourceName, false);
            }
        }

        public void SetSoundSettings(TaskSoundSettings settings)
        {
            _taskSoundSettings = settings;
        }

        public void DisableBlur()
        {
            EnableBlurEffect(false);
        }

        public override bool IsPauseSceneAnimation => false;

        private void Update()
        {
            _phraseTimer += Time.deltaTime;
        }

        private void SetCurPhrase()
        {
            _phraseTimer = 0f;

            // With Count 5 and EndSoundOrder 2, the end sound plays when PhraseIndex reaches 3.
            if (_taskSoundSettings && _taskSoundSettings.EndSoundOrder is int order &&
                _conv.PhraseIndex == _conv.Count - order)
            {
                _soundPlayer.Play(_taskSoundSettings.EndSound.FullKey);
                _endSoundByOrderIsPlayed = true;
            }

            var phrase = _conv.CurrentPhrase;
            if (_onSetPhraseAction != null) _onSetPhraseAction(this, phrase.Key);
            phraseText.text = phrase.Text;

            string persName = phrase.CharName;
            if (!string.IsNullOrEmpty(persName))
            {
                // The speaker name is looked up in the conversation's own locale first, then in
                // the global one.
                if (!_conv.Locale.TryGetString(persName, out string persLocalized))
                {
                    persLocalized = Locale.GetString(persName);
                }

                SetTitleText(persLocalized);

                const string functionName = "GetPersColor";
                // If Lua returns no color for the speaker, a fixed fallback value is used. Phrases
                // without a speaker keep the previous color and portrait.
                if (!LuaAppConfig.LuaHelper.CallFunction(functionName, out double persColor, persName))
                    persColor = 0xFFFF0000;
                phraseText.color = Utils.ColorFromInt((uint) persColor);

                string outfit = ChaptersManager.Instance.CurChapter.GetPersonageOutfit(persName);
                const string pathBase = "p_conversations:";
                string spritePath = $"{pathBase}{outfit}";
                var graphSpriteResManager = ResManagerProvider.GetManager<IGraphSpriteResManager>();
                // Each portrait sprite is loaded once for this window. OnDestroy releases every
                // p_conversations sprite held by this window.
                if (!graphSpriteResManager.HasResource(spritePath, this))
                {
                    graphSpriteResManager.LoadResource(spritePath, this);
                }
                charImage.SetSprite(spritePath);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // The event is sent before advancing, so it reports the phrase just read and the time
            // spent on it.
            SendStatisticsEvent("dialog.story.next");
            PlaySoundOnClick();

            if (_conv.NextPhrase())
                SetCurPhrase();
            else
                WmCloseMethod(WinId);
        }

        public override void OnClose()
        {
            // A current phrase that is still non-null at close is reported as a skip.
            if (_conv.CurrentPhrase != null)
            {
                SendStatisticsEvent("dialog.story.skip");
            }

            // The end sound plays at close only if it was not already played by phrase order.
            if (!_endSoundByOrderIsPlayed && _taskSoundSettings && _taskSoundSettings.HasEndSound)
            {
                _soundPlayer.Play(_taskSoundSettings.EndSound.FullKey);
            }

            base.OnClose();
        }

        private void SendStatisticsEvent(string eventName)
        {
            var stat = Statistics.Instance;
            stat.AddEventPayload("String_ID", $"{_conv.Locale.Name}:{_conv.CurrentPhrase.Key}");
            stat.AddEventPayload("Value", Mathf.RoundToInt(_phraseTimer));
            stat.Event(eventName);
        }

        protected override void OnDestroy()
        {
            var graphSceneResManager = ResManagerProvider.GetManager<IGraphSpriteResManager>();
            graphSceneResManager.UnLoadResourceByGroup("p_conversations", this);
            base.OnDestroy();
        }

        private void EnableBlurEffect(bool flag)
        {
            CameraEffects.GetEffect<BlurEffect>("_sceneUICamera").enabled = flag;
        }

        private void PlaySoundOnClick()
        {
            _soundPlayer.Play(SoundClick.FullKey);
        }
    }
}
