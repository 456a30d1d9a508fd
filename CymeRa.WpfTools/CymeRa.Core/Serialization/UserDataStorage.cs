using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using CymeRa.Core.Attributes;

namespace CymeRa.Core.Serialization;

/// <summary>
/// Keeps the <see cref="StoreAttribute"/> properties of an object between runs:
/// one XML file per type of the object in the user's local application data folder
/// </summary>
public static class UserDataStorage
{
    /// <summary>
    /// Checks if data of the object's type was stored
    /// </summary>
    /// <param name="data">the object</param>
    /// <returns>true if the file of the object's type exists</returns>
    public static bool UserDataExists(object data)
    {
        // Only the file's presence counts here, so an empty or unreadable file still makes this
        // return true.
        return File.Exists(GetFileName(data));
    }

    /// <summary>
    /// Fills the stored properties of the object (and of its stored objects, in place) from the file of its type
    /// </summary>
    /// <param name="data">the object</param>
    public static void LoadUserData(object data)
    {
        // Any failure is swallowed, including a missing file, bad XML or text the converter
        // rejects. Properties read before the failure keep their new values and the rest keep
        // their old ones.
        try
        {
            Read(data, XElement.Load(GetFileName(data)));
        }
        catch (Exception)
        {
            // missing or unreadable file: no data
        }
    }

    /// <summary>
    /// Writes the stored properties of the object (and of its stored objects) to the file of its type
    /// </summary>
    /// <param name="data">the object</param>
    public static void StoreUserData(object data)
    {
        var fileName = GetFileName(data);
        Directory.CreateDirectory(Path.GetDirectoryName(fileName)!);
        Write(data, new XElement("UserData")).Save(fileName);
    }

    /// <summary>
    /// The name is the full type name, so all instances of one type share one file and the last
    /// store overwrites the others.
    /// </summary>
    private static string GetFileName(object data)
    {
        // subfolder named for the program (the entry assembly)
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            AppDomain.CurrentDomain.FriendlyName, data.GetType() + ".xml");
    }

    private static IEnumerable<PropertyInfo> GetStoredProperties(object data)
    {
        // Only public instance properties are found. A stored text property needs a public setter,
        // otherwise SetValue throws during loading.
        return data.GetType().GetProperties().Where(p => Attribute.IsDefined(p, typeof(StoreAttribute)));
    }

    // values a converter writes as text are kept as text, other objects element by element
    private static bool IsText(PropertyInfo property, out TypeConverter converter)
    {
        converter = TypeDescriptor.GetConverter(property.PropertyType);
        return converter.CanConvertFrom(typeof(string));
    }

    private static XElement Write(object data, XElement element)
    {
        foreach (var property in GetStoredProperties(data))
        {
            var value = property.GetValue(data);
            // A null value writes no element, so on load the property keeps its current value
            // instead of becoming null.
            if (value == null)
                continue;

            // Invariant text keeps numbers independent of the user's culture, so a file written
            // under one culture reads back under another.
            element.Add(IsText(property, out var converter)
                ? new XElement(property.Name, converter.ConvertToInvariantString(value))
                : Write(value, new XElement(property.Name)));
        }

        return element;
    }

    private static void Read(object data, XElement element)
    {
        foreach (var property in GetStoredProperties(data))
        {
            var child = element.Element(property.Name);
            if (child == null)
                continue;

            // Nested objects are filled in place and never replaced. If the current value is null,
            // its stored element is ignored.
            if (IsText(property, out var converter))
                property.SetValue(data, converter.ConvertFromInvariantString(child.Value));
            else if (property.GetValue(data) is { } value)
                Read(value, child);
        }
    }
}
