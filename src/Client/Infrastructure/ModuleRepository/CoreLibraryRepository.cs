/*
 * Keeps the local catalog of core library items as plain XML at Paths.CoreLibraryCatalogPath. The
 * constructor loads it, and each change method reloads from disk, edits Items and then saves. As a
 * result, edits made directly to Items are lost at the next change unless Save was called first.
 * An item is matched by LibraryGUID alone, or by LibraryGUID together with ItemGUID.
 */
using PriraVik.Encryption;
using System;
using System.Collections.Generic;
using System.IO;
using PriraVik.Client.Common;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    public class CoreLibraryRepository : ICoreLibraryRepository
    {
        public List<CoreLibarayItem> Items { get; private set; }

        public CoreLibraryRepository()
        {
            try
            {
                Load();
            }
            catch (Exception)
            {
                // A reader sees an unreadable catalog as empty; Add and RemoveLibrary load it again
                // and stop with the error instead of writing over it.
            }
        }

        public void Load()
        {
            // Items is reset before reading and is replaced only after a successful deserialize. A
            // missing catalog therefore yields an empty list with no stale entries; an unreadable
            // one throws.
            Items = new List<CoreLibarayItem>();
            string catalogPath = Paths.CoreLibraryCatalogPath;
            if (File.Exists(catalogPath))
            {
                using (StreamReader reader = new StreamReader(catalogPath))
                {
                    System.Xml.Serialization.XmlSerializer x =
                    new System.Xml.Serialization.XmlSerializer(Items.GetType());
                    Items = (List<CoreLibarayItem>)(x.Deserialize(reader));
                }
            }
        }

        public void RemoveLibrary(string id)
        {
            Load();
            // Removes every entry of the library, whatever its ItemGUID.
            Items.RemoveAll(k => k.LibraryGUID == id);
            Save();
        }

        public void RemoveLibrary(string libraryID, string itemID)
        {
            Load();
            Items.RemoveAll(k => k.LibraryGUID == libraryID && k.ItemGUID == itemID);
            Save();
        }

        public void Save()
        {
            string catalogPath = Paths.CoreLibraryCatalogPath;
            // Save may be called before any Load, so a null list is replaced by an empty one. An
            // empty catalog is still written as a file.
            if (Items == null)
                Items = new List<CoreLibarayItem>();

            if (File.Exists(catalogPath))
                File.Delete(catalogPath);

            using (StreamWriter writer = new StreamWriter(catalogPath))
            {
                System.Xml.Serialization.XmlSerializer x =
                    new System.Xml.Serialization.XmlSerializer(Items.GetType());
                x.Serialize(writer, Items);
            }

            FileIOSecurity.AdjustReadWriteFile(catalogPath);
        }
        public void Add(CoreLibarayItem item)
        {
            Load();
            // There is no duplicate check, so adding the same item twice stores it twice.
            Items.Add(item);
            Save();
        }
    }
}
