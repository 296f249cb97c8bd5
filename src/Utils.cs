namespace FenraNex
{
    using System;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Text.RegularExpressions;

    using Autodesk.Revit.DB;

    public static class Utils
    {
        /// <summary>
        /// Combines the hash codes of the values; a null counts as 0.
        /// </summary>
        public static int GetHashCode(params object[] values)
        {
            unchecked
            {
                int hash = 17;
                foreach (object value in values)
                {
                    hash = hash * 31 + (value == null ? 0 : value.GetHashCode());
                }
                return hash;
            }
        }

        /// <summary>
        /// The value rounded to the precision of MathUtils.Epsilon, as text.
        /// </summary>
        public static string RealString(double value)
        {
            double rounded = Math.Round(value / MathUtils.Epsilon) * MathUtils.Epsilon;
            return rounded.ToString("0.#####", System.Globalization.CultureInfo.InvariantCulture);
        }

        public static string PointString(XYZ point)
        {
            return string.Format("{0} {1} {2}", RealString(point.X), RealString(point.Y), RealString(point.Z));
        }

        /// <summary>
        /// Turns each ';'-separated wildcard pattern (* any run, ? one character, the rest literal)
        /// into an anchored regex; the ';' separators are kept.
        /// </summary>
        public static string WildcardToRegex(string patterns)
        {
            return string.Join(";", patterns.Split(';').Select(pattern =>
                "^" + Regex.Escape(pattern.Trim()).Replace(@"\*", ".*").Replace(@"\?", ".") + "$"));
        }

        /// <summary>
        /// A Guid made from the MD5 of the text, so the same text gives the same Guid on every run.
        /// </summary>
        public static Guid GuidFromString(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }
    }
}
