/*
 * Gives the folder that holds the executing assembly, taken from its CodeBase URI converted to a
 * local path and cached in a static field; an empty cache is computed again on the next read.
 */
using System.IO;
using System.Reflection;

namespace Dallevia.IO
{
    public class Directory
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
    }
}
