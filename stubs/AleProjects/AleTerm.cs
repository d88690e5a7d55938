// Stand-in for the term tree of the expression parser library whose enums and delegates lie in
// src/AleProjects: a number, a variable, or an arithmetic operation on one or two terms. Only the
// members the game calls.
using System;
using System.Globalization;

namespace AleProjects.AleLexer.AleParser
{
	public class AleTerm
	{
		private readonly AleTerm _left;
		private readonly AleTerm _right;
		// A number's value, or the instance a variable belongs to.
		private readonly object _value;

		private AleTerm(AleToken token, AleTermType type, object value, AleTerm left, AleTerm right)
		{
			Token = token;
			TypeOfTerm = type;
			_value = value;
			_left = left;
			_right = right;
		}

		// An operation on left and right; left is null for a unary sign.
		internal AleTerm(AleToken op, AleTerm left, AleTerm right)
			: this(op, AleTermType.Operation, null, left, right)
		{
		}

		internal static AleTerm Atom(AleToken token, object value)
		{
			return new AleTerm(token, AleTermType.Atom, value, null, null);
		}

		internal static AleTerm Variable(AleToken token, object instance)
		{
			return new AleTerm(token, AleTermType.Variable, instance, null, null);
		}

		public AleToken Token { get; private set; }

		public AleTermType TypeOfTerm { get; private set; }

		// Computes the term, asking evaluate for each variable's value. False, with the error in
		// result, when a variable is unknown or an operation can't be done.
		public bool Evaluate(out AleTermResult result, TermEvaluate evaluate, TermAssign assign)
		{
			result = default(AleTermResult);
			object value;
			if (!Compute(evaluate, ref result, out value))
				return false;
			result.Value = value;
			return true;
		}

		private bool Compute(TermEvaluate evaluate, ref AleTermResult result, out object value)
		{
			value = null;
			switch (TypeOfTerm)
			{
				case AleTermType.Atom:
					value = _value;
					return true;
				case AleTermType.Variable:
					var args = new AleTermEvaluateArgs(_value, Token.Value);
					if (evaluate != null)
						evaluate(this, args);
					if (args.ErrorCode != 0)
						return Fail(ref result, args.ErrorCode, args.ErrorPos);
					if (args.Result == null)
						return Fail(ref result, AleTermResult.ErrUnknownVariable, Token.StartInOrigin);
					value = args.Result;
					return true;
			}

			object left = 0L, right;
			if (_left != null && !_left.Compute(evaluate, ref result, out left))
				return false;
			if (!_right.Compute(evaluate, ref result, out right))
				return false;

			long leftWhole, rightWhole;
			double leftReal, rightReal;
			if (!ToNumber(left, out leftWhole, out leftReal))
				return Fail(ref result, AleTermResult.ErrInvalidOperand, _left.Token.StartInOrigin);
			if (!ToNumber(right, out rightWhole, out rightReal))
				return Fail(ref result, AleTermResult.ErrInvalidOperand, _right.Token.StartInOrigin);
			var whole = IsWhole(left) && IsWhole(right);

			switch (Token.Value)
			{
				case "+":
					value = whole ? (object)(leftWhole + rightWhole) : leftReal + rightReal;
					return true;
				case "-":
					value = whole ? (object)(leftWhole - rightWhole) : leftReal - rightReal;
					return true;
				case "*":
					value = whole ? (object)(leftWhole * rightWhole) : leftReal * rightReal;
					return true;
				case "/":
					if (rightReal == 0)
						return Fail(ref result, AleTermResult.ErrDivisionByZero, Token.StartInOrigin);
					value = leftReal / rightReal;
					return true;
				default:
					if (rightReal == 0)
						return Fail(ref result, AleTermResult.ErrDivisionByZero, Token.StartInOrigin);
					value = whole ? (object)(leftWhole % rightWhole) : leftReal % rightReal;
					return true;
			}
		}

		private static bool IsWhole(object value)
		{
			return value is long || value is int || value is short || value is byte || value is sbyte || value is ushort || value is uint;
		}

		private static bool ToNumber(object value, out long whole, out double real)
		{
			whole = 0;
			real = 0;
			try
			{
				real = Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
			{
				return false;
			}
			if (IsWhole(value))
				whole = Convert.ToInt64(value, CultureInfo.InvariantCulture);
			return true;
		}

		private static bool Fail(ref AleTermResult result, int code, int pos)
		{
			result.ErrorCode = code;
			result.ErrorPos = pos;
			return false;
		}
	}
}
