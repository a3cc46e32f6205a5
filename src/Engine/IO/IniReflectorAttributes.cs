using System;

namespace PolicingRedefined.Engine.IO;

/// <summary>
///     Names a section of the settings class; a field without its own section goes to the section its name starts with.
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
internal sealed class IniReflectorSectionAttribute : Attribute
{
    internal string Name { get; }

    internal IniReflectorSectionAttribute(string name)
    {
        Name = name;
    }
}

/// <summary>
///     Marks a field that is read from the INI file. Null section, name or default mean: the section the field's name
///     starts with, the field's name, and the <c>Default&lt;FieldName&gt;</c> member of the class.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
internal sealed class IniReflectorValueAttribute : Attribute
{
    internal string Section { get; }

    internal string Name { get; }

    internal object DefaultValue { get; }

    public string Comment { get; set; }

    internal IniReflectorValueAttribute(string section = null, string name = null, object defaultValue = null, string comment = null)
    {
        Section = section;
        Name = name;
        DefaultValue = defaultValue;
        Comment = comment;
    }
}
