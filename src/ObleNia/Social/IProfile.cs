/*
 * Social user profile fields, with time zone as an int and a generic lookup for other properties.
 */
namespace ObleNia.Social
{
	public interface IProfile
	{
		string UserId    { get; }
		string FirstName { get; }
		string LastName  { get; }
		string Email     { get; }
		string Gender    { get; }
		string Locale    { get; }
		int    TimeZone  { get; }
		string Location  { get; }

		T GetProperty<T>(string property);
	}
}
