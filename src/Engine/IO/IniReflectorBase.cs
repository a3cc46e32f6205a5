/*
 * Fills an object's fields from an INI file by reflection. Each field with
 * IniReflectorValueAttribute is matched to a section and key, read through IniParser as the
 * field's type, and set on the object. A key missing from the file has its default written back
 * with the attribute's comment, and the file is saved once at the end only if something was added.
 * Defaults come from the attribute, then a static Default<FieldName> field, then the field's
 * current value.
 */
using System;
using System.Linq;
using System.Reflection;

namespace PolicingRedefined.Engine.IO;

/// <summary>
///     Reads the fields of a settings class marked with <see cref="IniReflectorValueAttribute"/> from an INI file;
///     keys missing in the file are written to it with their default and comment.
/// </summary>
internal class IniReflector
{
    private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    private const BindingFlags DefaultFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

    private readonly IniParser _parser;
    private readonly Type _type;
    private readonly string _path;

    internal IniReflector(string path, Type type)
    {
        _path = path;
        _type = type ?? throw new ArgumentNullException(nameof(type));
        _parser = new IniParser(path);
    }

    internal void Read(object obj, bool withLogging)
    {
        string[] sections = _type.GetCustomAttributes(typeof(IniReflectorSectionAttribute), false)
            .Cast<IniReflectorSectionAttribute>().Select(s => s.Name).ToArray();
        int added = 0;
        _parser.Create();

        foreach (FieldInfo field in _type.GetFields(FieldFlags))
        {
            if (field.GetCustomAttribute<IniReflectorValueAttribute>() is not { } attribute) continue;

            string key = attribute.Name ?? field.Name;
            // The longest matching section prefix wins: with sections "Keep" and "KeepCalm", field
            // "KeepCalmRadius" picks "KeepCalm". A field matching none is skipped and keeps its
            // value.
            string section = attribute.Section ?? sections.Where(s => field.Name.StartsWith(s)).OrderByDescending(s => s.Length).FirstOrDefault();
            if (section == null)
            {
                Logger.LogWarn($"IniReflector: No section found for '{field.Name}' in {_path}.");
                continue;
            }

            object defaultValue = attribute.DefaultValue ?? _type.GetField("Default" + field.Name, DefaultFlags)?.GetValue(null) ?? field.GetValue(obj);
            object value = defaultValue;

            if (!_parser.DoesKeyExist(section, key))
            {
                // A null default is not written, so the key stays missing and the field is set to
                // null below.
                if (defaultValue != null)
                {
                    _parser.Write(section, key, defaultValue, attribute.Comment);
                    added++;
                }
                if (withLogging) Logger.LogDebug($"IniReflector: [{section}] {key} missing, using default '{defaultValue}'.");
            }
            else
            {
                // Null is passed as the fallback, and a null result is treated as an invalid value
                // that falls back to the default.
                value = _parser.Read(field.FieldType, section, key, null);


                if (value == null)
                {
                    Logger.LogWarn($"IniReflector: [{section}] {key} has an invalid value, using default '{defaultValue}'.");
                    value = defaultValue;
                }
                else if (withLogging)
                {
                    Logger.LogDebug($"IniReflector: [{section}] {key} = {value}");
                }
            }

            field.SetValue(obj, value);
        }

        if (added > 0)
        {
            _parser.Save();
            if (withLogging) Logger.LogDebug($"IniReflector: Wrote {added} missing value(s) to {_path}.");
        }
    }

    internal void Clear() => _parser.Clear();
}
