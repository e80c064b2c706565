/*
 * Turns an object into UTF-8 XML text with XmlSerializer and back, and writes, reads and checks
 * for the file that holds that text. DeserializeObject needs the same type that was serialized, or
 * the serializer throws.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

/// <summary>
/// Save-game persistence: GameData to and from XML text, and the file that holds the text.
/// </summary>
public class XmlSaver
{
    public string SerializeObject(object obj, Type type)
    {
        XmlSerializer serializer = new XmlSerializer(type);
        using (MemoryStream stream = new MemoryStream())
        {
            serializer.Serialize(stream, obj);
            return Encoding.UTF8.GetString(stream.ToArray());
        }
    }

    public object DeserializeObject(string xml, Type type)
    {
        XmlSerializer serializer = new XmlSerializer(type);
        using (StringReader reader = new StringReader(xml))
        {
            return serializer.Deserialize(reader);
        }
    }

    public void CreateXML(string path, string text)
    {
        // Replaces any file already at path; if the folder does not exist, the write throws.
        File.WriteAllText(path, text, Encoding.UTF8);
    }

    public string LoadXML(string path)
    {
        return File.ReadAllText(path, Encoding.UTF8);
    }

    public bool hasFile(string path)
    {
        return File.Exists(path);
    }
}
