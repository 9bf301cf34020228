/*
 * Regex helpers that count how often a pattern occurs in a string, and that accept a string as a
 * number only when it passes several decoded patterns.
 */
using System.Windows.Forms;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.EditorInput;
using Autodesk.AutoCAD.ApplicationServices;
using Document = Autodesk.AutoCAD.ApplicationServices.Document;

namespace RegexTools
{
    internal class RegexHelper
    {
        public static int CountMatches(string Match_pattern, string target)
        {
            int result = 0;
            // A null or empty pattern returns 0 without building a Regex; a non-empty pattern that
            // is not valid regex syntax makes the Regex constructor throw.
            if (Match_pattern != "" && Match_pattern != null)
            {
                System.Text.RegularExpressions.MatchCollection mc;
                System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(Match_pattern);
                // Matches are found left to right without overlapping, so the pattern "aa" in
                // "aaaa" gives a count of 2, not 3.
                mc = reg.Matches(target);
                result = mc.Count;
            }
            return result;
        }

        public static bool IsValidNumber(string s)
        {
            System.Text.RegularExpressions.Regex regex1 = new System.Text.RegularExpressions.Regex(Protection.ProtectionGuard.DecodeBase64Text("WwBeADAALQA5AC4ALQBdAA=="));
            System.Text.RegularExpressions.Regex regex2 = new System.Text.RegularExpressions.Regex(Protection.ProtectionGuard.DecodeBase64Text("WwAwAC0AOQBdACoAWwAuAF0AWwAwAC0AOQBdACoAWwAuAF0AWwAwAC0AOQBdACoA"));
            System.Text.RegularExpressions.Regex regex3 = new System.Text.RegularExpressions.Regex(Protection.ProtectionGuard.DecodeBase64Text("WwAwAC0AOQBdACoAWwAtAF0AWwAwAC0AOQBdACoAWwAtAF0AWwAwAC0AOQBdACoA"));
            string s1 = Protection.ProtectionGuard.DecodeBase64Text("XgAoAFsALQBdAHwAWwAuAF0AfABbAC0ALgBdAHwAWwAwAC0AOQBdACkAWwAwAC0AOQBdACoAWwAuAF0AKgBbADAALQA5AF0AKwAkAA==");
            string s0 = Protection.ProtectionGuard.DecodeBase64Text("XgAoAFsALQBdAHwAWwAwAC0AOQBdACkAWwAwAC0AOQBdACoAJAA=");
            // The fourth pattern joins s1 and s0 with three more decoded pieces, so a change to
            // any of the five pieces changes what regex4 accepts.
            System.Text.RegularExpressions.Regex regex4 = new System.Text.RegularExpressions.Regex(Protection.ProtectionGuard.DecodeBase64Text("KAA=") + s1 + Protection.ProtectionGuard.DecodeBase64Text("KQB8ACgA") + s0 + Protection.ProtectionGuard.DecodeBase64Text("KQA="));
            // The string is valid only when none of the first three patterns matches and the
            // fourth does; the && chain stops at the first failing test, so later patterns run
            // only when the earlier ones pass.
            return !regex1.IsMatch(s) && !regex2.IsMatch(s) && !regex3.IsMatch(s) && regex4.IsMatch(s);
        }
    }
}
