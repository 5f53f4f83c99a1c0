/*
 * Writes objects to files as UTF-8 XML and reads them back with XmlSerializer for the given type.
 * SerializeToFile builds the whole byte array first through SerializeToByteArray, then writes it
 * in one call that replaces any existing file. DeserializeFromFile reads the file through the same
 * shared encoding.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace CamEasy.Helpers
{
    public static class SerializationHelper
    {
        /// <summary>
        /// Shared by writing and reading so both sides use the same encoding.
        /// </summary>
        private static Encoding Encoding = Encoding.UTF8;

        #region Serialize/Deserialize

        private static byte[] SerializeToByteArray<T>(T value)
        {
            var serializer = new XmlSerializer(typeof(T));
            using (var memoryStream = new MemoryStream())
            {
                using (var streamWriter = new StreamWriter(memoryStream, Encoding))
                {
                    serializer.Serialize(streamWriter, value);
                    return memoryStream.ToArray();
                }
            }
        }

        #region "File"

        public static void SerializeToFile<T>(T value, string fileName)
        {
            File.WriteAllBytes(fileName, SerializeToByteArray<T>(value));
        }

        public static T DeserializeFromFile<T>(string fileName)
        {
            T retval = default(T);
            using (FileStream stream = (File.OpenRead(fileName)))
            {
                using (var streamReader = new StreamReader(stream, Encoding))
                {
                    var serializer = new XmlSerializer(typeof(T));
                    object objectFromFile = serializer.Deserialize(streamReader);
                    // A null result or an object that is not a T leaves retval at default(T), such
                    // as null for a class type, instead of a cast exception.
                    if (objectFromFile is T)
                    {
                        retval = (T)objectFromFile;
                    }
                }
            }
            return retval;
        }

        #endregion "File"

        #endregion Serialize/Deserialize
    }
}
