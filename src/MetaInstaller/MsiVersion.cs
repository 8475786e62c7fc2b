/*
 * Wraps System.Version to compare Windows Installer product versions on major, minor and build
 * only. As a result, 7.41.3100.0 and 7.41.3100.5 compare equal and are Equal. A missing build
 * field reads as 0, and null sorts below every version. Instances come from three numbers, from
 * text through a constructor that throws FormatException, or from TryParse, which returns false
 * instead. ToString gives the wrapped version's own fields, including the fourth.
 */
namespace Obrotro.MetaInstaller
{
    using System;
    using System.Globalization;

    /// <summary>
    /// A Windows Installer product version (major.minor.build; a fourth field is kept but, as Windows Installer
    /// does, not compared).
    /// </summary>
    public class MsiVersion : IComparable<MsiVersion>
    {
        private static readonly MsiVersion MinValue = new MsiVersion(0, 0, 0);

        private readonly Version _version;

        public MsiVersion(int major, int minor, int build)
            : this(new Version(major, minor, build))
        {
        }

        /// <summary>
        /// Reads a version such as "7.41.3100.0".
        /// </summary>
        /// <exception cref="FormatException">The text is not a version.</exception>
        public MsiVersion(string version)
            : this(ParseVersion(version))
        {
        }

        private MsiVersion(Version version)
        {
            this._version = version;
        }

        /// <summary>
        /// Gets the lowest version (0.0.0): what is reported when no version is known.
        /// </summary>
        public static MsiVersion Min
        {
            get { return MinValue; }
        }

        public int Major
        {
            get { return this._version.Major; }
        }

        public int Minor
        {
            get { return this._version.Minor; }
        }

        public int Build
        {
            // System.Version reports -1 for a missing build field, and clamping turns that into 0,
            // so 7.41 compares equal to 7.41.0.
            get { return Math.Max(this._version.Build, 0); }
        }

        /// <summary>
        /// Reads <paramref name="text"/> as a version.
        /// </summary>
        /// <returns>False when the text is not a version.</returns>
        public static bool TryParse(string text, out MsiVersion version)
        {
            Version parsed;
            // Version.TryParse needs two to four dot-separated numbers, so "7" or an empty text
            // returns false and a null version.
            if (!string.IsNullOrEmpty(text) && Version.TryParse(text.Trim(), out parsed))
            {
                version = new MsiVersion(parsed);
                return true;
            }

            version = null;
            return false;
        }

        public static bool operator <(MsiVersion a, MsiVersion b)
        {
            return Compare(a, b) < 0;
        }

        public static bool operator >(MsiVersion a, MsiVersion b)
        {
            return Compare(a, b) > 0;
        }

        public static bool operator <=(MsiVersion a, MsiVersion b)
        {
            return Compare(a, b) <= 0;
        }

        public static bool operator >=(MsiVersion a, MsiVersion b)
        {
            return Compare(a, b) >= 0;
        }

        public int CompareTo(MsiVersion other)
        {
            return Compare(this, other);
        }

        public override bool Equals(object obj)
        {
            var other = obj as MsiVersion;
            // Uses the same three-field comparison as CompareTo, so the two agree, and the fourth
            // field never affects equality.
            return other != null && Compare(this, other) == 0;
        }

        public override int GetHashCode()
        {
            // Built only from the fields Compare uses, so versions that are Equal but differ in
            // the fourth field still hash alike.
            return (this.Major << 24) ^ (this.Minor << 16) ^ this.Build;
        }

        public override string ToString()
        {
            return this._version.ToString();
        }

        private static int Compare(MsiVersion a, MsiVersion b)
        {
            // The same reference, including two nulls, counts as equal.
            if (ReferenceEquals(a, b))
            {
                return 0;
            }

            // Null sorts below any version, so even Min > null is true.
            if (ReferenceEquals(a, null))
            {
                return -1;
            }

            if (ReferenceEquals(b, null))
            {
                return 1;
            }

            // The first field that differs decides the result. For example, 7.41.3100 against
            // 7.42.0 stops at the minor field and gives -1.
            var result = a.Major.CompareTo(b.Major);
            if (result == 0)
            {
                result = a.Minor.CompareTo(b.Minor);
            }

            if (result == 0)
            {
                result = a.Build.CompareTo(b.Build);
            }

            return result;
        }

        private static Version ParseVersion(string version)
        {
            Version parsed;
            // Surrounding whitespace is trimmed, as in TryParse, so both ways of reading a text
            // accept the same versions.
            if (!Version.TryParse(version.Trim(), out parsed))
            {
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "'{0}' is not a version.", version));
            }

            return parsed;
        }
    }
}
