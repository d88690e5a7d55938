/*
 * Discovers chapters in subfolders of the Lua scripts folder and runs one at a time as the current
 * chapter. AddChapters sorts the folders and keeps each one that holds a _chapter.lua script and
 * does not start with '!'. It stores the name, script path and C# type in two parallel lists,
 * whose shared index is the chapter index. Loading tears down the current chapter, all windows and
 * the chapter scenes, loads the new chapter's localisation group, then creates and initialises the
 * chapter object. Update forwards per-frame updates only while no load is in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Game.ChapterTasks;
using ObleNia;
using UnityEngine;
using ObleNia.Windows;

namespace ObleNia.Chapters
{
  public class ChaptersManager : MonoBehaviour
  {
    /// <summary>
    /// Relative to ExtDataUpdater.LuaScriptsPath.
    /// </summary>
    protected const string ChaptersScriptsFolder = "Chapters/";
    /// <summary>
    /// Each chapter's locale files are read from its own subfolder named locale under this folder.
    /// </summary>
    protected const string ChaptersResFolder = "Assets/GameData/_chapters/";
    protected const string ChapterScriptName = "_chapter.lua";

    public static ChaptersManager Instance { get; private set; }

    public int CurChapterIndex { get; protected set; }
    public ChapterBase CurChapter { get; private set; }
    public string CurChapterName { get; protected set; }
    public LuaScriptHelper CurChapterLuaContext { get { return CurChapter == null ? null : CurChapter.LuaHelper; } }
    public static ChapterTaskManager TaskManager { get { return Instance.CurChapter == null ? null : Instance.CurChapter.TaskManager; } }
    public string CurLuaScriptsPath { get; protected set; }

    public bool IsChapterLoaded { get { return CurChapter != null; } }

    protected readonly List<string> nameList = new List<string>();
    protected readonly List<ChapterData> dataList = new List<ChapterData>();

    /// <summary>
    /// Raised from the start of _loadChapter until the chapter's finish callback runs, and blocks
    /// OnUpdate meanwhile.
    /// </summary>
    private bool _flagLoading;

    //-----

    private ChaptersManager()
    {
      // -1 means no chapter has been loaded, and LoadNextChapter checks for it.
      CurChapterIndex = -1;
      CurChapterName = string.Empty;
    }

    protected void Awake()
    {
      // A second instance logs an error but still replaces Instance.
      if (Instance != null)
        Debug.LogError("Only one instance of ChaptersManager allowed!", gameObject);

      Instance = this;
    }

    public void Initialize()
    {
      // Fills the chapter lists without clearing them, so it must precede any LoadChapter call and
      // a second call would add every chapter again.
      AddChapters();
    }

    protected void Update()
    {
      if (!_flagLoading && CurChapter != null)
        CurChapter.OnUpdate();
    }

    //-----

    protected void AddChapters()
    {
      string path = Path.Combine(ExtDataUpdater.LuaScriptsPath, ChaptersScriptsFolder);
      // Directory.GetDirectories does not guarantee order, so the folders are sorted; that order
      // drives indices and LoadNextChapter.
      string[] dirs = Directory.GetDirectories(path);
      Array.Sort(dirs, StringComparer.Ordinal);

      // Only an empty folder list is reported; folders without a script are skipped silently
      // below.
      if (dirs.Length == 0)
      {
        Debug.LogError("ChaptersManager: There is no chapters to load!");
        return;
      }

      for (int i = 0; i < dirs.Length; i++)
      {
        string scriptPath = Path.Combine(dirs[i], ChapterScriptName);
        if (!File.Exists(scriptPath))
          continue;

        string name = new DirectoryInfo(dirs[i]).Name;

        // A bare name finds only a type whose full name equals the folder name, searched in the
        // calling assembly and mscorlib.
        Type type = Type.GetType(name);
        if (type != null)
        {
          // A matching type that does not derive from ChapterBase is logged and replaced with
          // ChapterBase.
          if (!type.IsSubclassOf(typeof(ChapterBase)))
          {
            Debug.LogErrorFormat("ChaptersManager: C# script '{0}' corresponded to the chapter name '{1}' is not a ChapterBase type!", type, name);
            type = typeof(ChapterBase);
          }
        }
        else
          type = typeof(ChapterBase);

        // Folders starting with '!' are skipped after the type lookup, so they never get an index.
        if (name.StartsWith("!"))
          continue;

        nameList.Add(name);
        dataList.Add(new ChapterData { path = scriptPath, type = type });
      }
    }

    public bool LoadChapter(string chapterName)
    {
      // IndexOf matches the name exactly, with case sensitivity.
      int index = nameList.IndexOf(chapterName);
      if (index < 0)
      {
        Debug.LogError("ChaptersManager: There is no chapter with name: " + chapterName);
        return false;
      }

      return _loadChapter(index);
    }

    public bool LoadChapter(int index)
    {
      if (index < 0 || index >= nameList.Count)
      {
        Debug.LogError("ChaptersManager: There is no chapter with index: " + index);
        return false;
      }

      return _loadChapter(index);
    }

    public bool LoadNextChapter()
    {
      if (CurChapterIndex < 0)
      {
        Debug.LogError("ChaptersManager: Couldn't load next chapter because current chapter never been loaded!");
        return false;
      }

      // Example: with 3 chapters, index 2 is the last one and no next chapter loads.
      if (CurChapterIndex >= nameList.Count - 1)
      {
        Debug.LogError("ChaptersManager: Couldn't load next chapter because current chapter is the last one!");
        return false;
      }

      return _loadChapter(CurChapterIndex + 1);
    }

    public void DestroyCurChapter()
    {
      _destroyCurChapter();

      // The reset makes LoadNextChapter refuse until another chapter is loaded by name or index.
      CurChapterIndex = -1;
      CurChapterName = string.Empty;
      CurLuaScriptsPath = null;
    }

    public void ClearChapterData(string chapterName)
    {
      if (!nameList.Contains(chapterName))
      {
        Debug.LogError("ChaptersManager: There is no chapter with name: " + chapterName);
        return;
      }

      // Removes the chapter's stored scene values and chapter values.
      DataAccess.Instance.SceneClearChapter(chapterName);
      DataAccess.Instance.ChapterValueClearChapter(chapterName);
    }

    public string GetNameByIndex(int index)
    {
      if (index >= 0 && index < nameList.Count)
        return nameList[index];
      return null;
    }

    public int GetIndexByName(string chapterName)
    {
      return nameList.IndexOf(chapterName);
    }

    public string GetLuaScriptPath(string chapterName)
    {
      int index = nameList.IndexOf(chapterName);
      if (index < 0)
        return null;

      return dataList[index].path;
    }

    protected bool _loadChapter(int index)
    {
      // Set before loading and kept, since the overload below always returns true.
      CurChapterIndex = index;
      return _loadChapter(nameList[index], dataList[index]);
    }

    protected bool _loadChapter(string cName, ChapterData cData)
    {
      // Order: raise the flag, destroy the old chapter, load the new locale, then create the
      // chapter. The flag clears only when the new chapter's loading finishes.
      _flagLoading = true;

      _destroyCurChapter();

      LocalizationLoad(cName);

      CurChapterName = cName;

      // The folder that contains the chapter's _chapter.lua.
      CurLuaScriptsPath = Path.GetDirectoryName(cData.path);

      // Created by reflection, so a custom chapter type needs a public constructor taking the
      // chapter name as its only argument.
      CurChapter = (ChapterBase)Activator.CreateInstance(cData.type, cName);
      CurChapter.Initialize(cData.path, () =>
      {
        _flagLoading = false;
      });

      return true;
    }

    protected void _destroyCurChapter()
    {
      if (CurChapter != null)
      {
         // Runs while CurChapterName still names the old chapter, so the right group is removed.
         LocalizationDestroy(CurChapterName);
        CurChapter.OnDestroy();
        CurChapter = null;
      }

      // Windows and chapter scenes are torn down even when no chapter was loaded.
      if (WindowsManager.Instance != null)
        WindowsManager.Instance.DestroyAllWindows();

      ScenesManager.Instance.DestroyChapterScenes();
      ScenesManager.Instance.RestoreScenesState();
    }

    public bool LocalizationLoad(string chapterName)
    {
      string path = Utils.PathCombine(ChaptersResFolder, chapterName, "locale");
      // Strings go into a group named after the chapter, which LocalizationDestroy later removes.
      return LocaleManager.Instance.LoadStrings(path, chapterName, true);
    }

    public void LocalizationDestroy(string chapterName)
    {
      // The existence check skips a chapter whose locale group was never loaded.
      if (LocaleManager.Instance.IsGroupExists(chapterName))
        LocaleManager.Instance.DeleteGroup(chapterName);
    }

    //-----

    protected struct ChapterData
    {
      public string path;
      public Type type;
    }
  }
}
