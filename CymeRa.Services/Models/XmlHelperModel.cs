using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;


namespace CymeRa.Services.Models
{
    /// <summary>
    /// Helps serialize and deserialize objects with Xml files.
    /// </summary>
    /// <typeparam name="T">A concrete type to be read from, or written to, Xml.</typeparam>
    public static class XmlHelperModel<T> where T : class, new()
    {
        #region Read Methods

        /// <summary>
        /// Deserializes a file into a class T.
        /// </summary>
        /// <param name="path">The Xml file path to load.</param>
        /// <returns>The object created from the file,
        /// or the default value for the class.</returns>
        public static T LoadFromFile(string path)
        {
            return LoadFromFile(path, new XmlAttributeOverrides());
        }

        /// <summary>
        /// Deserializes a file into a class T.
        /// </summary>
        /// <param name="path">The Xml file path to load.</param>
        /// <param name="attributes">An XmlAttributeOverrides instance to help with
        /// object deserialization.</param>
        /// <returns>The object created from the file,
        /// or the default value for the class.</returns>
        public static T LoadFromFile(string path, XmlAttributeOverrides attributes)
        {
            // This stays null if the file is missing or deserialization throws, so callers must
            // handle a null result.
            T result = default(T);

            if (File.Exists(path))
            {
                try
                {
                    XmlSerializer ser = new XmlSerializer(typeof(T), attributes);
                    using (FileStream sr = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        // The "as" cast turns a root object of another type into null instead of
                        // an exception.
                        result = ser.Deserialize(sr) as T;
                    }
                }
                catch (Exception ex)
                {
                    // Failures are only traced, never rethrown; the null result is the only signal
                    // to the caller.
                    Trace.WriteLine(ex.Message);
                }
            }
            return result;
        }

        /// <summary>
        /// Serializes an object to a file.
        /// </summary>
        /// <param name="path">The Xml file path to save to.</param>
        /// <param name="obj">The object to save.</param>
        /// <returns><see langword="true"/> if the method succeeds,
        /// <see langword="false"/> otherwise.</returns>
        public static bool SaveToFile(string path, T obj)
        {
            return SaveToFile(path, obj, new XmlAttributeOverrides());
        }

        /// <summary>
        /// Deserializes an XmlReader into a list of objects of type T. The root
        /// and item names must also be specified.
        /// </summary>
        /// <param name="reader">The <see cref="XmlReader"/> instance with the list of items.</param>
        /// <param name="rootName">The name of the list element.</param>
        /// <param name="itemName">The name of the object element.</param>
        /// <returns>The deserialized list, or <see langword="null"/> if an exception occurs.</returns>
        public static List<T> LoadFromXml(XmlReader reader, string rootName,
            string itemName)
        {
            // This is returned as null when the overrides, the serializer or the XML do not match
            // the expected root and item names.
            List<T> list = null;
            try
            {
                // The names must match the element names in the XML being read, or deserialization
                // fails and null is returned.
                XmlAttributeOverrides attributes = XmlArrayOverrides(rootName, itemName);
                XmlSerializer ser = new XmlSerializer(typeof(List<T>), attributes);
                list = ser.Deserialize(reader) as List<T>;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
            }
            return list;
        }

        /// <summary>
        /// Serializes an object to a file.
        /// </summary>
        /// <param name="path">The Xml file path to save to.</param>
        /// <param name="obj">The object to save.</param>
        /// <param name="attributes">An XmlAttributeOverrides instance
        /// to help with object serialization</param>
        /// <returns><see langword="true"/> if the method succeeds,
        /// <see langword="false"/> otherwise.</returns>
        public static bool SaveToFile(string path, T obj, XmlAttributeOverrides attributes)
        {
            bool result = true;
            try
            {
                XmlSerializer ser = new XmlSerializer(typeof(T), attributes);
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace stops XmlSerializer from writing
                // the default xmlns:xsi and xmlns:xsd declarations on the root element.
                namespaces.Add("", "");
                // FileMode.Create truncates an existing file, so each save fully replaces the
                // previous contents.
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    ser.Serialize(fs, obj, namespaces);
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Serializes an object to an XmlWriter.  Useful when the class is
        /// part of document.
        /// </summary>
        /// <param name="writer">The XmlWriter to write the serialized
        /// data.</param>
        /// <param name="obj">The object to be serialized.</param>
        /// <param name="rootName">The root name to use for a list.</param>
        /// <param name="itemName">The item name to use for a list.</param>
        /// <returns>True if successful, false if an exception occurs.</returns>
        public static bool SaveToXml(XmlWriter writer, T obj, string rootName,
            string itemName)
        {
            try
            {
                // The same overrides that LoadFromXml builds are used here, so element names
                // written by this method can be read back with the same root and item names.
                XmlAttributeOverrides overrides = XmlArrayOverrides(rootName,
                    itemName);
                XmlSerializer ser = new XmlSerializer(typeof(T), overrides);
                XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
                namespaces.Add("", "");
                ser.Serialize(writer, obj, namespaces);
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.Message);
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds the overrides to make items serialize to correct
        /// naming convention.
        /// </summary>
        /// <param name="rootName">The root name to use.</param>
        /// <param name="itemName">The item name to use.</param>
        /// <returns>The overrides for the item type and the list type.</returns>
        private static XmlAttributeOverrides XmlArrayOverrides(string rootName,
            string itemName)
        {
            XmlAttributeOverrides attributes = new XmlAttributeOverrides();
            // Renaming T's XML type changes the element name each list item gets.
            attributes.Add(typeof(T), MakeItemAttribute(itemName));
            // The List<T> root override only takes effect when List<T> is the serialized type, as
            // in LoadFromXml.
            attributes.Add(typeof(List<T>), MakeRootAttribute(rootName));
            return attributes;
        }
        /// <summary>
        /// Makes the attributes to override names.
        /// </summary>
        /// <param name="rootName">The root name to use for a list.</param>
        /// <returns>The attributes with the root name set.</returns>
        private static XmlAttributes MakeRootAttribute(string rootName)
        {
            return new XmlAttributes { XmlRoot = new XmlRootAttribute(rootName) };
        }
        private static XmlAttributes MakeItemAttribute(string itemName)
        {
            return new XmlAttributes { XmlType = new XmlTypeAttribute(itemName) };
        }

        #endregion
    }
}
