/*
 * Prepares the game's external data in persistent storage before play and keeps its scripts
 * current from a remote server. Initialize must run first to set the paths and the locale group.
 * DoWork, a coroutine, then copies the bundled database if absent, re-extracts bundled assets when
 * the app version rises or the scripts folder is missing, and at most every twelve hours asks the
 * server for a newer app version or scripts archive. State between launches lives in PlayerPrefs,
 * and the outcome goes back through the onComplete callback.
 */
using System;
using System.Collections;
using System.IO;
using ObleNia;
using ObleNia.UI;
using ObleNia.Windows;
using UnityEngine;
using UnityEngine.Networking;

public static class ExtDataUpdater
{
    private const string ScriptsDir = "Scripts/";

    private const string DbFileName = "data.db";
    private const string QueriesFileName = "queries.sql";

    /// <summary>
    /// PlayerPrefs keys that carry update state across launches; CheckUpdateTimeKey holds the
    /// earliest UTC time, as DateTime binary text, at which the next remote check may run.
    /// </summary>
    private const string NewAppVersionKey = "new_app_version";
    private const string PrevAppVersionKey = "prev_app_version";
    private const string UpdateFileDtKey = "update_file_dt";
    public const string CheckUpdateTimeKey = "check_update_time";

    public static string ExtDataPath { get; private set; }
    public static string DbFilePath { get; private set; }
    public static string QueriesFilePath { get; private set; }
    public static string LuaScriptsPath { get; private set; }

    /// <summary>
    /// Timeout in seconds applied to each UnityWebRequest below; ForceCheckPerHours is added to the
    /// current time to get the next allowed check.
    /// </summary>
    private const int ConnectionTimeOutTime = 5;
    private const int ForceCheckPerHours = 12;

    /// <summary>
    /// Filled by TextUtils.FArgs: {0} is PlatformPath and {1} in UpdateUri is the installed
    /// Application.version, so each app version has its own scripts archive.
    /// </summary>
    private const string NewVersionUri = "https://updates.example/{0}/latest_version.txt";
    private const string UpdateUri = "https://updates.example/{0}/{1}_update.zip";

    private const string AdUriTmplt = "https://updates.example/{0}/ad_settings.lua";
    public static string AdSettingsUri
    {
        get
        {
            // Cached after the first success; while the platform is unsupported it stays null, so
            // each call asks PlatformPath again.
            if (_adSettingsUri != null)
                return _adSettingsUri;

            if (PlatformPath == null)
                return null;

            _adSettingsUri = TextUtils.FArgs(AdUriTmplt, PlatformPath);
            return _adSettingsUri;
        }
    }

    private static bool _initialized;
    private static LocaleManager.LocaleGroup _locale;
    private static string _platformPath;
    private static string _adSettingsUri;

    /// <summary>
    /// Must run once before DoWork; a second call logs an error and changes nothing. DbFilePath
    /// uses persistentDataPath directly, the same value stored in ExtDataPath.
    /// </summary>
    public static void Initialize()
    {
        if (_initialized)
        {
            Debug.LogError("ExtDataUpdater already initialized!");
            return;
        }

        ExtDataPath = Application.persistentDataPath;
        DbFilePath = Path.Combine(Application.persistentDataPath, DbFileName);
        QueriesFilePath = Path.Combine(ExtDataPath, QueriesFileName);
        LuaScriptsPath = Path.Combine(ExtDataPath, ScriptsDir);

        // Loads the strings used for captions in DoWork and for the dialog in
        // DownloadNewVersionMessage.
        LocaleManager.Instance.LoadStrings("Assets/GameData/gui/_locale/CheckUpdates", "checkupdates");
        _locale = LocaleManager.Instance.GetGroup("checkupdates");

        _initialized = true;
    }

