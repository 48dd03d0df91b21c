/*
 * A four-part module version, major.minor.build.revision, stored by every catalog through
 * XmlSerializer. Versions order part by part, so they sort with OrderBy and compare with < and >.
 */
using System;

namespace PriraVik.Client.Infrastructure
{
    [Serializable]
    public class ModuleVersion : IComparable<ModuleVersion>, IComparable
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
        public int Revision { get; set; }

        public ModuleVersion()
        {
        }

        public ModuleVersion(int major, int minor, int build, int revision)
        {
            Major = major;
            Minor = minor;
            Build = build;
            Revision = revision;
        }

        /// <summary>
        /// Reads text such as 1.2.3.4; missing parts stay 0.
        /// </summary>
        public ModuleVersion(string version)
        {
            // Trim, then split on dots, so "2.5" gives 2.5.0.0. A non-numeric part makes int.Parse
            // throw, and so does an empty string, at the first part.
            var parts = version.Trim().Split('.');
            Major = int.Parse(parts[0]);
            Minor = parts.Length > 1 ? int.Parse(parts[1]) : 0;
            Build = parts.Length > 2 ? int.Parse(parts[2]) : 0;
            Revision = parts.Length > 3 ? int.Parse(parts[3]) : 0;
        }

        public int CompareTo(ModuleVersion other)
        {
            // A null other counts as lower, so any version compares above null.
            if (other == null)
                return 1;
            if (Major != other.Major)
                return Major.CompareTo(other.Major);
            if (Minor != other.Minor)
                return Minor.CompareTo(other.Minor);
            if (Build != other.Build)
                return Build.CompareTo(other.Build);
            return Revision.CompareTo(other.Revision);
        }

        int IComparable.CompareTo(object obj)
        {
            // Anything that is not a ModuleVersion turns into null through the as cast, so it
            // compares as lower.
            return CompareTo(obj as ModuleVersion);
        }

        public static bool operator <(ModuleVersion a, ModuleVersion b)
        {
            // null < x holds for any non-null x, and null < null is false. There is no <= or >=,
            // so "not older" is written as !(a < b).
            return a == null ? b != null : a.CompareTo(b) < 0;
        }

        public static bool operator >(ModuleVersion a, ModuleVersion b)
        {
            // > swaps the operands of <, so it handles null the same way.
            return b < a;
        }

        public override string ToString()
        {
            return Major + "." + Minor + "." + Build + "." + Revision;
        }
    }
}
