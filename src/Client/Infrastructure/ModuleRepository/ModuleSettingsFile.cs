/*
 * Settings for one installed module: its folder, its version, a list of execution actions, and
 * whether to auto-update and to show a message when actions run. By default auto-update is on,
 * there are no actions and no notification is shown.
 */
using System;
using System.Collections.Generic;

namespace PriraVik.Client.Infrastructure.ModuleRepository
{
    public class ModuleSettingsFile
    {
        public List<string> ExecutionActions { get; set; }
        public string Folder { get; set; }
        public ModuleVersion Version { get; set; }
        public bool AutoUpdate { get; set; }
        public bool NotifyActionExecution { get; set; }
        public string NotifyActionMessage { get; set; }

        public ModuleSettingsFile()
        {
            Folder = "";
            Version = new ModuleVersion();
            AutoUpdate = true;
            ExecutionActions = new List<string>();
            NotifyActionExecution = false;
            NotifyActionMessage = "";
        }


    }
}
