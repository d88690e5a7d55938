using System.Collections.Generic;

namespace AleProjects.AleLexer.AleParser
{
	/// <summary>
	/// Parameters and result are passed by ref, so an evaluator's changes reach the caller instead
	/// of a copy of the struct.
	/// </summary>
	public delegate bool EvaluateOperation(AleTerm term, ref OperationEvalParameters parameters, ref AleTermResult result);
	public delegate void TermEvaluate(AleTerm term, AleTermEvaluateArgs e);
	public delegate void TermAssign(AleTerm term, AleTermAssignArgs e);

	/// <summary>
	/// Operation parameters info
	/// </summary>
	public struct OperationEvalParameters
	{
		public object FirstParam;	// First operation parameter
		public object SecondParam;	// Second operation parameter
		public object ThirdParam;	// Third  operation parameter
		public List<object> Parameters; // Operation parameters
		public int ActualParamsCount; // Actual number of operation parameters
		public object ClassInstance;	// Class instance
		public TermEvaluate userEvaluate; // User evaluation operation
		public TermAssign userAssign;	// User assignemnt operation
	}
}
