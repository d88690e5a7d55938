/*
 * Stores each tutorial's show count as a global value keyed by "tutorial." plus its id, for
 * example "tutorial.intro", and reads it as 0 when it is unset.
 */
namespace DataAccessLayer
{
	public class TutorialDbAccess
	{
		public const string TutorialPrefix = "tutorial.";
		public int GetShowCount(string tutrialId)
		{
			return DataAccess.Instance.GlobalValueGetAs<int>(TutorialPrefix + tutrialId, 0);
		}

		public void SetShowCount(string tutrialId, int showCount)
		{
			DataAccess.Instance.GlobalValueSet(TutorialPrefix + tutrialId, showCount);
		}
	}
}
