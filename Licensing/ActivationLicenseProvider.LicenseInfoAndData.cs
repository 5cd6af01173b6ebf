/*
 * Declares the two data holders that the provider and its checkers pass around. LicenseInfo keeps
 * dates, counters (trial days, activation count and limit), ticks, version, hash and the network
 * and session ids; Load fills it from a path with a key and signature, Serialize turns it back
 * into text with the same pair, and Parse and Assign fill it from text or another object.
 * LicenseData holds the decoded fields of a signed license as numbered flags, numbers and texts
 * plus a Hashtable of named values; Load reads it from bytes through ReadBlock, IsValidData and
 * Verify check the bytes, and GetBool, GetInt and GetString read values by name. The static
 * SigningKey is one RsaKey shared by every LicenseData.
 */
using System.Runtime.CompilerServices;

namespace Licensing
{
    internal partial class ActivationLicenseProvider
    {
        /// <summary>
        /// A class, so every holder of a reference sees the same fields; the checkers keep their
        /// LicenseInfo reference and see later changes to it.
        /// </summary>
        internal class LicenseInfo
        {
            /// <summary>
            /// DateTime fields start at DateTime.MinValue until Load, Parse or Assign sets them, so
            /// a check against them must not treat MinValue as a real date.
            /// </summary>
            internal System.DateTime IssueDate;
            internal System.DateTime StartDate;
            internal System.DateTime ExpirationDate;
            internal int TrialDays;
            internal int ActivationCount;
            internal int MaxActivations;
            /// <summary>
            /// Kept as ulong, so it can hold DateTime.Ticks values, which are never negative.
            /// </summary>
            internal ulong Ticks;
            internal int Version;
            internal string LicenseHash;
            internal bool IsLocal;
            internal string NetworkId;
            internal string SessionId;
            /// <summary>
            /// Private, so only LicenseInfo's own methods read or change the unparsed text.
            /// </summary>
            private string rawData;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LicenseInfo()
            {
            }

            /// <summary>
            /// Load and Serialize take the same key and signature parameters; text written with one
            /// pair is meant to be loaded with that same pair.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool Load(string path, byte[] key, byte[] signature)
            {
                try
                {
                    byte[] encrypted = System.Convert.FromBase64String(System.IO.File.ReadAllText(path));
                    using (System.Security.Cryptography.SymmetricAlgorithm cipher = Protection.SharedHelpers.CreateCipher())
                        Parse(System.Text.Encoding.UTF8.GetString(cipher.CreateDecryptor(key, signature).TransformFinalBlock(encrypted, 0, encrypted.Length)));
                    return true;
                }
                catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException || e is System.FormatException || e is System.OverflowException || e is System.ArgumentException || e is System.Security.Cryptography.CryptographicException)
                {
                    return false;
                }
            }

