/*
 * Holds shared static helpers. One reads a whole file into memory. Two run data through a fixed
 * symmetric cipher, one decrypting raw bytes and one encrypting text to Base64. One finds an
 * assembly's file path by trying several sources in turn. The rest are stubs that return null,
 * fixed bytes or fixed booleans, plus a marker attribute whose static constructor, like those in
 * the other classes, calls RunSharedSetup.
 */
namespace Protection
{
    using System;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.ServiceModel;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using System.Security.Cryptography;
    using System.Text;

    partial class SharedHelpers
    {

        #region ROOT生成類加密/解密

        /// <summary>
        /// Reads the whole file into a buffer the size of the file. The read-only open with
        /// FileShare.Read lets other readers keep the file open at the same time.
        /// </summary>
        internal static byte[] ReadAllBytes(string filePath)
        {
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                int index = 0;
                int num = (int)fileStream.Length;
                byte[] array = new byte[num];
                
                int count;
                // One Read call may return fewer bytes than asked for, so the loop keeps reading.
                // For a 10-byte file read as 6 and then 4 bytes, index goes 0, 6, 10 and num goes
                // 10, 4, 0. A file that ends before its length (cut short while read) throws.
                for (; num > 0; num -= count)
                {
                  
                        count = fileStream.Read(array, index, num);
                    if (count == 0)
                        throw new EndOfStreamException();
                    index += count;
                }

                return array;
            }
        }

        /// <summary>
        /// Decrypts raw cipher bytes, not Base64 text, with the algorithm from CreateCipher, and
        /// returns the plain bytes.
        /// </summary>
        static byte[] DecryptBytes(byte[] encryptedBytes)
        {

            MemoryStream ms = new MemoryStream();

            SymmetricAlgorithm sma = CreateCipher();

            // The key is 32 bytes and the IV 16 bytes. The algorithm must accept these sizes, or
            // setting them throws.
            sma.Key = new byte[32];
            sma.IV = new byte[16];

            CryptoStream decStream = new CryptoStream(ms,
               sma.CreateDecryptor(),
               CryptoStreamMode.Write);
            decStream.Write(encryptedBytes, 0,encryptedBytes.Length);
            // Closing the stream flushes the final block into ms. Without it the last block would
            // be missing from the result.
            decStream.Close();

            // MemoryStream.ToArray still works after the stream is closed, so the result can be
            // read here.
            return ms.ToArray();
        }

        /// <summary>
        /// This and the following instance methods up to NNDJFFCOAHBCBKIMPJDFBLHOOIGDEDONKIDD
        /// always return null.
        /// </summary>
        byte[] ACOCDLMGJCHBPOOCIAFGAHGBCHAGJFCIFKNE()
        {
            {
                return null;
            }
        }


        byte[] ECHEPBGELKKPBDOIFICCOKOLKMMIIONMHMGM()
        {
            {
                return null;
            }
        }



        byte[] HHAIFJLLEKOCJHIEHMNKGHEIFGDLBKMJMJJB()
        {
            {
                return null;
            }

        }


        byte[] LKDNBJDCBCLPDOIKBGCKDBLKCHGIGJGLPMLH()
        {
            {
                return null;
            }
        }


        byte[] OGJLFIDNCJIACMLOEDPKPJBCMMLEEIGGPONN()
        {
            {
                return null;
            }
        }


        byte[] JMICCOEGLAHLCBAICHNDJLDDKMHCKIIGLIDD()
        {
            {
                return null;
            }
        }


        internal byte[] EMABJLPEGOMCPGFEOCJOGINIKPFPEFKNMHNH()
        {
            {
                return null;
            }
        }


        internal byte[] DMNHHAJLHDNGDLAEDKOEFBJKBMLCOEBJDKNK()
        {
            {
                return null;
            }
        }
               
        internal byte[] HDMFCPCHKMANHJMNOGHJAIFKHBBCNPLEGLNE()
        {
            {
                return null;
            }
        }

        
        internal byte[] NNDJFFCOAHBCBKIMPJDFBLHOOIGDEDONKIDD()
        {
            {
                return null;
            }
        }
      
        /// <summary>
        /// Both branches return the same two bytes, so the result is { 1, 2 } whatever the string
        /// holds. The same holds for the next method.
        /// </summary>
        internal byte[] LEBCHCDOABLMDDNNHLONIOMAIGCJNADIHMIL()
        {
            string m = "{11111-22222-60001-00001}";
            if (m.Length > 0)
            {
                return new byte[] { 1, 2 };
            }
            else
            {
                return new byte[] { 1, 2 };
            }
        }

