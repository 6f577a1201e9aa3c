/*
 * Extracts the text that sits between a start marker and an end marker, either the first such
 * piece or all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dallevia.IO
{
    public class String
    {
        public static string Substring(string originalStr, string beginStr, string endStr)
        {
            string result = string.Empty;

            // Returns the text between the first beginStr and the first endStr after it, or empty
            // if either marker is missing; for example, ("a[x]b[y]", "[", "]") gives "x".
            int iStart = originalStr.IndexOf(beginStr);
            if (iStart >= 0)
            {
                iStart += beginStr.Length;
                originalStr = originalStr.Substring(iStart);

                int iEnd = originalStr.IndexOf(endStr);
                if (iEnd >= 0 && originalStr.Length >= iEnd)
                {
                    result = originalStr.Substring(0, iEnd);
                }
            }
            return result;
        }
        /// <summary>
        /// Repeats the search, each time resuming at the endStr just found; pieces are trimmed and
        /// blank ones dropped. For example, "a[x]b[ ]c[y]" with "[" and "]" gives {"x", "y"}. The
        /// loop stops once either marker is no longer found.
        /// </summary>
        public static string[] Substrings(string originalStr, string beginStr, string endStr)
        {
            List<string> lst = new List<string>();

            while (true)
            {
                int iStart = originalStr.IndexOf(beginStr);
                if (iStart < 0)
                    break;

                iStart += beginStr.Length;
                originalStr = originalStr.Substring(iStart);

                int iEnd = originalStr.IndexOf(endStr);
                if (iEnd < 0)
                    break;

                if (originalStr.Length >= iEnd)
                {
                    string s = originalStr.Substring(0, iEnd);
                    if (s != null && s.Trim().Length > 0)
                    {
                        lst.Add(s.Trim());
                    }
                    originalStr = originalStr.Substring(iEnd);
                }
            }

            return lst.ToArray();
        }
    }
}
