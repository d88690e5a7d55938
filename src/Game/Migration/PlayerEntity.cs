/*
 * Moves a profile's player data into the new storage. Currencies, XP, purchases, rewards,
 * collections, paintings and tutorial values are read through MigrationDataReader. They are
 * written via Player, DataAccess, the collections and paintings managers and a local database.
 * Each helper import receives a nested reader for one section. Importing paintings fills
 * NotAssembledPaintings, which CaseEntity later reads, so this entity has to migrate first.
 */
namespace Game.Migration
{
	using Collections;
	using Paintings;
	using System.Collections.Generic;
	using System.Text.RegularExpressions;
	using UnityEngine;


	public class PlayerEntity : IMigrationEntity
	{
		public PlayerEntity()
		{
		}



		public List<string> NotAssembledPaintings { get; private set; }



		public void Migrate(string profileName, IDictionary<string, MigrationDataReader> jsonData)
		{
			// Created before the profile lookup so the list is empty, not null, even when the
			// profile is missing.
			NotAssembledPaintings = new List<string>(64);

			MigrationDataReader reader;
			if (!jsonData.TryGetValue(profileName, out reader))
			{
				Debug.LogErrorFormat("PlayerEntity: Can't found profile \"{0}\" json data.", profileName);
				return;
			}

			Execute(reader);
		}



		private void Execute(MigrationDataReader reader)
		{
			reader.LogEntity = "Migration.[PlayerEntity]: ";
			Debug.Log(reader.LogEntity + "Player migration started...");


			reader.ReadAndSaveInGlobal<int, double>("app_install_date");
			reader.ReadAndSaveInGlobal<string>("user_uuid", "user_id", optional: true,
				failAction: () =>
				{
					reader.TrySetGlobalValue("user_id", System.Guid.NewGuid().ToString());
				});
			// Runs after user_id has been written, either from user_uuid or from a fresh GUID.
			Player.RestoreIdFromDb();

			// Passing -current + saved sets the absolute value; e.g. 50 held and 120 saved calls
			// ModifyDiamonds(70).
			reader.Read<int>("diamonds", x => Player.ModifyDiamonds(-Player.Diamonds + x));

			reader.Read<int>("gold", x => Player.ModifyGold(-Player.Gold + x));

			reader.ReadAndSaveInGlobal<int>("energy_refill_count");
			reader.Read<int>("energy", x => Player.ModifyEnergy(-Player.Energy + x));
			// Added on top of the absolute energy just set.
			reader.Read<int>("energy_bonus", x => Player.ModifyEnergy(x));



			reader.Read<int>("hints", x => Player.ModifyHints(-Player.Hints + x));
			reader.Read<int>("multi_hints", x => Player.ModifyMultiHints(-Player.MultiHints + x));
			// xp_points is read only when xp_level is. The Lua function's value for each level
			// below xp_level is added; e.g. level 3 with 40 points and 100 and 200 per level gives
			// 340. A failed call adds nothing, and XP is only raised here, never lowered.
			reader.Read<int>("xp_level", xplevel =>
				reader.Read<int>("xp_points", xpPoints =>
				{
					for (int level = 1; level < xplevel; ++level)
					{
						double levelXp;
						if (ObleNia.LuaAppScriptReflection.LuaHelper.CallFunction("extern_GetUserXpValue", out levelXp, level))
						{
							xpPoints += (int)levelXp;
						}
					}

					if (Player.XpPoints < xpPoints)
					{
						Player.AddXp((int)(xpPoints - Player.XpPoints));
						DataAccess.Instance.GlobalValueSet("player_new_level", false);
					}
				}));




			reader.ReadAndSaveInGlobal<bool>("endless_mode_tasks_ended", optional: true);
			reader.ReadAndSaveInGlobal<int>("daily_reward_days_count", optional: true);
			reader.ReadAndSaveInGlobal<int>("daily_reward_last_yday", optional: true);


			reader.Read<MigrationDataReader>("ColManager", x => ImportCollections(x));

			reader.Read<MigrationDataReader>("PicManager", x => ImportPaintings(x));

			reader.Read<MigrationDataReader>("facebook", x => ImportFacebook(x));

			reader.Read<MigrationDataReader>("tutorials", x => ImportTutorial(x), optional: true);


			reader.ReadAndSaveInGlobal<bool>("intro_shown");



			reader.Read<string>("version_rated", x =>
			{
				if (!string.IsNullOrEmpty(x))
				{
					DataAccess.Instance.GlobalValueSet("application_rated", true);
				}
			}, optional: true);


			reader.ReadAndSaveInGlobal<int, double>("iap_count");
			reader.ReadAndSaveInGlobal<int, double>("iap_total", x => x * 0.01);
			reader.ReadAndSaveInGlobal<int, double>("iap_last_time", optional: true);

			reader.Read<MigrationDataReader>("real_pay", x => ImportRealPays(x), optional: true);
			// Both the current and the old payment sections go through the same importer.
			reader.Read<MigrationDataReader>("real_pay_old", x => ImportRealPays(x), optional: true);


			reader.ReadAndSaveInGlobal<int, double>("days_played", optional: true);
			reader.ReadAndSaveInGlobal<int, double>("total_play_time", optional: true);

			reader.Read<MigrationDataReader>("claimed_rewards", x => ImportRewards(x), optional: true);

			var purchaseCounters = new[] { CurrencyType.Energy, CurrencyType.Hints, CurrencyType.MultiHints };
			foreach (CurrencyType type in purchaseCounters)
			{
				// Counter keys are built from each currency's LuaName plus "_purchases_count".
				string fieldName = Game.Constants.Currency[type].LuaName + "_purchases_count";
				reader.ReadAndSaveInGlobal<int>(fieldName, optional: true);
			}

			Debug.Log(reader.LogEntity + "Player migration finished.");
			reader.LogEntity = null;
		}


