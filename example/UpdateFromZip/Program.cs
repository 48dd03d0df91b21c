/*
 * The host's part: the installer runs UpdateFromZIP on a repository bundle. This console
 * program does that and no more.
 */
using System;
using PriraVik.Installer.CustomActions;

namespace UpdateFromZip
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: UpdateFromZip.exe <bundle.zip>");
                return 1;
            }

            new UpdateFromZIP(args[0]).UpdateAll(new UpdateOptions());
            return 0;
        }
    }
}
