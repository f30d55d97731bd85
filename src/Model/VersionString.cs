/*
 * Parses dotted version text of up to three numeric parts into Major, Minor and Build, and formats
 * it back. Versions compare part by part, with an absent part counted as 0.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace GSCAMToolbox.Model
{
    public class VersionString : IComparable<VersionString>, IComparer<VersionString>, IEquatable<VersionString>
    {
        public VersionString()
        {
            
        }

        public VersionString(string version)
        {
            Version = version;
        }

        public int Major { get; set; }
        public int? Minor { get; set; }
        public int? Build { get; set; }

        /// <summary>
        /// Prints only the parts that are present, e.g. Major 2, Minor 1, Build null gives "2.1".
        /// </summary>
        public string Version
        {
            get
            {
                var strbuild=new StringBuilder();
                strbuild.AppendFormat("{0}", Major);
                if (Minor!=null)
                {
                    strbuild.AppendFormat(".{0}", Minor.Value);
                }
                if (Build!=null)
                {
                    strbuild.AppendFormat(".{0}", Build.Value);
                }

                return strbuild.ToString();
            }
            set
            {
                if (value==null)
                {
                    return;
                }
                var parts = value.Split(new[] {"."}, StringSplitOptions.None);

                Major = 0;
                Minor = null;
                Build = null;

                if (parts.Length < 1 || !Int32.TryParse(parts[0], out int major))
                {
                    return;
                }
                Major = major;

                if (parts.Length < 2 || !Int32.TryParse(parts[1], out int minor))
                {
                    return;
                }
                Minor = minor;

                if (parts.Length < 3 || !Int32.TryParse(parts[2], out int build))
                {
                    return;
                }
                Build = build;
            }
        }

        public override string ToString()
        {
            return Version;
        }

        /// <summary>
        /// Returns the raw difference of the first unequal part, not just -1, 0 or 1, e.g. 3.0
        /// against 1.5 gives 2, and 1.2 against 1.2.0 gives 0.
        /// </summary>
        public int CompareTo(VersionString other)
        {
            int diff = Major - other.Major;
            if (diff==0)
            {
                diff = (Minor ?? 0) - (other.Minor ?? 0);
            }
            if (diff == 0)
            {
                diff = (Build ?? 0) - (other.Build ?? 0);
            }

            return diff;
        }

        public int Compare(VersionString x, VersionString y)
        {
            return x.CompareTo(y);
        }

        /// <summary>
        /// Built on CompareTo, so "1" equals "1.0.0".
        /// </summary>
        public bool Equals(VersionString other)
        {
            return CompareTo(other)==0;
        }

        /// <summary>
        /// Missing parts hash as 0, as Equals compares them, so equal versions hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (Major, Minor ?? 0, Build ?? 0).GetHashCode();
        }
    }
}
