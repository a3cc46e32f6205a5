/*
 * Loads an INI file into memory, serves typed reads and writes against it, and writes it back out
 * with sections and keys in first-seen order, each key preceded by its attached comment. Read,
 * Write and Save load the file lazily through Create, which creates an empty file if needed and
 * then runs ReadFile to rebuild the section and key tables from scratch. Values are held as raw
 * strings and converted only at the edges, through static per-type serializer and deserializer
 * tables shared by every instance. Write changes memory only, so Save must follow for changes to
 * reach disk.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using Rage;

namespace PolicingRedefined.Engine.IO;

/// <summary>
///     Adapted simple INI parser; stripped of a lot of features but maintains existing formatting when saving.
/// </summary>
internal sealed class IniParser
{
    /// <summary>
    /// After trimming, only lines beginning with this prefix are comments, so a line starting with
    /// ';' or '#' is parsed as a key if it contains '='.
    /// </summary>
    private const string CommentStart = "//";
    private const string SectionStart = "[";
    private const string SectionEnd = "]";
    private const char KeyValueSeparator = '=';
    /// <summary>
    /// Static and shared by every parser, so a type registered through RegisterTypeDeserializer or
    /// RegisterTypeSerializer applies to all instances.
    /// </summary>
    private static readonly Dictionary<Type, TypeDeserializer> TypeDeserializers = new();
    private static readonly Dictionary<Type, TypeSerializer> TypeSerializers = new();
    private readonly string _filePath;
    private readonly Encoding _encoding;
    /// <summary>
    /// Section name maps to key name, which maps to the entry; both dictionaries use the default
    /// ordinal comparer, so "General" and "general" are separate sections.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, IniKeyEntry>> _data = [];
    /// <summary>
    /// Dictionary enumeration order is not guaranteed, so these lists record first-seen order for
    /// Save to follow.
    /// </summary>
    private readonly LinkedList<string> _sectionOrder = [];
    private readonly Dictionary<string, LinkedList<string>> _keysSectionOrder = [];
    /// <summary>
    /// Set only when ReadFile finishes; Read, Write and Save call Create while it is false, and
    /// Clear resets it.
    /// </summary>
    private bool _dataLoaded;

    internal IniParser(string filePath, Encoding encoding)
    {
        if (string.IsNullOrWhiteSpace(filePath))
        {
            throw new ArgumentNullException(nameof(filePath));
        }

        // The comparison is case-sensitive, so "settings.INI" is rejected.
        if (Path.GetExtension(filePath) != ".ini")
        {
            throw new ArgumentException("File path must be a path including a .ini file.", nameof(filePath));
        }

        _filePath = filePath;
        _encoding = encoding ?? throw new ArgumentNullException(nameof(encoding));
    }

    /// <summary>
    /// Defaults to UTF-8 without a byte order mark.
    /// </summary>
    internal IniParser(string filePath) : this(filePath, new UTF8Encoding(false))
    {
    }

    /// <summary>
    /// Each deserializer returns null for unparsable text so that Read can fall back to the
    /// caller's default. The numeric entries parse and format with the current culture, while
    /// vectors, quaternions and rotators use the invariant culture.
    /// </summary>
    static IniParser()
    {
        TypeDeserializers[typeof(bool)] = s => bool.TryParse(s, out bool b) ? b : null;
        TypeDeserializers[typeof(char)] = s => char.TryParse(s, out char c) ? c : null;
        TypeDeserializers[typeof(sbyte)] = s => sbyte.TryParse(s, out sbyte sb) ? sb : null;
        TypeDeserializers[typeof(byte)] = s => byte.TryParse(s, out byte b) ? b : null;
        TypeDeserializers[typeof(short)] = s => short.TryParse(s, out short st) ? st : null;
        TypeDeserializers[typeof(ushort)] = s => ushort.TryParse(s, out ushort st) ? st : null;
        TypeDeserializers[typeof(int)] = s => int.TryParse(s, out int i) ? i : null;
        TypeDeserializers[typeof(uint)] = s => uint.TryParse(s, out uint ui) ? ui : null;
        TypeDeserializers[typeof(long)] = s => long.TryParse(s, out long l) ? l : null;
        TypeDeserializers[typeof(ulong)] = s => ulong.TryParse(s, out ulong ul) ? ul : null;
        TypeDeserializers[typeof(float)] = s => float.TryParse(s, out float f) ? f : null;
        TypeDeserializers[typeof(double)] = s => double.TryParse(s, out double d) ? d : null;
        TypeDeserializers[typeof(decimal)] = s => decimal.TryParse(s, out decimal m) ? m : null;
        TypeDeserializers[typeof(string)] = s => s;
        TypeDeserializers[typeof(Vector2)] = s => TryParseVector2(s, out Vector2 v2) ? v2 : null;
        TypeDeserializers[typeof(Vector3)] = s => TryParseVector3(s, out Vector3 v3) ? v3 : null;
        TypeDeserializers[typeof(Vector4)] = s => TryParseVector4(s, out Vector4 v4) ? v4 : null;
        TypeDeserializers[typeof(Quaternion)] = s => TryParseQuaternion(s, out Quaternion q) ? q : null;
        TypeDeserializers[typeof(Rotator)] = s => TryParseRotator(s, out Rotator r) ? r : null;
        TypeDeserializers[typeof(Color)] = s => TryParseColor(s, out Color c) ? c : null;

        TypeSerializers[typeof(bool)] = b => b.ToString();
        TypeSerializers[typeof(char)] = c => c.ToString();
        TypeSerializers[typeof(sbyte)] = sb => sb.ToString();
        TypeSerializers[typeof(byte)] = bt => bt.ToString();
        TypeSerializers[typeof(short)] = st => st.ToString();
        TypeSerializers[typeof(ushort)] = ust => ust.ToString();
        TypeSerializers[typeof(int)] = i => i.ToString();
        TypeSerializers[typeof(uint)] = ui => ui.ToString();
        TypeSerializers[typeof(long)] = l => l.ToString();
        TypeSerializers[typeof(ulong)] = ul => ul.ToString();
        // ToString uses the current culture, so in a culture with a decimal comma 1.5f is written
        // as "1,5".
        TypeSerializers[typeof(float)] = f => f.ToString();
        TypeSerializers[typeof(double)] = d => d.ToString();
        TypeSerializers[typeof(decimal)] = m => m.ToString();
        TypeSerializers[typeof(string)] = s => (string)s;
        TypeSerializers[typeof(Vector2)] = v2 => SerializeVector2((Vector2)v2);
        TypeSerializers[typeof(Vector3)] = v3 => SerializeVector3((Vector3)v3);
        TypeSerializers[typeof(Vector4)] = v4 => SerializeVector4((Vector4)v4);
        TypeSerializers[typeof(Quaternion)] = q => SerializeQuaternion((Quaternion)q);
        TypeSerializers[typeof(Rotator)] = r => SerializeRotator((Rotator)r);
        TypeSerializers[typeof(Color)] = c => SerializeColor((Color)c);
    }

    /// <summary>
    /// Returns false, without loading, if the file has not been read yet.
    /// </summary>
    internal bool DoesKeyExist(string sectionName, string keyName)
    {
        if (string.IsNullOrWhiteSpace(sectionName))
        {
            throw new ArgumentNullException(nameof(sectionName));
        }

        if (string.IsNullOrWhiteSpace(keyName))
        {
            throw new ArgumentNullException(nameof(keyName));
        }

        return _dataLoaded &&
               _data.TryGetValue(sectionName, out Dictionary<string, IniKeyEntry> section) &&
               section.ContainsKey(keyName);
    }

    /// <summary>
    /// Always re-reads the file even when it is already loaded, which discards any Write calls not
    /// yet passed to Save.
    /// </summary>
    internal void Create()
    {
        if (!File.Exists(_filePath))
        {
            string path = Path.GetDirectoryName(_filePath);
            if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
            {
                throw new DirectoryNotFoundException("Could not find directory '" + path + "'.");
            }

            // Disposing the stream releases the file handle before ReadFile opens the same path.
            File.Create(_filePath).Dispose();
        }

        ReadFile();
    }

    /// <summary>
    /// Rewrites the whole file from memory. Blank lines, lines without '=' and comments not
    /// directly above a key are lost, and every section, including one with no keys, ends with an
    /// empty line.
    /// </summary>
    internal void Save()
    {
        if (!_dataLoaded)
        {
            Create();
        }

        using StreamWriter writer = new(_filePath, false, _encoding);
        foreach (string sectionName in _sectionOrder)
        {
            writer.WriteLine(SectionStart + sectionName + SectionEnd);

            foreach (string keyName in _keysSectionOrder[sectionName])
            {
                IniKeyEntry entry = _data[sectionName][keyName];
                if (entry.Comment != null)
                {
                    // ReadFile strips exactly this prefix, so the comment round-trips unchanged.
                    writer.WriteLine(CommentStart + entry.Comment);
                }

                writer.WriteLine(string.Format("{0}{1}{2}", keyName, KeyValueSeparator, entry.Value));
            }

            writer.WriteLine();
        }
    }

    /// <summary>
    /// Unboxes the result as T; a default of the wrong type would fail at this cast.
    /// </summary>
    internal T Read<T>(string sectionName, string keyName, T defaultValue) =>
        (T)Read(typeof(T), sectionName, keyName, defaultValue);

    internal object Read(Type returnType, string sectionName, string keyName, object defaultValue)
    {
        if (returnType == null)
        {
            throw new ArgumentNullException(nameof(returnType));
        }

        if (string.IsNullOrWhiteSpace(sectionName))
        {
            throw new ArgumentNullException(nameof(sectionName));
        }

        if (string.IsNullOrWhiteSpace(keyName))
        {
            throw new ArgumentNullException(nameof(keyName));
        }

        if (!_dataLoaded)
        {
            Create();
        }

        // A missing section or key returns the default, and so does an empty value unless a string
        // is requested, in which case "" is returned.
        if (!_data.TryGetValue(sectionName, out Dictionary<string, IniKeyEntry> section) ||
            !section.TryGetValue(keyName, out IniKeyEntry entry) ||
            (string.IsNullOrWhiteSpace(entry.Value) && returnType != typeof(string)))
        {
            return defaultValue;
        }

        // Enums bypass the table. Enum.Parse is case-sensitive and also accepts numeric text such
        // as "13".
        if (returnType.IsEnum)
        {
            return DeserializeEnum(returnType, entry.Value) ?? defaultValue;
        }

        // An unregistered type throws instead of quietly returning the default.
        if (!TypeDeserializers.TryGetValue(returnType, out TypeDeserializer deserializer))
        {
            throw new NotSupportedException($"Type '{returnType}' cannot be deserialized.");
        }

        // For example, "abc" read as int makes the deserializer return null, so defaultValue is
        // returned.
        return deserializer(entry.Value) ?? defaultValue;
    }

    internal void Write(string sectionName, string keyName, object value, string comment = null)
    {
        if (string.IsNullOrWhiteSpace(sectionName))
        {
            throw new ArgumentNullException(nameof(sectionName));
        }

        if (string.IsNullOrWhiteSpace(keyName))
        {
            throw new ArgumentNullException(nameof(keyName));
        }

        // The serializer lookup uses the exact runtime type, with no fallback to base types.
        Type type = value?.GetType() ?? throw new ArgumentNullException(nameof(value));

        string valueAsString;
        // Serialization happens before any state changes, so an unsupported type throws without
        // touching the file or the tables.
        if (type.IsEnum)
        {
            valueAsString = SerializeEnum(value);
        }
        else if (TypeSerializers.TryGetValue(type, out TypeSerializer serializer))
        {
            valueAsString = serializer(value);
        }
        else
        {
            throw new NotSupportedException($"Type '{type}' cannot be serialized. (Value: {value})");
        }

        // Loading must come before AddKeyValue, because the Clear inside ReadFile would otherwise
        // erase the new value.
        if (!_dataLoaded)
        {
            Create();
        }

        // Replaces the whole entry, so a Write without a comment removes any comment read from the
        // file for that key.
        AddKeyValue(sectionName, keyName, valueAsString, comment);
    }

    /// <summary>
    /// Replaces built-in entries as well, for example a custom bool parser.
    /// </summary>
    internal static void RegisterTypeDeserializer<T>(TypeDeserializer typeDeserializer) =>
        TypeDeserializers[typeof(T)] = typeDeserializer ?? throw new ArgumentNullException(nameof(typeDeserializer));

    internal static void RegisterTypeSerializer<T>(TypeSerializer typeSerializer) =>
        TypeSerializers[typeof(T)] = typeSerializer ?? throw new ArgumentNullException(nameof(typeSerializer));

    private void ReadFile()
    {
        // Clearing first keeps a re-read from merging with stale data.
        Clear();

        using (StreamReader reader = new(_filePath, _encoding))
        {
            string currentSection = null;
            string currentComment = null;

            while (reader.ReadLine() is { } line)
            {
                line = line.Trim();

                // If the line is empty nothing can be done here, proceed to the next line.
                if (string.IsNullOrWhiteSpace(line))
                {
                    // A blank line detaches a pending comment, so a comment followed by an empty
                    // line is not tied to the next key.
                    currentComment = null;
                    continue;
                }

                // If the line contains a comment save it in a variable, read the next line and the value of the setting.
                if (line.StartsWith(CommentStart))
                {
                    // Each new comment line overwrites the last, so only the final line of a
                    // comment block is kept for the key below it.
                    currentComment = line.Substring(CommentStart.Length);
                    continue;
                }

                // If the line contains a section, save it in a variable, read the next line and the value of the setting.
                if (line.StartsWith(SectionStart) && line.EndsWith(SectionEnd))
                {
                    // The name is trimmed, so "[ Main ]" becomes "Main". A repeated header reuses
                    // the existing section and appends to its keys.
                    string sectionName = line.Substring(SectionStart.Length,
                        line.Length - SectionStart.Length - SectionEnd.Length).Trim();

                    AddSection(sectionName);
                    currentSection = sectionName;
                    currentComment = null;
                    continue;
                }

                // At this point the section name cannot be recognized, proceed to the next line.
                if (currentSection == null)
                {
                    currentComment = null;
                    continue;
                }

                // If the code made it so far the line cannot be a section so it might be a setting...
                int keyValueSeparatorIndex = line.IndexOf(KeyValueSeparator);
                if (keyValueSeparatorIndex == -1)
                {
                    currentComment = null;
                    continue;
                }

                // Splits on the first '=', so "a=b=c" gives key "a" and value "b=c". A key seen
                // twice keeps its first position, but the later value wins.
                string keyName = line.Substring(0, keyValueSeparatorIndex).Trim();
                // "Name=" yields an empty value, which Read treats as missing for every type
                // except string.
                string value = keyValueSeparatorIndex == line.Length - 1
                    ? string.Empty
                    : line.Substring(keyValueSeparatorIndex + 1).Trim();
                AddKeyValue(currentSection, keyName, value, currentComment);
            }

            // Only reached if every line was read, so an exception leaves the data marked as not
            // loaded.
            _dataLoaded = true;
        }
    }

    /// <summary>
    /// After Clear, the next Read, Write or Save reloads from disk.
    /// </summary>
    internal void Clear()
    {
        _dataLoaded = false;
        _data.Clear();
        _sectionOrder.Clear();
        _keysSectionOrder.Clear();
    }

    /// <summary>
    /// Creates the section in all three structures at once, keeping them in step. An existing
    /// section is left as it is.
    /// </summary>
    private void AddSection(string sectionName)
    {
        if (_data.ContainsKey(sectionName))
        {
            return;
        }

        _data[sectionName] = [];
        _sectionOrder.AddLast(sectionName);
        _keysSectionOrder[sectionName] = [];
    }

    private void AddKeyValue(string sectionName, string keyName, string value, string comment = null)
    {
        AddSection(sectionName);

        // Only new keys are appended to the order; overwriting a key keeps its original position.
        if (!_data[sectionName].ContainsKey(keyName))
        {
            _keysSectionOrder[sectionName].AddLast(keyName);
        }

        _data[sectionName][keyName] = new IniKeyEntry(value, comment);
    }

    private static bool TryParseVector2(string value, out Vector2 vector2)
    {
        if (!DeserializeComponents(value, 2, out float[] components))
        {
            vector2 = default;
            return false;
        }

        vector2 = new Vector2(components[0], components[1]);
        return true;
    }

    private static bool TryParseVector3(string value, out Vector3 vector3)
    {
        if (!DeserializeComponents(value, 3, out float[] components))
        {
            vector3 = default;
            return false;
        }

        vector3 = new Vector3(components[0], components[1], components[2]);
        return true;
    }

    private static bool TryParseVector4(string value, out Vector4 vector4)
    {
        if (!DeserializeComponents(value, 4, out float[] components))
        {
            vector4 = default;
            return false;
        }

        vector4 = new Vector4(components[0], components[1], components[2], components[3]);
        return true;
    }

    private static bool TryParseQuaternion(string value, out Quaternion quaternion)
    {
        if (!DeserializeComponents(value, 4, out float[] components))
        {
            quaternion = default;
            return false;
        }

        quaternion = new Quaternion(components[0], components[1], components[2], components[3]);
        return true;
    }

    private static bool TryParseRotator(string value, out Rotator rotator)
    {
        if (!DeserializeComponents(value, 3, out float[] components))
        {
            rotator = default;
            return false;
        }

        rotator = new Rotator(components[0], components[1], components[2]);
        return true;
    }

    private static bool TryParseColor(string value, out Color color)
    {
        // A plain integer is taken as a packed ARGB value; for example, "-65536" is opaque red.
        if (int.TryParse(value, out int argb))
        {
            color = Color.FromArgb(argb);
            return true;
        }

        // Otherwise the text is tried as a known color name such as "Red"; an unknown name fails.
        color = Color.FromName(value);
        return color.IsKnownColor;
    }

    /// <summary>
    /// The text must split on commas into exactly count parts, each a float in the invariant
    /// culture. For example, "1.5, 2, 3" gives {1.5, 2, 3} for a three-part type, while "1,2" fails
    /// for it.
    /// </summary>
    private static bool DeserializeComponents(string value, int count, out float[] components)
    {
        string[] componentsAsStrings = value.Split(',');
        if (componentsAsStrings.Length != count)
        {
            components = null;
            return false;
        }

        components = new float[count];
        for (int i = 0; i < count; i++)
        {
            string component = componentsAsStrings[i].Trim();
            if (string.IsNullOrWhiteSpace(component) ||
                !float.TryParse(component, NumberStyles.Float | NumberStyles.AllowThousands,
                    CultureInfo.InvariantCulture, out float f))
            {
                components = null;
                return false;
            }

            components[i] = f;
        }

        return true;
    }

    /// <summary>
    /// Enum.Parse throws ArgumentException for unknown names and OverflowException for numbers out
    /// of the underlying type's range; both become null, so Read returns the default.
    /// </summary>
    private static object DeserializeEnum(Type enumType, string value)
    {
        try
        {
            return Enum.Parse(enumType, value);
        }
        catch (ArgumentException)
        {
            return null;
        }
        catch (OverflowException)
        {
            return null;
        }
    }

    /// <summary>
    /// The invariant culture keeps '.' as the decimal mark, so the comma separator stays
    /// unambiguous for DeserializeComponents.
    /// </summary>
    private static string SerializeVector2(Vector2 v2) =>
        string.Format(CultureInfo.InvariantCulture, "{0},{1}", v2.X, v2.Y);
    private static string SerializeVector3(Vector3 v3) => Serialize3D(v3.X, v3.Y, v3.Z);
    private static string SerializeVector4(Vector4 v4) => Serialize4D(v4.X, v4.Y, v4.Z, v4.W);
    private static string SerializeQuaternion(Quaternion q) => Serialize4D(q.X, q.Y, q.Z, q.W);
    private static string SerializeRotator(Rotator r) => Serialize3D(r.Pitch, r.Yaw, r.Roll);
    private static string Serialize3D(float v1, float v2, float v3) =>
        string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", v1, v2, v3);
    private static string Serialize4D(float v1, float v2, float v3, float v4) =>
        string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", v1, v2, v3, v4);
    /// <summary>
    /// Only colors created from a known name are written by name. A color made with FromArgb is
    /// written as its integer even when it equals a named color's value.
    /// </summary>
    private static string SerializeColor(Color color) => color.IsKnownColor ? color.Name : color.ToArgb().ToString();

    /// <summary>
    /// Keys.Return and Keys.Enter share one value, so the code pins the written name to "Enter",
    /// and Enum.Parse reads it back as the same key.
    /// </summary>
    private static string SerializeEnum(object e) =>
        e is System.Windows.Forms.Keys { } key && key == System.Windows.Forms.Keys.Return ? "Enter" : e.ToString();

    /// <summary>
    /// Returns the boxed value, or null when the text cannot be converted.
    /// </summary>
    internal delegate object TypeDeserializer(string s);

    internal delegate string TypeSerializer(object o);

    /// <summary>
    /// Pairs the raw value string with the comment line that preceded it in the file, or with the
    /// comment passed to Write.
    /// </summary>
    private readonly struct IniKeyEntry
    {
        internal readonly string Value;
        internal readonly string Comment;

        internal IniKeyEntry(string value, string comment = null)
        {
            Value = value;
            Comment = comment;
        }
    }
}
