/*
 * Delegates that convert an object to a string and a string back to an object.
 */
namespace fastJSON
{
	public delegate string Serialize(object data);
	public delegate object Deserialize(string data);
}
