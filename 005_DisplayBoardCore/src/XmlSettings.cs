using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace DisplayBoard.Core
{
    /// <summary>
    /// Base for settings files; FilePath is excluded from the XML so the file does not store its
    /// own location.
    /// </summary>
    [Serializable]
    public class XmlSettings
    {
        [NonSerialized]
        [XmlIgnore]
        public string FilePath = "";

        public virtual void Save()
        {
            Save(FilePath);
        }

        public virtual void Init()
        {
        }

        public static T Load<T>(string path)
        {
            T ret;

            // A missing file yields a fresh default instance, and Init is not called on that path.
            if (!File.Exists(path))
            {
                ret = (T) Activator.CreateInstance(typeof(T));
            }
            else
            {
                try
                {
                    using (var fs = new FileStream(path, FileMode.Open))
                    {
                        ret = (T) DeserializeDataXML(fs, typeof(T));
                    }
                }
                catch (Exception)
                {
                    // A file that cannot be opened also yields defaults without Init.
                    ret = (T) Activator.CreateInstance(typeof(T));
                }
            }

            // DeserializeDataXML returns null on malformed XML, so a corrupt file falls back to
            // defaults and runs Init by reflection.
            if (ret == null)
            {
                ret = (T) Activator.CreateInstance(typeof(T));
                var init = ret.GetType().GetMethod("Init");
                init?.Invoke(ret, new object[] { });
            }

            // Remembers where the settings came from so the parameterless Save writes back to the
            // same file.
            if (ret is XmlSettings obj)
                obj.FilePath = path;

            return ret;
        }

        public virtual void Save(string path, bool saveFilePath = true)
        {
            try
            {
                // FileMode.Create truncates first, so a failed serialization can leave an empty or
                // partial file; errors are swallowed.
                using (var fs = new FileStream(path, FileMode.Create))
                {
                    SerializeDataXML(fs, this, GetType());
                }
            }
            catch (Exception)
            {
            }

            // FilePath is updated even when writing failed.
            if (saveFilePath)
                FilePath = path;
        }

        public static object DeserializeDataXML(Stream s, Type t)
        {
            try
            {
                var serializer = new XmlSerializer(t);
                // Encoding.Default is the system ANSI code page, matching what SerializeDataXML
                // writes by default; files moved between machines with different code pages may
                // misread non-ASCII text.
                var reader = new StreamReader(s, Encoding.Default);
                return serializer.Deserialize(reader);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static bool SerializeDataXML(Stream s, object data, Type t)
        {
            return SerializeDataXML(s, data, t, Encoding.Default);
        }

        public static bool SerializeDataXML(Stream s, object data, Type t, Encoding encoding)
        {
            try
            {
                var serializer = new XmlSerializer(t);
                // Disposing the writer also closes the caller's stream.
                using (var writer = new StreamWriter(s, encoding))
                {
                    serializer.Serialize(writer, data);
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
