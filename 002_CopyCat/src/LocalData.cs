/*
 * Keeps the mute flag, an id string and the local hall of fame in an XML file in isolated storage,
 * using XmlSerializer. SaveLocalData writes a given instance over that file. LoadLocalData reads
 * it back, or builds a fresh instance when the file is absent. If opening or deserializing throws,
 * the exception is swallowed and null is returned, so callers must handle null.
 * GetPositionInHallOfFame ranks a new score against the loaded entries.
 */
using System;
using System.IO.IsolatedStorage;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Linq;

namespace CopyCat
{
    public class LocalData
    {
        public bool IsMuted { get; set; }
        public string guid { get; set; }

        public const int MAX_LOCAL_SCORES = 10;
        /// <summary>
        /// Serialized with the rest of the object; each entry's score field is what ranking
        /// compares against.
        /// </summary>
        public List<HallOfFameEntry> LocalHallOfFame = new List<HallOfFameEntry>();

        /// <summary>
        /// This public field is written to the XML too, but LoadLocalData overwrites it with the
        /// constant, so a stored value never survives a load.
        /// </summary>
        public int MaxLocalScores = MAX_LOCAL_SCORES;

        public static void SaveLocalData(LocalData localData)
        {
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;

            using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Create truncates any existing file, so each save replaces the whole
                // contents.
                using (IsolatedStorageFileStream fileStream = storage.OpenFile("LocalData.xml", System.IO.FileMode.Create))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(LocalData));
                    using (XmlWriter xw = XmlWriter.Create(fileStream, xws))
                    {
                        // Serialize your data to the file
                        serializer.Serialize(xw, localData);
                    }
                }
            }
        }

        public static LocalData LoadLocalData()
        {
            LocalData localData = null;

            try
            {
                // If the XML file isn't there, a fresh instance is created below
                using (IsolatedStorageFile storage = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // When the file is missing, localData stays null and a fresh instance is
                    // created below.
                    if (storage.FileExists("LocalData.xml"))
                    {
                        using (IsolatedStorageFileStream fileStream = storage.OpenFile("LocalData.xml", System.IO.FileMode.Open))
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(LocalData));
                            localData = (LocalData)serializer.Deserialize(fileStream);
                        }
                    }
                }

                if (localData == null)
                {
                    localData = new LocalData();
                }

                // Applied to both loaded and new instances.
                localData.MaxLocalScores = MAX_LOCAL_SCORES;
            }
            catch (System.Exception)
            {
            }

            // If we couldn't load it, that's fine, the function caller should handle that.
            return localData;
        }

        public int GetPositionInHallOfFame(int score)
        {
            // Ties count as ahead of the new score; with entries 50, 40 and 30, a score of 40
            // gives 2 and a score of 45 gives 1.
            var results = LocalHallOfFame.Where(n => n.score >= score).ToList();
            if (results == null)
            {
                return 0;
            }
            return results.Count;
        }
    }
}
