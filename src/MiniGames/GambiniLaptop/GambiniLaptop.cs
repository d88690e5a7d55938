/*
 * Runs a laptop puzzle scene. Dropping the "password" cursor item on the lock screen plays a timed
 * typing of localized strings, and when it ends the desktop and its LEDs fade in. Four icons then
 * open sliding photo, music, email and video windows, and clicking the mail whose name equals
 * emailToFind calls the Lua function extern_OnPuzzleSolved. _onInit builds a Password, Blink LEDs,
 * desktop sprites and Folder objects from scene items found by naming patterns, and then
 * InitPuzzle puts them in their start state, as _resetState does again later. _onUpdate advances
 * the typing and every LED each frame, and _solve sets the end state directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Game.Helpers;
using Game.Scene;
using ObleNia;
using ObleNia.Scene.SceneItems;
using ObleNia.Types;
using UnityEngine;

namespace MiniGames.GambiniLaptop
{
    public class GambiniLaptop : GameLocation
    {
        public int passwordСharacterCount;
        public int photoCount;
        public int musicCount;
        public int videoCount;
        /// <summary>
        /// Holds one entry per email folder, paired by index with inbox, outbox, sent and trash in
        /// that order, giving how many mails that folder holds; each index also picks a folder
        /// name, so at most four entries are supported.
        /// </summary>
        public List<int> emailCount;
        /// <summary>
        /// Scene item name of the mail that wins the puzzle when clicked; _solve also selects it.
        /// </summary>
        public string emailToFind;

        private Password _password;
        private Dictionary<string, Blink> _leds;
        private Dictionary<string, SceneItemSprite> _desktop;
        /// <summary>
        /// Seconds that each desktop fade-in lasts after the password is typed; _onInit sets it to
        /// 0.5.
        /// </summary>
        private float _transitionTimer;
        private Dictionary<string, Folder> _folders;
        /// <summary>
        /// Key into _folders of the open window, or empty when none is open; OpenWindow toggles it.
        /// </summary>
        private string _currentWindow;
        private PolygonsController _polygonsController;

        protected override void _onInit()
        {
            base._onInit();

            _transitionTimer = 0.5f;

            // The localized strings Pass1 to PassN are the successive edit box texts shown by the
            // typing effect, one per step.
            var passTexts = new List<string>(passwordСharacterCount);
            for (int i = 1; i <= passwordСharacterCount; i++)
            {
                passTexts.Add(Locale.GetString("Pass" + i));
            }

            // The last two arguments are the minimum and maximum random delay, in seconds, between
            // typing steps.
            _password = new Password(
                                     (SceneItemMask) GetItem("@pass"), 
                                     (SceneItemText) GetItem("@pass_gambini"), Locale.GetString("PassGambini"),
                                     (SceneItemText) GetItem("@pass_locked"), Locale.GetString("PassLocked"),
                                     (SceneItemText) GetItem("@pass_editbox"), Locale.GetString("PassEditbox"),
                                     passTexts,
                                     0.02f, 0.3f
                                    );
            // Fires once the last typing string is shown, and the handler reveals the desktop.
            _password.FinishTextTypingEvent += OnPasswordEntered;

            // LEDs ending in _1 belong to the locked screen and those ending in _2 to the unlocked
            // desktop; led5_2 flashes as feedback on clicks and window moves.
            _leds = new Dictionary<string, Blink>
                    {
                        {"led2_1", new Blink((SceneItemSprite) GetItem("led2_1"))},
                        {"led3_1", new Blink((SceneItemSprite) GetItem("led3_1"))},
                        {"led2_2", new Blink((SceneItemSprite) GetItem("led2_2"))},
                        {"led3_2", new Blink((SceneItemSprite) GetItem("led3_2"))},
                        {"led5_2", new Blink((SceneItemSprite) GetItem("led5_2"))},
                    };
            
            // The two #n_nakl sprites also serve as position references: OpenWindow slides windows
            // to the right edge of #n_nakl_desktop1 and away to the x of #n_nakl_desktop2.
            _desktop = new Dictionary<string, SceneItemSprite>
                       {
                           {"desktop", (SceneItemSprite) GetItem("desktop")},
                           {"icon_photo", (SceneItemSprite) GetItem("icon_photo")},
                           {"icon_video", (SceneItemSprite) GetItem("icon_video")},
                           {"icon_music", (SceneItemSprite) GetItem("icon_music")},
                           {"icon_email", (SceneItemSprite) GetItem("icon_email")},
                           {"#n_nakl_desktop1", (SceneItemSprite) GetItem("#n_nakl_desktop1")},
                           {"#n_nakl_desktop2", (SceneItemSprite) GetItem("#n_nakl_desktop2")},
                       };

            _folders = new Dictionary<string, Folder>(4);

            //create photos
            var photos = new Dictionary<string, List<ISceneItem>>(photoCount);
            // Photos are keyed by thumbnail name, such as "photo_2", and each holds the thumbnail
            // and its "_big" sprite plus one caption from PHOTO_2; InitPuzzle looks up "photo_1",
            // so the first photo must exist.
            var photoTexts = new Dictionary<string, List<string>>(photoCount);
            for (int i = 1; i <= photoCount; i++)
            {
                var item = new List<ISceneItem>
                           {
                               (SceneItemSprite) GetItem("photo_" + i),
                               (SceneItemSprite) GetItem("photo_" + i + "_big"),
                           };

                var text = new List<string> {Locale.GetString("PHOTO_" + i)};

                photos.Add(item[0].Name, item);
                photoTexts.Add(item[0].Name, text);
            }

            _folders.Add("photo", new PhotoFolder((SceneItemSprite) GetItem("win_back"), (SceneItemText) GetItem("@photo_wnd_caption"),
                                                 photos, photoTexts,
                                                 (SceneItemSprite)GetItem("photo_selection"), LuaHelper));

            // create music
            var music = new Dictionary<string, List<ISceneItem>>(musicCount);
            var musicTexts = new Dictionary<string, List<string>>(musicCount);
            for (int i = 1; i <= musicCount; i++)
            {
                // Scene item names give the first track no suffix and later tracks "_" plus the
                // number, so track 3 uses "music_track_3".
                string id = i == 1 ? string.Empty : "_" + i;

                var item = new List<ISceneItem>
                           {
                               (SceneItemSprite) GetItem("music_track" + id),
                               (SceneItemSprite) GetItem("music_play" + id),
                               (SceneItemSprite) GetItem("music_stop" + id),
                               (SceneItemText) GetItem("@music_name" + id),
                               (SceneItemText) GetItem("@music_artist" + id),
                               (SceneItemText) GetItem("@music_genre" + id),
                               (SceneItemText) GetItem("@music_info" + id)
                           };

                // Locale keys use the bare number instead, so track 3 reads "MUSIC_TRACK3"; the
                // last text entry follows the same rule and gives "case04:case04_gambini_laptop3".
                id = i == 1 ? string.Empty : i.ToString();
                var text = new List<string>
                           {
                               Locale.GetString("MUSIC_TRACK" + id),
                               Locale.GetString("MUSIC_NAME" + id),
                               Locale.GetString("MUSIC_ARTIST" + id),
                               Locale.GetString("MUSIC_GENRE" + id),
                               Locale.GetString("MUSIC_INFO" + id),
                               "case04:case04_gambini_laptop" + id
                           };

                // Each track is keyed by its track sprite name and keeps its seven items and six
                // texts in the order listed.
                music.Add(item[0].Name, item);
                musicTexts.Add(item[0].Name, text);
            }
            _folders.Add("music", new MusicFolder((SceneItemSprite) GetItem("win_back_music"), (SceneItemText) GetItem("@music_wnd_caption"),
                                                 music, musicTexts));

            // create email
            var email = new Dictionary<string, List<ISceneItem>>();
            var emailTexts = new Dictionary<string, List<string>>();

            // Fixed folder names, matched by index to emailCount.
            var folders = new List<string> {"inbox", "outbox", "sent", "trash"};
            var uiFolders = new Dictionary<string, string>();
            int foldersCount = emailCount.Count;
            // Counts mails across all folders, so numbering continues from one folder into the
            // next: with emailCount {2, 1}, the inbox gets email_mail and email_mail_2 and the
            // outbox gets email_mail_3.
            int mailCount = 0;
            for (int i = 0; i < foldersCount; i++)
            {
                // Folder tabs share the email dictionaries with the mails and are keyed by their
                // "@email_" text item name, such as "@email_inbox".
                string name = "@email_" + folders[i];

                var item = new List<ISceneItem>
                           {
                                (SceneItemText) GetItem(name),
                                (SceneItemSprite) GetItem("email_" + folders[i] + "_active"),
                           };

                var text = new List<string> {Locale.GetString("EMAIL_" + folders[i])};

                email.Add(name, item);
                emailTexts.Add(name, text);

                for (int j = 0; j < emailCount[i]; j++)
                {
                    mailCount++;
                    // Uses the same suffix scheme as the music tracks: no suffix for the first
                    // mail, then "_" plus the number in scene item names and the bare number in
                    // locale keys.
                    string id = mailCount == 1 ? string.Empty : "_" + mailCount;
                    string mailName = "email_mail" + id;

                    item = new List<ISceneItem>
                           {
                               (SceneItemSprite) GetItem(mailName),
                               (SceneItemText) GetItem("@email_subject" + id),
                               (SceneItemText) GetItem("@email_date" + id),
                               (SceneItemText) GetItem("@email_author" + id),
                           };

                    id = mailCount == 1 ? string.Empty : mailCount.ToString();
                    // The texts hold the body text first and then subject, date and author, while
                    // the items hold the mail sprite first and then the subject, date and author
                    // text items.
                    text = new List<string>
                           {
                               Locale.GetString("EMAIL_MAIL" + id + "_TEXT"),
                               Locale.GetString("EMAIL_SUBJECT" + id),
                               Locale.GetString("EMAIL_DATE" + id),
                               Locale.GetString("EMAIL_AUTHOR" + id)
                           };

                    email.Add(mailName, item);
                    emailTexts.Add(mailName, text);
                    // Records which folder tab each mail belongs to.
                    uiFolders.Add(mailName, name);
                }
            }
            _folders.Add("email", new EmailFolder((SceneItemSprite) GetItem("win_back_email"), (SceneItemText) GetItem("@email_wnd_caption"),
                                                 email, emailTexts,
                                                 (SceneItemText) GetItem("@email_text"), uiFolders));


            //create video
            var video = new Dictionary<string, List<ISceneItem>>(videoCount);
            var videoTexts = new Dictionary<string, List<string>>(videoCount);
            for (int i = 1; i <= videoCount; i++)
            {
                // Unlike the play and pause buttons, the thumbnail and big video always include
                // the number: video 2 uses "video_2", "@video_2_big", "video_play_2" and
                // "video_pause_2", while video 1 uses "video_1" and "video_play".
                string id = i == 1 ? string.Empty : "_" + i;

                var item = new List<ISceneItem>
                           {
                               (SceneItemSprite) GetItem("video_" + i),
                               (SceneItemVideo) GetItem("@video_" + i + "_big"),
                               (SceneItemSprite) GetItem("video_play" + id),
                               (SceneItemSprite) GetItem("video_pause" + id)
                           };

                var text = new List<string> {Locale.GetString("VIDEO_" + i)};

                video.Add(item[0].Name, item);
                videoTexts.Add(item[0].Name, text);
            }

            _folders.Add("video", new VideoFolder((SceneItemSprite) GetItem("win_back_video"), 
                                                  (SceneItemText) GetItem("@video_wnd_caption"),
                                                  video, videoTexts, 
                                                  (SceneItemSprite)GetItem("video_selection"), LuaHelper,
                                                  (SceneItemSprite) GetItem("video_frame")));

            // OnClickWithItemOnCursor uses it to test whether the dragged password overlaps the
            // lock item.
            _polygonsController = GetComponent<PolygonsController>();

            // Runs last because it resets the password, LEDs, desktop and folders built above.
            InitPuzzle();
        }

        protected override void _resetState()
        {
            base._resetState();
            InitPuzzle();
        }

        private void InitPuzzle()
        {
            // Restores the edit box text and clears the typing state, then shows magic stars on
            // the edit box; they stay until the password is dropped on it.
            _password.ResetPassword();
            MagicStars.Show(_password.passEditbox, "1");
            // Shows the locked-screen LEDs and hides the desktop LEDs; led3_1 then starts blinking
            // with a count of -1 and is stopped in OnTransitionFinish.
            _leds["led2_1"].ResetBlink(true);
            _leds["led3_1"].ResetBlink(true);
            _leds["led2_2"].ResetBlink(false);
            _leds["led3_2"].ResetBlink(false);
            _leds["led5_2"].ResetBlink(false);
            _leds["led3_1"].BlinkStart(-1, 0.05f, 0.15f, 0.05f, 1);
            foreach (var desktopItems in _desktop)
            {
                desktopItems.Value.Active = false;
            }

            // Means no window is open, and OpenWindow relies on this so it does not move a closed
            // window away.
            _currentWindow = string.Empty;
            {
                // The photo and video folders start on their first item with that item's caption,
                // music starts on the generic caption with nothing selected, and email starts on
                // the inbox tab.
                const string folderName = "photo_1";
                _folders["photo"].ResetFolder(_folders["photo"].windowTexts[folderName][0], folderName);
                _folders["music"].ResetFolder(Locale.GetString("MUSIC_WND_CAPTION"), string.Empty);
                _folders["email"].ResetFolder(Locale.GetString("EMAIL_WND_CAPTION"), "@email_inbox");
                const string video    = "video_1";
                _folders["video"].ResetFolder(_folders["video"].windowTexts[video][0], video);
            }
        }

        protected override void _onActivate()
        {
            base._onActivate();
            // Passes this scene's AnimationHandler to Folder through a static call each time the
            // scene activates.
            Folder.InitFolderAnimationHandler(AnimationHandler);
        }

        protected override bool OnClickItem(ISceneItem item)
        {
            if (base.OnClickItem(item))
                return true;

            // Clicking the lock item without the password on the cursor only starts a
            // conversation.
            if (item.Id == _password.pass.Id)
            {
                PopupConversation.Start("PassDragAndDrop", LuaHelper);
                return true;
            }

            // Icons are matched by Id before the name checks below; otherwise icon_email would
            // fall into the "email" Contains check.
            if (item.Id == _desktop["icon_photo"].Id)
            {
                OpenWindow("photo");
                SoundPlay("click_ui");
                return true;
            }

            if (item.Id == _desktop["icon_music"].Id)
            {
                OpenWindow("music");
                SoundPlay("click_ui");
                return true;
            }

            if (item.Id == _desktop["icon_email"].Id)
            {
                OpenWindow("email");
                SoundPlay("click_ui");
                return true;
            }

            if (item.Id == _desktop["icon_video"].Id)
            {
                OpenWindow("video");
                SoundPlay("click_ui");
                return true;
            }

            // The "photo" prefix check ignores case, so any item whose name starts with it goes to
            // the photo folder and gets a three-blink LED flash.
            if (item.Name.StartsWith("photo", StringComparison.OrdinalIgnoreCase))
            {
                _folders["photo"].SetCurrentItem(item.Name);
                SoundPlay("click_ui");
                _leds["led5_2"].BlinkStart(3, 0.05f, 0.1f, 0.05f, 0.1f);
                return true;
            }

            if (item.Name.StartsWith("music_track", StringComparison.OrdinalIgnoreCase))
            {
                SoundPlay("click_ui");
                // Compares against the selection before SetCurrentItem changes it: choosing a
                // different track blinks led5_2 fifteen times, and clicking the current one stops
                // the blinking.
                if (!_folders["music"].currentItem.Equals(item.Name))
                {
                    _leds["led5_2"].BlinkStart(15, 0.05f, 0.1f, 0.05f, 0.1f);
                }
                else
                {
                    _leds["led5_2"].BlinkStop();
                }
                _folders["music"].SetCurrentItem(item.Name);
                return true;
            }

            // Contains is case-sensitive and matches both the mails and the "@email_" folder tabs;
            // the win check runs after the mail is selected.
            if (item.Name.Contains("email"))
            {
                _folders["email"].SetCurrentItem(item.Name);
                SoundPlay("click_ui");
                if (item.Name.Equals(emailToFind))
                    OnPuzzleWin();

                return true;
            }

            if (item.Name.StartsWith("video", StringComparison.OrdinalIgnoreCase))
            {
                // video_frame also starts with "video", so it is checked first; its click sound
                // depends on play, and the LED check reads play and paused after SetCurrentItem.
                if (item.Name.StartsWith("video_frame", StringComparison.OrdinalIgnoreCase))
                {
                    var folder = (VideoFolder) _folders["video"];
                    if (folder.play)
                    {
                        SoundPlay("click_ui");
                    }
                    _folders["video"].SetCurrentItem(item.Name);
                    if (!folder.paused && folder.play)
                    {
                        _leds["led5_2"].BlinkStart(3, 0.05f, 0.1f, 0.05f, 0.1f);
                    }
                }
                else
                {
                    // Any other video item, such as a thumbnail, plays a click, selects the item
                    // and blinks the LED fifteen times.
                    SoundPlay("click_ui");
                    _folders["video"].SetCurrentItem(item.Name);
                    _leds["led5_2"].BlinkStart(15, 0.05f, 0.1f, 0.05f, 0.1f);
                }
                return true;
            }

            return false;
        }

        protected override bool OnClickWithItemOnCursor()
        {
            // Needs the lock item to be active; TextTypingStart deactivates it, so a second drop
            // after typing starts falls through to the base handler.
            if (ItemOnCursor.NameEquals("password") && _password.pass.Active)
            {
                if (_polygonsController.IsIntersectExt(ItemOnCursor.PolygonePaths, _password.pass.Id))
                {
                    MagicStars.Hide(_password.passEditbox);
                    _password.TextTypingStart();
                    // The item leaves the inventory, and a quest item is also taken off the
                    // cursor.
                    inventory.Remove(ItemOnCursor.Name, false);
                    if (ItemOnCursor.IsQuestItem)
                    {
                        GameCursor.RemoveItem();
                    }
                    return true;
                }
            }

            return base.OnClickWithItemOnCursor();
        }

        protected override void _onUpdate()
        {
            base._onUpdate();

            // TextTypingUpdate is true only on frames where a new string was shown, so the key
            // sound plays once per typed step.
            if (_password.TextTypingUpdate())
                SoundPlay("key");

            foreach (var led in _leds)
            {
                led.Value.BlinkUpdate();
            }
        }

        private void OnPuzzleWin()
        {
            LuaHelper.CallFunction("extern_OnPuzzleSolved");
        }

        protected override void _solve()
        {
            // Skips to the end state without fades: running animations are cancelled first, then
            // the desktop and unlocked LEDs are made visible and the lock-screen items are hidden
            // directly.
            if (IsItemOnCursor() && ItemOnCursor.IsQuestItem)
            {
                GameCursor.RemoveItem();
            }

            AnimationHandler.CancelAll();

            _password.Solve();

            ((SceneItemSprite) GetItem("background")).Active = false;
            _leds["led2_1"].item.Active = false;
            _leds["led3_1"].item.Active = false;

            foreach (var desktopItems in _desktop)
            {
                desktopItems.Value.Active = true;
            }
            _leds["led2_2"].item.Active = true;
            _leds["led3_2"].item.Active = true;

            // OpenWindow closes a window that is already current, so it is called only when email
            // is not open; false skips the move effect and the LED blink.
            if (!_currentWindow.Equals("email")) OpenWindow("email", false);
            // Selects the trash tab before the winning mail.
            _folders["email"].SetCurrentItem("@email_trash");
            _folders["email"].SetCurrentItem(emailToFind);
        }

        private void OnPasswordEntered()
        {
            SoundPlay("pass_ok");
            PopupConversation.Start("PassEntered", LuaHelper);
            // Each call fades one sprite in; all of them share the animation group
            // "OnPasswordEntered" and use OnTransitionFinish as the callback.
            OnPasswordEntered(_desktop["desktop"]);
            OnPasswordEntered(_desktop["icon_photo"]);
            OnPasswordEntered(_desktop["icon_video"]);
            OnPasswordEntered(_desktop["icon_music"]);
            OnPasswordEntered(_desktop["icon_email"]);
            OnPasswordEntered(_leds["led2_2"].item);
            OnPasswordEntered(_leds["led3_2"].item);
        }

        private void OnPasswordEntered(SceneItemSprite item)
        {
            // Skips null items.
            if (item == null) return;

            item.Active = true;
            item.Alpha = 0;
            // Alpha goes from 0 to 1 over _transitionTimer, which is 0.5 seconds.
            var animation = LeanTween.value(item.GameObject, x => item.Alpha = x, item.Alpha, 1, _transitionTimer);
            AnimationHandler.RegisterEx(animation, "OnPasswordEntered", OnTransitionFinish);
        }

        private void OnTransitionFinish(string group, bool forced)
        {
            // A finish reported as forced changes nothing.
            if(forced) return;

            // Completes the switch to the desktop: shows the position marker sprites, moves the
            // endless blink from led3_1 to led3_2, and hides the lock-screen background, its LEDs
            // and the password texts.
            _desktop["#n_nakl_desktop1"].Show();
            _desktop["#n_nakl_desktop2"].Show();
            _leds["led3_1"].BlinkStop();
            _leds["led3_2"].BlinkStart(-1, 0.05f, 0.15f, 0.05f, 1);
            ((SceneItemSprite) GetItem("background")).Active = false;
            _leds["led2_1"].item.Active = false;
            _leds["led3_1"].item.Active = false;

            _password.Hide();
        }

        private void OpenWindow(string windowName, bool withEffect = true)
        {
            // Ignores the request while any window is still moving, so rapid clicks cannot start
            // overlapping slides.
            foreach (var folder in _folders)
            {
                if (folder.Value.WindowIsMove())
                    return;
            }

            // For example, with photo open, clicking music slides photo to the x of
            // #n_nakl_desktop2 over 0.2 seconds and music to the right edge of #n_nakl_desktop1
            // over 0.3 seconds; clicking music again only slides it away and clears
            // _currentWindow.
            if (!string.IsNullOrEmpty(_currentWindow))
                _folders[_currentWindow].MoveAway(_desktop["#n_nakl_desktop2"].Position.x, 0.2f, withEffect);

            if (!windowName.Equals(_currentWindow))
            {
                _folders[windowName].Move(_desktop["#n_nakl_desktop1"].Position.x + _desktop["#n_nakl_desktop1"].Size.x, 0.3f, withEffect);
                _currentWindow = windowName;
                if(withEffect)
                {
                    _leds["led5_2"].BlinkStart(6, 0.05f, 0.1f, 0.05f, 0.1f);
                }
            }
            else
            {
                _currentWindow = string.Empty;
            }
        }
    }


    /// <summary>
    /// Drives the lock-screen texts and the typing effect: TextTypingStart arms a random timer,
    /// TextTypingUpdate, called each frame, shows the next string whenever the timer runs out, and
    /// FinishTextTypingEvent fires after the last string.
    /// </summary>
    public class Password
    {
        public SceneItemMask pass;
        public readonly SceneItemText passEditbox;
        private readonly SceneItemText _passGambini;
        private readonly SceneItemText _passLocked;
        private readonly List<string> _passTexts;
        private readonly string _initPassText;
        private bool _isTextTyping;
        private float _minDelay;
        private float _maxDelay;
        private int _passIndex;
        private float _textTypingTimer;

        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check.
        /// </summary>
        public event Action FinishTextTypingEvent = delegate { };

        public Password(SceneItemMask pass, 
                        SceneItemText passGambini, string passGambiniText, 
                        SceneItemText passLocked, string passLockedText, 
                        SceneItemText passEditbox, string passEditboxText,
                        List<string> passTexts, float minDelay, float maxDelay)
        {
            this.pass = pass;
            this.passEditbox = passEditbox;
            _passGambini = passGambini;
            // The title and locked texts are set only here; ResetPassword restores just the edit
            // box.
            _passGambini.TextComponent.text = passGambiniText;
            _passLocked = passLocked;
            _passLocked.TextComponent.text = passLockedText;
            _initPassText = passEditboxText;
            _passTexts = passTexts;
            _minDelay = minDelay;
            _maxDelay = maxDelay;
        }

        public void ResetPassword()
        {
            passEditbox.TextComponent.text = _initPassText;
            _isTextTyping = false;
            _passIndex = 0;
        }

        public void TextTypingStart()
        {
            pass.Active = false;
            _isTextTyping = true;
            // Resets the delays to the same values the scene passes to the constructor.
            _minDelay = 0.02f;
            _maxDelay = 0.3f;
            _passIndex = 0;
            // The first string appears after a random wait between the two delays.
            _textTypingTimer = UnityEngine.Random.Range(_minDelay, _maxDelay);
        }

        public bool TextTypingUpdate()
        {
            var isTyping = false;
            if (_isTextTyping)
            {
                // Shows at most one string per frame, even when a frame lasts longer than the
                // delay.
                _textTypingTimer -= Time.deltaTime;

                if (_textTypingTimer <= 0)
                {
                    passEditbox.TextComponent.text = _passTexts[_passIndex];
                    _textTypingTimer = UnityEngine.Random.Range(_minDelay, _maxDelay);
                    _passIndex++;
                    isTyping = true;

                    // With three strings, for example, the third is shown in the same frame that
                    // stops typing and raises the event, so TextTypingUpdate still returns true
                    // for it.
                    if (_passIndex >= _passTexts.Count)
                    {
                        TextTypingStop();
                    }
                }
            }

            return isTyping;
        }

        private void TextTypingStop()
        {
            _isTextTyping = false;
            FinishTextTypingEvent();
        }

        public void Hide()
        {
            pass.Active = false;
            _passGambini.Active = false;
            _passLocked.Active = false;
            passEditbox.Active = false;
        }

        public void Solve()
        {
            // Stops typing without raising FinishTextTypingEvent.
            _isTextTyping = false;
            Hide();
        }
    }
}
