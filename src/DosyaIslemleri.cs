/*
 * Reads and writes line-based text files as ArrayLists with one entry per line. An instance is
 * bound to one path and a decryption key. ReadFile() on that path also replaces the fourth line
 * with its TripleDES-decrypted text, which is how DB gets its database password, while the
 * overloads taking a file name work on any path without decryption. Each method catches its own
 * exceptions, appends a line to the error log and returns null, "" or nothing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using System.Collections;

namespace Dravidor.Otomasyon.Data
{
    public class DosyaIslemleri
    {
        FileStream fs;
        StreamReader sr;
        StreamWriter sw;
        string DosyaAdresi;
        string CryptKey;
        /// <summary>
        /// Only stores the path and key; nothing is opened until a read or write method runs.
        /// </summary>
        public DosyaIslemleri(string DosyaAdi)
        {
            CryptKey = "eLp007";
            DosyaAdresi = DosyaAdi;
        }


        /// <summary>
        /// Returns null on any failure, including a fourth line that fails to decrypt; an empty
        /// file gives an empty list.
        /// </summary>
        public ArrayList ReadFile()
        {
            try
            {
                fs = new FileStream(DosyaAdresi, FileMode.Open);
                sr = new StreamReader(fs);
                ArrayList list = new ArrayList();
                // EndOfStream is tested before each ReadLine, so a trailing newline adds no empty
                // entry: text a, newline, b, newline gives ["a", "b"].
                while (!(sr.EndOfStream))
                {
                    list.Add(sr.ReadLine());
                }
                sr.Close();
                fs.Close();
                // When the file has at least four lines, the fourth entry (the encrypted password)
                // is replaced by its decrypted text from DosyaOkuveCoz.
                if (list.Count >= 4)
                {
                    list[3] = DosyaOkuveCoz(list[3].ToString());
                }

                return list;
            }
            catch (System.Exception e)
            {
                string strError = "DOSYA ACMA HATASI! DosyaIslemleri.DosyaOku > Sistem Exception " + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);

                return null;
            }
        }


        /// <summary>
        /// Writes each entry's text on its own line, replacing the file's contents. Nothing is
        /// encrypted, so the fourth entry must be passed already encrypted for ReadFile() to read
        /// it back.
        /// </summary>
        public void WriteFile(ArrayList list)
        {
            try
            {

                // FileMode.Truncate empties the existing file first; a missing file throws and is
                // logged.
                fs = new FileStream(DosyaAdresi, FileMode.Truncate);
                sw = new StreamWriter(fs);

                for (int i = 0; i < list.Count; i++)
                {
                    sw.WriteLine(list[i]);
                }
                fs.Flush();
                // The lines reach the file when sw.Close flushes the writer, which also closes fs.
                sw.Close();
                fs.Close();
            }
            catch (System.Exception e)
            {
                string strError = "DOSYA YAZMA HATASI! DosyaIslemleri.DosyayaYaz > Sistem Exception " + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
            }
        }

        /// <summary>
        /// Works like ReadFile() but on any path, and every entry is returned as stored.
        /// </summary>
        public ArrayList ReadFile(string DosyaAdi)
        {

            try
            {
                fs = new FileStream(DosyaAdi, FileMode.Open);
                sr = new StreamReader(fs);
                ArrayList list = new ArrayList();
                while (!(sr.EndOfStream))
                {
                    list.Add(sr.ReadLine());
                }
                sr.Close();
                fs.Close();

                return list;
            }
            catch (System.Exception e)
            {
                string strError = "DOSYA ACMA HATASI! DosyaIslemleri.DosyaOku > Sistem Exception " + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);

                return null;
            }
        }

        /// <summary>
        /// FileMode.Truncate needs DosyaAdi to exist; on a missing file it throws, the error is
        /// logged, and nothing is created.
        /// </summary>
        public void WriteFile(string DosyaAdi, ArrayList list)
        {

            try
            {

                fs = new FileStream(DosyaAdi, FileMode.Truncate);
                sw = new StreamWriter(fs);

                for (int i = 0; i < list.Count; i++)
                {
                    sw.WriteLine(list[i]);
                }
                fs.Flush();
                sw.Close();
                fs.Close();
            }
            catch (System.Exception e)
            {
                string strError = "DOSYA YAZMA HATASI! DosyaIslemleri.DosyayaYaz > Sistem Exception " + DateTime.Now + "=>" +
                     " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
            }
        }

        /// <summary>
        /// An empty or missing file throws at list[0] or at the open and returns "", so a failure
        /// looks the same as an empty first line.
        /// </summary>
        public string ReadFirstLine()
        {
            try
            {
                fs = new FileStream(DosyaAdresi, FileMode.Open);
                sr = new StreamReader(fs);
                ArrayList list = new ArrayList();
                while (!(sr.EndOfStream))
                {
                    list.Add(sr.ReadLine());
                }
                sr.Close();
                fs.Close();
                return list[0].ToString();
            }
            catch (System.Exception e)
            {
                string strError = "DOSYA ACMA HATASI! DosyaIslemleri.DosyaOku2 > Sistem Exception " + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);

                return "";
            }
        }

        /// <summary>
        /// Leaves DosyaAdi as an empty file: File.Delete does nothing when the file is absent, then
        /// AppendText creates it and Close releases it. A missing folder or a file held open
        /// elsewhere throws, and the error is logged.
        /// </summary>
        public void DosyaSil(string DosyaAdi)
        {
            try
            {
                File.Delete(DosyaAdi);
                File.AppendText(DosyaAdi).Close();
            }
            catch (System.Exception e)
            {
                string strError = "DOSYA SILME HATASI! DosyaIslemleri.DosyaSil > Sistem Exception " + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
            }
        }
        /// <summary>
        /// Same delete-and-recreate on the bound path, so the next ReadFile() returns an empty
        /// list.
        /// </summary>
        public void DosyaSil()
        {
            try
            {
                File.Delete(DosyaAdresi);
                File.AppendText(DosyaAdresi).Close();
            }
            catch (System.Exception e)
            {
                string strError = "DOSYA SILME HATASI! DosyaIslemleri.DosyaSil > Sistem Exception " + DateTime.Now + "=>" +
                      " X > " + e.Message + "=>" + " -----------------------" + Environment.NewLine;
                System.IO.File.AppendAllText(@"C://ACI8000//ERR.txt", strError);
            }
        }
        /// <summary>
        /// Decodes the Base64 line, decrypts it with TripleDES in ECB mode with PKCS7 padding under
        /// the MD5 hash of CryptKey's UTF-8 bytes, and returns the plaintext as UTF-8. Stored
        /// values must have been encrypted the same way. The 16-byte MD5 result serves as a
        /// two-part TripleDES key, and ECB uses no IV.
        /// </summary>
        private string DosyaOkuveCoz(string message)
        {
            bool useHashing = true;
            byte[] keyArray;

            // The input is the Base64 line passed in by ReadFile. A malformed string
            // would throw FormatException, and a wrong key or corrupt padding would throw
            // CryptographicException, both uncaught here and raised to ReadFile's catch.
            byte[] toEncryptArray = Convert.FromBase64String(message);
            if (useHashing)
            {
                MD5CryptoServiceProvider hashmd5 = new MD5CryptoServiceProvider();
                keyArray = hashmd5.ComputeHash(UTF8Encoding.UTF8.GetBytes(CryptKey));
                hashmd5.Clear();
            }
            else
                keyArray = UTF8Encoding.UTF8.GetBytes(CryptKey);

            TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
            tdes.Key = keyArray;
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;

            ICryptoTransform cTransform = tdes.CreateDecryptor();
            // TransformFinalBlock decrypts the whole buffer in one call and strips the padding;
            // the ciphertext length must be a multiple of the 8-byte block.
            byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            tdes.Clear();
            return UTF8Encoding.UTF8.GetString(resultArray);
        }
    }
}
