/*
 * Loads an SRT-style subtitle asset for the video player on the same GameObject and shows the cue
 * for each decoded frame in a UI Text. Awake finds the player and calls Load. Load resets state,
 * reads the text lines through LoadAsset, starts a new record at each timing line and appends the
 * text that follows to the newest record, then joins each record's lines once. OnEnable subscribes
 * OnFrameChanged to the player's frame event, so each new frame looks up its time with GetText and
 * writes the result to textOutput.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace ObleNia.Video
{
	[ExecuteInEditMode]
	[DisallowMultipleComponent]
	public class Subtitles : MonoBehaviour, ISubtitles
	{
		public Text textOutput;

		/// <summary>
		/// A cue from the file. Lines is filled during parsing and becomes null once FormatLines
		/// has built FormattedText, so Lines and RemoveLastTextLine can only be used before that.
		/// </summary>
		private class SubtitleRecord
		{
			private string _text;

			public SubtitleRecord(int[] beginTime, int[] endTime)
			{
				Lines = new List<string>();
				// The arrays hold hours, minutes, seconds and milliseconds, so 00:01:02,500 gives
				// 0*3600 + 1*60 + 2 + 500/1000f = 62.5 seconds. The values are read here, which
				// lets Load reuse the same two arrays for every record.
				TimeBegin = beginTime[0] * 3600 + beginTime[1] * 60 + beginTime[2] + beginTime[3] / 1000f;
				TimeEnd = endTime[0] * 3600 + endTime[1] * 60 + endTime[2] + endTime[3] / 1000f;
			}

			public float TimeBegin { get; private set;}
			public float TimeEnd { get; private set;}
			public List<string> Lines { get; private set;}
			public string FormattedText { get { return _text; } }

			/// <summary>
			/// In SRT the cue number sits on the line just before the next timing line, so it was
			/// appended to the previous record as text and is dropped here.
			/// </summary>
			public void RemoveLastTextLine()
			{
				if (Lines.Count > 0)
					Lines.RemoveAt(Lines.Count - 1);
			}

			public void FormatLines()
			{
				var sb = new System.Text.StringBuilder(256);

				if (Lines == null) // Already formatted
					return;

				for (int i = 0; i < Lines.Count; i++)
				{
					if (i > 0)
						sb.Append('\n');
					sb.Append(Lines[i]);
				}
				_text = sb.ToString();
				Lines.Clear();
				Lines = null;
			}
		} // SubtitleRecord

		private List<SubtitleRecord> _records;
		private IVideoPlayer _player;


		/// <summary>
		/// Scans the records in file order and returns the first whose inclusive range holds the
		/// time, so with cues 1.0–3.5 and 3.5–6.0 the time 3.5 yields the first. Returns null
		/// before loading or between cues.
		/// </summary>
		public string GetText(float time)
		{
			if (_records == null)
				return null;

			foreach (var x in _records)
			{
				if (time >= x.TimeBegin && time <= x.TimeEnd)
					return x.FormattedText;
			}
			return null;
		}

		protected void Awake()
		{
			_player = GetComponent<IVideoPlayer>();
			Load();
		}

		/// <summary>
		/// Unity also calls this when the component is reset in the editor. Load calls it so that a
		/// reload starts from an empty list and blank output.
		/// </summary>
		protected void Reset()
		{
			if (null != _records)
				_records.Clear();
			else
				_records = new List<SubtitleRecord>();

			if (null != textOutput)
				textOutput.text = string.Empty;
		}

		protected void OnEnable()
		{
			_player = GetComponent<IVideoPlayer>();
			if (null != _player)
				_player.OnFrameChanged.AddListener(OnFrameChanged);
		}

		protected void OnDisable()
		{
			if (null != _player)
				_player.OnFrameChanged.RemoveListener(OnFrameChanged);
		}

		public void Load()
		{
			Reset();

			// Without a player there is no video key, so the record list stays empty.
			if (null == _player)
				return;
			
			var lines = LoadAsset();
			if (null == lines) // Can't load
				return;

			var timeDelimeters = new []{':', ','};
			var srtDelimiter = " --> ";
			var timeBegin = new int[4];
			var timeEnd = new int[4];

			// Splits on ':' and ',' and expects exactly as many numbers as the array holds. On a
			// mismatch it logs and leaves the array with its previous values, and a non-numeric
			// part makes int.Parse throw.
			var decodeTimeFunc = new System.Action<string, int[]>((s, array) =>
			{
				var texts = s.Split(timeDelimeters, System.StringSplitOptions.RemoveEmptyEntries);

				if (texts.Length != array.Length)
				{
					Debug.LogErrorFormat("Subtitles: Can't decode time from string: \"{0}\"", s);
					return;
				}

				for (int i = 0; i < array.Length; i++)
					array[i] = int.Parse(texts[i]);
			});

			foreach (var line in lines)
			{
				int delimIndex = line.IndexOf(srtDelimiter, System.StringComparison.Ordinal);
				if (delimIndex != -1)
				{
					decodeTimeFunc.Invoke(
						line.Substring(0, delimIndex),
						timeBegin);
					
					// For "00:00:01,000 --> 00:00:04,250" the arrow starts at 12, so the begin
					// part is the first 12 characters and the end part starts at 17.
					delimIndex += srtDelimiter.Length;

					decodeTimeFunc.Invoke(
						line.Substring(delimIndex, line.Length - delimIndex),
						timeEnd);

					// Close previous SubtitleRecord
					if (_records.Count > 0)
						_records[_records.Count - 1].RemoveLastTextLine();

					_records.Add(new SubtitleRecord(timeBegin, timeEnd));
				}
				else
				{
					// Text before the first timing line is ignored, and the FindFirstNotOf check
					// with " \t" keeps lines of only spaces and tabs out of the cue.
					if (_records.Count > 0 && line.FindFirstNotOf(" \t") != -1)
					{
						// The two-character sequence backslash-n inside a line splits it into
						// separate lines of the same cue.
						var splitted = line.Split(new [] {"\\n"}, System.StringSplitOptions.None);
						_records[_records.Count - 1].Lines.AddRange(splitted);
					}					
				}
			}

			// Format last lines
			foreach (var r in _records)
				r.FormatLines();
		}

		/// <summary>
		/// A null result from GetText clears the Text between cues.
		/// </summary>
		protected void OnFrameChanged(int frame, float time)
		{
			var str = GetText(time);
			textOutput.text = str;
		}

		/// <summary>
		/// Builds the path from the player's key as the group's video folder plus the resource name
		/// and ".srt.txt". Returns null when the key is invalid, the folder is unknown or the key
		/// has no resource name.
		/// </summary>
		protected string[] LoadAsset()
		{
			if (!ResourceSystem.Internal.CompositeKey.ValidateInputKey(_player.VideoKey))
				return null;

			var key = new ResourceSystem.Internal.CompositeKey(_player.VideoKey);

			var srcPath = ResourceSystem.ResPathsProvider.Instance
				.GetResourcePath(
					ResourceSystem.ResourceType.Video,
					key.GroupName, true);

			if (string.IsNullOrEmpty(srcPath) || !key.HasResourceName)
				return null;

			var resPath = srcPath + key.ResourceName + ".srt.txt";

			// For a language other than the internal one, this first tries the same path with
			// "GameData" replaced by "Languages/" plus the language code. It falls back to the
			// default path when that read returns null.
			if (!string.Equals(AppGlobal.LangCodeInternal, AppGlobal.LangCode))
			{
				var path = TextUtils.Replace(
					resPath, "GameData",
					"Languages/" + AppGlobal.LangCode,
					System.StringComparison.OrdinalIgnoreCase);

				var lines = ResourceSystem.ResourceHelper.ReadStringsList(path);
				if (null != lines)
					return lines;
			}

			return ResourceSystem.ResourceHelper.ReadStringsList(resPath);			
		}
		

	} // Subtitles
}
