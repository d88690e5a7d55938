/*
 * Lists the kinds of operation an expression term can represent, from plain evaluation to
 * initializers and key-value pairs.
 */
using System;

namespace AleProjects.AleLexer.AleParser
{
    public enum AleOperationType
    {
        Evaluation,
        Assignment,
        CompoundAssignment,
        Increment,
        MemberAccess,
        ElementAccess,
        Index,
        InitList,
        ObjectConst,
        KeyValue,
        PropertyValue
    }
}