            /// <summary>
            /// Typed lookups by name; all three take a string key, so a misspelt name reaches the
            /// same lookup without any compile-time error.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool GetBool(string name)
            {
                return GetULong(name) != 0ul;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal int GetInt(string name)
            {
                return (int)GetULong(name);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal ulong GetULong(string name)
            {
                // The last line "name=number" of rawData; absent or not a number gives 0.
                System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(rawData ?? "", "^" + System.Text.RegularExpressions.Regex.Escape(name) + "=(.*?)\r?$", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.RightToLeft);
                ulong value;
                return match.Success && ulong.TryParse(match.Groups[1].Value, out value) ? value : 0ul;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string Serialize(byte[] key, byte[] signature)
            {
                // Every field as a name=value line (dates as ticks, bools as 1 or 0), then the lines of
                // rawData whose names are not fields.
                System.Text.StringBuilder text = new System.Text.StringBuilder();
                foreach (System.Reflection.FieldInfo field in typeof(LicenseInfo).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                {
                    object value = field.GetValue(this);
                    if (field.Name != "rawData")
                        text.Append(field.Name).Append('=').Append(value is System.DateTime ? ((System.DateTime)value).Ticks : value is bool ? ((bool)value ? 1 : 0) : value).Append('\n');
                }
                foreach (string line in (rawData ?? "").Split('\n'))
                    if (line.IndexOf('=') > 0 && typeof(LicenseInfo).GetField(line.Substring(0, line.IndexOf('=')), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) == null)
                        text.Append(line).Append('\n');
                byte[] plain = System.Text.Encoding.UTF8.GetBytes(text.ToString());
                using (System.Security.Cryptography.SymmetricAlgorithm cipher = Protection.SharedHelpers.CreateCipher())
                    return System.Convert.ToBase64String(cipher.CreateEncryptor(key, signature).TransformFinalBlock(plain, 0, plain.Length));
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Parse(string text)
            {
                // Throws FormatException for a line that is not name=value or a value of the wrong form.
                rawData = text;
                foreach (string line in (text ?? "").Split('\n'))
                {
                    int split = line.IndexOf('=');
                    if (split <= 0 && line.Length > 0)
                        throw new System.FormatException("Not a name=value line.");
                    System.Reflection.FieldInfo field = split > 0 ? typeof(LicenseInfo).GetField(line.Substring(0, split), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic) : null;
                    string value = line.Substring(split + 1).TrimEnd('\r');
                    if (field == null || field.Name == "rawData")
                        continue;
                    if (field.FieldType == typeof(System.DateTime))
                        field.SetValue(this, new System.DateTime(long.Parse(value)));
                    else if (field.FieldType == typeof(bool))
                        field.SetValue(this, value == "1");
                    else
                        field.SetValue(this, value.Length == 0 && field.FieldType == typeof(string) ? null : System.Convert.ChangeType(value, field.FieldType, System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            /// <summary>
            /// Takes object, so the source has to be cast inside and any type can be passed without
            /// a compile error.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Assign(object source)
            {
                LicenseInfo other = source as LicenseInfo;
                if (other != null)
                    foreach (System.Reflection.FieldInfo field in typeof(LicenseInfo).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic))
                        field.SetValue(this, field.GetValue(other));
            }

            static LicenseInfo() => Protection.SharedHelpers.RunSharedSetup();
        }

        /// <summary>
        /// The fields that the runtime reads: Text01 the licensee; Flag01 locks the licence to the
        /// machine id in Text02; Flag02 makes it a trial of Number01 days; Flag03 makes it expire
        /// at Date01; Flag04 asks for online activation and Flag05 for a network session, held
        /// every Number02 seconds; Flag10 marks a demo and Flag11 a blocked licence; Flag06 to
        /// Flag09 start AssemblyCheck, InstanceCheck, ExpirationCheck and IntegrityCheck, which
        /// run every Number04 seconds and give up after Number05 failures in a row.
        /// </summary>
        internal class LicenseData
        {
            internal string Text01;
            /// <summary>
            /// ArrayList holds object items, so every read needs a cast and a wrong element type
            /// fails only at run time.
            /// </summary>
            internal System.Collections.ArrayList Items;
            internal bool Flag01;
            internal bool Flag02;
            internal bool Flag03;
            internal bool Flag04;
            internal bool Flag05;
            internal string Text02;
            internal string Text03;
            internal bool Flag06;
            internal bool Flag07;
            internal bool Flag08;
            internal bool Flag09;
            internal bool Flag10;
            internal bool Flag11;
            internal bool Flag12;
            internal bool Flag13;
            internal bool Flag14;
            internal string Text04;
            internal bool Flag15;
            internal bool Flag16;
            internal bool Flag17;
            internal string Text05;
            internal bool Flag18;
            /// <summary>
            /// Number fields are int and start at 0; Date01 starts at DateTime.MinValue like the
            /// LicenseInfo dates.
            /// </summary>
            internal int Number01;
            internal string Text06;
            internal int Number02;
            internal int Number03;
            internal bool Flag19;
            internal bool Flag20;
            internal int Number04;
            internal bool Flag21;
            internal System.DateTime Date01;
            internal bool Flag22;
            internal int Number05;
            internal bool Flag23;
            internal int Number06;
            internal bool Flag24;
            internal int Number07;
            internal bool Flag25;
            internal int Number08;
            internal bool Flag26;
            internal bool Flag27;
            internal bool Flag28;
            internal bool Flag29;
            internal bool Flag30;
            internal bool Flag31;
            internal bool Flag32;
            internal bool Flag33;
            internal bool Flag34;
            internal bool Flag35;
            internal bool Flag36;
            internal bool Flag37;
            internal bool Flag38;
            internal bool Flag39;
            internal bool Flag40;
            internal bool Flag41;
            internal bool Flag42;
            internal string Text07;
            internal string Text08;
            internal string Text09;
            internal string Text10;
            internal string Text11;
            internal string Text12;
            internal string Text13;
            internal string Text14;
            internal string Text15;
            internal string Text16;
            internal string Text17;
            internal bool Flag43;
            internal int Number09;
            internal string Text18;
            internal string Text19;
            /// <summary>
            /// A Hashtable indexer returns null for a missing name instead of throwing, so the
            /// typed getters below meet null for any name the license does not carry.
            /// </summary>
            internal System.Collections.Hashtable Values;
            /// <summary>
            /// Static, so one RsaKey serves every LicenseData and replacing it affects all of them
            /// at once.
            /// </summary>
            internal static ActivationLicenseProvider.RsaKey SigningKey;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LicenseData()
            {
            }

            /// <summary>
            /// Fills this instance from the license bytes and reports success as bool instead of
            /// throwing.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool Load(byte[] data)
            {
                // The body holds the fields in declaration order (metadata token order) in BinaryWriter
                // forms: DateTime as ticks, Items as a count and strings, Values as a count and name/value
                // string pairs. A body that is short, malformed or longer than its fields is refused.
                if (!IsValidData(data) || !Verify(data))
                    return false;
                int position = 0;
                System.Reflection.FieldInfo[] fields = typeof(LicenseData).GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                System.Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
                try
                {
                    using (System.IO.BinaryReader reader = new System.IO.BinaryReader(new System.IO.MemoryStream(ReadBlock(ref position, data)), System.Text.Encoding.UTF8))
                    {
                        foreach (System.Reflection.FieldInfo field in fields)
                        {
                            if (field.FieldType == typeof(string))
                                field.SetValue(this, reader.ReadString());
                            else if (field.FieldType == typeof(bool))
                                field.SetValue(this, reader.ReadBoolean());
                            else if (field.FieldType == typeof(int))
                                field.SetValue(this, reader.ReadInt32());
                            else if (field.FieldType == typeof(System.DateTime))
                                field.SetValue(this, new System.DateTime(reader.ReadInt64()));
                            else if (field.FieldType == typeof(System.Collections.ArrayList))
                            {
                                Items = new System.Collections.ArrayList();
                                for (int count = reader.ReadInt32(); count > 0; count--)
                                    Items.Add(reader.ReadString());
                            }
                            else
                            {
                                Values = new System.Collections.Hashtable();
                                for (int count = reader.ReadInt32(); count > 0; count--)
                                    Values.Add(reader.ReadString(), reader.ReadString());
                            }
                        }
                        return reader.BaseStream.Position == reader.BaseStream.Length;
                    }
                }
                catch (System.Exception e) when (e is System.IO.IOException || e is System.FormatException || e is System.ArgumentException)
                {
                    return false;
                }
            }

            /// <summary>
            /// position is passed by ref and moves past each block it reads, so successive calls
            /// walk the byte array from front to back in order.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static byte[] ReadBlock(ref int position, byte[] data)
            {
                if (data == null || position < 0 || data.Length - position < 4)
                    return null;
                int length = data[position] | data[position + 1] << 8 | data[position + 2] << 16 | data[position + 3] << 24;
                if (length < 0 || length > data.Length - position - 4)
                    return null;
                byte[] block = new byte[length];
                System.Buffer.BlockCopy(data, position + 4, block, 0, length);
                position += 4 + length;
                return block;
            }

            /// <summary>
            /// Static, so the bytes can be checked before any LicenseData object is created; Verify
            /// is the instance counterpart.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsValidData(byte[] data)
            {
                int position = 0;
                return ReadBlock(ref position, data) != null && ReadBlock(ref position, data) != null && position == data.Length;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool Verify(byte[] data)
            {
                int position = 0;
                byte[] body = ReadBlock(ref position, data);
                byte[] signature = ReadBlock(ref position, data);
                return SigningKey != null && body != null && signature != null && VerifySignature(SigningKey, body, signature);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool GetBool(string name)
            {
                string value = GetString(name);
                return value == "1" || string.Equals(value, "true", System.StringComparison.OrdinalIgnoreCase);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal int GetInt(string name)
            {
                int value;
                return int.TryParse(GetString(name), out value) ? value : 0;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string GetString(string name)
            {
                return Values == null ? null : Values[name] as string;
            }

            /// <summary>
            /// Runs the same two calls that begin the other static constructors before any static
            /// member of LicenseData is used.
            /// </summary>
            static LicenseData()
            {
                Protection.SharedHelpers.RunSharedSetup();
                Protection.SetupHooks.TriggerSetup();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsPrimaryGuardActive()
            {
                return true;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsSecondaryGuardActive()
            {
                return true;
            }
        }
    }
}
