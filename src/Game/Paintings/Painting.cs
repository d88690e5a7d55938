/*
 * Tracks one painting's progress toward assembly: how many of a fixed six fragments are found, and
 * whether it is assembled. Progress is restored from a PaintingModel, and each change is written
 * back through PaintingsDbAccess under SerializationId.
 */
using DataAccessLayer;
using DataAccessLayer.Models;
using UnityEngine;

namespace Game.Paintings
{
	public class Painting : IPainting
	{
		private readonly PaintingsDbAccess _paintingsDbAccess;

		public Painting(string name, string chapter, int cost, PaintingsDbAccess paintingsDbAccess, int luaTableIndex)
		{
			Name = name;
			Chapter = chapter;
			Cost = cost;
			FoundedFragments = 0;
			TotalFragments = 6;
			// The chapter and table index form the saved key; for example, chapter "c2" at index 3
			// gives "c2_3".
			SerializationId = chapter + '_' + luaTableIndex;
			_paintingsDbAccess = paintingsDbAccess;
		}

		public string SerializationId { get; private set; }
		public string Name { get; private set; }
		public string Chapter { get; private set; }
		public string Title { get; private set; }
		public string Author { get; private set; }
		public int Cost { get; private set; }
		public int FoundedFragments { get; private set; }
		public int TotalFragments { get; private set; }
		/// <summary>
		/// Zero once the painting is assembled, otherwise the number of fragments still missing.
		/// </summary>
		public int FreeFragments { get { return Assembled ? 0 : (TotalFragments - FoundedFragments); } }
		public bool Assembled { get; private set; }
		public bool CanAssemble { get { return !Assembled && FoundedFragments == TotalFragments; } }

		public void Assemble()
		{
			// Assembly needs every fragment found, and the result is saved immediately.
			if (FreeFragments == 0)
			{
				Assembled = true;
				SavePaintingData();
			}
			else
				Debug.LogErrorFormat("{0}: Can't to assemble \"{1}\" painting.", GetType().Name, Name);
		}

		public void AssignStrings(LocaleManager.LocaleGroup localeGroup)
		{
			Title = localeGroup.GetString(Name);
			Author = localeGroup.GetString(Name + "_author");
		}

		public void AssignDbModel(PaintingModel model)
		{
			// A null model leaves the defaults of no fragments found and not assembled.
			if (model == null)
				return;

			FoundedFragments = model.PartdsFound;
			Assembled = model.Assembled;
		}

		public void AddFragment()
		{
			// Stops adding at TotalFragments and after assembly.
			if (FreeFragments <= 0)
				return;

			FoundedFragments += 1;
			SavePaintingData();
		}

		public override string ToString()
		{
			return Name + "=" + Cost;
		}

		public void SavePaintingData()
		{
			_paintingsDbAccess.SetPaintingData(new PaintingModel { Name = SerializationId, Assembled = Assembled, PartdsFound = FoundedFragments });
		}
	}
}
