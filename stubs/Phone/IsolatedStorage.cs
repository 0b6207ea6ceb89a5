// Stand-in for Windows Phone's IsolatedStorageSettings: the phone is not rebuilt here; only the
// members LightsUp and its start program use. The settings live in
// $LIGHTSUP_STORAGE/ApplicationSettings.xml (default: $XDG_DATA_HOME/LightsUp, else
// ~/.local/share/LightsUp), each entry with its type name and its value written by a
// DataContractSerializer (as the phone does), so values last between runs.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace System.IO.IsolatedStorage
{
    public sealed class IsolatedStorageSettings
    {
        /// <summary>Environment variable naming the folder the settings file is kept in.</summary>
        public const string StorageVariable = "LIGHTSUP_STORAGE";
        private const string FileName = "ApplicationSettings.xml";

        private static IsolatedStorageSettings _ApplicationSettings;
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();
        private readonly string _Path;

        private IsolatedStorageSettings(string path)
        {
            _Path = path;
        }

        /// <summary>The application's settings, read from the file on first use.</summary>
        public static IsolatedStorageSettings ApplicationSettings
        {
            get
            {
                if (_ApplicationSettings == null)
                {
                    _ApplicationSettings = new IsolatedStorageSettings(Path.Combine(StorageFolder, FileName));
                    _ApplicationSettings.Load();
                }
                return _ApplicationSettings;
            }
        }

        /// <summary>The folder the settings file is (to be) kept in.</summary>
        private static string StorageFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable(StorageVariable);
                if (!string.IsNullOrEmpty(folder))
                    return folder;
                string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
                if (string.IsNullOrEmpty(data))
                    data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
                return Path.Combine(data, "LightsUp");
            }
        }

        /// <summary>
        /// Host: forgets the in-memory copy without saving, so the next use reads the file again (as
        /// the next run of the application would).
        /// </summary>
        public static void Reload()
        {
            _ApplicationSettings = null;
        }

        internal static void SaveIfLoaded()
        {
            _ApplicationSettings?.Save();
        }

        public object this[string key]
        {
            get { return _Values[key]; }
            set { _Values[key] = value; }
        }

        public bool Contains(string key)
        {
            return _Values.ContainsKey(key);
        }

        /// <summary>Writes every entry to the file (through a temporary file, so a crash leaves the old one).</summary>
        public void Save()
        {
            var root = new XElement("ApplicationSettings");
            foreach (KeyValuePair<string, object> pair in _Values)
            {
                var entry = new XElement("Setting", new XAttribute("Key", pair.Key));
                if (pair.Value != null)
                {
                    Type type = pair.Value.GetType();
                    entry.Add(new XAttribute("Type", TypeName(type)));
                    var doc = new XDocument();
                    using (XmlWriter w = doc.CreateWriter())
                        new DataContractSerializer(type).WriteObject(w, pair.Value);
                    entry.Add(doc.Root);
                }
                root.Add(entry);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_Path));
            string temp = _Path + ".tmp";
            new XDocument(root).Save(temp);
            File.Move(temp, _Path, true);
        }

        private void Load()
        {
            if (!File.Exists(_Path))
                return;
            XDocument doc;
            try
            {
                doc = XDocument.Load(_Path);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("[phone] settings file unreadable, starting empty: " + ex.Message);
                return;
            }
            foreach (XElement entry in doc.Root.Elements("Setting"))
            {
                string key = (string)entry.Attribute("Key");
                string typeName = (string)entry.Attribute("Type");
                if (key == null)
                    continue;
                if (typeName == null)
                {
                    _Values[key] = null;
                    continue;
                }
                try
                {
                    Type type = FindType(typeName) ?? throw new TypeLoadException("type not found: " + typeName);
                    using (XmlReader r = entry.Elements().First().CreateReader())
                        _Values[key] = new DataContractSerializer(type).ReadObject(r);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("[phone] setting '" + key + "' dropped: " + ex.Message);
                }
            }
        }

        private static string TypeName(Type type)
        {
            return type.Assembly == typeof(object).Assembly ? type.FullName : type.FullName + ", " + type.Assembly.GetName().Name;
        }

        private static Type FindType(string name)
        {
            Type type = Type.GetType(name, false);
            if (type != null)
                return type;
            string fullName = name.Split(',')[0].Trim();
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = asm.GetType(fullName, false);
                if (type != null)
                    return type;
            }
            return null;
        }
    }
}
