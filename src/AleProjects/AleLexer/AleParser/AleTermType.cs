/*
 * Classifies a parsed term as atom, operation, variable, or unknown.
 */
namespace AleProjects.AleLexer.AleParser
{
	public enum AleTermType
	{
		Unknown,
		Atom,
		Operation,
		Variable
	}
}
