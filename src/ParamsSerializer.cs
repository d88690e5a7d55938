/*
 * Converts a list of simple values to one string and back. Each value is written as a type alias,
 * a colon and its text, with values joined by semicolons. An array or a single-argument generic
 * list becomes "l", a colon, the element alias and the comma-joined elements in square brackets.
 * Example: Serialize(3, true, new List<int> {1, 2}) returns "i:3;b:True;l:i[1,2]". Deserialize
 * reverses this using the alias table built by the static constructor, and both directions log and
 * return null on an unsupported type or a malformed part.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using ObleNia;
using UnityEngine;

/// <summary>
/// Serializer for simple parameters.
/// </summary>
public static class ParamsSerializer
{
    private const char ArgSeparator = ';';
    private const char ElSeparator = ',';
    private const char TypeSeparator = ':';
    private const string ArrayAlias = "l";

    /// <summary>
    /// The two tables are inverses of each other, filled once by the static constructor. Only the
    /// five types listed there are accepted, including as element types.
    /// </summary>
    private static readonly Dictionary<Type, string> TypesByType;
    private static readonly Dictionary<string, Type> TypesByAlias;

    // Static constructor.
    static ParamsSerializer()
    {
        TypesByType = new Dictionary<Type, string>
        {
            {typeof(int), "i"},
            {typeof(float), "f"},
            {typeof(double), "d"},
            {typeof(bool), "b"},
            {typeof(string), "s"}
        };

        TypesByAlias = new Dictionary<string, Type>(TypesByType.Count);

        foreach (var kvp in TypesByType)
            TypesByAlias.Add(kvp.Value, kvp.Key);
    }

    /// <summary>
    /// Serializes arguments into string.
    /// Supports only: bool, int, float, double, string, arrays and List<T>.
    /// </summary>
    /// <param name="args"></param>
    public static string Serialize(params object[] args)
    {
        var sb = new StringBuilder();

        // Write parameters
        for (int i = 0; i < args.Length; ++i)
        {
            // Write separator
            if (i > 0)
                sb.Append(ArgSeparator);

            // Write type and value
            Type arrayElType;
            Type argType = args[i].GetType();

            // Array or generic list
            if (args[i] is IList)
            {
                // IList matches both arrays and generic lists, so both take this branch instead of
                // the plain value branch.
                if (args[i] is Array)
                    arrayElType = argType.GetElementType();
                else
                {
                    // A List<T> has exactly one generic argument, while a non-generic IList
                    // returns none and is rejected.
                    Type[] args2 = argType.GetGenericArguments();

                    if (args2.Length != 1)
                    {
                        Debug.LogError(TextUtils.FArgs("ParamsSerializer: type '{0}' doesn't supported!", argType));

                        // A failure anywhere discards the whole output instead of returning a
                        // partial string.
                        return null;
                    }

                    arrayElType = args2[0];
                }

                string alias;

                // Elements must themselves be one of the five listed types, so nested arrays or
                // lists are rejected.
                if (!GetTypeAlias(arrayElType, out alias))
                    return null;

                sb.Append(ArrayAlias);
                sb.Append(TypeSeparator);
                sb.Append(alias);
                sb.Append('[');

                var sb2 = new StringBuilder();
                var list = args[i] as IList;
                int count = list.Count;

                for (int j = 0; j < count; ++j)
                {
                    if (j > 0)
                        sb2.Append(ElSeparator);

                    // Elements are appended as their ToString text, just as plain values are.
                    sb2.Append(list[j]);
                }

                sb.Append(sb2);
                sb.Append(']');
            }
            // Other types
            else
            {
                string alias;

                if (GetTypeAlias(argType, out alias))
                {
                    sb.Append(alias);
                    sb.Append(TypeSeparator);
                    sb.Append(args[i]);
                }
                else
                    return null;
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns type alias.
    /// </summary>
    /// <param name="type"></param>
    /// <param name="alias"></param>
    /// <returns></returns>
    private static bool GetTypeAlias(Type type, out string alias)
    {
        if (TypesByType.TryGetValue(type, out alias))
            return true;

        Debug.LogError(TextUtils.FArgs("ParamsSerializer: type '{0}' doesn't supported!", type));

        return false;
    }

    /// <summary>
    /// Deserializes string into object array.
    /// Supports only: bool, int, float, double, string, arrays and List<T>.
    /// </summary>
    /// <param name="str"></param>
    public static object[] Deserialize(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            Debug.LogError("ParamsSerializer: trying to deserialize empty string!");

            return null;
        }

        // Example: "i:3;l:i[1,2]" splits into "i:3" and "l:i[1,2]", and the commas inside the
        // brackets are left for the element split.
        var strs = str.Split(ArgSeparator);
        int length = strs.Length;
        var objs = new object[length];

        for (int i = 0; i < length; ++i)
        {
            int index = strs[i].IndexOf(TypeSeparator);

            // Requiring an index above 0 rejects parts with no colon and parts with an empty
            // alias; both fall through to the error below.
            if (index > 0)
            {
                string alias = strs[i].Substring(0, index);
                Type type;

                // Array or generic list
                if (alias == ArrayAlias)
                {
                    // Example: for "l:i[1,2]" this yields "i[1,2]", then element alias "i" and
                    // content "1,2".
                    string str2 = strs[i].Substring(index + 1);

                    index = str2.IndexOf('[');

                    string arrType = str2.Substring(0, index);

                    if (!TypesByAlias.TryGetValue(arrType, out type))
                        break;

                    int index2 = str2.IndexOf(']');
                    string elContent = str2.Substring(index + 1, index2 - index - 1);
                    // For string elements, empty content still splits into one empty string, so
                    // "l:s[]" gives an array holding a single empty string.
                    string[] elStrings = elContent.Length == 0 && type != typeof(string)
                        ? new string[0]
                        : elContent.Split(ElSeparator);
                    // Arrays always come back as arrays, even if a List<T> was serialized, and
                    // "l:i[]" gives an empty array.
                    Array obj = Array.CreateInstance(type, elStrings.Length);

                    for (int j = 0; j < elStrings.Length; ++j)
                        obj.SetValue(Convert.ChangeType(elStrings[j], type), j);

                    objs[i] = obj;

                    continue;
                }
                // Other types
                else
                {
                    if (TypesByAlias.TryGetValue(alias, out type))
                    {
                        // Only the first colon separates the alias, so "s:a:b" yields the string
                        // "a:b".
                        objs[i] = Convert.ChangeType(strs[i].Substring(index + 1), type);

                        continue;
                    }
                }
            }

            // Reached for a part with no usable colon or an unknown alias. The whole input is
            // logged and null is returned.
            Debug.LogError(TextUtils.FArgs("ParamsSerializer: error on deserialize parameters from string: '{0}'", str));

            return null;
        }

        return objs;
    }
}
