/*
 * Marks a field, method or property as a console command, with an optional name and description,
 * each trimmed of surrounding whitespace.
 */
using System;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Method | AttributeTargets.Property)]
public class DCHandler : Attribute
{
    public DCHandler(string name = "", string description = "")
    {
        Name = name.Trim();
        Description = description.Trim();
    }

    public string Name { get; private set; }
    public string Description { get; private set; }
}
