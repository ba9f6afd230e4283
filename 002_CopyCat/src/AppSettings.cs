using System;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace CopyCat
{
    /// <summary>
    /// This class contains helper methods related to Windows Phone 7 application settings
    /// </summary>
    public static class AppSettings
    {
        /// <summary>
        /// Attempts to create the specified serializable object into storage.
        /// </summary>
        /// <typeparam name="T">Serializable object type.</typeparam>
        /// <param name="objectToCreate">The object instance to serialize to disk.</param>
        /// <param name="targetFile">The filename of the serialized object on disk.</param>
        public static bool CreateObjectIntoIsolatedStorage<T>(object objectToCreate, string targetFile)
        {
            // Make sure the targetFile is defined
            if (string.IsNullOrEmpty(targetFile))
                return false;
            if (objectToCreate == null)
                return false;

            // Attempt to write the object to isolated storage
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(targetFile, System.IO.FileMode.Create, store))
                    {
                        XmlWriterSettings settings = new XmlWriterSettings();
                        settings.Indent = true;
                        settings.IndentChars = "    ";
                        settings.OmitXmlDeclaration = true;
                        settings.CheckCharacters = false;

                        using (XmlWriter writer = XmlWriter.Create(stream, settings))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(T));
                            serializer.Serialize(writer, objectToCreate);
                        }
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        public static bool SaveStringIntoIsolatedStorage(string content, string targetFile)
        {
            // Make sure the targetFile is defined
            if (string.IsNullOrEmpty(targetFile))
                return false;

            // Attempt to write the object to isolated storage
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(targetFile, System.IO.FileMode.Create, store))
                    {
                        using (StreamWriter writer = new StreamWriter(stream))
                        {
                            writer.Write(content);
                        }
                        return true;
                    }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves a serialized object from storage and deserializes it.
        /// </summary>
        /// <typeparam name="T">Object type.</typeparam>
        /// <param name="sourceFile">Filename of object to retrieve.</param>
        /// <returns>The deserialized object instance.</returns>
        public static T RetrieveObjectFromIsolatedStorage<T>(string sourceFile)
        {
            // Make sure filename is valid
            if (string.IsNullOrEmpty(sourceFile))
                return default(T);

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(sourceFile))
                    return default(T);
            }

            // Attempt to deserialized object
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(sourceFile, System.IO.FileMode.OpenOrCreate, store))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        return (T)serializer.Deserialize(stream);
                    }
                }
            }
            catch
            {
                return default(T);
            }
        }

        public static string RetrieveStringIntoIsolatedStorage(string sourceFile)
        {
             // Make sure filename is valid
            if (string.IsNullOrEmpty(sourceFile))
                return "";

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(sourceFile))
                    return "";
            }

            // Attempt to deserialized object
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(sourceFile, System.IO.FileMode.OpenOrCreate, store))
                    {
                        using (StreamReader reader = new StreamReader(stream))
                        {
                            return reader.ReadToEnd();
                        }
                    }
                }
            }
            catch
            {
                return "";
            }

        }
    }
}
