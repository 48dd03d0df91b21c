/*
 * Keeps a list of help-file records in an XML file at Paths.HelpCatalogPath and opens the help
 * file recorded for a module. Add, Delete and Open each reload the list from disk before acting,
 * and Add and Delete write it back afterwards, so between calls the file on disk is the source of
 * truth rather than the in-memory list. Save and Load wrap any failure in a new exception that
 * keeps the original as its inner exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PriraVik.Client.Infrastructure.ModuleRepository;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;

namespace PriraVik.Client.Infrastructure.Help
{
    public class HelpFileCatalog
    {
        private List<ModuleRepository.HelpFile> _Catalog = null;
        public List<ModuleRepository.HelpFile> Catalog
        {
            get
            {
                return this._Catalog;
            }
            set
            {
                this._Catalog = value;
            }
        }

        public HelpFileCatalog()
        {
            // Starts as an empty list, so Catalog can be used before any Load.
            this.Catalog = new List<HelpFile>();
        }

        public void Save()
        {
            try
            {
                string helpCatalog = Paths.HelpCatalogPath;

                if (File.Exists(helpCatalog))
                {
                    File.Delete(helpCatalog);
                }

                // A null list is swapped for an empty one, so the serializer always writes a list,
                // possibly with no entries.
                if (this._Catalog == null)
                {
                    this.Catalog = new List<HelpFile>();
                }

                using (StreamWriter writer = new StreamWriter(helpCatalog))
                {
                    XmlSerializer ser = new XmlSerializer(this.Catalog.GetType());

                    ser.Serialize(writer, this.Catalog);
                }

                // Runs after the writer is disposed, so the file is closed when its access is
                // adjusted.
                FileIOSecurity.AdjustReadWriteFile(helpCatalog);
            }
            catch(Exception e)
            {
                throw new Exception("Error saving help catalog.\n" + e.Message, e);
            }
        }

        public void Load()
        {
            // Reset first, so a missing catalog file gives an empty list instead of leftover
            // entries.
            this.Catalog = new List<HelpFile>();

            string helpCatalog = Paths.HelpCatalogPath;

            if (File.Exists(helpCatalog))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(helpCatalog))
                    {
                        XmlSerializer ser = new XmlSerializer(this.Catalog.GetType());
                        this.Catalog = (List<HelpFile>)ser.Deserialize(reader);
                    }
                }
                catch(Exception e)
                {
                    throw new Exception("Error opening help catalog.\n" + e.Message, e);
                }
            }
        }

        public void Delete(HelpFile file)
        {
            // Reloads first, so entries saved by another instance are not overwritten by the Save
            // below.
            this.Load();

            this.Catalog.RemoveAll(k => k.ModuleHelpFileID == file.ModuleHelpFileID);


            // Doubled backslashes are collapsed on both sides before comparing, so "Docs\\Help"
            // and "Docs\Help" count as equal. The shared help root is never deleted, only a
            // module's own folder that still exists.
            if (file.FolderName.Replace(@"\\", @"\") != Paths.HelpPath.Replace(@"\\", @"\") && Directory.Exists(file.FolderName))
            {
                try
                {
                    // Deletes recursively. Any failure is ignored, so the entry is still removed
                    // from the catalog and saved.
                    Directory.Delete(file.FolderName, true);
                }
                catch (Exception)
                {
                }
            }

            this.Save();
        }

        public void Add(HelpFile file)
        {
            this.Load();

            // Removing by ID before adding turns Add into insert-or-replace, which leaves exactly
            // one entry for that ID.
            this.Catalog.RemoveAll(k => k.ModuleHelpFileID == file.ModuleHelpFileID);
            this.Catalog.Add(file);

            this.Save();
        }

        public bool Open(string moduleID)
        {
            this.Load();

            if (this.Catalog.Where(k => k.ModuleHelpFileID == moduleID).Count() > 0)
            {
                HelpFile help = this.Catalog.Where(k => k.ModuleHelpFileID == moduleID).First();
                // Joins the two values without a separator, so FolderName must end with one, e.g.
                // "Help\Mod\" + "guide.pdf".
                string filePath = help.FolderName + help.FileName;

                if (File.Exists(filePath))
                {
                    // Returns true once the start is requested. It returns false when no entry
                    // matches or the file is absent.
                    System.Diagnostics.Process.Start(filePath);
                    return true;
                }

                return false;
            }

            return false;
        }
    }
}
