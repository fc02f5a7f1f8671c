/*
 * Base class for settings objects stored as XML through XmlSerializer. Load<T> returns a default
 * instance when the file is absent and deserializes the file otherwise. It then records the path
 * in FilePath, so the parameterless Save writes back to the same file. The stream helpers report
 * failure as null or false instead of throwing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;

namespace DisplayBoard.Core
{
    [Serializable]
    public class XmlSettings
    {
        /// <summary>
        /// Kept out of the XML so the location is not written into the file. Load and Save(path)
        /// set it.
        /// </summary>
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

            if (!File.Exists(path))
            {
                ret = (T) Activator.CreateInstance(typeof(T));
            }
            else
            {
                // Opened for reading only; a file that cannot be opened throws to the caller, so
                // the real settings are never silently replaced by defaults.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    ret = (T) DeserializeDataXML(fs, typeof(T));
                }
            }

            // Init runs only here, after a file whose XML could not be read. A missing file gets a
            // default instance without Init.
            if (ret == null)
            {
                ret = (T) Activator.CreateInstance(typeof(T));
                // The method is looked up by reflection, so any T with a public Init gets it
                // called.
                var init = ret.GetType().GetMethod("Init");
                init?.Invoke(ret, new object[] { });
            }

            // Only XmlSettings types receive the path.
            if (ret is XmlSettings obj)
                obj.FilePath = path;

            return ret;
        }

        public virtual void Save(string path, bool saveFilePath = true)
        {
            // Serialized into memory first, so a failed serialization leaves the file as it was;
            // every failure throws to the caller.
            var buffer = new MemoryStream();
            if (!SerializeDataXML(buffer, this, GetType()))
                throw new InvalidOperationException("The settings could not be serialized: " + path);
            File.WriteAllBytes(path, buffer.ToArray());

            // FilePath is updated only once the file is written.
            if (saveFilePath)
                FilePath = path;
        }

        public static object DeserializeDataXML(Stream s, Type t)
        {
            try
            {
                var serializer = new XmlSerializer(t);
                // Reads with the same default encoding that the three-argument SerializeDataXML
                // writes with.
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
                // Disposing the writer also closes s. Save still reads its buffer, because ToArray
                // works on a closed MemoryStream.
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
