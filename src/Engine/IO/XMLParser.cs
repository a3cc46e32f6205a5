using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PolicingRedefined.Engine.IO;

/// <summary>
///     Reads and writes one XML file as <typeparamref name="T"/> through the model's XML serialization attributes.
///     Errors (missing file, invalid content) are thrown to the caller.
/// </summary>
internal sealed class XMLParser<T> where T : class
{
    private readonly string _filePath;

    internal XMLParser(string filePath)
    {
        _filePath = filePath;
    }

    internal T DeserializeXML()
    {
        using FileStream stream = File.OpenRead(_filePath);
        T result = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
        Logger.LogDebug($"XMLParser: Read '{_filePath}' as {typeof(T).Name}.");
        return result;
    }

    internal void SerializeXML(T value)
    {
        string directory = Path.GetDirectoryName(_filePath);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        XmlSerializerNamespaces namespaces = new();
        namespaces.Add(string.Empty, string.Empty);

        XmlWriterSettings settings = new() { Indent = true, Encoding = new UTF8Encoding(false) };
        using (XmlWriter writer = XmlWriter.Create(_filePath, settings))
        {
            new XmlSerializer(typeof(T)).Serialize(writer, value, namespaces);
        }

        Logger.LogDebug($"XMLParser: Wrote {typeof(T).Name} to '{_filePath}'.");
    }
}
