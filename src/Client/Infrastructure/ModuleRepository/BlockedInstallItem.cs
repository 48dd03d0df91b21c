/*
 * Keeps the list of module updates the user chose to block, in a single file of Base64-encoded
 * XML. Every change reads the whole list from disk, edits it and writes it back, so no cached copy
 * can go stale. ModuleID is the key: Add replaces an entry with the same ID instead of adding a
 * second one.
 */
using PriraVik.Client.Common;
using PriraVik.Encryption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class BlockedInstallItem
    {
        /// <summary>
        /// Starts with empty strings, so an item that is never filled in still has a non-null
        /// ModuleID to compare against.
        /// </summary>
        public BlockedInstallItem()
        {
            ModuleID = "";
            ModuleName = "";
        }

        public string ModuleID { get; set; }
        public string ModuleName { get; set; }
    }

    public static class BlockedModuleUpdates
    {


        public static void Add(string ID, string Name)
        {
            List<BlockedInstallItem> blocked = GetBlocked();
            // Removing first means that adding an existing ID again updates its name and moves the
            // entry to the end of the list.
            blocked.RemoveAll(k => k.ModuleID == ID);
            blocked.Add(new BlockedInstallItem()
            {
                ModuleID = ID,
                ModuleName = Name
            });
            SaveBlockedItems(blocked);
        }

        public static void DeleteBlockedItem(string id)
        {
            List<BlockedInstallItem> blocked = GetBlocked();
            blocked.RemoveAll(k => k.ModuleID == id);
            SaveBlockedItems(blocked);
        }

        public static List<BlockedInstallItem> GetBlocked()
        {
            List<BlockedInstallItem> items = new List<BlockedInstallItem>();

            // A missing file gives an empty list. Text that is not Base64, or not valid XML,
            // throws, since nothing here catches the error.
            if (File.Exists(Paths.BlockedModuleUpdatesPath))
            {
                string textFromFile = File.ReadAllText(Paths.BlockedModuleUpdatesPath);
                byte[] b = System.Convert.FromBase64String(textFromFile);
                using (StringReader reader = new StringReader(System.Text.Encoding.UTF8.GetString(b)))
                {
                    System.Xml.Serialization.XmlSerializer x =
                         new System.Xml.Serialization.XmlSerializer(items.GetType());
                    items = (List<BlockedInstallItem>)(x.Deserialize(reader));
                }
            }
            return items;
        }

        public static void SaveBlockedItems(List<BlockedInstallItem> p)
        {
            if (File.Exists(Paths.BlockedModuleUpdatesPath))
                File.Delete(Paths.BlockedModuleUpdatesPath);

            StringBuilder sb = new StringBuilder();
            using (StringWriter writer = new StringWriter(sb))
            {
                System.Xml.Serialization.XmlSerializer x =
                    new System.Xml.Serialization.XmlSerializer(p.GetType());
                x.Serialize(writer, p);
            }
            if (sb.Length > 0)
            {
                // Base64 of the UTF-8 XML is the exact form GetBlocked decodes. An empty list
                // still serializes to a root element, so the file is rewritten even when nothing
                // is blocked.
                string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(sb.ToString()));

                File.WriteAllText(Paths.BlockedModuleUpdatesPath, base64);
                FileIOSecurity.AdjustReadWriteFile(Paths.BlockedModuleUpdatesPath);
            }
        }

    }
}
