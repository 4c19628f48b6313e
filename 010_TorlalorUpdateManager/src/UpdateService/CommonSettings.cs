using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Xml;

namespace Torlalor.UpdateManager.Utilities
{
    /// <summary>
    /// Settings provider that keeps every setting of an application in one XML file, named by
    /// GetSettingsFileName, as serialized values under their names.
    /// </summary>
    public abstract class CommonSettingsProvider : SettingsProvider
    {
        public override string ApplicationName { get; set; }

        public abstract string GetSettingsFileName();

        public override void Initialize(string name, NameValueCollection config)
        {
            base.Initialize(name, config);
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            XmlDocument doc = Load();
            var values = new SettingsPropertyValueCollection();
            foreach (SettingsProperty property in collection)
            {
                var value = new SettingsPropertyValue(property) { IsDirty = false };
                XmlNode node = doc.DocumentElement?.SelectSingleNode("setting[@name='" + property.Name + "']");
                if (node != null && node.InnerText.Length > 0)
                {
                    value.SerializedValue = property.SerializeAs == SettingsSerializeAs.Xml ? node.InnerXml : node.InnerText;
                }
                values.Add(value);
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            XmlDocument doc = Load();
            XmlElement root = doc.DocumentElement ?? (XmlElement)doc.AppendChild(doc.CreateElement("settings"));
            foreach (SettingsPropertyValue value in collection)
            {
                // A value that was never read has no serialized form: what the file holds stays.
                string serialized = value.SerializedValue as string;
                if (serialized == null)
                {
                    continue;
                }
                XmlElement node = root.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.GetAttribute("name") == value.Name);
                if (node == null)
                {
                    node = (XmlElement)root.AppendChild(doc.CreateElement("setting"));
                    node.SetAttribute("name", value.Name);
                }
                if (value.Property.SerializeAs == SettingsSerializeAs.Xml && serialized.StartsWith("<"))
                {
                    int declarationEnd = serialized.IndexOf("?>", StringComparison.Ordinal);
                    node.InnerXml = declarationEnd < 0 ? serialized : serialized.Substring(declarationEnd + 2);
                }
                else
                {
                    node.InnerText = serialized;
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(GetSettingsFileName()));
            doc.Save(GetSettingsFileName());
        }

        private XmlDocument Load()
        {
            var doc = new XmlDocument();
            if (File.Exists(GetSettingsFileName()))
            {
                doc.Load(GetSettingsFileName());
            }
            return doc;
        }
    }

    /// <summary>
    /// Moves the settings of an older release, kept in a per-user user.config, into the current
    /// settings: each stored value is handed to SetSettingValue, then the settings are saved.
    /// </summary>
    public abstract class CommonSettingsConverter
    {
        protected abstract string GetUserConfigFolder();

        protected abstract void SaveSettings();

        protected abstract void SetSettingValue(string name, XmlNode valueNode);

        public void ConvertSettings()
        {
            string folder = GetUserConfigFolder();
            FileInfo newest = Directory.Exists(folder)
                ? new DirectoryInfo(folder).GetFiles("user.config", SearchOption.AllDirectories).OrderByDescending(f => f.LastWriteTime).FirstOrDefault()
                : null;
            if (newest == null)
            {
                return;
            }
            var doc = new XmlDocument();
            doc.Load(newest.FullName);
            foreach (XmlElement setting in doc.SelectNodes("//setting"))
            {
                XmlNode valueNode = setting.SelectSingleNode("value");
                if (valueNode != null)
                {
                    SetSettingValue(setting.GetAttribute("name"), valueNode);
                }
            }
            SaveSettings();
        }
    }

    /// <summary>
    /// MarshalByRefObject that releases its resources once: Cleanup runs on the first Dispose.
    /// </summary>
    public abstract class DisposableMarshalByRefObject : MarshalByRefObject, IDisposable
    {
        public bool Disposed { get; private set; }

        protected virtual void Cleanup()
        {
        }

        public void Dispose()
        {
            if (!Disposed)
            {
                Disposed = true;
                Cleanup();
                GC.SuppressFinalize(this);
            }
        }
    }
}
