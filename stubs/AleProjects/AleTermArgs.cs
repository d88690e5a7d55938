// Stand-in for the evaluation callback arguments and the result of the expression parser library
// whose enums and delegates lie in src/AleProjects. Only the members the game calls.
namespace AleProjects.AleLexer.AleParser
{
	/// <summary>
	/// Asks for the value of a variable: the callback sets Result, or calls SetError.
	/// </summary>
	public class AleTermEvaluateArgs
	{
		internal AleTermEvaluateArgs(object instance, string name)
		{
			Instance = instance;
			Name = name;
		}

		// The object the variable belongs to; null for a plain variable.
		public object Instance { get; private set; }

		public string Name { get; private set; }

		public object Result { get; set; }

		internal int ErrorCode { get; private set; }

		internal int ErrorPos { get; private set; }

		public void SetError(int code, int pos)
		{
			ErrorCode = code;
			ErrorPos = pos;
		}
	}

	/// <summary>
	/// Arguments of an assignment callback. The arithmetic parsed here assigns nothing, so none is
	/// ever made; the game names the type only in its TermAssign delegate.
	/// </summary>
	public class AleTermAssignArgs
	{
	}

	public struct AleTermResult
	{
		public const int ErrUnexpectedChar = 101;
		public const int ErrUnexpectedEnd = 102;
		public const int ErrMissingParenthesis = 103;
		public const int ErrUnexpectedToken = 104;
		public const int ErrUnknownVariable = 110;
		public const int ErrInvalidOperand = 120;
		public const int ErrDivisionByZero = 121;

		// The value: a long for whole-number arithmetic, else a double, or what the callback gave
		// for a lone variable.
		public object Value;

		// 0 when the evaluation succeeded.
		public int ErrorCode;

		public int ErrorPos;

		public string ErrorMessage()
		{
			return Message(ErrorCode, ErrorPos);
		}

		internal static string Message(int code, int pos)
		{
			string text;
			switch (code)
			{
				case 0: return string.Empty;
				case ErrUnexpectedChar: text = "Unexpected character"; break;
				case ErrUnexpectedEnd: text = "Unexpected end of expression"; break;
				case ErrMissingParenthesis: text = "Missing closing parenthesis"; break;
				case ErrUnexpectedToken: text = "Unexpected token"; break;
				case ErrUnknownVariable: text = "Unknown variable"; break;
				case ErrInvalidOperand: text = "Operand is not a number"; break;
				case ErrDivisionByZero: text = "Division by zero"; break;
				default: text = "Error " + code; break;
			}
			return text + " at position " + pos;
		}
	}
}
