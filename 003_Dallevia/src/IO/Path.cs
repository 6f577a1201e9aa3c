/*
 * Gives the executing assembly's folder, cached the same way as Directory.CurrentDirectory, and
 * joins path segments from left to right.
 */
using System.IO;
using System.Reflection;

namespace Dallevia.IO
{
    public class Path
    {
        #region CurrentDirectory

        static string _CurrentDirectory;

        public static string CurrentDirectory
        {
            get
            {
                if (string.IsNullOrEmpty(_CurrentDirectory))
                {
                    _CurrentDirectory = System.IO.Path.GetDirectoryName(new System.Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
                }
                return _CurrentDirectory;
            }
        }

        #endregion

        #region Combine

        public static string Combine(params string[] Path)
        {
            // Folds System.IO.Path.Combine starting from an empty string: ("a", "b", "c") gives
            // a\b\c, and a rooted segment drops everything before it. A null array gives an empty
            // string.
            if (Path == null) return string.Empty;

            string res = string.Empty;
            foreach (string p in Path)
            {
                res = System.IO.Path.Combine(res, p);
            }
            return res;
        }

        #endregion
    }
}