        internal byte[] GCFCEIHOIDKPMIFMLKBBNFPMHBJLPIIHOMIG()
        {
            string m = "{11111-22222-60001-00002}";
            if (m.Length > 0)
            {
                return new byte[] { 1, 2 };
            }
            else
            {
                return new byte[] { 1, 2 };
            }
        }
        #endregion

        //用來取得 檔案位址
        internal static object GetAssemblyPath(object assembly)
        {

            // Each attempt sits in its own try block, so an exception from one source, such as a
            // cast failure or a null CodeBase, moves on to the next one.
            try
            {
                if (File.Exists(((System.Reflection.Assembly)assembly).Location))
                    return ((System.Reflection.Assembly)assembly).Location;
            }
            catch { }

            try
            {
                if (File.Exists(((System.Reflection.Assembly)assembly).GetName().CodeBase.ToString().Replace(@"file:///", "")))
                    return ((System.Reflection.Assembly)assembly).GetName().CodeBase.ToString().Replace(@"file:///", "");
            }
            catch { }

            try
            {
                // Reads a property named Location through reflection, so an object that is not an
                // Assembly but has such a property can still give a path.
                if (File.Exists(assembly.GetType().GetProperty("Location").GetValue(assembly, null).ToString()))
                    return assembly.GetType().GetProperty("Location").GetValue(assembly, null).ToString();
            }
            catch { }

            // An empty string means none of the three sources named an existing file.
            return "";
        }

        /// <summary>
        /// Encodes plainValue as UTF-16 bytes, so "ab" becomes 4 bytes. It then encrypts them with
        /// the same algorithm factory as the decryptor and returns the cipher bytes as a Base64
        /// string.
        /// </summary>
        internal static string EncryptToBase64(string plainValue, string plainKey)
        {
          
                byte[] plainByte = Encoding.Unicode.GetBytes(plainValue);
                
                // The key is a fresh 32-byte array. Only the IV depends on plainKey, through
                // DeriveIV applied to plainKey's UTF-16 bytes.
                byte[] cipherkey = new byte[32];

                byte[] cipherIV = DeriveIV(Encoding.Unicode.GetBytes(plainKey));


                MemoryStream ms = new MemoryStream();

                SymmetricAlgorithm sma = CreateCipher();



                sma.Key = cipherkey;
                sma.IV = cipherIV;


                CryptoStream encStream = new CryptoStream(ms,
                   sma.CreateEncryptor(),
                   CryptoStreamMode.Write);
                encStream.Write(plainByte, 0, plainByte.Length);
                // Closing the stream writes the final block before ms is read.
                encStream.Close();

                return Convert.ToBase64String(ms.ToArray());
            
        }

        /// <summary>
        /// These eight methods take no input and always return the same values: ivq, ivy, ivz and
        /// iwa return true, and ivr, iwb, iwc and iwd return false.
        /// </summary>
        internal static bool ivq()
        {
            return true;
        }

        internal static bool ivr()
        {
            return false;
        }

        internal static bool ivy()
        {
            return true;
        }

        internal static bool iwb()
        {
            return false;
        }

        internal static bool ivz()
        {
            return true;
        }

        internal static bool iwc()
        {
            return false;
        }

        internal static bool iwa()
        {
            return true;
        }

        internal static bool iwd()
        {
            return false;
        }

        /// <summary>
        /// An attribute class whose constructor accepts any object and ignores it. Its static
        /// constructor runs the shared setup routine first.
        /// </summary>
        internal class MarkerAttribute : Attribute
        {
            static MarkerAttribute()
            {
                RunSharedSetup();
            }

            /// <summary>
            /// NoInlining keeps this constructor a separate call. The constructor is marked with
            /// its own attribute type, with an array type of the nested generic class as the
            /// argument.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            [MarkerAttribute(typeof(Placeholder<object>[]))]
            public MarkerAttribute(object value)
            {
            }

            /// <summary>
            /// An empty nested generic class. Its static constructor runs the shared setup once for
            /// each closed type T that is used.
            /// </summary>
            internal class Placeholder<T>
            {
                static Placeholder()
                {
                    RunSharedSetup();
                }

                [MethodImpl(MethodImplOptions.NoInlining)]
                public Placeholder()
                {
                }
            }
        }
    }
}
