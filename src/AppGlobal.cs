/*
 * Holds app-wide constants, the language map and input settings derived from the device, all read
 * through static members. InitAppVars must run first: it sets the language code, the mouse and
 * touch drag distances and the double-click timeout, and pushes the touch threshold into the
 * current EventSystem. CalcFingerShift and CalcTouchPoly are called separately with the camera
 * height in pixels, and they scale their DPI-based sizes to it. The user-controls members switch
 * the EventSystem and the InputManager together, and a stack lets callers save both flags and
 * restore them around a temporary change.
 */
using System.Collections.Generic;
using ClipperLib;
using ObleNia;
using ObleNia.Audio;
using ObleNia.InputSystem;
using ObleNia.ResourceSystem;
using ObleNia.Types;
using UnityEngine;
using UnityEngine.EventSystems;

public static class AppGlobal
{
  public enum Platforms
  {
    Windows,
    OsX,
    IOS,
    Android,
    Amazon
  }

  #region Application's constants

  public static class Constants
  {
    #region Private data

    public const float MaxSceneScaleDefault = 2.5f;
    public const float BtnAutoClickPeriod = 0.1f;
    public const float BtnAutoClickActivateTime = 0.25f;

    public const string HoTag = "hiddenObj";
    public const string SceneMainLayer = "SceneMain";
    public const string SceneTopLayer = "SceneTop";
    public const string UI = "UI";
    public const string OverUI = "OverUI";

    public const string CloseupCameraName = "_closeupCamera";
    public const string SceneUICameraName = "_sceneUICamera";
    public const string TopCameraName = "_topCamera";

    public static readonly Vector2 DefaultSceneSize = new Vector2
    {
      x = 1024,
      y = 768
    };
    public const int MultihintObjCount = 3;

    #endregion
  }

  #endregion

  #region Language support

  /// <summary>
  /// Maps each supported system language to the code stored in LangCode; languages not listed fall
  /// back to LangCodeInternal in DetectLanguage.
  /// </summary>
  public static readonly Dictionary<SystemLanguage, string> LanguageList = new Dictionary<SystemLanguage, string>
  {
    { SystemLanguage.English   , "en-EN" },
    { SystemLanguage.French    , "fr-FR" },
    { SystemLanguage.Portuguese, "pt-BR" },
    { SystemLanguage.Russian   , "ru-RU" },
    { SystemLanguage.Spanish   , "es-ES" },
    { SystemLanguage.German    , "de-DE" },
    { SystemLanguage.Italian   , "it-IT" },
    { SystemLanguage.Dutch     , "nl-NL" },
    { SystemLanguage.Swedish   , "sv-SE" },
  };
  
  public static readonly string LangCodeInternal = LanguageList[SystemLanguage.English];

  #endregion

  #region Events

  public static readonly UnityEventBool OnApplicationPause = new UnityEventBool();

  #endregion

  #region App vars

  public static Platforms Platform
  {
    // Fixed to Android; no runtime detection happens here.
    get { return Platforms.Android; }
  }
  public static string LangCode { get; private set; }

  #region Touch Input Handler

  public static float TouchPolyRadius { get; private set; }
  private const float TouchPolyRadiusDefault = 24f;

  public const int TouchPolySideCount = 12;
  public static double TouchPolyArea { get; private set; }
  public static List<IntPoint> touchPoly; // In a game loop we avoid memory allocations.

  #endregion

  #region Drag

  public const float DragThresholdPix = 25f;
  public const float DragThresholdMm  = 3f;

  public static float TouchDragDistance { get; private set; }
  public static float MouseDragDistance { get; private set; }

  #endregion

  #region Double click

  public static float DoubleClickTimeout { get; private set; }

  #endregion

  #region Graphics profile with turned on for this application