		/// <summary>
		/// Each entry is a nested object with a required iap_name and a date taken from
		/// complete_date or, when that is absent, from date_time. A row is inserted only for a
		/// non-empty name and a positive date, with single quotes in the name doubled for the SQL
		/// literal.
		/// </summary>
		private void ImportRealPays(MigrationDataReader payments)
		{
			foreach (var date in payments.Keys)
			{
				payments.Read<MigrationDataReader>(date, x =>
				{
					string iapName = null;
					int dateTime = 0;

					x.Read<string>("iap_name", n => iapName = n);
					x.Read<int>("complete_date", n => dateTime = n,
						optional: true,
						failAction: () => x.Read<int>("date_time", n => dateTime = n));

					if (!string.IsNullOrEmpty(iapName) && dateTime > 0)
					{
						string query = string.Format("insert into purchases (iap_name,complete_date) values ('com.landetia.haa.{0}',{1})", iapName.Replace("'", "''"), dateTime);
						DataRequesterLocal.Instance.ExecuteQuery(query);
					}
				});
			}
		}



		private void ImportRewards(MigrationDataReader claimedRewards)
		{
			foreach (var date in claimedRewards.Keys)
			{
				long dateTime;
				// Keys must parse as long to be stored as gifts; any other key is logged and
				// skipped.
				if (long.TryParse(date, out dateTime))
				{
					DataAccessLayer.GiftsDbAccess.StoreGift(dateTime);
				}
				else
				{
					Debug.LogErrorFormat("{0} Can't parse reward key \"{1}\".", claimedRewards.LogEntity, date);
				}
			}
		}



		private void ImportCollections(MigrationDataReader collections)
		{
			// Turns off the per-key logging of raw values done inside Read.
			collections.LogEnabled = false;
			ICollectionsManager collectionsManager = CollectionsManager.Instance;
			foreach (string key in collections.Keys)
			{
				// Keys with no matching collection item are skipped; quantities are set only when
				// positive.
				ICollectionItem item = collectionsManager.GetItem(key, true);
				if (item == null)
				{
					continue;
				}
				collections.Read<int>(key, x =>
				{
					if (x > 0)
					{
						item.Quantity = x;
						collections.Log(item.Name, x);
					}
				});
			}
		}



		private void ImportPaintings(MigrationDataReader paintingsReader)
		{
			paintingsReader.LogEnabled = false;
			PaintingsCollection paintingsCollection = PaintingsManager.Instance.Paintings;

			// Only keys shaped like case01_3, ignoring case, are painting entries.
			Regex caseRegex = new Regex("^case\\d{2}_\\d+$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

			paintingsReader.ReadAndSaveInGlobal<bool>("DashboardNotification", "paintings_notification");

			foreach (string paintingKey in paintingsReader.Keys)
			{
				if (!caseRegex.IsMatch(paintingKey))
				{
					continue;
				}

				// Paintings are matched by SerializationId ignoring case; keys without a painting
				// are skipped.
				IPainting painting = paintingsCollection.Find(x => string.Equals(paintingKey, x.SerializationId, System.StringComparison.OrdinalIgnoreCase));
				if (painting == null)
				{
					continue;
				}

				paintingsReader.Read<int>(paintingKey, x =>
				{
					if (x > 0)
					{
						// Bits above the low byte give the assembled flag and the low byte gives
						// the part count; e.g. 262 (0x106) is assembled with 6 parts.
						bool assembled = (x >> 8) == 1;
						int parts = x & 0xff;
						painting.AssignDbModel(new DataAccessLayer.Models.PaintingModel { Assembled = assembled, PartdsFound = parts });
						painting.SavePaintingData();

						paintingsReader.Log(painting.Name, x);
					}

					// Runs even when x is 0, so unstarted paintings are listed too; only a low
					// byte of 6 keeps a painting off the list.
					if ((x & 0xff) != 6)
					{
						NotAssembledPaintings.Add(painting.SerializationId);
					}
				});
			}
		}



		private void ImportFacebook(MigrationDataReader facebookReader)
		{
			const string parent = "facebook.";

			// Extends the child reader's own prefix; the parent reader's LogEntity is unaffected.
			facebookReader.LogEntity += parent;

			const string niKey = "login_reward";
			// login_reward is required and saved as facebook.login_reward, while the profile
			// fields below are optional strings.
			facebookReader.ReadAndSaveInGlobal<bool>(niKey, parent + niKey);

			string[] fieldsNames = new string[] { "first_name", "gender", "id", "last_name", "locale", "email", "location", "timezone" };
			foreach (string fieldName in fieldsNames)
			{
				facebookReader.ReadAndSaveInGlobal<string>(fieldName, parent + fieldName, optional: true);
			}
		}


		private void ImportTutorial(MigrationDataReader facebookReader)
		{
			const string parent = "tutorial.";

			facebookReader.LogEntity += parent;

			// Every key is stored as a required int under tutorial.<key>.
			foreach (string fieldName in facebookReader.Keys)
			{
				facebookReader.ReadAndSaveInGlobal<int>(fieldName, parent + fieldName);
			}
		}

	}
}
