/*
 * A Unity console overlay that shows every Unity log message and runs typed commands through
 * reflection. Log text is split into LogEntry lines, and the scroll view draws them through the
 * CreateLogStringObject and SetLogStringData callbacks. RegisterCommands collects members marked
 * with DCHandler into a case-insensitive sorted dictionary. Each edit of the input field is parsed
 * into _curCommand and _curArgs, which drive the suggestion panel and then the dispatch in
 * EndEditEvent. Update handles the backquote toggle, Tab and arrow suggestion cycling, history
 * recall, drag resizing and a five-touch gesture. Awake must set the static _instance before any
 * log message reaches the static AddString.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using ObleNia;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

public class DarkConsole : MonoBehaviour
{
    [SerializeField]
    protected Color color1;

    [SerializeField]
    protected Color color2;

    [SerializeField]
    protected Color logColor;

    [SerializeField]
    protected Color warnColor;

    [SerializeField]
    protected Color errorColor;

    [SerializeField]
    protected RectTransform mainPanel;

    [SerializeField]
    protected DCOptimizedScrollView optimizedScrollView;

    [SerializeField]
    protected ScrollRect scrollrect;

    [SerializeField]
    protected LogString logStringPrefab;

    [SerializeField]
    protected LogStringPopup logStringPopupPrefab;

    [SerializeField]
    protected InputField inputField;

    [SerializeField]
    protected Text logTextField;

    [SerializeField]
    protected Text inputTextField;

    //auto complete
    [SerializeField]
    protected Transform acPanel;

    [SerializeField]
    protected GameObject acStringObj;

    [SerializeField]
    protected Button btnHome;

    [SerializeField]
    protected Button btnEnd;

    /// <summary>
    /// Maps each lower-cased handler name to its member. The OrdinalIgnoreCase comparer lets typed
    /// commands match in any case and keeps enumeration sorted, which Help depends on.
    /// </summary>
    private readonly SortedDictionary<string, MemberData> _mHandlers = new SortedDictionary<string, MemberData>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Holds all handler names, rebuilt by UpdateCommandsList after each registration. It is
    /// searched for suggestions while no arguments are typed.
    /// </summary>
    private readonly List<string> _allCommands = new List<string>(64);

    /// <summary>
    /// Holds the suggestions shown in acPanel, at most 20 because FillAcList stops there. _acIndex
    /// points into it.
    /// </summary>
    private readonly List<string> _tempCommands = new List<string>(64);

    private readonly List<string> _history = new List<string>(64);

    /// <summary>
    /// Holds one entry per displayed line. The scroll view fetches entries by index through
    /// SetLogStringData, so its ListSize has to track this list's count.
    /// </summary>
    private List<LogEntry> _logStrings;

    /// <summary>
    /// Flips once per AddString call, not once per line, so all lines of one multi-line message
    /// share one background colour.
    /// </summary>
    private static bool _interlace;

    private string _curCommand;

    /// <summary>
    /// Holds the text after the first space, split on commas and trimmed. It is null when the text
    /// has no space, and ParseCommandText sets _argFlag to match.
    /// </summary>
    private string[] _curArgs;

    private bool _argFlag;

    /// <summary>
    /// Set when Update itself rewrites the input text. The change callback raised by that
    /// assignment then keeps the current suggestion list instead of rebuilding it. Update clears
    /// the flag at the start of each frame.
    /// </summary>
    private bool _noAcUpdateFlag;

    /// <summary>
    /// Reset to -1 whenever the list is rebuilt. The first Tab or Down then selects entry 0, and
    /// the first Up wraps to the last entry.
    /// </summary>
    private int _acIndex;

    /// <summary>
    /// AddHistory leaves this one past the newest entry, so the first Up arrow recalls the latest
    /// command.
    /// </summary>
    private int _historyIndex;

    /// <summary>
    /// Only a command that repeats the one before it is skipped. The same command entered again
    /// after a different one is added again.
    /// </summary>
    private string _lastHistoryTxt;

    private bool _flagDragStart;

    /// <summary>
    /// Pointer position at drag start, in this object's local space. Update compares it against the
    /// current pointer position.
    /// </summary>
    private Vector2 _dragStartPos;

    private float _dragStartPanelSize;

    private bool _flagShow;

    /// <summary>
    /// True while the panel is at its minimum height. In that state the last log line
    /// (logTextField) is shown in place of the input text, and FlagOneLine swaps the two.
    /// </summary>
    private bool _flagOneLine;

    //gestures
    private bool _flagReadyToGesture = true;

    /// <summary>
    /// Set by the Escape branch of EndEditEvent so that later end-edit calls are ignored until
    /// InputDeselect clears it.
    /// </summary>
    private bool _flagInputSelected;

    /// <summary>
    /// The panel starts at this height and can't be dragged below it. Reaching it switches to
    /// one-line mode.
    /// </summary>
    private const float PanelDefaultSize = 32f;

    /// <summary>
    /// How long, in seconds, five touches must be held to open the console.
    /// </summary>
    private const float TouchTime = 0.1f;

    private float _touchTimer;

    /// <summary>
    /// Set in Awake. The static helpers AddString, ShowPopUpText and GetLogStringObjSize all
    /// dereference it.
    /// </summary>
    private static DarkConsole _instance;

    public static DarkConsole Instance
    {
        get { return _instance; }
    }

    protected void Awake()
    {
        // Assigned first because UnityLogHandler, subscribed in OnEnable, calls the static
        // AddString, which reads _instance.
        _instance = this;

        _logStrings = new List<LogEntry>(256);
        // A ScrollRect normalized position of 1 is the top and 0 is the bottom, so these buttons
        // jump to the oldest and newest lines.
        btnHome.onClick.AddListener(delegate { scrollrect.verticalNormalizedPosition = 1f; });
        btnEnd.onClick.AddListener(delegate { scrollrect.verticalNormalizedPosition = 0f; });

        optimizedScrollView.Initialize();
        // The scroll view calls back here to create row objects and to fill a row from _logStrings
        // by list index.
        optimizedScrollView.SetDelegates(CreateLogStringObject, SetLogStringData);
    }

    protected void Start()
    {
        // Registers this object's own DCHandler members, which include the built-in cls and help
        // commands.
        RegisterCommands(this);

        // Starts hidden at the minimum height, and one-line mode is set to match that height.
        mainPanel.sizeDelta = new Vector2(mainPanel.sizeDelta.x, PanelDefaultSize);
        mainPanel.gameObject.SetActive(false);

        acPanel.gameObject.SetActive(false);
        _flagOneLine = true;
        inputField.onEndEdit.AddListener(EndEditEvent);
        inputField.onValueChanged.AddListener(InputTextChanged);
        // Returning '\0' drops the typed character, so the backquote used to toggle the console
        // never ends up in the command text.
        inputField.onValidateInput += delegate(string input, int charIndex, char addedChar)
        {
            if (addedChar == '`') addedChar = '\0';
            return addedChar;
        };
    }

    protected void Update()
    {
        _noAcUpdateFlag = false;

        //dark console gesture on mobile (5 tap)
        if (!_flagShow && IsGestureDone()) Show();

        // Backquote toggles visibility. Showing the console also focuses the input so typing can
        // start at once.
        if (Input.GetKeyDown(KeyCode.BackQuote))
        {
            if (_flagShow)
            {
                Hide();
            }
            else
            {
                Show();
                inputField.ActivateInputField();
            }
        }
        else if (inputField.isFocused)
        {
            bool flagTab = Input.GetKeyDown(KeyCode.Tab);
            bool flagUp = Input.GetKeyDown(KeyCode.UpArrow);
            bool flagDown = Input.GetKeyDown(KeyCode.DownArrow);

            // When the suggestion panel is open, Up steps back and Tab or Down step forward,
            // wrapping at both ends. For example, with 3 suggestions, Down from index 2 goes to 0.
            if ((flagTab || flagUp || flagDown))
            {
                if (acPanel.gameObject.activeSelf)
                {
                    if (flagUp)
                    {
                        if (--_acIndex < 0) _acIndex = _tempCommands.Count - 1;
                    }
                    else //for tab and down
                    {
                        if (++_acIndex >= _tempCommands.Count) _acIndex = 0;
                    }
                    _noAcUpdateFlag = true;

                    // With arguments typed, the line is rebuilt as the command plus the earlier
                    // arguments joined by ", ", with the chosen suggestion replacing the last
                    // argument. For example, "give sword, 3" with suggestion "5" becomes "give
                    // sword, 5".
                    if (_argFlag)
                    {
                        var sb = new StringBuilder();
                        sb.Append(_curCommand);
                        sb.Append(' ');

                        int len = _curArgs.Length - 1;
                        int i;
                        for (i = 0; i < len; i++)
                        {
                            if (i > 0) sb.Append(", ");
                            sb.Append(_curArgs[i]);
                        }

                        if (i > 0) sb.Append(", ");
                        sb.Append(_tempCommands[_acIndex]);

                        inputField.text = sb.ToString();
                    }
                    else
                    {
                        // Without arguments, the chosen suggestion replaces the whole line.
                        inputField.text = _tempCommands[_acIndex];
                    }

                    inputField.MoveTextEnd(false);
                }
            }

            //history
            if (!acPanel.gameObject.activeSelf && _history.Count > 0)
            {
                if (flagUp)
                {
                    _noAcUpdateFlag = true;

                    _historyIndex--;
                    if (_historyIndex < 0) _historyIndex = 0;
                    inputField.text = _history[_historyIndex];
                    inputField.MoveTextEnd(false);
                }
                else if (flagDown)
                {
                    _noAcUpdateFlag = true;

                    _historyIndex++;
                    if (_historyIndex >= _history.Count) _historyIndex = _history.Count - 1;
                    inputField.text = _history[_historyIndex];
                    inputField.MoveTextEnd(false);
                }
            }
        }

        // The new height is the drag-start height plus how far the pointer has moved down. For
        // example, starting at 32 and moving 100 units lower gives 132. Anything below
        // PanelDefaultSize is clamped to it and switches to one-line mode.
        if (_flagDragStart)
        {
            Vector2 curPos;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Input.mousePosition, null, out curPos);
            float row = _dragStartPos.y - curPos.y;
            row += _dragStartPanelSize;

            if (row < PanelDefaultSize)
            {
                row = PanelDefaultSize;
                if (!FlagOneLine) FlagOneLine = true;
            }
            else
            {
                if (FlagOneLine) FlagOneLine = false;
            }

            // The scroll position is saved and restored around the resize so the visible lines
            // stay put, and then the view is told its rect changed.
            float scrollPos = scrollrect.verticalNormalizedPosition;
            mainPanel.sizeDelta = new Vector2(mainPanel.sizeDelta.x, row);
            scrollrect.verticalNormalizedPosition = scrollPos;
            optimizedScrollView.OnRectTransformChanged();
        }
    }

    protected void OnEnable()
    {
        // Subscribed only while enabled and removed in OnDisable, so a disabled console stops
        // collecting log messages.
        Application.logMessageReceived += UnityLogHandler;
    }

    protected void OnDisable()
    {
        Application.logMessageReceived -= UnityLogHandler;
    }

    private static void UnityLogHandler(string logString, string stackTrace, LogType type)
    {
        // The stack trace is appended only for errors and exceptions, so each of its lines becomes
        // a separate row in the same colour.
        if (type == LogType.Error || type == LogType.Exception)
        {
            if (!string.IsNullOrEmpty(stackTrace)) logString += "\r\n" + stackTrace;
        }
        AddString(logString, type);
    }

    /// <summary>
    /// Splits on CRLF or LF so each line becomes one row. A null type marks the console's own
    /// output, such as echoed commands and help text. That output uses logColor and leaves
    /// logTextField unchanged.
    /// </summary>
    private static void AddString(string logString, LogType? type = null)
    {
        var sr = _instance.scrollrect;
        // Scroll position and content height are read before the new rows are added, so the view
        // can be re-anchored afterwards.
        float hPos = sr.verticalNormalizedPosition;
        float contentH = sr.content.sizeDelta.y;

        string[] str = logString.Split(new[] {"\r\n", "\n"}, StringSplitOptions.None);
        for (int i = 0; i < str.Length; i++)
        {
            _instance._logStrings.Add(new LogEntry
            {
                type = type,
                text = str[i],
                interlace = _interlace
            });
        }
        _interlace = !_interlace;

        _instance.optimizedScrollView.ListSize += str.Length;

        if (type != null) _instance.logTextField.text = logString;

        // When the console is visible and not scrolled to the bottom, the position is rescaled to
        // keep the same content in view: new = 1 - (1 - old) * oldHeight / newHeight. For example,
        // old 0.5 with height growing from 1000 to 2000 gives 0.75. Otherwise the view snaps to
        // the bottom to follow new lines.
        if (_instance._flagShow && hPos > 0.000001f)
        {
            sr.verticalNormalizedPosition = 1f - (1f - hPos) * contentH / sr.content.sizeDelta.y;
        }
        else
        {
            sr.verticalNormalizedPosition = 0f;
        }
    }

    public static void ShowPopUpText(string text)
    {
        LogStringPopup.Show(_instance.transform, _instance.logStringPopupPrefab, text);
    }

    public static Vector2 GetLogStringObjSize()
    {
        return _instance.logStringPrefab.GetComponent<RectTransform>().sizeDelta;
    }

    /// <summary>
    /// Anchors stretch across the top, with the pivot at the top-left, so each row spans the
    /// parent's width and is placed downward from the top.
    /// </summary>
    private LogString CreateLogStringObject(RectTransform parent)
    {
        LogString obj = Instantiate(logStringPrefab, parent, false);
        RectTransform t = obj.GetComponent<RectTransform>();
        t.anchorMin = new Vector2(0, 1);
        t.anchorMax = new Vector2(1, 1);
        t.pivot = new Vector2(0, 1);
        return obj;
    }

    private void SetLogStringData(LogString obj, int index)
    {
        LogEntry entry = _logStrings[index];
        Color txt;
        // Asserts share the error colour. The background alternates between color1 and color2 by
        // each entry's interlace flag.
        switch (entry.type)
        {
            case LogType.Error:
            case LogType.Assert:
            case LogType.Exception:
                txt = errorColor;
                break;
            case LogType.Warning:
                txt = warnColor;
                break;
            default:
                txt = logColor;
                break;
        }
        obj.Initialize(entry.text, txt, entry.interlace ? _instance.color1 : _instance.color2);
    }

    #region UI handlers

    /// <summary>
    /// Setting this always swaps which text object is active, so callers compare with the current
    /// value first to avoid needless toggling.
    /// </summary>
    private bool FlagOneLine
    {
        get { return _flagOneLine; }
        set
        {
            logTextField.gameObject.SetActive(value);
            inputTextField.gameObject.SetActive(!value);
            _flagOneLine = value;
        }
    }

    public void Show()
    {
        _flagShow = true;
        mainPanel.gameObject.SetActive(true);
        optimizedScrollView.OnRectTransformChanged();
    }

    public void Hide()
    {
        _flagShow = false;
        mainPanel.gameObject.SetActive(false);
        LogStringPopup.Hide();
    }

    /// <summary>
    /// In one-line mode, focusing the input shows the input text in place of the last log line.
    /// InputDeselect reverses this.
    /// </summary>
    public void InputSelect()
    {
        if (!FlagOneLine) return;
        logTextField.gameObject.SetActive(false);
        inputTextField.gameObject.SetActive(true);
    }

    public void InputDeselect()
    {
        _flagInputSelected = false;
        if (!FlagOneLine) return;
        logTextField.gameObject.SetActive(true);
        inputTextField.gameObject.SetActive(false);
    }

    /// <summary>
    /// On submit, echoes the line, records it in history and dispatches _curCommand with _curArgs.
    /// Those values come from InputTextChanged, which already parsed this exact text. Error paths
    /// return before the text is cleared, so the line stays editable for correction.
    /// </summary>
    private void EndEditEvent(string inputText)
    {
        if (_flagInputSelected) return;

        if (!inputField.wasCanceled)
        {
            string text = inputField.text;
            if (string.IsNullOrEmpty(text)) return;

            AddString("> " + text);
            AddHistory(text);

            MemberData member;
            // The dictionary comparer ignores case, so "CLS" and "cls" reach the same handler.
            if (_mHandlers.TryGetValue(_curCommand, out member))
            {
                if (member.Type == MemberType.Method)
                {
                    MethodData method = (MethodData) member;
                    ParameterInfo[] param = method.parameters;
                    int paramLen = param.Length;
                    if (paramLen == 0)
                    {
                        method.MethodInfo.Invoke(method.instance, null);
                    }
                    else
                    {
                        // The argument count must equal the parameter count exactly. Each argument
                        // is converted with Convert.ChangeType, so "add 1, 2" for an (int, int)
                        // method passes 1 and 2, while "add 1" is rejected.
                        if (_curArgs == null || _curArgs.Length != paramLen)
                        {
                            AddString("Wrong number of parameters!", LogType.Error);
                            inputField.ActivateInputField();
                            return;
                        }
                        object[] args = new object[paramLen];
                        for (int i = 0; i < paramLen; i++)
                        {
                            try
                            {
                                args[i] = Convert.ChangeType(_curArgs[i], method.parameters[i].ParameterType);
                            }
                            catch
                            {
                                AddString("Something wrong with parameter(s)!", LogType.Error);
                                inputField.ActivateInputField();
                                return;
                            }
                        }
                        method.MethodInfo.Invoke(method.instance, args);
                    }
                }
                else if (member.Type == MemberType.Property)
                {
                    PropertyInfo pInfo = ((PropertyData)member).PropertyInfo;

                    // For properties, no arguments reads the value and needs a getter. One
                    // argument writes it and needs a setter. More than one argument is an error.
                    if (_curArgs == null)
                    {
                        if (pInfo.CanRead)
                        {
                            AddString(_curCommand + " = " + pInfo.GetValue(member.instance, null));
                        }
                        else
                        {
                            AddString("Property '" + _curCommand + "' has no getter", LogType.Warning);
                            inputField.ActivateInputField();
                            return;
                        }
                    }
                    else if (_curArgs.Length == 1)
                    {
                        if (pInfo.CanWrite)
                        {
                            object val;
                            try
                            {
                                val = Convert.ChangeType(_curArgs[0], pInfo.PropertyType);
                            }
                            catch
                            {
                                AddString("Something wrong with parameter!", LogType.Error);
                                inputField.ActivateInputField();
                                return;
                            }
                            pInfo.SetValue(member.instance, val, null);
                            // The echo shows the argument text as typed, not the converted value.
                            AddString(_curCommand + " = " + _curArgs[0]);
                        }
                        else
                        {
                            AddString("Property '" + _curCommand + "' has no setter", LogType.Warning);
                            inputField.ActivateInputField();
                            return;
                        }
                    }
                    else
                    {
                        AddString("Wrong number of parameters!", LogType.Error);
                        inputField.ActivateInputField();
                        return;
                    }
                }
                else if (member.Type == MemberType.Field)
                {
                    FieldInfo fInfo = ((FieldData) member).FieldInfo;
                    // Fields follow the same read and write rules as properties, but they need no
                    // accessor checks.
                    if (_curArgs == null)
                    {
                        AddString(_curCommand + " = " + fInfo.GetValue(member.instance));
                    }
                    else if (_curArgs.Length == 1)
                    {
                        object val;
                        try
                        {
                            val = Convert.ChangeType(_curArgs[0], fInfo.FieldType);
                        }
                        catch
                        {
                            AddString("Something wrong with parameter!", LogType.Error);
                            inputField.ActivateInputField();
                            return;
                        }
                        fInfo.SetValue(member.instance, val);
                        AddString(_curCommand + " = " + _curArgs[0]);
                    }
                    else
                    {
                        AddString("Wrong number of parameters!", LogType.Error);
                        inputField.ActivateInputField();
                        return;
                    }
                }
            }
            else
            {
                AddString("Unknown command: " + _curCommand, LogType.Error);
            }
            // Reached after a successful run or an unknown command. It clears the line and keeps
            // focus for the next command.
            inputField.text = string.Empty;
            inputField.ActivateInputField();
        }
        else if (Input.GetKeyDown(KeyCode.Escape))
        {
            _flagInputSelected = true;
            EventSystem.current.SetSelectedGameObject(null);
            inputField.text = string.Empty;
        }
    }

    //According to whole text in the inputfield loads acList and final command string
    private void InputTextChanged(string txt)
    {
        // Parsing runs even when the suggestion rebuild is skipped, so _curCommand and _curArgs
        // always match the current text.
        ParseCommandText(txt);

        if (_noAcUpdateFlag) return;

        if (string.IsNullOrEmpty(_curCommand))
        {
            acPanel.gameObject.SetActive(false);
            return;
        }

        _acIndex = -1;
        _tempCommands.Clear();
        MemberData member;

        // With arguments, suggestions come from the method's DCAutoComplete delegate for the
        // position of the last typed argument. For example, "give sword, " has its last argument
        // at index 1 with empty text, so every value from parameter 1's delegate matches.
        if (_curArgs != null)
        {
            if (_mHandlers.TryGetValue(_curCommand, out member))
            {
                if (member.Type == MemberType.Method)
                {
                    MethodData mData = (MethodData) member;
                    var list = mData.acdList;
                    if (list != null)
                    {
                        int last = _curArgs.Length - 1;
                        DCAutoComplete.ACDelegate del;
                        if (list.TryGetValue(last, out del))
                        {
                            FillAcList(del(), _curArgs[last]);
                        }
                    }
                }
            }
        }
        else if (!_argFlag)
        {
            // Without arguments, suggestions are command names containing the typed text anywhere,
            // ignoring case. For example, "l" matches both "cls" and "help".
            FillAcList(_allCommands, _curCommand);
        }

        // Existing suggestion rows are reused, and new acStringObj copies are created only beyond
        // the current child count. Surplus rows are deactivated, and the panel is shown only when
        // at least one suggestion matched.
        int curAcCount = acPanel.childCount;
        int needAcCount = _tempCommands.Count;

        int i;
        for (i = 0; i < needAcCount; i++)
        {
            if (i >= curAcCount)
            {
                GameObject go = Instantiate(acStringObj);
                go.transform.SetParent(acPanel, false);
            }

            Transform child = acPanel.GetChild(i);
            child.gameObject.SetActive(true);
            child.GetComponent<Text>().text = _tempCommands[i];
        }

        for (; i < curAcCount; i++)
        {
            acPanel.GetChild(i).gameObject.SetActive(false);
        }
        acPanel.gameObject.SetActive(needAcCount > 0);
    }

    /// <summary>
    /// Keeps entries containing compareTxt, ignoring case, in source order and stops at 20. A null
    /// source, such as from a delegate returning null, adds nothing.
    /// </summary>
    private void FillAcList(IEnumerable<string> srcList, string compareTxt)
    {
        if (srcList == null) return;
        foreach (string s in srcList)
        {
            if (s.IndexOf(compareTxt, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                _tempCommands.Add(s);
                if (_tempCommands.Count == 20) break;
            }
        }
    }

    /// <summary>
    /// Records the pointer position and panel height. Update keeps resizing from them until DragEnd
    /// clears the flag.
    /// </summary>
    public void DragBegin()
    {
        _flagDragStart = true;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(transform as RectTransform, Input.mousePosition, null, out _dragStartPos);
        _dragStartPanelSize = mainPanel.sizeDelta.y;
    }

    public void DragEnd()
    {
        _flagDragStart = false;
    }

    #endregion

    /// <summary>
    /// The command is everything up to the first space after leading whitespace; the remainder is
    /// trimmed, split on commas, and each piece trimmed. For example, "  tp 1, 2 ,3" gives "tp"
    /// with arguments "1", "2" and "3". A trailing space, as in "speed ", already yields one empty
    /// argument.
    /// </summary>
    private void ParseCommandText(string text)
    {
        text = text.TrimStart();

        int x = text.IndexOf(" ", StringComparison.Ordinal);
        if (x < 0)
        {
            _curCommand = text;
            _curArgs = null;
            _argFlag = false;
        }
        else
        {
            _argFlag = true;
            _curCommand = text.Substring(0, x);
            string cmd = text.Substring(x).Trim();
            _curArgs = cmd.Split(',');
            for (int i = _curArgs.Length - 1; i >= 0; i--)
            {
                _curArgs[i] = _curArgs[i].Trim();
            }
        }
    }

    private void AddHistory(string text)
    {
        // The index returns to the end even when the text repeats the previous command, so the
        // next Up starts from the newest entry again.
        _historyIndex = _history.Count;
        if (text == _lastHistoryTxt) return;

        _lastHistoryTxt = text;
        _history.Add(text);
        _historyIndex++;
    }

    /// <summary>
    /// The first frame with exactly five touches starts a TouchTime countdown. The countdown falls
    /// only in frames that still have five touches, and any other count cancels it. The method
    /// returns true once the fingers have stayed down for the full time.
    /// </summary>
    private bool IsGestureDone()
    {
        int tc = Input.touchCount;

        //count time
        if (_touchTimer > 0)
        {
            if (tc == 5)
            {
                _touchTimer -= Time.deltaTime;
                if (_touchTimer <= 0)
                {
                    _touchTimer = 0;
                    _flagReadyToGesture = true;
                    return true;
                }
            }
            else
            {
                _touchTimer = 0;
                _flagReadyToGesture = true;
            }
        }

        if (_flagReadyToGesture && tc == 5)
        {
            _flagReadyToGesture = false;
            _touchTimer = TouchTime;
        }

        return false;
    }

    /// <summary>
    /// Registers with no target object, so every member found here is stored with a null instance.
    /// The instance overload binds non-static members to the given object.
    /// </summary>
    public void RegisterCommands(Type className)
    {
        FindMethods(className, null);
        FindProperties(className, null);
        FindFields(className, null);
        UpdateCommandsList();
    }

    public void RegisterCommands(object instance)
    {
        FindMethods(instance.GetType(), instance);
        FindProperties(instance.GetType(), instance);
        FindFields(instance.GetType(), instance);
        UpdateCommandsList();
    }

    /// <summary>
    /// Rebuilt from every registered handler, not just the new ones, because registrations
    /// accumulate across calls.
    /// </summary>
    private void UpdateCommandsList()
    {
        _allCommands.Clear();
        foreach (var member in _mHandlers)
        {
            _allCommands.Add(member.Key);
        }
        _allCommands.Sort();
    }

    private void FindMethods(Type type, object instance)
    {
        // A method is registered only if all its parameters are primitive types or string. Any
        // other parameter type skips the whole method with a warning.
        MethodInfo[] mInfoArr = type.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        foreach (MethodInfo mInfo in mInfoArr)
        {
            object[] objDC = mInfo.GetCustomAttributes(typeof (DCHandler), false);
            if (objDC.Length == 0) continue;

            bool flagErr = false;

            var acdList = new Dictionary<int, DCAutoComplete.ACDelegate>();
            var paramInfo = mInfo.GetParameters();
            for (int i = 0; i < paramInfo.Length; i++)
            {
                if (paramInfo[i].ParameterType.IsPrimitive || paramInfo[i].ParameterType == typeof (string))
                {
                    object[] attrs = paramInfo[i].GetCustomAttributes(typeof (DCAutoComplete), false);
                    if (attrs.Length == 0) continue;

                    DCAutoComplete.ACDelegate del = ((DCAutoComplete) attrs[0]).GetACList;
                    if (del == null) continue;

                    // Keyed by parameter index, matching the last-argument index that
                    // InputTextChanged looks up. A parameter whose DCAutoComplete failed to bind
                    // has no entry.
                    acdList.Add(i, del);
                }
                else
                {
                    Debug.LogWarning(("DarkConsole: only parameters with simple type supports in this moment. Handler '{0}' is skipped").FArgs(mInfo.Name));
                    flagErr = true;
                    break;
                }
            }

            if (flagErr) continue;

            var hInfo = ((DCHandler) objDC[0]).Name;
            // An empty attribute name falls back to the member name. If a name is already taken,
            // ignoring case, the member is skipped, so the first registration keeps the name.
            if (string.IsNullOrEmpty(hInfo)) hInfo = mInfo.Name;
            if (IsNameExists(hInfo)) continue;

            MethodData methodData = new MethodData
            {
                instance = mInfo.IsStatic ? null : instance,
                memberInfo = mInfo,
                parameters = mInfo.GetParameters(),
                acdList = acdList
            };

            // Keys are stored in lower case, so help and suggestions always show names in lower
            // case.
            _mHandlers.Add(hInfo.ToLower(), methodData);
        }
    }

    private void FindProperties(Type type, object instance)
    {
        PropertyInfo[] pInfoArr = type.GetProperties(BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        foreach (PropertyInfo pInfo in pInfoArr)
        {
            object[] objDC = pInfo.GetCustomAttributes(typeof (DCHandler), false);
            if (objDC.Length == 0) continue;

            var hInfo = ((DCHandler) objDC[0]).Name;
            if (string.IsNullOrEmpty(hInfo)) hInfo = pInfo.Name;
            if (IsNameExists(hInfo)) continue;

            // Whether the property is static is taken from its getter, or from its setter when it
            // has no getter. Non-public accessors count too.
            MethodInfo method = pInfo.CanRead ? pInfo.GetGetMethod(true) : pInfo.GetSetMethod(true);

            PropertyData pData = new PropertyData
            {
                instance = method.IsStatic ? null : instance,
                memberInfo = pInfo
            };

            _mHandlers.Add(hInfo.ToLower(), pData);
        }
    }

    private void FindFields(Type type, object instance)
    {
        FieldInfo[] fInfoArr = type.GetFields(BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        foreach (FieldInfo fInfo in fInfoArr)
        {
            object[] objDC = fInfo.GetCustomAttributes(typeof (DCHandler), false);
            if (objDC.Length == 0) continue;

            var hInfo = ((DCHandler) objDC[0]).Name;
            if (string.IsNullOrEmpty(hInfo)) hInfo = fInfo.Name;
            if (IsNameExists(hInfo)) continue;

            FieldData fData = new FieldData
            {
                instance = fInfo.IsStatic ? null : instance,
                memberInfo = fInfo
            };

            _mHandlers.Add(hInfo.ToLower(), fData);
        }
    }

    /// <summary>
    /// Uses the dictionary's ignore-case comparer, so names differing only in case count as
    /// duplicates.
    /// </summary>
    private bool IsNameExists(string cName)
    {
        if (!_mHandlers.ContainsKey(cName)) return false;

        Debug.LogWarning("DarkConsole: handler '{0}' is duplicated!".FArgs(cName));
        return true;
    }

    /// <summary>
    /// Every registered member carries a DCHandler attribute, so objDC always has at least one
    /// element here.
    /// </summary>
    private static string GetHandlerDescr(MemberInfo hInfo)
    {
        object[] objDC = hInfo.GetCustomAttributes(typeof (DCHandler), false);
        return ((DCHandler) objDC[0]).Description;
    }

    #region BuildInHandlers

    [DCHandler("cls", "Clear console")]
    protected void Clear()
    {
        // ListSize is reset along with the list so the scroll view never asks for indexes that no
        // longer exist.
        if (_logStrings != null) _logStrings.Clear();
        optimizedScrollView.ListSize = 0;
    }

    /// <summary>
    /// Lists methods under "Commands:", then properties and fields under "Values:", in the
    /// dictionary's sorted order. A section is printed only if it has members. Names are padded to
    /// the longest name plus 3 so descriptions line up: with "cls" and "help" every name pads to 7.
    /// </summary>
    [DCHandler("", "This help")]
    protected void Help()
    {
        int maxWidth = 0;
        foreach (string cName in _allCommands)
        {
            if (cName.Length > maxWidth) maxWidth = cName.Length;
        }
        maxWidth += 3;
        var sb = new StringBuilder();

        const int types = 2;
        for (int i = 0; i < types; i++)
        {
            string listname;
            MemberType mType;
            if (i == 0)
            {
                listname = "Commands:";
                mType = MemberType.Method;
            }
            else
            {
                listname = "Values:";
                // Because MemberType is a flags enum, this mask matches either kind in the bitwise
                // test below.
                mType = MemberType.Property | MemberType.Field;
            }

            bool flagListName = false;
            foreach (var member in _mHandlers)
            {
                if ((member.Value.Type & mType) == 0) continue;

                if (!flagListName)
                {
                    if (i > 0)
                    {
                        sb.AppendLine();
                        sb.AppendLine();
                    }
                    sb.AppendLine(listname);
                }
                else
                {
                    sb.AppendLine();
                }

                sb.Append(member.Key.PadRight(maxWidth));
                var descr = GetHandlerDescr(member.Value.memberInfo);
                if (!string.IsNullOrEmpty(descr)) sb.Append(descr);
                flagListName = true;
            }
        }
        // The whole listing goes in one AddString call, so all its lines share one background
        // colour and scroll adjustment.
        AddString(sb.ToString());
    }

    #endregion

    #region LogEntry

    private struct LogEntry
    {
        /// <summary>
        /// Null for the console's own output, which is drawn in logColor.
        /// </summary>
        public LogType? type;
        public string text;
        public bool interlace;
    }

    #endregion

    #region Data struct

    [Flags]
    private enum MemberType
    {
        Method = 1,
        Property = 2,
        Field = 4
    }

    /// <summary>
    /// instance is null for static members. memberInfo is cast back to its concrete type by each
    /// subclass.
    /// </summary>
    private abstract class MemberData
    {
        public object instance;
        public MemberInfo memberInfo;
        public abstract MemberType Type { get; }
    }

    private class MethodData : MemberData
    {
        /// <summary>
        /// Parameters are cached at registration, and EndEditEvent uses them for count checks and
        /// conversion targets.
        /// </summary>
        public ParameterInfo[] parameters;
        public Dictionary<int, DCAutoComplete.ACDelegate> acdList; //autocomplete list for parameters
        public override MemberType Type { get { return MemberType.Method; } }
        public MethodInfo MethodInfo { get { return (MethodInfo)memberInfo; } }
    }

    private class PropertyData : MemberData
    {
        public override MemberType Type { get { return MemberType.Property; } }
        public PropertyInfo PropertyInfo { get { return (PropertyInfo)memberInfo; } }
    }

    private class FieldData : MemberData
    {
        public override MemberType Type { get { return MemberType.Field; } }
        public FieldInfo FieldInfo { get { return (FieldInfo)memberInfo; } }
    }

    #endregion
}