  private static GraphProfile _gProfile;
  /// <summary>
  /// On the first get, picks the profile whose Resolution.x is nearest Screen.width and caches it;
  /// a tie keeps the earlier profile because the test is strict. Example: profiles 1024 and 2048
  /// wide on a 1280-pixel screen give differences of 256 and 768, so the 1024 profile wins. If the
  /// list is empty nothing is cached, and the next get scans again.
  /// </summary>
  public static GraphProfile GraphResProfile
  {
    get
    {
      if (_gProfile != null)
        return _gProfile;

      float screenWidth = Screen.width;
      float minResult = 0f;

      foreach (var profile in GraphProfilesConsts.ProfilesList)
      {
        float res = Mathf.Abs(profile.Resolution.x - screenWidth);
        if (_gProfile == null || res < minResult)
        {
          minResult = res;
          _gProfile = profile;
        }
      }
      Debug.Log("Selected resources' resolution: " +
        (_gProfile == null ? "Not selected!" : _gProfile.Resolution.ToString()));

      return _gProfile;
    }
  }

  #endregion

  #region EventSystem

  private static EventSystem _eventSystem;
  public static EventSystem CurrentEventSystem
  {
    // Caches EventSystem.current on first access; while that is null, the ?? tries again on later
    // reads.
    get { return _eventSystem ?? (_eventSystem = EventSystem.current); }
  }

  #endregion

  public static void InitAppVars()
  {
    DetectLanguage();

    MouseDragDistance = 10f;
    DoubleClickTimeout = 0.3f;
    float dpi = Screen.dpi;
    // Screen.dpi reports zero when the device DPI is unknown, so the physical 3 mm threshold is
    // used only when DPI is known: 254 dpi gives 3 × 254 / 25.4 = 30 pixels. Otherwise the
    // 25-pixel figure is scaled by the profile's Ppu.
    if (dpi > 0)
    {
      TouchDragDistance = (DragThresholdMm * dpi) / 25.4f;
    }
    else
    {
      TouchDragDistance = DragThresholdPix * GraphResProfile.Ppu;
    }
    // The EventSystem takes an integer threshold, so 30.6 pixels becomes 31.
    CurrentEventSystem.pixelDragThreshold = (int)System.Math.Round(TouchDragDistance);
    Debug.Log("TouchDragDistance = " + TouchDragDistance);
  }

  public static void DetectLanguage()
  {
    Debug.Log("Detected language: " + Application.systemLanguage);
    LangCode = LanguageList.ContainsKey(Application.systemLanguage) ?
      LanguageList[Application.systemLanguage] :
      LangCodeInternal;
    Debug.Log("App language set to: " + LangCode);
  }

  #region Finger offset

  private static readonly Vector2 FingerShiftDistance = new Vector2(-1f, 0.5f); // cm
  private static readonly Vector2 FingerShiftPix = new Vector2(40f, 20f); // Using if DPI is unknown.

  private static Vector2 _fingerShift = Vector2.zero;


  /// <summary>
  /// Mirrors only the horizontal offset for left-handed use, so a stored shift of (-50, 25) gives a
  /// left hand (50, 25). Returns zero until CalcFingerShift has run.
  /// </summary>
  public static Vector2 GetFingerShift(bool leftHand)
  {
    return leftHand ? new Vector2(-_fingerShift.x, _fingerShift.y) : _fingerShift;
  }

  public static void CalcFingerShift(float camHeightPix)
  {
    float shiftX, shiftY;

    float dpi = Screen.dpi;
    if (dpi > 0)
    {
      // Converts DPI to dots per centimetre so the offset stays a physical distance; 254 dpi gives
      // 100 dots per cm and a shift of (-100, 50).
      float dpcm = dpi / 2.54f;
      shiftX = FingerShiftDistance.x * dpcm;
      shiftY = FingerShiftDistance.y * dpcm;
    }
    else
    {
      shiftX = FingerShiftPix.x;
      shiftY = FingerShiftPix.y;
    }

    // Rescales from screen pixels to camera pixels and truncates to whole pixels; a 768-pixel
    // camera on a 1536-pixel screen halves (-100, 50) to (-50, 25).
    float coeff = camHeightPix / Screen.height;
    _fingerShift = new Vector2((int)(shiftX * coeff), (int)(shiftY * coeff));
  }

  #endregion

  #region Topological Inputs Poly

