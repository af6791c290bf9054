/*
 * Formats the executing assembly's version through a template in which the tokens $m, $n, $b and
 * $r, in either case, become the major, minor, build and revision numbers. The constructor reads
 * the version once. Every property and ToString overload ends in the two-argument overload, which
 * runs the regex with MatchEval as the replacement callback.
 */
using System;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Web;
using Microsoft.SharePoint.WebControls;

namespace Telerik.SharePoint
{
    /// <summary>
    /// Used to provide a fromatting string for an assembly version
    /// Type $m for major
    /// Type $n for minor
    /// Type $b for build
    /// Type $r for revision
    /// </summary>
    internal class ControlVersion : IFormattable
    {
        private Version assemblyVersion;
        /// <summary>
        /// Matches a dollar sign followed by one of four letters. IgnoreCase also accepts "$M",
        /// which is why MatchEval lowercases the match before switching.
        /// </summary>
        private Regex _regex = new Regex(@"(\$[mnbr])", RegexOptions.IgnoreCase);
        public ControlVersion()
        {
            Assembly asm = Assembly.GetExecutingAssembly ();
            assemblyVersion = asm.GetName().Version;
        }
        public string MajorMinor
        {
            get
            {
                return ToString("$m.$n");
            }
        }
        public string MajorMinorBuild
        {
            get
            {
                return ToString("$m.$n.$b");
            }
        }
        public string MajorMinorAsUrl
        {
            get
            {
                return ToString("$m_$n");
            }
        }
        public string MajorMinorBuildAsUrl
        {
            get
            {
                return ToString("$m_$n_$b");
            }
        }
        public override string ToString()
        {
            return this.ToString("$m.$n.$b.$r", null);
        }
        public string ToString(string format)
        {
            return this.ToString(format, null);
        }
        public string ToString(string format, IFormatProvider formatProvider)
        {
            // formatProvider is ignored. Text outside the tokens is copied unchanged, so "v$m"
            // gives "v1" when the major number is 1.
            return _regex.Replace(format, new MatchEvaluator(MatchEval));
        }
        private string MatchEval(Match m)
        {
            switch (m.Value.ToLower())
            {
                case "$m":
                    return assemblyVersion.Major.ToString();
                case "$n":
                    return assemblyVersion.Minor.ToString();
                case "$b":
                    return assemblyVersion.Build.ToString();
                case "$r":
                    return assemblyVersion.Revision.ToString();
            }
            return m.Value;
        }
    }
}
