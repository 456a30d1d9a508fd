using System;
using System.IO;


namespace CymeRa.Services.Models
{
    /// <summary>
    /// Provides a default implementation of reading and writing <typeparamref name="T"/> instances as XML.
    /// </summary>
    /// <typeparam name="T">A concrete type that to be read from and written to XML.</typeparam>
    public class SettingsServiceModel<T>
        where T : class, new()
    {
        private readonly string _settingsPath;
        private readonly string _defaultSettingsFileName = "settings.xml";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <remarks>If the <paramref name="settingsPath"/> isn't provided, <see cref="AppDomain.CurrentDomain"/> BaseDirectory is used.</remarks>
        /// <param name="settingsPath">The absolute file path of the persisted settings XML file.</param>
        public SettingsServiceModel(string settingsPath = "")
        {
            // A null or empty path falls back to "settings.xml" in the application's base
            // directory, so the parameterless form always has a concrete file to read and write.
            if (string.IsNullOrEmpty(settingsPath))
            {
                _settingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _defaultSettingsFileName);
            }
            else
            {
                _settingsPath = settingsPath;
            }
        }

        /// <summary>
        /// Reads the <typeparamref name="T"/> instance at the settings path provided on construction.
        /// </summary>
        /// <param name="settings">The variable of type T to load to (i.e., loads from).</param>
        /// <remarks>If the file doesn't exist, this service automatically serializes the object passed as ref.</remarks>
        public void Load(ref T settings)
        {
            // A missing file makes the caller's current instance the first saved copy, so later
            // loads find a file. If that instance is null, nothing is written.
            if (File.Exists(_settingsPath))
            {
                // LoadFromFile yields null when the file cannot be read or parsed. The caller's
                // instance is then kept unchanged and the existing file is left as is.
                settings = XmlHelperModel<T>.LoadFromFile(_settingsPath) ?? settings;
            }
            else if (settings != null)
            {
                Save(settings);
            }
        }

        /// <summary>
        /// Serializes the <typeparamref name="T"/> instance to the settings path.
        /// </summary>
        /// <param name="settings">The variable of type T to save (i.e., saves from).</param>
        /// <returns><see langword="true"/> if the file was written, <see langword="false"/> otherwise.</returns>
        public bool Save(T settings)
        {
            return XmlHelperModel<T>.SaveToFile(_settingsPath, settings);
        }
    }

}
