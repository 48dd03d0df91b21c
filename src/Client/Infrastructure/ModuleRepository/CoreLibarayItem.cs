/*
 * Describes one installed core library: its version, install date, subfolder, Retired flag and the
 * list of files it placed. Both GUIDs are new random values for each instance, so two items built
 * with defaults never share an identity until one is assigned.
 */
using System;
using System.Collections.Generic;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    [Serializable]
    public class CoreLibarayItem
    {
        public DateTime? InstallDate { get; set; }
        public ModuleVersion Version { get; set; }
        public string LibraryName { get; set; }
        public string LibraryGUID { get; set; }
        public string SubFolder { get; set; }
        public string ItemGUID { get; set; }
        public List<string> Files { get; set; }
        public bool Retired { get; set; }

        public CoreLibarayItem() {
            InstallDate = null;
            Version = new ModuleVersion();
            LibraryName = "";
            LibraryGUID = Guid.NewGuid().ToString();
            SubFolder = "";
            ItemGUID = Guid.NewGuid().ToString();
            Files = new List<string>();
            Retired = false; 
        }
    }
}
