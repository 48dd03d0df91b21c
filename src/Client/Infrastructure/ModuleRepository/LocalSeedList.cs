/*
 * Stores the list of installed seeds as SeedCatalog.XML in the database seed folder, using
 * XmlSerializer. Add is a load-modify-save cycle: it reads the whole catalog, replaces any entry
 * with the same normalized Path, and writes the whole list back.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Threading;


namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    public static class LocalSeedList
    {
        public static string FileName
        {
            get
            {
                return Paths.DatabaseSEEDPath + "\\SeedCatalog.XML";
            }
        }

        public static void Save(List<SeedRepositoryItem> Seeds)
        {
            // A null list is written as an empty catalog instead of failing.
            if(Seeds == null)
                Seeds = new List<SeedRepositoryItem>();

            // StreamWriter replaces any existing catalog, and the file is closed before its
            // permissions are adjusted below.
            using (StreamWriter writer = new StreamWriter(FileName))
            {
                XmlSerializer serializer = new XmlSerializer(Seeds.GetType());
                serializer.Serialize(writer, Seeds);
            }
            Thread.Sleep(200);
            FileIOSecurity.AdjustReadWriteFile(FileName);
        }

        /// <summary>
        /// An empty file argument means the default catalog. A missing file, or any error while
        /// reading or deserializing, yields an empty list.
        /// </summary>
        public static List<SeedRepositoryItem> Load(string file = "")
        {
            List<SeedRepositoryItem> Seeds = new List<SeedRepositoryItem>();

            try
            {
                if(file == "")
                    file = LocalSeedList.FileName;

                if (File.Exists(file))
                {
                    using (StreamReader reader = new StreamReader(file))
                    {
                        XmlSerializer serializer = new XmlSerializer(Seeds.GetType());
                        Seeds = (List<SeedRepositoryItem>)serializer.Deserialize(reader);
                    }
                }
            }
            catch (Exception)
            {
                // Just go on with a blank list.
            }

            return Seeds;

        }

        public static void Add(SeedRepositoryItem item)
        {
            var list = Load();
            // Doubled backslashes are collapsed in the stored paths and the new path alike, so one
            // location compares equal. For example, a path with two backslashes before the file
            // name, like Seeds\\a.zip, becomes Seeds\a.zip.
            foreach (var seed in list)
            {
                seed.Path = seed.Path.Replace("\\\\", "\\");
            }
            item.Path = item.Path.Replace("\\\\", "\\");
            // Removing by path before appending keeps one entry per path, with the new item
            // replacing older ones. Because Load swallows errors, an unreadable catalog is
            // overwritten with just this item.
            list.RemoveAll(k => k.Path == item.Path);
            list.Add(item);

            Save(list);
        }
    }
}
