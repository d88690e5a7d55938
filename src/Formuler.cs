/*
 * Evaluates formula strings with one shared expression parser and logs parse or evaluation errors
 * together with the formula text. Names the parser cannot resolve reach OnEvaluate, which asks the
 * handler passed to the current Evaluate call.
 */
using System;
using AleProjects.AleLexer;
using AleProjects.AleLexer.AleParser;
using ObleNia;
using UnityEngine;

public class Formuler
{
    private static Formuler _instance;

    public static Formuler Instance
    {
        get { return _instance ?? (_instance = new Formuler()); }
    }

    private readonly AleExpressionParser _parser = new AleExpressionParser();
    private Func<string, object> _customVarHandler;

    /// <summary>
    /// Parser options are set once here and apply to every evaluation.
    /// </summary>
    private Formuler()
    {
        _parser.Options = 2u;
        _parser.InitOperations(1, true, true);
    }

    public bool Evaluate(string expression, out AleTermResult result, Func<string, object> customVarHandler = null)
    {
        // Kept in a field because OnEvaluate runs as a parser callback; each call replaces the
        // previous handler, including with null.
        _customVarHandler = customVarHandler;

        _parser.Text = expression;

        var t = _parser.Parse(null);

        if (_parser.ErrorCode != 0)
        {
            Debug.LogError(_parser.ErrorMessage() + " in formula: " + expression);
        }
        else if (t.Evaluate(out result, OnEvaluate, null))
        {
            return true;
        }
        else
        {
            Debug.LogError(result.ErrorMessage() + " in formula: " + expression);
        }

        result = default(AleTermResult);
        return false;
    }

    /// <summary>
    /// Only names without an instance go to the handler; a null answer, no handler, or an instance
    /// member all set error 110 at the name's position in the formula.
    /// </summary>
    private void OnEvaluate(AleTerm term, AleTermEvaluateArgs e)
    {
        if (e.Instance == null && _customVarHandler != null)
        {
            var val = _customVarHandler(e.Name);
            if (val != null)
            {
                e.Result = val;
                return;
            }
        }

        e.SetError(110, term.Token.StartInOrigin);
    }

}