  public static void CalcTouchPoly(float camHeightPix)
  {
    float dpi = Screen.dpi;
    if (dpi > 0)
    {
      // At 254 dpi this gives 100 / 2 = 50 pixels, truncated before the resolution scaling below.
      TouchPolyRadius = (int)((dpi / 2.54f) / 2); // Moving distance 1/2 cm.
    }
    else
    {
      TouchPolyRadius = TouchPolyRadiusDefault;
    }
    // Adjusting by resolution.
    float coeff = camHeightPix / Screen.height;
    TouchPolyRadius *= coeff;

    // The list is built once and then reused, and later calls only overwrite its vertices; Resize
    // gives it slots so the indexed writes below have entries to overwrite.
    if (touchPoly == null)
    {
      touchPoly = new List<IntPoint>(TouchPolySideCount);
      touchPoly.Resize(TouchPolySideCount);
    }

    // Places twelve vertices on a circle at 30-degree steps and truncates each coordinate to an
    // integer for Clipper.
    for (int i = 0; i < TouchPolySideCount; i++)
    {
      touchPoly[i] = new IntPoint(
        (int)(TouchPolyRadius * Mathf.Cos((i * 2 * Mathf.PI) / TouchPolySideCount)),
        (int)(TouchPolyRadius * Mathf.Sin((i * 2 * Mathf.PI) / TouchPolySideCount))
      );
    }

    // A regular twelve-sided polygon has an area of about 3 × r², so r = 25 gives roughly 1875,
    // slightly less after truncation.
    TouchPolyArea = Clipper.Area(touchPoly);
  }

  #endregion

  public static void PauseAllAudio(bool pause)
  {
    MusicPlayer.Instance.Pause(pause);
    AmbientPlayer.Instance.PauseAll(pause);

    // Sounds are stopped rather than paused, so they do not come back when pause is false; music
    // and ambients are paused and resumed.
    if (pause)
      SoundPlayer.Instance.StopAll();
  }

  #endregion

  #region Enabling/Disabling user controls

  /// <summary>
  /// Enable or disable all of user controls (IU and Input).
  /// </summary>
  public static bool UserControlsEnabled
  {
    // Reads true only when both UI and input are enabled; setting writes the same value to both.
    get { return UserControlsUIEnabled && UserControlsInputEnabled; }
    set
    {
      UserControlsUIEnabled    = value;
      UserControlsInputEnabled = value;
    }
  }
  
  /// <summary>
  /// Enable or disable user controls in UI and particulary <see cref="AppGlobal.CurrentEventSystem"/>.
  /// </summary>
  private static bool UserControlsUIEnabled
  {
    get { return CurrentEventSystem.enabled; }
    set { CurrentEventSystem.enabled = value; }
  }

  /// <summary>
  /// Enable or disable user controls in input manager.
  /// </summary>
  private static bool UserControlsInputEnabled
  {
    get { return InputManager.Instance.Enabled; }
    set { InputManager.Instance.Enabled = value; }
  }

  private struct UserControlsState
  {
    public bool uiEnabled;
    public bool inputEnabled;
  }
  /// <summary>
  /// Each pop restores the state saved by the matching push, so nested push/pop pairs unwind in
  /// reverse order.
  /// </summary>
  private static readonly Stack<UserControlsState> ControlsStateStack = new Stack<UserControlsState>();

  public static void UserControlsPushState()
  {
    UserControlsState state = new UserControlsState
                              {
                                uiEnabled = UserControlsUIEnabled,
                                inputEnabled = UserControlsInputEnabled
                              };
    ControlsStateStack.Push(state);
  }

  public static void UserControlsPopState()
  {
    // A pop with no matching push logs an error and leaves both flags as they are.
    if (ControlsStateStack.Count == 0)
    {
      Debug.LogError("UserControlsPopState: empty stack!");
      return;
    }

    UserControlsState state = ControlsStateStack.Pop();
    UserControlsUIEnabled    = state.uiEnabled;
    UserControlsInputEnabled = state.inputEnabled;
  }

  #endregion
}
