/*
 * Lists the token kinds the lexer can assign to text: number and text literals, dates, variables,
 * operators, brackets, and list, pair and key-value parts.
 */
namespace AleProjects.AleLexer
{
    public enum AleTokenType
    {
        NullToken,
        UnknownText,
        DecimalNumber,
        FloatNumber,
        HexNumber,
        TextConstant,
        TextAtom,
        DateToken,
        Variable,
        Operator,
        Operation,
        Parentheses,
        Brackets,
        ListToken,
        ListElement,
        Pair,
        PairLeftPart,
        PairRightPart,
        KeyValue,
        KeyValueKey,
        KeyValueValue,
        InitList,
        ObjectConst,
        IndexToken
    }
}
