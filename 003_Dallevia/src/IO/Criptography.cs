using System;
using Dallevia.IO;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace Dallevia.IO
{
    /// <summary>
    /// Passphrase-based TripleDES string encryption, plus a small credential file "store.dat" in
    /// the executable's directory.
    /// </summary>
    public class Criptography
    {
        public static string EncryptString(string Message, string Passphrase)
        {
            byte[] Result;

            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below
            var hashProvider = new MD5CryptoServiceProvider();
            // Encrypt and decrypt must derive the key the same way, from the same passphrase in
            // UTF-8, or decryption fails.
            byte[] TDESKey = hashProvider.ComputeHash(new UTF8Encoding().GetBytes(Passphrase));
            var TDESAlgorithm = new TripleDESCryptoServiceProvider();
            TDESAlgorithm.Key = TDESKey;
            // ECB with PKCS7 pads the UTF-8 bytes to the next 8-byte block before Base64. For
            // example, 5 bytes become 8 and 8 bytes become 16.
            TDESAlgorithm.Mode = CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;
            byte[] DataToEncrypt = new UTF8Encoding().GetBytes(Message);
            try
            {
                ICryptoTransform Encryptor = TDESAlgorithm.CreateEncryptor();
                Result = Encryptor.TransformFinalBlock(DataToEncrypt, 0, DataToEncrypt.Length);
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                TDESAlgorithm.Clear();
                hashProvider.Clear();
            }

            // Step 4. Return the encrypted string as a base64 encoded string
            return Convert.ToBase64String(Result);
        }
        public static string DecryptString(string Message, string Passphrase)
        {
            byte[] Result;

            // Step 1. We hash the passphrase using MD5
            // We use the MD5 hash generator as the result is a 128 bit byte array
            // which is a valid length for the TripleDES encoder we use below
            var hashProvider = new MD5CryptoServiceProvider();
            byte[] TDESKey = hashProvider.ComputeHash(new UTF8Encoding().GetBytes(Passphrase));

            // Step 2. Create a new TripleDESCryptoServiceProvider object
            var TDESAlgorithm = new TripleDESCryptoServiceProvider();

            // Step 3. Setup the decoder
            TDESAlgorithm.Key = TDESKey;
            TDESAlgorithm.Mode = CipherMode.ECB;
            TDESAlgorithm.Padding = PaddingMode.PKCS7;

            // Step 4. Convert the input string to a byte[]
            byte[] DataToDecrypt = Convert.FromBase64String(Message);

            // Step 5. Attempt to decrypt the string
            try
            {
                ICryptoTransform Decryptor = TDESAlgorithm.CreateDecryptor();
                Result = Decryptor.TransformFinalBlock(DataToDecrypt, 0, DataToDecrypt.Length);
            }
            finally
            {
                // Clear the TripleDes and Hashprovider services of any sensitive information
                TDESAlgorithm.Clear();
                hashProvider.Clear();
            }

            // Step 6. Return the decrypted string in UTF8 format
            return new UTF8Encoding().GetString(Result, 0, Result.Length);
        }

        /// <returns>True si el email y el pass se han cargado correctamente</returns>
        public static bool Load(out string Email, out string Password, out bool RememberPassword)
        {
            // The outputs start empty so callers get non-null values on every path, including a
            // missing file and any swallowed exception.
            Email = string.Empty;
            Password = string.Empty;
            RememberPassword = false;
            try
            {
                if (System.IO.File.Exists(Path.Combine(Path.CurrentDirectory, "store.dat")))
                {
                    using (FileStream fStream = System.IO.File.OpenRead(Path.Combine(Path.CurrentDirectory, "store.dat")))
                    {
                        byte[] data = null;
                        using (BinaryReader binread = new BinaryReader(fStream, Encoding.Unicode))
                        {
                            // Reads at most 1024 bytes, which is 512 UTF-16 characters; anything
                            // longer is cut off.
                            data = binread.ReadBytes(1024);
                        }
                        if (data == null)
                            return false;


                        // File format is UTF-16 "email\nbase64cipher". The password is read only
                        // when there are exactly two parts and the second is non-empty.
                        string[] resultados = Encoding.Unicode.GetString(data, 0, data.Length).Split('\n');
                        if (resultados != null && resultados.Length > 0)
                        {
                            if (!string.IsNullOrEmpty(resultados[0]))
                                Email = resultados[0];
                            if (resultados.Length == 2 && !string.IsNullOrEmpty(resultados[1]))
                            {
                                // This passphrase must match the one Store uses. If decryption
                                // throws, the exception is swallowed and Password and
                                // RememberPassword keep their defaults.
                                Password = DecryptString(resultados[1], "YOUR_PASSPHRASE_HERE");
                                RememberPassword = true;
                            }
                        }
                    }
                }
            }
            catch
            { }
            finally
            {
                if (Email == null) Email = string.Empty;
                if (Password == null) Password = string.Empty;
            }

            // True only when both values were recovered; a stored email with no password returns
            // false even though Email is filled.
            return !string.IsNullOrEmpty(Email) && !string.IsNullOrEmpty(Password);
        }

        /// <returns>True si se ha guardado el email y el pass se han cargado correctamente</returns>
        public static bool Store(string Email, string Password, bool RememberPassword)
        {
            try
            {
                // When the password is not remembered, an empty second line is written, so Load
                // finds no password.
                string passStr = RememberPassword ? EncryptString(Password, "YOUR_PASSPHRASE_HERE") : string.Empty;
                byte[] data = Encoding.Unicode.GetBytes(string.Format("{0}\n{1}", Email, passStr));
                using (FileStream fStream = System.IO.File.Open(Path.Combine(Path.CurrentDirectory, "store.dat"), FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    fStream.Write(data, 0, data.Length);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
