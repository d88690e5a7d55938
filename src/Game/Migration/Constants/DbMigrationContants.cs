namespace Game.Migration.Constants
{
    /// <summary>
    /// Constants for migration from 4 version
    /// </summary>
    public static class DbMigrationContants
    {
        /// <summary>
        /// Key for entry count
        /// </summary>
        public const string EntryCount = "entryCount";
        /// <summary>
        /// Collectible attribute
        /// </summary>
        public const string Collectible = "card_collectible";
        /// <summary>
        /// Stars collection attribute
        /// </summary>
        public const string StarsProgress = "stars_prgrs";
        /// <summary>
        /// Definition of finished game
        /// </summary>
        public const string SuccessComplete = "success_complete";
        /// <summary>
        /// Visible level attribute
        /// </summary>
        public const string Visible = "item_vis";
        /// <summary>
        /// Card is an unlocked flag
        /// </summary>
        public const string CardUnlock = "card_unlock";
        /// <summary>
        /// Save migration time attribute
        /// </summary>
        public const string SaveMigration = "save_migration";
        /// <summary>
        /// Case progress
        /// </summary>
        public const string CaseProgress = "case_progress";
        /// <summary>
        /// Case stars count
        /// </summary>
        public const string CaseStars = "stars";
        /// <summary>
        /// Case time max energy attribute
        /// </summary>
        public const string CaseMaxEnergy = "max_energy";
        /// <summary>
        /// Case task attribute
        /// </summary>
        public const string CaseTask = "c_task";
        /// <summary>
        /// Case task unlock attribute
        /// </summary>
        public const string CaseTaskUnlock = "c_task_unlock";
        /// <summary>
        /// Save process of packet pictures
        /// </summary>
        public const string EmCombineItemsDistributed = "combine_items_distributed";
        /// <summary>
        /// Character parts
        /// </summary>
        public const string PersOutfit = "pers_outfit";
        /// <summary>
        /// Number of unlocked cases
        /// </summary>
        public const string UnlockedCasesNumber = "unlocked_cases_number";
    }
}
