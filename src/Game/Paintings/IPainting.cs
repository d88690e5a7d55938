using DataAccessLayer.Models;
using static LocaleManager;

namespace Game.Paintings
{
	/// <summary>
	/// Interface for individual painting object
	/// </summary>
	public interface IPainting
	{
		/// <summary>
		/// Serialization id 
		/// </summary>
		string SerializationId { get; }

		/// <summary>
		/// Internal game name of the painting
		/// </summary>
		string Name { get; }
		
		/// <summary>
		/// Chapter (pack) name of the painting
		/// </summary>
		string Chapter { get; }

		/// <summary>
		/// Title of the painting
		/// </summary>
		string Title { get; }

		/// <summary>
		/// Author name
		/// </summary>
		string Author { get; }

		/// <summary>
		/// Cost of the painting
		/// </summary>
		int Cost { get; }

		/// <summary>
		/// Get total number of fragments found
		/// </summary>
		int FoundedFragments { get; }

		/// <summary>
		/// Get total number of fragments
		/// </summary>
		int TotalFragments { get; }

		/// <summary>
		/// Get total number of free fragments
		/// </summary>
		int FreeFragments { get; }

		/// <summary>
		/// Is painting assembled
		/// </summary>
		bool Assembled { get; }
		
		/// <summary>
		/// Is painting can be assembled
		/// </summary>
		bool CanAssemble { get; }

		/// <summary>
		/// Assemble the painting
		/// </summary>
		void Assemble();

		/// <summary>
		/// Assign localizable lines
		/// </summary>
		/// <param name="localeGroup">Instance of locale group to get strings form</param>
		void AssignStrings(LocaleGroup localeGroup);

		/// <summary>
		/// Assign database model to a specific properties. Should call when database is loaded
		/// </summary>
		/// <param name="model">Instance of the painting data model from database</param>
		void AssignDbModel(PaintingModel model);

		/// <summary>
		/// Add new unlocked fragment to count
		/// </summary>
		void AddFragment();

		/// <summary>
		/// Initiates saving current state on database model. Should be called when game paused or exited.
		/// </summary>
		void SavePaintingData();
	}
}
