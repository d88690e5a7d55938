// Stand-in for the common part of Stan's Assets' native plugins (SA.Common): the singleton access,
// the result model and the id factory that the game's platform code uses. Not a rebuild: the
// device services behind the plugins are not here, and their answers come one frame later, as a
// device's would, through FrameAnswers.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SA.Common.Pattern
{
    public static class Singleton<T> where T : class, new()
    {
        private static T _instance;

        public static T Instance
        {
            get { return _instance ?? (_instance = new T()); }
        }
    }
}

namespace SA.Common.Models
{
    public class Error
    {
        public Error(int code, string message)
        {
            Code = code;
            Message = message;
        }

        public int Code { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>
    /// Succeeded when it carries no error.
    /// </summary>
    public class Result
    {
        public Result(Error error)
        {
            Error = error;
        }

        public Error Error { get; private set; }

        public bool IsSucceeded
        {
            get { return Error == null; }
        }
    }
}

namespace SA.Common.Util
{
    public static class IdFactory
    {
        private static int _lastId;

        public static int NextId
        {
            get { return ++_lastId; }
        }
    }

    /// <summary>
    /// Runs the stand-ins' answers on the next frame of the player loop, in the order they were
    /// given.
    /// </summary>
    internal sealed class FrameAnswers : MonoBehaviour
    {
        private static FrameAnswers _runner;
        private readonly Queue<Action> _answers = new Queue<Action>();

        public static void Next(Action answer)
        {
            if (_runner == null)
            {
                var go = new GameObject("SA native plugins (stand-in)");
                DontDestroyOnLoad(go);
                _runner = go.AddComponent<FrameAnswers>();
            }

            _runner._answers.Enqueue(answer);
        }

        private void Update()
        {
            // Answers given while these run wait for the next frame.
            for (var n = _answers.Count; n > 0; n--)
                _answers.Dequeue()();
        }
    }
}