    /// <summary>
    /// Reports true through onComplete when data is ready and false on a local copy failure or a
    /// FatalError install; network failures are not fatal and still end in true. Outside the editor
    /// a needed app update keeps the coroutine alive forever, so onComplete is never called.
    /// </summary>
    public static IEnumerator DoWork(Action<bool> onComplete = null)
    {
        if (!CheckInitialize())
        {
            FailedComplete(onComplete);
            yield break;
        }
        
        LoadingScreen.Instance.SetCaption(_locale.GetString("checking"));

        //copy db file
        if (!File.Exists(DbFilePath))
        {
            // The database is copied only when absent, so an existing one is never overwritten,
            // even across app versions.
            var coObj = CoroutineStarter.StartCoroutine<bool>(CopyDb());
            yield return coObj.Coroutine;
            if (!coObj.ReturnVal)
            {
                FailedComplete(onComplete);
                yield break;
            }
        }


        bool needAppUpdate = false;

        //version changes detect
        var curVersion = Application.version;
        // Defaulting to the current version makes a first launch look unchanged; the missing
        // scripts folder then forces the copy instead. Example: stored 1.2 with running 1.3 counts
        // as newer, so assets are re-extracted.
        var prevVersion = PlayerPrefs.GetString(PrevAppVersionKey, curVersion);
        if (CheckVersionIsNewer(prevVersion, curVersion) || !Directory.Exists(LuaScriptsPath))
        {
            // The version is recorded before copying, but if the copy fails after deleting the
            // folder, the missing folder still triggers a retry next launch. Clearing the stored
            // archive date makes the next remote check re-apply the server archive over the
            // freshly extracted bundled scripts.
            PlayerPrefs.SetString(PrevAppVersionKey, curVersion);
            PlayerPrefs.SetString(UpdateFileDtKey, string.Empty);

            var coObj = CoroutineStarter.StartCoroutine<bool>(CopyAssets());
            yield return coObj.Coroutine;
            if (!coObj.ReturnVal)
            {
                FailedComplete(onComplete);
                yield break;
            }
        }

        //locally new version exists
        var newVersion = PlayerPrefs.GetString(NewAppVersionKey, curVersion);
        // A server version saved by an earlier check keeps demanding the update, even offline,
        // until the installed version reaches it.
        needAppUpdate = CheckVersionIsNewer(curVersion, newVersion);
        if (!needAppUpdate)
        {
            //get remote data
            //check no check period

            var needCheckUpdate = true;

            
            // The stored value is the next allowed check time; if parsing fails ctBinary stays 0,
            // which FromBinary turns into DateTime.MinValue, so the check runs.
            var ctString = PlayerPrefs.GetString(CheckUpdateTimeKey, null);
            if (ctString != null)
            {
                long ctBinary;
                long.TryParse(ctString, out ctBinary);
                var dt = DateTime.FromBinary(ctBinary);

                if (DateTime.UtcNow < dt)
                    needCheckUpdate = false;
            }

            if (needCheckUpdate)
            {
                Debug.Log("ExtDataUpdater: Checking updates...");

                // Saved before the request, so a failed or timed-out check also waits the full
                // period. Example: checking at 08:00 UTC blocks further checks until 20:00 UTC.
                PlayerPrefs.SetString(CheckUpdateTimeKey, DateTime.UtcNow.AddHours(ForceCheckPerHours).ToBinary().ToString());
                var coObj = CoroutineStarter.StartCoroutine<UpdateResult>(UpdateRemoteData());
                yield return coObj.Coroutine;

                Debug.Log("ExtDataUpdater: Checking updates done.");

                // Success and Fail both fall through to normal completion; only FatalError, where
                // the scripts folder was lost, fails the whole run.
                switch (coObj.ReturnVal)
                {
                    case UpdateResult.NeedAppUpdate:
                        needAppUpdate = true;
                        break;
                    case UpdateResult.FatalError:
                        FailedComplete(onComplete);
                        yield break;
                }
            }
            //update script files.
        }

        if (needAppUpdate)
        {
            if (!Application.isEditor)
            {
                LoadingScreen.Instance.SetCaption(string.Empty);
                DownloadNewVersionMessage();

                // Keeps the loading screen behind the store dialog; the coroutine never resumes
                // from here.
                while(true)
                    yield return null;
            }
            
            // In the editor the need is only logged and startup continues.
            Debug.LogWarning("Require update application!");
        }
        
        LoadingScreen.Instance.SetCaption(string.Empty);
        if (onComplete != null)
            onComplete(true);
    }

