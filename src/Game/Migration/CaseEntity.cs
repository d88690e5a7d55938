/*
 * Rebuilds case progress from the profile's "case_progress" map. Each key that matches the
 * case-name pattern yields a progress value and a HamCase. That HamCase comes from the case's own
 * JSON entry or, for a finished case without one, from a bundled save asset. Per-chapter and
 * global values are then written through DataAccess. It reads NotAssembledPaintings from the given
 * PlayerEntity, so PlayerEntity.Migrate must run first or that list is null.
 */
namespace Game.Migration
{
	using Models;
	using System.Collections.Generic;
	using UnityEngine;


	public class CaseEntity : IMigrationEntity
	{
		/// <summary>
		/// Static, so it is shared by all instances; the shown code only ever adds keys of cases
		/// that have no JSON entry of their own.
		/// </summary>
		public static HashSet<string> missedCases = new HashSet<string>();

		private readonly PlayerEntity _player;


		public CaseEntity(PlayerEntity player)
		{
			_player = player;
		}


		public List<HamCase> MigratedCases { get; private set; }

		public int UnlockedCasesCount { get; private set; }


		public void Migrate(string profileName, IDictionary<string, MigrationDataReader> jsonData)
		{
			MigrationDataReader reader;
			if (!jsonData.TryGetValue(profileName, out reader))
			{
				Debug.LogErrorFormat("CaseEntity: Can't found profile \"{0}\" json data.", profileName);
				return;
			}

			reader.LogEntity = "Migration.[CaseEntity]: ";
			Debug.Log(reader.LogEntity + "Migration of cases started...");

			// Starts at -1 and rises once per key whose progress reads as an int, so three
			// readable cases give 2; with no "case_progress" map the -1 itself is stored as
			// unlocked_cases_number.
			UnlockedCasesCount = -1;

			MigrationDataReader caseProgressData;
			if (reader.TryRead("case_progress", out caseProgressData, false))
			{
				MigratedCases = new List<HamCase>(16);

				foreach (string caseProgressKey in caseProgressData.Keys)
				{
					if (!MigrationConstants.caseNameRegex.IsMatch(caseProgressKey))
					{
						continue;
					}

					int progress = 0;
					caseProgressData.Read<int>(caseProgressKey, x =>
					{
						progress = x;
						UnlockedCasesCount++;
					});

					MigrationDataReader caseProgressReader;
					if (jsonData.TryGetValue(caseProgressKey, out caseProgressReader))
					{
						caseProgressReader.LogEntity = "Migration.[CaseEntity]: " + caseProgressKey + ".";

						var hamCase = new HamCase(caseProgressReader, progress, null);
						MigratedCases.Add(hamCase);
					}
					else
					{
						missedCases.Add(caseProgressKey);

						// Only a finished missed case is rebuilt, from the asset
						// user_saves/user_<key>; any other missed case has its stored progress
						// reset to 0.
						if (progress == 100)
						{
							TextAsset saveData = Resources.Load<TextAsset>(string.Format("user_saves/user_{0}", caseProgressKey));
							if (saveData == null)
							{
								Debug.LogWarning("Can't load save data asset for " + caseProgressKey);
							}
							else
							{
								var key = fastJSON.JSON.Parse(saveData.text) as IDictionary<string, object>;
								var saveDataReader = new MigrationDataReader(key, MigrationManager.EnableMigrationLog);
								// True when any painting id recorded by PlayerEntity starts with
								// this case key.
								bool hasNotAssembledPaintings = _player.NotAssembledPaintings.Exists(x => x.StartsWith(caseProgressKey));
								var hamCase = new HamCase(saveDataReader, progress, hasNotAssembledPaintings);
								MigratedCases.Add(hamCase);

								Resources.UnloadAsset(saveData);
							}
						}
						else
						{
							progress = 0;
						}
					}

					string emTaskCompletedKey = caseProgressKey + "_em_tasks_completed_at_unlock";
					reader.Read<int>(emTaskCompletedKey, x => DataAccess.Instance.GlobalValueSet(emTaskCompletedKey, x), optional: true);

					DataAccess.Instance.ChapterValueSet(caseProgressKey, "case_progress", (double)progress);
				}
			}

			DataAccess.Instance.GlobalValueSet("unlocked_cases_number", (double)UnlockedCasesCount);
			Player.UpdateEnergyCap(false);

			Debug.Log(reader.LogEntity + "Migration of cases finished.");
			// Cleared because the same profile reader from jsonData is handed to the other
			// entities.
			reader.LogEntity = null;
		}
	}
}
