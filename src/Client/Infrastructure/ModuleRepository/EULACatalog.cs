/*
 * Keeps the list of licence agreements as plain XML in EULACatalog.XML under Paths.EULAPath. Add
 * changes only the in-memory list; the file changes only when Save is called. Load replaces the
 * whole in-memory list with the file's contents. EulaItem describes one agreement, and each new
 * instance gets its own unique ID and group ID.
 */
using PriraVik.Encryption;
using System;
using System.Collections.Generic;
using System.IO;
using PriraVik.Client.Common;
namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    public class EULACatalog
    {
        const string FilePath = "EULACatalog.XML";

        private List<EulaItem> _Eulas;

        public List<EulaItem> Eulas
        {
            get { return _Eulas; }
            private set
            {
                _Eulas = value;

            }
        }

        public EULACatalog()
        {
            _Eulas = new List<EulaItem>();
        }

        public void Add(EulaItem e)
        {
            // Guards against a null list before appending. Duplicates are not checked.
            if (_Eulas == null)
                _Eulas = new List<EulaItem>();

            _Eulas.Add(e);
        }

        public void Load()
        {
            string path = Paths.EULAPath + "\\" + FilePath;
            // Without the file the current list stays as it is. A malformed file throws, since
            // nothing here catches the error.
            if (File.Exists(path))
            {
                System.Xml.Serialization.XmlSerializer x =
                    new System.Xml.Serialization.XmlSerializer(_Eulas.GetType());

                using (StreamReader reader = new StreamReader(path))
                {
                    // The deserialized list replaces the current one, so items added with Add and
                    // not yet saved are dropped.
                    _Eulas = (List<EulaItem>)(x.Deserialize(reader));
                }
            }
        }

        public void Save()
        {
            string path = Paths.EULAPath + "\\" + FilePath;
            if (File.Exists(path))
                File.Delete(path);

            using (StreamWriter writer = new StreamWriter(path))
            {
                System.Xml.Serialization.XmlSerializer x =
                    new System.Xml.Serialization.XmlSerializer(_Eulas.GetType());
                x.Serialize(writer, _Eulas);
            }

            FileIOSecurity.AdjustReadWriteFile(path);
        }
    }

    [Serializable]
    public class EulaItem
    {
        public ModuleVersion Version { get; set; }
        public string Title { get; set; }

        public DateTime? PublishDate { get; set; }

        public string FilePath { get; set; }
        public string UniqueEULAID { get; set; }

        public string DownloadFileName { get; set; }

        public string EULAGroupID { get; set; }

        public EulaItem()
        {
            this.Version = new ModuleVersion(0, 0, 0, 1);
            this.Title = "";
            this.PublishDate = DateTime.Now;
            this.FilePath = "";
            this.UniqueEULAID = System.Guid.NewGuid().ToString();
            this.DownloadFileName = "";
            EULAGroupID = System.Guid.NewGuid().ToString();
        }

        public bool FileExists
        {
            get
            {
                // File.Exists is false for an empty path, so an item whose FilePath was never set
                // reports no file.
                if (File.Exists(this.FilePath))
                    return true;

                return false;
            }

        }
    }

}