    /// <summary>
    /// The dialog button opens the app's store page and then shows the dialog again, so the message
    /// cannot be dismissed. The platform selects which common-locale string fills the message.
    /// </summary>
    private static void DownloadNewVersionMessage()
    {
        string link = null;
        switch (AppGlobal.Platform)
        {
            case AppGlobal.Platforms.IOS:
                link = "APPSTORE_IOS";
                break;
            case AppGlobal.Platforms.Android:
                link = "APPSTORE_GOOGLE";
                break;
            case AppGlobal.Platforms.Amazon:
                link = "APPSTORE_AMAZON";
                break;
        }

        string message = TextUtils.FArgs(_locale.GetString("new_version_available"), LocaleManager.Instance.GetString("common", link));

        NativeDialog.Message(null,
            message,
            _locale.GetString("btn_download"),
            () =>
            {
                AndroidNative.OpenAppInStore(Application.identifier);
                DownloadNewVersionMessage();
            });
    }

    /// <summary>
    /// Yields one UpdateResult as its last value, which the caller reads through ReturnVal. Order:
    /// version file, then a HEAD request for this version's archive date, a download only if that
    /// date differs from the installed one, then extraction to a temp folder and a swap into place.
    /// </summary>
    private static IEnumerator UpdateRemoteData()
    {
        if (PlatformPath == null)
        {
            yield return UpdateResult.Fail;
            yield break;
        }


        var uri = TextUtils.FArgs(NewVersionUri, PlatformPath);

        string serverVersion;
        using (var www = UnityWebRequest.Get(uri))
        {
            www.timeout = ConnectionTimeOutTime;
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("ExtDataUpdater: Error reading version file: " + www.error);
                yield return UpdateResult.Fail;
                yield break;
            }
            if (www.responseCode != 200)
            {
                Debug.LogWarning("ExtDataUpdater: Error reading version file! Response code: " + www.responseCode);
                yield return UpdateResult.Fail;
                yield break;
            }

            // The body is used as-is as the version string; text that CheckVersionIsNewer cannot
            // parse counts as not newer.
            serverVersion = www.downloadHandler.text;
        }

        var appVersion = Application.version;
        if (CheckVersionIsNewer(appVersion, serverVersion))
        {
            Debug.LogFormat("New application version detected: '{0}', current version: '{1}'", serverVersion, appVersion);
            PlayerPrefs.SetString(NewAppVersionKey, serverVersion);
            yield return UpdateResult.NeedAppUpdate;
            yield break;
        }

        uri = TextUtils.FArgs(UpdateUri, PlatformPath, appVersion);

        string serverFileDateString;
        using (var www = UnityWebRequest.Head(uri))
        {
            www.timeout = ConnectionTimeOutTime;
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("ExtDataUpdater: Error reading header: " + www.error);
                yield return UpdateResult.Fail;
                yield break;
            }
            // No archive for this version is a normal case and ends as Success, not a failure.
            if (www.responseCode == 404)
            {
                Debug.LogFormat("Remote update file for version '{0}' is not found.", appVersion);
                yield return UpdateResult.Success;
                yield break;
            }
            if (www.responseCode != 200)
            {
                Debug.LogError("ExtDataUpdater: Error reading header! Response code: " + www.responseCode);
                yield return UpdateResult.Fail;
                yield break;
            }

            Debug.LogFormat("Remote update file for version '{0}' is found. Checking date...", appVersion);

            var dict = www.GetResponseHeaders();
            if (!dict.TryGetValue("Last-Modified", out serverFileDateString))
            {
                Debug.LogError("ExtDataUpdater: Couldn't get remote update file date!");
                yield return UpdateResult.Fail;
                yield break;
            }


