/*
 * Migrates endless mode. The completed-task count in the profile's "case_progress" map decides
 * whether the mode counts as unlocked, and the separate "endless_mode" entry becomes a
 * HamEndlessCase. Global values are written only when both the count and that entry exist. A
 * missing entry returns early with a plain log rather than an error.
 */
namespace Game.Migration
{
	using Models;
	using System.Collections.Generic;
	using UnityEngine;


	public class EndlessModeEntity : IMigrationEntity
	{
		/// <summary>
		/// Null until "endless_mode_tasks_completed" is read; EndlessModeUnlocked is only this null
		/// check.
		/// </summary>
		public int? EndlessModeTasksCompleted { get; private set; }

		public bool EndlessModeUnlocked
		{
			get
			{
				return EndlessModeTasksCompleted != null;
			}
		}

		public HamEndlessCase Case { get; private set; }


		public void Migrate(string profileName, IDictionary<string, MigrationDataReader> jsonData)
		{
			MigrationDataReader reader;
			if (!jsonData.TryGetValue(profileName, out reader))
			{
				Debug.LogErrorFormat("EndlessModeEntity: Can't found profile \"{0}\" json data.", profileName);
				return;
			}


			reader.LogEntity = "Migration.[EndlessModeEntity]: ";
			Debug.Log(reader.LogEntity + "Migration of endless case started...");

			MigrationDataReader caseProgressReader;
			if (reader.TryRead<MigrationDataReader>("case_progress", out caseProgressReader, false))
			{
				caseProgressReader.LogEntity = reader.LogEntity;

				caseProgressReader.Read<int>("endless_mode_tasks_completed", x => EndlessModeTasksCompleted = x, optional: true);
			}

			MigrationDataReader endlessModeReader;
			const string endlessModeNameKey = "endless_mode";
			if (!jsonData.TryGetValue(endlessModeNameKey, out endlessModeReader))
			{
				Debug.LogFormat("EndlessModeEntity: Can't found \"{0}\" json data.", endlessModeNameKey);
				return;
			}

			endlessModeReader.LogEntity = reader.LogEntity;
			Case = new HamEndlessCase(endlessModeReader);

			DataAccess dataAccess = DataAccess.Instance;
			if (EndlessModeTasksCompleted != null)
			{
				dataAccess.GlobalValueSet("endless_mode_tasks_completed", (double)EndlessModeTasksCompleted.Value);

				// Written only together with the count, never on its own.
				dataAccess.GlobalValueSet("endless_mode_info_shown", true);
			}

			Debug.Log(reader.LogEntity + "Migration of endless case finished.");
			reader.LogEntity = null;
			// TryRead leaves this null when "case_progress" is absent or not an object.
			if (caseProgressReader != null)
			{
				caseProgressReader.LogEntity = null;
			}
		}
	}
}
