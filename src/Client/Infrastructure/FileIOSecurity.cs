/*
 * Grants the built-in Users group Modify rights on a file by adding an allow rule to its access
 * control list. Every exception is swallowed, so the caller gets no sign of failure.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace PriraVik.Client.Infrastructure
{
    public static class FileIOSecurity
    {
        /// <summary>
        /// Adjusts the read write file.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public static void AdjustReadWriteFile(string filename)
        {
            try
            {
                var users = new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
                var rule = new FileSystemAccessRule(users, FileSystemRights.Modify, AccessControlType.Allow);

                // The current rules are read first, so the new rule is added to them rather than
                // replacing them.
                var access = File.GetAccessControl(filename);
                access.AddAccessRule(rule);

                File.SetAccessControl(filename, access);
            }
            catch (Exception)
            {
            }
        }
    }
}