            // Last-Modified is compared as raw text, so any difference, older or newer, triggers a
            // download.
            var curDtString = PlayerPrefs.GetString(UpdateFileDtKey);
            if (curDtString == serverFileDateString)
            {
                Debug.LogFormat("Data is up to date.");
                yield return UpdateResult.Success;
                yield break;
            }
        }

        Debug.Log("Update required. Downloading file...");

        byte[] zipData;
        using (var www = UnityWebRequest.Get(uri))
        {
            www.timeout = ConnectionTimeOutTime;
            yield return www.Send();

            if (www.isError)
            {
                Debug.LogWarning("ExtDataUpdater: Error reading file: " + www.error);
                yield return UpdateResult.Fail;
                yield break;
            }
            if (www.responseCode != 200)
            {
                Debug.LogError("ExtDataUpdater: Error reading file! Response code: " + www.responseCode);
                yield return UpdateResult.Fail;
                yield break;
            }

            zipData = www.downloadHandler.data;
        }

        Debug.Log("File downloaded successfully. Installing...");

        // Extracting into a separate folder first means a bad archive leaves the current scripts
        // untouched.
        var tempScriptsPath = Path.Combine(ExtDataPath, "Scripts_temp");
        if (!DeleteFolder(tempScriptsPath))
        {
            yield return UpdateResult.Fail;
            yield break;
        }

        var success = false;
        try
        {
            int[] nonModified2 = new int[1];
            // A return of 1 is taken as success; any other code or an exception leaves success
            // false.
            var errCode = lzip.decompress_File(string.Empty, tempScriptsPath, nonModified2, zipData);
            if (errCode == 1)
            {
                success = true;
            }
            else
            {
                Debug.LogErrorFormat("ExtDataUpdater: Error decompressing data to '{0}'! Error code: {1}", tempScriptsPath, errCode);
            }
        }
        catch (Exception ex)
        {
            Debug.LogErrorFormat("ExtDataUpdater: Decompressing data to '{0}' error: {1}", tempScriptsPath, ex.Message);
        }

        if (!success)
        {
            yield return UpdateResult.Fail;
            yield break;
        }

        // Only after a good extraction is the live folder removed and the temp folder moved into
        // its place.
        if (!DeleteFolder(LuaScriptsPath))
        {
            yield return UpdateResult.Fail;
            yield break;
        }

        success = false;
        try
        {
            Directory.Move(tempScriptsPath, LuaScriptsPath);
            success = true;
        }
        catch (Exception)
        {
            Debug.LogErrorFormat("ExtDataUpdater: Couldn't rename folder {0} to {1}!", "Scripts_temp", LuaScriptsPath);
        }

        // The live folder is already deleted at this point, so a failed move leaves no scripts;
        // that is why this returns FatalError rather than Fail.
        if (!success)
        {
            yield return UpdateResult.FatalError;
            yield break;
        }

        Debug.Log("Update successfully installed.");

        // Saved only after a successful install, so an interrupted update is retried at the next
        // allowed check.
        PlayerPrefs.SetString(UpdateFileDtKey, serverFileDateString);
        yield return UpdateResult.Success;
    }

    /// <summary>
    /// Compares dot-separated integer parts left to right, padding the shorter one with zeros.
    /// Example: 1.2 vs 1.2.1 gives 1=1, 2=2, then 0&lt;1, so true; 1.10 vs 1.9 gives false since
    /// 9&lt;10. Equal versions, or any part int.Parse rejects, give false.
    /// </summary>
    private static bool CheckVersionIsNewer(string oldVersion, string newVersion)
    {
        try
        {
            var oldVer = oldVersion.Split('.');
            var newVer = newVersion.Split('.');
            int oldLen = oldVer.Length;
            int newLen = newVer.Length;
            int maxLen = Math.Max(oldLen, newLen);
            for (var i = 0; i < maxLen; i++)
            {
                var oldi = i >= oldLen ? 0 : int.Parse(oldVer[i]);
                var newi = i >= newLen ? 0 : int.Parse(newVer[i]);
                if (newi > oldi)
                    return true;

                if (newi < oldi)
                    return false;
            }
        }
        catch (Exception ex)
        {
            Debug.LogError("ExtDataUpdater: error while parsing app version: " + ex.Message);
        }

        return false;
    }

    /// <summary>
    /// Recursive delete; returns true when the folder no longer exists afterwards, including when
    /// it never existed, and false only on an exception.
    /// </summary>
    private static bool DeleteFolder(string path)
    {
        try
        {
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }

            return true;
        }
        catch (Exception ex)
        {
            Debug.LogErrorFormat("ExtDataUpdater: Couldn't delete folder '{0}'!\nError: {1}", path, ex.Message);
            return false;
        }
    }

    #region Help functions

    private static void FailedComplete(Action<bool> onComplete)
    {
        if (onComplete != null)
            onComplete(false);
    }

    /// <summary>
    /// Reads the bundled database from streaming assets through WWW and writes it to DbFilePath,
    /// yielding true or false as its final value.
    /// </summary>
    private static IEnumerator CopyDb()
    {
        Debug.Log("Copying database to persistentDataPath...");

        string dbFile = Path.Combine(Application.streamingAssetsPath, DbFileName);

        WWW www = new WWW(dbFile);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogErrorFormat("ExtDataUpdater: Couldn't load '{0}'! Error: {1}", dbFile, www.error);
            yield return false;
            yield break;
        }

        bool success;
        try
        {
            File.WriteAllBytes(DbFilePath, www.bytes);
            success = true;
        }
        catch (Exception ex)
        {
            Debug.LogErrorFormat("ExtDataUpdater: Couldn't write '{0}'! Error: {1}", DbFilePath, ex.Message);
            success = false;
        }

        Debug.Log("Copying database done.");
        yield return success;
    }

    /// <summary>
    /// Deletes the scripts folder, then extracts the bundled archive into ExtDataPath itself rather
    /// than into the scripts folder; yields true only when extraction returns 1.
    /// </summary>
    private static IEnumerator CopyAssets()
    {
        Debug.Log("Copying assets to persistentDataPath...");

        if(!DeleteFolder(LuaScriptsPath))
        {
            yield return false;
            yield break;
        }

        string zipFile = Path.Combine(Application.streamingAssetsPath, "assets.zip");

        WWW www = new WWW(zipFile);
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogErrorFormat("ExtDataUpdater: Couldn't load '{0}'! Error: {1}", zipFile, www.error);
            yield return false;
            yield break;
        }

        bool success = false;
        try
        {
            int[] nonModified2 = new int[1];
            var errCode = lzip.decompress_File(string.Empty, ExtDataPath, nonModified2, www.bytes);
            if (errCode == 1)
            {
                success = true;
            }
            else
            {
                Debug.LogErrorFormat("ExtDataUpdater: Error decompressing data to '{0}'! Error code: {1}", ExtDataPath, errCode);
            }
        }
        catch (Exception ex)
        {
            Debug.LogErrorFormat("ExtDataUpdater: Decompressing data to '{0}' error: {1}", ExtDataPath, ex.Message);
        }

        if (!success)
        {
            yield return false;
            yield break;
        }

        Debug.Log("Copying assets done.");
        yield return true;
    }

    #endregion

    private static bool CheckInitialize()
    {
        if (!_initialized)
        {
            Debug.LogError("ExtDataUpdater is not initialized!");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds and caches the server folder for the current platform; any other platform logs an
    /// error on each access and returns null, making UpdateRemoteData yield Fail and AdSettingsUri
    /// null.
    /// </summary>
    private static string PlatformPath
    {
        get
        {
            if (_platformPath != null)
                return _platformPath;

            _platformPath = "Submit-Unity/";

            switch (AppGlobal.Platform)
            {
                case AppGlobal.Platforms.IOS:
                    _platformPath += "ios";
                    break;
                case AppGlobal.Platforms.Android:
                    _platformPath += "google";
                    break;
                case AppGlobal.Platforms.Amazon:
                    _platformPath += "amazon";
                    break;
                default:
                    Debug.LogError("ExtDataUpdater: Unsupported platform: " + AppGlobal.Platform);
                    _platformPath = null;
                    return null;
            }
            return _platformPath;
        }
    }

    /// <summary>
    /// DoWork acts only on NeedAppUpdate and FatalError and treats the other values as done.
    /// </summary>
    private enum UpdateResult
    {
        Success,
        NeedAppUpdate,
        Fail,
        ConnectionError,
        FatalError
    }
}
