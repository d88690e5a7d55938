// Stand-in for the expression parser of the library whose enums lie in src/AleProjects: it parses
// arithmetic (numbers, variables, + - * / %, unary signs, parentheses) into a tree of AleTerm.
// Only the members the game calls.
using System.Collections.Generic;
using System.Globalization;

namespace AleProjects.AleLexer.AleParser
{
	public class AleExpressionParser
	{
		private List<AleToken> _tokens;
		private int _index;
		private object _instance;
		private int _errorPos;

		public uint Options { get; set; }

		public string Text { get; set; }

		// 0 after a successful Parse.
		public int ErrorCode { get; private set; }

		// The arithmetic operations are always there; the arguments choose nothing else here.
		public void InitOperations(int operationsSet, bool arg1, bool arg2)
		{
		}

		public string ErrorMessage()
		{
			return AleTermResult.Message(ErrorCode, _errorPos);
		}

		// Parses Text; the variables found belong to instance. Null, with ErrorCode set, when the
		// text is not a valid expression.
		public AleTerm Parse(object instance)
		{
			ErrorCode = 0;
			_errorPos = 0;
			_instance = instance;
			_index = 0;
			_tokens = Tokenize(Text ?? string.Empty);
			if (_tokens == null)
				return null;

			var term = ParseSum();
			if (term != null && _index < _tokens.Count)
				return Fail(AleTermResult.ErrUnexpectedToken, _tokens[_index].StartInOrigin);
			return term;
		}

		private List<AleToken> Tokenize(string text)
		{
			var tokens = new List<AleToken>();
			var i = 0;
			while (i < text.Length)
			{
				var c = text[i];
				var start = i;
				if (char.IsWhiteSpace(c))
				{
					i++;
				}
				else if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
				{
					while (i < text.Length && char.IsDigit(text[i]))
						i++;
					var isFloat = false;
					if (i < text.Length && text[i] == '.')
					{
						isFloat = true;
						i++;
						while (i < text.Length && char.IsDigit(text[i]))
							i++;
					}
					if (i < text.Length && (text[i] == 'e' || text[i] == 'E'))
					{
						var j = i + 1;
						if (j < text.Length && (text[j] == '+' || text[j] == '-'))
							j++;
						if (j < text.Length && char.IsDigit(text[j]))
						{
							isFloat = true;
							i = j;
							while (i < text.Length && char.IsDigit(text[i]))
								i++;
						}
					}
					tokens.Add(new AleToken(isFloat ? AleTokenType.FloatNumber : AleTokenType.DecimalNumber, text.Substring(start, i - start), start));
				}
				else if (char.IsLetter(c) || c == '_')
				{
					while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
						i++;
					tokens.Add(new AleToken(AleTokenType.Variable, text.Substring(start, i - start), start));
				}
				else if (c == '+' || c == '-' || c == '*' || c == '/' || c == '%')
				{
					i++;
					tokens.Add(new AleToken(AleTokenType.Operator, c.ToString(), start));
				}
				else if (c == '(' || c == ')')
				{
					i++;
					tokens.Add(new AleToken(AleTokenType.Parentheses, c.ToString(), start));
				}
				else
				{
					Fail(AleTermResult.ErrUnexpectedChar, start);
					return null;
				}
			}
			return tokens;
		}

		// sum := product (('+' | '-') product)*
		private AleTerm ParseSum()
		{
			var left = ParseProduct();
			while (left != null && IsOperator("+", "-"))
			{
				var op = _tokens[_index++];
				var right = ParseProduct();
				if (right == null)
					return null;
				left = new AleTerm(op, left, right);
			}
			return left;
		}

		// product := unary (('*' | '/' | '%') unary)*
		private AleTerm ParseProduct()
		{
			var left = ParseUnary();
			while (left != null && IsOperator("*", "/", "%"))
			{
				var op = _tokens[_index++];
				var right = ParseUnary();
				if (right == null)
					return null;
				left = new AleTerm(op, left, right);
			}
			return left;
		}

		// unary := ('+' | '-') unary | primary
		private AleTerm ParseUnary()
		{
			if (IsOperator("+", "-"))
			{
				var op = _tokens[_index++];
				var operand = ParseUnary();
				return operand == null ? null : new AleTerm(op, null, operand);
			}
			return ParsePrimary();
		}

		// primary := number | variable | '(' sum ')'
		private AleTerm ParsePrimary()
		{
			if (_index >= _tokens.Count)
				return Fail(AleTermResult.ErrUnexpectedEnd, Text.Length);

			var token = _tokens[_index++];
			switch (token.TypeOfToken)
			{
				case AleTokenType.DecimalNumber:
					long whole;
					if (long.TryParse(token.Value, NumberStyles.None, CultureInfo.InvariantCulture, out whole))
						return AleTerm.Atom(token, whole);
					return AleTerm.Atom(token, double.Parse(token.Value, CultureInfo.InvariantCulture));
				case AleTokenType.FloatNumber:
					return AleTerm.Atom(token, double.Parse(token.Value, NumberStyles.Float, CultureInfo.InvariantCulture));
				case AleTokenType.Variable:
					return AleTerm.Variable(token, _instance);
			}

			if (token.Value == "(")
			{
				var inner = ParseSum();
				if (inner == null)
					return null;
				if (_index >= _tokens.Count || _tokens[_index].Value != ")")
					return Fail(AleTermResult.ErrMissingParenthesis, _index < _tokens.Count ? _tokens[_index].StartInOrigin : Text.Length);
				_index++;
				return inner;
			}
			return Fail(AleTermResult.ErrUnexpectedToken, token.StartInOrigin);
		}

		private bool IsOperator(params string[] operators)
		{
			if (_index >= _tokens.Count || _tokens[_index].TypeOfToken != AleTokenType.Operator)
				return false;
			return System.Array.IndexOf(operators, _tokens[_index].Value) >= 0;
		}

		private AleTerm Fail(int code, int pos)
		{
			ErrorCode = code;
			_errorPos = pos;
			return null;
		}
	}
}
