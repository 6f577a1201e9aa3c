/*
 * Writes a byte array or text to a file, replacing any existing file, and reports success as a
 * bool instead of throwing.
 */
using System;
using System.IO;

namespace Dallevia.IO
{
    public class File
    {
        #region SaveToFile

        public static bool SaveToFile(byte[] Bytes, string Filename)
        {
            // Null or empty data, or a null or empty name, returns false without touching the file
            // system.
            if (Bytes == null || Bytes.Length == 0 || string.IsNullOrEmpty(Filename))
                return false;
            try
            {
                using (System.IO.FileStream ms = new System.IO.FileStream(Filename, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                {
                    ms.Write(Bytes, 0, Bytes.Length);
                }
                // Success is judged by whether the file exists after the write; any exception
                // gives false.
                return System.IO.File.Exists(Filename);
            }
            catch (Exception ex) 
            {
                string error = ex.Message;
                return false;
            }
        }
        public static bool SaveToFile(string Text, string Filename)
        {
            // Empty text returns false, so no empty file is ever written.
            if (string.IsNullOrEmpty(Text) || string.IsNullOrEmpty(Filename))
                return false;
            try
            {
                using (StringWriter sw = new StringWriter())
                {
                    // A StreamWriter with default settings writes the text as UTF-8 and replaces
                    // the file.
                    using (TextWriter tw = new StreamWriter(Filename))
                    {
                        tw.Write(Text);
                    }
                }
                return System.IO.File.Exists(Filename);
            }
            catch (Exception ex)
            {
                string error = ex.Message;
                return false;
            }
        }

        #endregion
    }
}
