namespace Game {
	/// <summary>
	/// The low nibble holds one base mode by value, not as bits; Mask selects the modifier bits.
	/// For example, Anagrams|Mirror is 0x11.
	/// </summary>
	[System.Flags]
	public enum HoPlayMode {
		Names = 0x0,
		Anagrams = 0x1,
		Shapes = 0x2,
		/// <summary>
		/// Flashlight equals Anagrams|Shapes bitwise, so HasFlag cannot tell the base modes apart.
		/// </summary>
		Flashlight = 0x3,
		LimitedTime = 0x4,
		Count = 0x5,
		Mirror = 0x10,
		BlackWhite = 0x20,
		Mask = 0xF0,
	}

	// Interface for systems that can load,save and apply game options
	public interface IGameOptions {
		// Read-only properties for accessing game options
		float MusicVolume { get; }
		float SoundVolume { get; }
		float AmbientsVolume { get; }
		bool  LeftHand    { get; }

		// Load options from storage
		void Load();
		// Apply loaded options
		void Apply();
		// Save options to storage
		void Save(float musicVol, float soundVol, float ambientsVol, bool leftHand);
	}

	public enum LocationLockType {
		None,
		Star,
		Time,
		Level
	}

	public enum CardLockType
	{
		None,
		Star,
		Time,
		Level
	}

    /// <summary>
    /// Types of currency
    /// </summary>
    public enum CurrencyType 
    {
        Unknown = 0,
        Gold = 1,
        Diamonds = 2,
        Stars = 3,
        Energy = 4,
        XpPoints = 5,
        Hints = 6,
        MultiHints = 7
    }
}
