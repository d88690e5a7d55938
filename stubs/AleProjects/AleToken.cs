// Stand-in for the token class of the expression parser library whose enums lie in src/AleProjects.
// Only what the game and this stand-in's parser use.
namespace AleProjects.AleLexer
{
	public class AleToken
	{
		public AleToken(AleTokenType type, string value, int startInOrigin)
		{
			TypeOfToken = type;
			Value = value;
			StartInOrigin = startInOrigin;
		}

		public AleTokenType TypeOfToken { get; private set; }

		// The token's text.
		public string Value { get; private set; }

		// Offset of the token in the parsed text.
		public int StartInOrigin { get; private set; }
	}
}
