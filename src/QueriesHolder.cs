/*
 * Reads a text file of named query sections into a static dictionary and returns the queries by
 * name, optionally passed through string.Format with arguments. Initialize drives the load: Load
 * reads the whole file, and ParseText walks its trimmed lines. A line of the form "-- [name]"
 * opens a section, other lines starting with "--" are skipped, and every remaining line is
 * appended to the open section until the next header or the end of the file. GetQuery only reads
 * the Queries dictionary that this parsing fills.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using ObleNia;


public static class QueriesHolder
{
    #region Private members
    private const string CommentChar = "--";
    private const string SectionBegin = "-- [";
    private const string SectionEnd = "]";
    /// <summary>
    /// Header lengths are cached once so GetSectionName can cut the name out from between "-- ["
    /// and "]".
    /// </summary>
    private static readonly int SbLength;
    private static readonly int SeLength;

    private static readonly Dictionary<string, string> Queries;
    #endregion

    //	Статический конструктор
    static QueriesHolder()
    {
        SbLength = SectionBegin.Length;
        SeLength = SectionEnd.Length;

        Queries = new Dictionary<string, string>();
    }

    #region Public methods
    //	Инициализация
    public static bool Initialize()
    {
        // Returns false on a missing file, text before the first header, a duplicate name or no
        // sections at all; sections added before a failure stay in Queries.
        return Load (ExtDataUpdater.QueriesFilePath);
    }

    //	Получить запрос по имени
    public static string GetQuery(string qName)
    {
        string query;

        if (Queries.TryGetValue (qName, out query))
            return query;
        else
        {
            Debug.LogErrorFormat("QueriesLoader: There is no query with name '{0}'", qName);
            return null;
        }
    }

    //	Получить отформатированный по аргументам запрос
    public static string GetQuery ( string qName
                                  , params object[] args)
    {
        string query = GetQuery( qName );

        // An unknown name yields null, and null or empty text is returned as is rather than passed
        // to string.Format.
        if ( string.IsNullOrEmpty (query) )
            return query;
        else
            return string.Format ( query , args );
    }
    #endregion

    #region Private methods
    //	Загружает секции запросов из файла
    private static bool Load(string filePath)
    {
        if (File.Exists (filePath))
        {
            string fileData;
            using (StreamReader sr = new StreamReader (filePath))
                fileData = sr.ReadToEnd ();

            return ParseText (fileData);
        }
        else
        {
            Debug.LogError ( TextUtils.FArgs ( "QueriesLoader: File '{0}' not found!",
                                               filePath ));
            return false;
        }
    }

    //	Разобрать файл на секции
    private static bool ParseText(string iniFile)
    {
        // Splitting on "\n" alone leaves a trailing "\r" on CRLF lines, which Trim removes below;
        // empty entries are dropped, but whitespace-only lines survive and become blank lines in a
        // query.
        string[] rows = iniFile.Split(new []{"\n"}, StringSplitOptions.RemoveEmptyEntries);
        bool collectSectionName = true;
        string activeSectionName = null;
        int rowsCount = rows.Length;

        StringBuilder sb = null;

        for (int i=0; i < rowsCount; i++)
        {
            string str = rows[i].Trim ();

            string sName;

            // Headers also begin with "--", so the header test has to come first; a malformed
            // header such as "-- [x" logs an error and is then skipped like a comment.
            if (!GetSectionName (str, out sName)
                && str.StartsWith (CommentChar))
            {
                continue;
            }

            // The first line that is not a comment must be a header, otherwise sb would still be
            // null; after this check the flag stays false.
            if (collectSectionName)
            {
                collectSectionName = false;
                if ( sName == null )
                {
                    Debug.LogError ( TextUtils.FArgs ( "QueriesLoader: Section header expected at line '{0}'", str ) );
                    return false;
                }
            }

            if (sName != null)
            {
                if (activeSectionName != null)
                {
                    // An empty previous section is only warned about and left out; the new header
                    // is then handled as usual.
                    AddSection (activeSectionName, ref sb);
                }

                if (Queries.ContainsKey (sName))
                {
                    Debug.LogError ( TextUtils.FArgs ( "QueriesLoader: Section name '{0}' duplicates", sName ) );
                    return false;
                }
                activeSectionName = sName;
                sb = new StringBuilder();
            }
            else
                sb.AppendLine (str);
        }
        // The last section has no following header to flush it, so it is stored here.
        if (activeSectionName != null)
            AddSection (activeSectionName, ref sb);

        if (Queries.Count == 0)
        {
            Debug.LogError ("QueriesLoader: The file doesn't contain any section!");
            return false;
        }
        return true;
    }

    //	Добавляет секцию в словарь секций с запросом
    private static bool AddSection(string sName, ref StringBuilder sb)
    {
        // AppendLine ends every line with a newline, so rows "a" and "b" give "a" + newline + "b"
        // + newline.
        string qStr = sb.ToString();

        if (string.IsNullOrEmpty(qStr))
        {
            Debug.LogWarning ( TextUtils.FArgs ( "QueriesLoader: Empty query section '{0}'", sName ) );
            return false;
        }

        Queries.Add (sName, qStr);

        return true;
    }

    //	Извлекает имя секции
    private static bool GetSectionName(string srcStr, out string sName)
    {
        sName = null;

        if (!srcStr.StartsWith(SectionBegin))
            return false;

        if (!srcStr.EndsWith(SectionEnd))
        {
            Debug.LogError ( TextUtils.FArgs ( "QueriesLoader: Wrong section format '{0}'", srcStr ) );
            return false;
        }

        // For "-- [GetUser]", the line is 12 characters long, so Substring(4, 12 - 4 - 1) gives
        // "GetUser"; spaces inside the brackets are kept.
        sName = srcStr.Substring(SbLength, srcStr.Length - SbLength - SeLength);
        return true;
    }
    #endregion
}
