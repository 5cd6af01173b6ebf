using System.Runtime.CompilerServices;

namespace Licensing
{
    [System.ComponentModel.DesignTimeVisible(false)]
    internal partial class ActivationLicenseProvider : System.ComponentModel.LicenseProvider
    {
        private const int DefaultSeed = 1718264361;
        /// <summary>
        /// Equals 1/2^31 (1/2147483648), so any value from 0 to int.MaxValue times this scale falls
        /// in [0, 1); for example 1073741824 times the scale is exactly 0.5, and int.MaxValue gives
        /// a value just below 1.
        /// </summary>
        private const double IntToDoubleScale = 4.656612873077393e-10;
        /// <summary>
        /// Equals 1/2^32, the same mapping over the whole uint range: 2147483648u times this scale
        /// is 0.5 and uint.MaxValue gives a value just below 1, so no uint ever maps to 1.0.
        /// </summary>
        private const double UIntToDoubleScale = 2.3283064365386963e-10;
        /// <summary>
        /// Fixed starting values for three of the four generator state words (randomY, randomZ,
        /// randomW); only randomX has no constant of its own here.
        /// </summary>
        private const uint SeedY = 842502087u;
        private const uint SeedZ = 3579807591u;
        private const uint SeedW = 273326509u;
        /// <summary>
        /// Bit30 is 2^30 and Bit31 is 2^31, the top bit of a uint; a value ANDed with Bit31 is
        /// nonzero only when that top bit is set, e.g. 3000000000u &amp; Bit31 is nonzero while
        /// 2000000000u &amp; Bit31 is zero.
        /// </summary>
        private const uint Bit30 = 1073741824u;
        private const uint Bit31 = 2147483648u;
        /// <summary>
        /// Check modes and stage numbers are plain uint codes; the two modes differ (1 and 2) and
        /// the four stages run 1 to 4, so any code that compares or stores them must keep these
        /// exact values.
        /// </summary>
        private const uint CheckModeLocal = 1u;
        private const uint CheckModeNetwork = 2u;
        private const uint StageOne = 1u;
        private const uint StageTwo = 2u;
        private const uint StageThree = 3u;
        private const uint StageFour = 4u;

        /// <summary>
        /// Lock objects shared by every instance and by the nested checker classes, which is why
        /// they are internal; code that ever needs both must always take them in the same order, or
        /// two threads can block each other.
        /// </summary>
        internal static object SyncRoot = new object();
        internal static object SecondarySyncRoot = new object();
        /// <summary>
        /// SortedList keeps its keys in order and Add throws ArgumentException for a key already
        /// present, so code that may revisit a key has to use the indexer or test ContainsKey
        /// first.
        /// </summary>
        private static System.Collections.SortedList primaryCache = new System.Collections.SortedList();
        private static System.Collections.SortedList secondaryCache = new System.Collections.SortedList();
        /// <summary>
        /// Static rather than per instance, so a second provider instance sees that setup or a
        /// check is already in progress.
        /// </summary>
        private static bool isInitialized = false;
        private static bool isChecking = false;
        /// <summary>
        /// Starts as an empty array rather than null, so Length tests work before any data is
        /// assigned.
        /// </summary>
        internal static byte[] EmbeddedData = new byte[0];
        /// <summary>
        /// Per-instance generator state: each ActivationLicenseProvider object has its own four
        /// words, so two instances do not share one sequence.
        /// </summary>
        private uint randomX;
        private uint randomY;
        private uint randomZ;
        private uint randomW;
        private uint bitBuffer;
        private uint bitMask;
        /// <summary>
        /// Sized 32 and 16 bytes, which match a 256-bit key and a 128-bit block IV; any key or IV
        /// assigned later must keep these lengths for a cipher that expects them.
        /// </summary>
        internal static byte[] EncryptionKey = new byte[32];
        internal static byte[] EncryptionVector = new byte[16];
        internal static string ServiceAddress = "";
        internal static string SecondaryAddress = "";
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so OnCheckTimerElapsed can
        /// run at the same time as UI code and the static fields it reads are shared with that
        /// code.
        /// </summary>
        private static System.Timers.Timer checkTimer;
        private static System.DateTime lastCheckTime;
        private static byte[] cachedResponse = new byte[0];
        /// <summary>
        /// Status flags that match the six ref parameters of EvaluateState (activated, demo,
        /// blocked, expired, valid, trial); stateLock is the lock object declared alongside them.
        /// </summary>
        private static bool isLicenseValid = false;
        private static string licenseMessage = string.Empty;
        private static string hardwareId = string.Empty;
        private static string machineName = string.Empty;
        private static string userName = string.Empty;
        private static bool isTrial = false;
        private static bool isExpired = false;
        private static object stateLock = new object();
        private static bool isDemo = false;
        private static bool isBlocked = false;
        /// <summary>
        /// Filled from DriveInfo objects; DriveInfo members such as VolumeLabel or TotalSize throw
        /// IOException when IsReady is false, which is why IsDriveReady exists beside the list.
        /// </summary>
        private static System.Collections.Generic.List<System.IO.DriveInfo> removableDrives = new System.Collections.Generic.List<System.IO.DriveInfo>();
        /// <summary>
        /// IsActivated starts false and ActivationState starts at -1, not 0, until something
        /// assigns them.
        /// </summary>
        internal static bool IsActivated = false;
        internal static int ActivationState = -1;
        /// <summary>
        /// Stays null until a license has been loaded, so readers must test for null before using
        /// it.
        /// </summary>
        internal static ActivationLicenseProvider.LicenseData CurrentLicense = null;
        private static string cachedKey = null;
        internal static string LicenseFilePath = "";
        internal static string LicenseKeyText = "";
        /// <summary>
        /// Each identifier has its own Loaded flag instead of testing for an empty string, so an
        /// identifier that really comes back empty still counts as read and its query need not be
        /// run again.
        /// </summary>
        private static string processorId = "";
        private static bool processorIdLoaded = false;
        private static string biosId = "";
        private static bool biosIdLoaded = false;
        private static string boardId = "";
        private static bool boardIdLoaded = false;
        private static string diskId = "";
        private static bool diskIdLoaded = false;
        /// <summary>
        /// Per-drive caches; a Hashtable lookup of a missing key returns null rather than throwing,
        /// so a null result means that drive has not been read yet.
        /// </summary>
        private static System.Collections.Hashtable diskIdCache = new System.Collections.Hashtable();
        private static string macAddress = "";
        private static bool macAddressLoaded = false;
        private static string videoId = "";
        private static bool videoIdLoaded = false;
        private static string windowsId = "";
        private static bool windowsIdLoaded = false;
        private static System.Collections.Hashtable volumeIdCache = new System.Collections.Hashtable();
        private static string computerId = "";
        private static bool computerIdLoaded = false;
        /// <summary>
        /// The combined fingerprint is cached the same way as the single identifiers, with its own
        /// Loaded flag.
        /// </summary>
        private static string fingerprint = "";
        private static bool fingerprintLoaded = false;

        /// <summary>
        /// Passing false for enable stops mouse and keyboard input reaching that window and its
        /// children until it is called again with true.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "EnableWindow")]
        internal static extern bool EnableWindow(System.IntPtr windowHandle, bool enable);

        /// <summary>
        /// With IntPtr.Zero as module it writes the path of the current process's executable into
        /// fileName; size must not exceed the StringBuilder capacity, and the return value is the
        /// number of characters copied, 0 on failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", SetLastError = true)]
        public static extern uint GetModuleFileName([System.Runtime.InteropServices.In] System.IntPtr module, [System.Runtime.InteropServices.Out] System.Text.StringBuilder fileName, [System.Runtime.InteropServices.In] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U4)] int size);

        /// <summary>
        /// Ends the process at once with exitCode; no finally blocks, finalizers or ApplicationExit
        /// handlers run after it.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "TerminateProcess", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        internal static extern bool TerminateProcess(System.IntPtr process, int exitCode);

        /// <summary>
        /// Returns a pseudo-handle for the calling process that is valid only inside this process
        /// and needs no CloseHandle.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetCurrentProcess", CharSet = System.Runtime.InteropServices.CharSet.Ansi, SetLastError = true)]
        internal static extern System.IntPtr GetCurrentProcess();

        /// <summary>
        /// These kernel32 imports carry file handles as uint; CreateFile reports failure with
        /// INVALID_HANDLE_VALUE, which arrives here as 0xFFFFFFFF, so callers must test for that
        /// before reading or writing.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetFileSize", SetLastError = true)]
        private static extern uint GetFileSize(uint file, System.IntPtr fileSizeHigh);

        /// <summary>
        /// Returns nonzero on success and stores the count actually read in bytesRead, which can be
        /// less than bytesToRead at end of file.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "ReadFile", SetLastError = true)]
        private static extern uint ReadFile(uint file, byte[] buffer, uint bytesToRead, ref uint bytesRead, System.IntPtr overlapped);

        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "CreateFile", SetLastError = true)]
        private static extern uint CreateFile(string fileName, uint desiredAccess, uint shareMode, System.IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, System.IntPtr templateFile);

        /// <summary>
        /// A second import of the same CreateFile entry point that returns the handle as IntPtr
        /// instead of uint, for callers that work with pointer-sized handles.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CreateFile")]
        private static extern System.IntPtr CreateFileHandle(string fileName, uint desiredAccess, int shareMode, System.IntPtr securityAttributes, int creationDisposition, int flagsAndAttributes, System.IntPtr templateFile);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "WriteFile", SetLastError = true)]
        private static extern bool WriteFile(uint file, byte[] buffer, uint bytesToWrite, ref uint bytesWritten, System.IntPtr overlapped);

        /// <summary>
        /// Every handle obtained from the uint CreateFile import must be passed here once it is no
        /// longer needed, or it stays open until the process ends.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "CloseHandle", SetLastError = true)]
        private static extern bool CloseHandle(uint handle);

        /// <summary>
        /// The usual pattern calls it twice: first with a too-small buffer, which returns
        /// ERROR_BUFFER_OVERFLOW (111) and writes the needed size into bufferLength, then with a
        /// buffer of that size, which it fills with a linked list of AdapterInfo records.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("iphlpapi.dll", EntryPoint = "GetAdaptersInfo", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        internal static extern int GetAdaptersInfo(System.IntPtr adapterInfo, ref long bufferLength);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetTickSeed()
        {
            return System.Environment.TickCount;
        }

        /// <summary>
        /// BackgroundWorker handlers: DoWork runs on a pool thread, while RunWorkerCompleted is
        /// raised on the thread that started the worker when that thread has a WinForms
        /// synchronization context, so only the completed handler may touch controls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWorkerDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
        }

        /// <summary>
        /// Called by LicenseManager.Validate and LicenseManager.IsValid for types marked with
        /// LicenseProviderAttribute; a null result means no license, which Validate turns into a
        /// LicenseException and IsValid into false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override System.ComponentModel.License GetLicense(System.ComponentModel.LicenseContext context, System.Type type, object instance, bool allowExceptions)
        {
            // One check at a time; an accepted licence is kept per context and type, so a second
            // request is answered from primaryCache without finding and checking the licence again.
            string cacheKey = GetContextKey(context) + ":" + type.AssemblyQualifiedName;
            lock (SyncRoot)
            {
                if (primaryCache.ContainsKey(cacheKey))
                    return new ActivationLicenseProvider.ActivationLicense(this, (string)primaryCache[cacheKey]);
                if (isChecking)
                    return null;
                isChecking = true;
                try
                {
                    System.ComponentModel.License license = CreateLicense(context, type, instance, allowExceptions, true, true, true, LicenseKeyText, LicenseFilePath, null, false, false, true);
                    if (license != null)
                        primaryCache[cacheKey] = license.LicenseKey;
                    return license;
                }
                finally
                {
                    isChecking = false;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
            lock (SyncRoot)
            {
                if (isInitialized)
                    return;
                isInitialized = true;
                System.Windows.Forms.Application.ApplicationExit += OnApplicationExit;
                try
                {
                    new ActivationLicenseProvider.LicensedComponent();
                }
                catch (System.ComponentModel.LicenseException e)
                {
                    ShowError(e.Message);
                    System.Environment.Exit(1);
                }
            }
        }

        /// <summary>
        /// Paired helpers: text produced by EncodeValue is read back with DecodeValue, and text
        /// produced by EncryptString with DecryptString, so stored values must be read with the
        /// partner of the method that wrote them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string EncodeValue(string value)
        {
            return value == null ? null : System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(value));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string DecodeValue(string value)
        {
            return value == null ? null : System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(value));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string EncryptString(string value)
        {
            if (value == null)
                return null;
            byte[] plain = System.Text.Encoding.UTF8.GetBytes(value);
            using (System.Security.Cryptography.SymmetricAlgorithm cipher = Protection.SharedHelpers.CreateCipher())
                return System.Convert.ToBase64String(cipher.CreateEncryptor(EncryptionKey, EncryptionVector).TransformFinalBlock(plain, 0, plain.Length));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string DecryptString(string value)
        {
            if (value == null)
                return null;
            byte[] encrypted = System.Convert.FromBase64String(value);
            using (System.Security.Cryptography.SymmetricAlgorithm cipher = Protection.SharedHelpers.CreateCipher())
                return System.Text.Encoding.UTF8.GetString(cipher.CreateDecryptor(EncryptionKey, EncryptionVector).TransformFinalBlock(encrypted, 0, encrypted.Length));
        }

        /// <summary>
        /// LicenseContext tells design time from run time through its UsageMode, which lets one
        /// type yield different keys in the designer and in the running program.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetContextKey(System.ComponentModel.LicenseContext context)
        {
            return (context == null ? System.ComponentModel.LicenseUsageMode.Runtime : context.UsageMode).ToString();
        }

        /// <summary>
        /// Reseed and the Next methods are instance members working on randomX to randomW, so they
        /// affect only this provider object's sequence.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void Reseed(int seed)
        {
            randomX = (uint)seed;
            randomY = SeedY;
            randomZ = SeedZ;
            randomW = SeedW;
            ResetState();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int NextInt()
        {
            int value;
            do
                value = NextPositiveInt();
            while (value == int.MaxValue);
            return value;
        }

        /// <summary>
        /// Modelled on System.Random's signatures: NextIntBelow takes an exclusive upper bound,
        /// NextIntInRange a lower and upper bound, and NextDouble uses the scale constants above to
        /// map integers into [0, 1).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int NextIntBelow(int maxValue)
        {
            if (maxValue < 0)
                throw new System.ArgumentOutOfRangeException("maxValue", maxValue, "maxValue must not be negative.");
            return (int)(NextDouble() * maxValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int NextIntInRange(int minValue, int maxValue)
        {
            if (minValue > maxValue)
                throw new System.ArgumentOutOfRangeException("minValue", minValue, "minValue must not be greater than maxValue.");
            return NextIntInRangeUnchecked(minValue, maxValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int NextIntInRangeUnchecked(int minValue, int maxValue)
        {
            return minValue + (int)(long)(UIntToDoubleScale * NextUInt() * ((long)maxValue - minValue));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal double NextDouble()
        {
            return IntToDoubleScale * NextPositiveInt();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void NextBytes(byte[] buffer)
        {
            for (int i = 0; i < buffer.Length; i += 4)
            {
                uint value = NextUInt();
                for (int j = i; j < buffer.Length && j < i + 4; j++, value >>= 8)
                    buffer[j] = (byte)value;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal uint NextUInt()
        {
            uint t = randomX ^ (randomX << 11);
            randomX = randomY;
            randomY = randomZ;
            randomZ = randomW;
            randomW = randomW ^ (randomW >> 19) ^ t ^ (t >> 8);
            return randomW;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int NextPositiveInt()
        {
            return (int)(NextUInt() & int.MaxValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool NextBool()
        {
            if (bitMask == 0)
            {
                bitBuffer = NextUInt();
                bitMask = Bit31;
            }
            bool value = (bitBuffer & bitMask) != 0;
            bitMask >>= 1;
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetState()
        {
            bitBuffer = 0;
            bitMask = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnCheckTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lastCheckTime = System.DateTime.Now;
            AssemblyCheck.Current?.OnTimer(null);
            InstanceCheck.Current?.OnTimer(null);
            ExpirationCheck.Current?.OnTimer(null);
            IntegrityCheck.Current?.OnTimer(null);
        }

        /// <summary>
        /// Compares count bytes of first starting at firstOffset with count bytes of second
        /// starting at secondOffset; both ranges must lie inside their arrays.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CompareBytes(byte[] first, byte[] second, int firstOffset, int secondOffset, int count)
        {
            if (first == null || second == null || count < 0 || firstOffset < 0 || secondOffset < 0
                || firstOffset + count > first.Length || secondOffset + count > second.Length)
                return false;
            for (int i = 0; i < count; i++)
                if (first[firstOffset + i] != second[secondOffset + i])
                    return false;
            return true;
        }

        /// <summary>
        /// Both take a LicenseData, so the same helper pair serves CurrentLicense and any other
        /// loaded license.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ApplyLicense(ActivationLicenseProvider.LicenseData license)
        {
            StopChecks();
            CurrentLicense = license;
            IsActivated = true;
            int period = (license.Number04 > 0 ? license.Number04 : 60) * 1000;
            int limit = license.Number05 > 0 ? license.Number05 : 1;
            ActivationLicenseProvider.LicenseInfo info = new ActivationLicenseProvider.LicenseInfo();
            info.Ticks = (ulong)System.DateTime.Now.Ticks;
            if (license.Flag06)
            {
                AssemblyCheck.Current = new AssemblyCheck(license, System.Reflection.Assembly.GetEntryAssembly() ?? typeof(ActivationLicenseProvider).Assembly);
                AssemblyCheck.Current.Counter = new CheckCounter { Limit = limit };
                AssemblyCheck.Current.Timer = new System.Threading.Timer(AssemblyCheck.Current.OnTimer, null, period, period);
            }
            if (license.Flag07)
            {
                InstanceCheck.Current = new InstanceCheck(license, info, null, null, cachedResponse);
                InstanceCheck.Current.Counter = new CheckCounter { Limit = limit };
                InstanceCheck.Current.Timer = new System.Threading.Timer(InstanceCheck.Current.OnTimer, null, period, period);
            }
            if (license.Flag08)
            {
                ExpirationCheck.Current = new ExpirationCheck(license, info, null, null, cachedResponse);
                ExpirationCheck.Current.Counter = new CheckCounter { Limit = limit };
                ExpirationCheck.Current.Timer = new System.Threading.Timer(ExpirationCheck.Current.OnTimer, null, period, period);
            }
            if (license.Flag09)
            {
                IntegrityCheck.Current = new IntegrityCheck(license, info, null, null, cachedResponse);
                IntegrityCheck.Current.Counter = new CheckCounter { Limit = limit };
                IntegrityCheck.Current.Timer = new System.Threading.Timer(IntegrityCheck.Current.OnTimer, null, period, period);
            }
        }

        /// <summary>
        /// Counts one run of a periodic check: a pass resets the counter; Limit failures in a row
        /// clear the licence, show the message and end the program.
        /// </summary>
        private static void RecordCheck(ActivationLicenseProvider.CheckCounter counter, ActivationLicenseProvider.LicenseData license, bool passed, string message)
        {
            if (passed)
            {
                counter.Count = 0;
                return;
            }
            if (++counter.Count >= counter.Limit)
            {
                ClearLicense(license);
                ShowError(message);
                System.Environment.Exit(1);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ClearLicense(ActivationLicenseProvider.LicenseData license)
        {
            StopChecks();
            if (license == null || license == CurrentLicense)
            {
                CurrentLicense = null;
                IsActivated = false;
                primaryCache.Clear();
            }
        }

        /// <summary>
        /// result is passed by ref so the caller's variable receives whatever this method assigns;
        /// previousLicense lets the new license be judged against the one already in effect.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ValidateOnline(byte[] request, byte[] key, byte[] signature, ActivationLicenseProvider.LicenseData license, ActivationLicenseProvider.LicenseData previousLicense, ref Licensing.LicenseState result, bool silent)
        {
            string message;
            try
            {
                byte[] question = new byte[request.Length + 16];
                System.Buffer.BlockCopy(request, 0, question, 0, request.Length);
                byte[] challenge = new byte[16];
                new ActivationLicenseProvider().NextBytes(challenge);
                System.Buffer.BlockCopy(challenge, 0, question, request.Length, challenge.Length);
                byte[] answer = new ActivationLicenseProvider.ActivationClient(ServiceAddress).Activate(question);
                if (answer != null && license.Load(answer) && previousLicense != null && license.Text01 == previousLicense.Text01)
                {
                    result = Licensing.LicenseState.Activated;
                    return true;
                }
                message = "The activation service gave no valid licence for this licensee.";
            }
            catch (System.Web.Services.Protocols.SoapException e)
            {
                message = "The activation service refused the activation: " + e.Message;
            }
            catch (System.Exception e)
            {
                message = "The activation service can't be reached or failed: " + e.Message;
            }
            result = Licensing.LicenseState.Refused;
            licenseMessage = message;
            if (!silent)
                ShowError(message);
            return false;
        }

        /// <summary>
        /// Has the EventHandler shape used by Application.ApplicationExit; it does not run when the
        /// process is ended through TerminateProcess.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnApplicationExit(object sender, System.EventArgs e)
        {
            StopChecks();
            NetworkSessionMonitor.StopAll();
        }

        /// <summary>
        /// The out parameter has to be assigned on every path, which is why message is set first;
        /// securityMode and credential are WCF settings for the channel to the server.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ValidateOnServer(byte[] request, byte[] key, ActivationLicenseProvider.LicenseData license, ActivationLicenseProvider.LicenseData previousLicense, ref Licensing.LicenseState result, bool isService, bool silent, out string message, System.ServiceModel.SecurityMode securityMode, System.Net.NetworkCredential credential)
        {
            message = null;
            System.ServiceModel.ChannelFactory<ILicenseSessionService> factory = null;
            try
            {
                factory = new System.ServiceModel.ChannelFactory<ILicenseSessionService>(new System.ServiceModel.NetTcpBinding(securityMode), SecondaryAddress);
                if (credential != null)
                    factory.Credentials.Windows.ClientCredential = credential;
                ILicenseSessionService channel = factory.CreateChannel();
                System.Guid clientId = System.Guid.NewGuid();
                string sessionId = channel.OpenSession(request, clientId);
                if (sessionId == null)
                    throw new System.ServiceModel.FaultException("it gave no session id");
                int interval = license.Number02 > 0 ? license.Number02 : 60;
                var monitor = new ActivationLicenseProvider.NetworkSessionMonitor((ulong)System.DateTime.UtcNow.Ticks, key, clientId, factory.Endpoint.Address.Uri.Port, sessionId, interval, license, channel, factory);
                ActivationLicenseProvider.NetworkSessionMonitor.AddSession(sessionId, monitor);
                monitor.Start();
                result = Licensing.LicenseState.Valid;
                return true;
            }
            catch (System.ServiceModel.FaultException e)
            {
                message = "The licence server refused the session: " + e.Message;
            }
            catch (System.Exception e) when (e is System.ServiceModel.CommunicationException || e is System.TimeoutException || e is System.UriFormatException || e is System.Net.Sockets.SocketException)
            {
                message = "The licence server can't be reached: " + e.Message;
            }
            if (factory != null)
                factory.Abort();
            result = Licensing.LicenseState.Refused;
            licenseMessage = message;
            if (!silent)
                ShowError(message);
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void OnBackgroundCheck(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCheckEnabled(bool enabled)
        {
            if (checkTimer == null)
            {
                checkTimer = new System.Timers.Timer(60000);
                checkTimer.Elapsed += OnCheckTimerElapsed;
            }
            checkTimer.Enabled = enabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void StopChecks()
        {
            AssemblyCheck.Current?.Stop();
            InstanceCheck.Current?.Stop();
            ExpirationCheck.Current?.Stop();
            IntegrityCheck.Current?.Stop();
            checkTimer?.Stop();
        }

        /// <summary>
        /// Six ref flags let one call update every status value in the caller at once; the int
        /// state is the input they are derived from.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool EvaluateState(int state, ActivationLicenseProvider.LicenseData license, ref bool activated, ref bool demo, ref bool blocked, ref bool expired, ref bool valid, ref bool trial)
        {
            // Blocked and expired come from the state or the licence's Flag11 and Flag03 with Date01;
            // trial and demo from the state or Flag02 and Flag10. Refused and unknown states are not
            // valid; a usable licence that is neither trial nor demo counts as activated.
            ActivationLicenseProvider.LicenseData data = license ?? new ActivationLicenseProvider.LicenseData();
            blocked = state == (int)Licensing.LicenseState.Blocked || data.Flag11;
            expired = state == (int)Licensing.LicenseState.Expired || data.Flag03 && System.DateTime.Now > data.Date01;
            trial = state == (int)Licensing.LicenseState.Trial || data.Flag02;
            demo = state == (int)Licensing.LicenseState.Demo || data.Flag10;
            valid = state >= (int)Licensing.LicenseState.Valid && state < (int)Licensing.LicenseState.Refused && !blocked && !expired;
            activated = valid && !trial && !demo;
            return valid;
        }

        /// <summary>
        /// LicenseInfo is a class, yet it is passed by ref, so these setters may replace the
        /// caller's reference itself and not only change its fields.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBoolValue(ref ActivationLicenseProvider.LicenseInfo info, string name, bool value)
        {
            SetStringValue(ref info, name, value ? "1" : "0");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetStringValue(ref ActivationLicenseProvider.LicenseInfo info, string name, string value)
        {
            // The value replaces any earlier line of that name; Parse then refreshes the fields.
            if (info == null)
                info = new ActivationLicenseProvider.LicenseInfo();
            string text = DecryptString(info.Serialize(EncryptionKey, EncryptionVector));
            info.Parse(System.Text.RegularExpressions.Regex.Replace(text, "(?m)^" + System.Text.RegularExpressions.Regex.Escape(name) + "=.*\n?", "") + name + "=" + value + "\n");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTypeValue(ref ActivationLicenseProvider.LicenseInfo info, System.Type type, string value)
        {
            SetStringValue(ref info, type.FullName, value);
        }

        /// <summary>
        /// Each DriveInfo must be checked with IsDriveReady before its size or label is read, since
        /// an empty card reader or unmounted drive throws IOException on those members.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static System.Collections.Generic.List<System.IO.DriveInfo> GetRemovableDrives()
        {
            lock (removableDrives)
            {
                removableDrives.Clear();
                foreach (System.IO.DriveInfo drive in System.IO.DriveInfo.GetDrives())
                    if (IsUsbDrive(drive) && IsDriveReady(drive))
                        removableDrives.Add(drive);
                return new System.Collections.Generic.List<System.IO.DriveInfo>(removableDrives);
            }
        }

        /// <summary>
        /// Takes object rather than DriveInfo, so it can be handed items from untyped collections
        /// such as WMI results.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsUsbDrive(object drive)
        {
            System.IO.DriveInfo info = drive as System.IO.DriveInfo;
            return info != null && info.DriveType == System.IO.DriveType.Removable;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsDriveReady(System.IO.DriveInfo drive)
        {
            try
            {
                return drive != null && drive.IsReady;
            }
            catch (System.IO.IOException)
            {
                return false;
            }
        }

        /// <summary>
        /// The index argument lets one file name hold several entries; ReadLicenseFile fills the
        /// caller's LicenseInfo through ref, and WriteLicenseFile stores one named value at the
        /// given index.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ReadLicenseFile(string path, string name, int index, ref ActivationLicenseProvider.LicenseInfo info)
        {
            // The file <name>.dat in the folder path holds one encrypted LicenseInfo per line; a missing
            // file, line or unreadable entry leaves info as it is.
            if (info == null)
                info = new ActivationLicenseProvider.LicenseInfo();
            try
            {
                string[] entries = System.IO.File.ReadAllLines(CombinePath(path, name + ".dat"));
                if (index < entries.Length && entries[index].Length > 0)
                    info.Parse(DecryptString(entries[index]));
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException || e is System.FormatException || e is System.Security.Cryptography.CryptographicException)
            {
            }
        }

        /// <summary>
        /// Same ref pattern as the Set helpers; UpdateTypeValue adds a bool flag that SetTypeValue
        /// does not take.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void UpdateBoolValue(ref ActivationLicenseProvider.LicenseInfo info, string name, bool value)
        {
            UpdateStringValue(ref info, name, value ? "1" : "0");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void UpdateStringValue(ref ActivationLicenseProvider.LicenseInfo info, string name, string value)
        {
            SetStringValue(ref info, name, value);
            WriteLicenseFile(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), GetProductName(), info.Serialize(EncryptionKey, EncryptionVector), 0);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void UpdateTypeValue(ref ActivationLicenseProvider.LicenseInfo info, System.Type type, bool flag, string value)
        {
            // flag: store the changed entry as well.
            if (flag)
                UpdateStringValue(ref info, type.FullName, value);
            else
                SetTypeValue(ref info, type, value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void WriteLicenseFile(string path, string name, string value, int index)
        {
            string file = CombinePath(path, name + ".dat");
            System.Collections.Generic.List<string> entries = new System.Collections.Generic.List<string>(System.IO.File.Exists(file) ? System.IO.File.ReadAllLines(file) : new string[0]);
            while (entries.Count <= index)
                entries.Add("");
            entries[index] = value;
            System.IO.Directory.CreateDirectory(path);
            System.IO.File.WriteAllLines(file, entries.ToArray());
        }

        /// <summary>
        /// Three license sources are accepted side by side (key text, file path, raw bytes);
        /// isService, showMessages and silent decide whether the process may show UI while
        /// checking.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal System.ComponentModel.License CreateLicense(System.ComponentModel.LicenseContext context, System.Type type, object instance, bool allowExceptions, bool checkTrial, bool checkNetwork, bool checkHardware, string licenseKey, string licensePath, byte[] licenseBytes, bool isService, bool showMessages, bool silent)
        {
            silent = silent || isService;
            byte[] data = licenseBytes;
            string fileName = GetProductName() + ".license";
            try
            {
                if (data == null && !string.IsNullOrEmpty(licenseKey))
                    data = System.Convert.FromBase64String(licenseKey);
                if (data == null && !string.IsNullOrEmpty(licensePath))
                    data = ReadFileBytes(licensePath);
                System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
                string program = entry == null ? "" : (string)Protection.SharedHelpers.GetAssemblyPath(entry);
                if (data == null)
                    data = ReadFileBytes(CombinePath(program == "" ? System.AppDomain.CurrentDomain.BaseDirectory : System.IO.Path.GetDirectoryName(program), fileName));
                if (data == null)
                    foreach (System.IO.DriveInfo drive in GetRemovableDrives())
                        data = data ?? ReadFileBytes(CombinePath(drive.RootDirectory.FullName, fileName));
                string saved = data != null ? null : GetLicenseKeyFromResources(type.Assembly, type) ?? (context == null ? null : context.GetSavedLicenseKey(type, null));
                if (saved != null)
                    data = System.Convert.FromBase64String(saved);
            }
            catch (System.FormatException)
            {
                data = new byte[0];
            }

            ActivationLicenseProvider.LicenseData license = new ActivationLicenseProvider.LicenseData();
            Licensing.LicenseState result = Licensing.LicenseState.Valid;
            bool activated = false;
            int daysLeft = 0;
            string message = null;
            if (data == null)
                message = "No licence was found for this program. This machine's id is " + GetMachineId() + ".";
            else if (!license.Load(data))
                message = "The licence is not valid.";
            else
            {
                lock (stateLock)
                {
                    if (!EvaluateState((int)result, license, ref activated, ref isDemo, ref isBlocked, ref isExpired, ref isLicenseValid, ref isTrial))
                        message = isBlocked ? "The licence is blocked." : "The licence has expired.";
                    result = isBlocked ? Licensing.LicenseState.Blocked : isExpired ? Licensing.LicenseState.Expired : isTrial ? Licensing.LicenseState.Trial : isDemo ? Licensing.LicenseState.Demo : Licensing.LicenseState.Valid;
                }
                string machineId = GetMachineId();
                if (message == null && checkHardware && license.Flag01 && (string.IsNullOrEmpty(license.Text02) || license.Text02 != machineId && license.Text02 != GetLegacyMachineId()))
                    message = "The licence is for another machine. This machine's id is " + machineId + ".";
                if (message == null && checkTrial && license.Flag02)
                {
                    // This machine's state for the licence (entry 0): the trial starts on first use and
                    // ends after TrialDays, or at once when the clock is earlier than the last time seen.
                    System.DateTime now = System.DateTime.UtcNow;
                    string hash = System.Convert.ToBase64String(System.Security.Cryptography.SHA256.Create().ComputeHash(data));
                    ActivationLicenseProvider.LicenseInfo info = new ActivationLicenseProvider.LicenseInfo();
                    ReadLicenseFile(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), GetProductName(), 0, ref info);
                    if (info.LicenseHash != hash)
                        info = new ActivationLicenseProvider.LicenseInfo { LicenseHash = hash, StartDate = now, TrialDays = license.Number01 };
                    daysLeft = info.TrialDays - (int)(now - info.StartDate).TotalDays;
                    if (daysLeft <= 0 || (ulong)now.Ticks < info.Ticks)
                        message = "The trial has ended.";
                    else
                    {
                        try
                        {
                            UpdateStringValue(ref info, "Ticks", now.Ticks.ToString());
                        }
                        catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
                        {
                            message = "The trial state can't be stored: " + e.Message;
                        }
                    }
                    if (message != null)
                        result = Licensing.LicenseState.Expired;
                }
                if (message == null && license.Flag04 && !ValidateOnline(data, EncryptionKey, null, new ActivationLicenseProvider.LicenseData(), license, ref result, true))
                    message = "The licence was not activated online.";
                string serverMessage;
                if (message == null && checkNetwork && license.Flag05 && !ValidateOnServer(data, EncryptionKey, license, CurrentLicense, ref result, isService, true, out serverMessage, System.ServiceModel.SecurityMode.None, null))
                    message = serverMessage;
            }
            ActivationState = (int)(message != null && result < Licensing.LicenseState.Expired ? Licensing.LicenseState.Refused : result);
            if (message == null)
            {
                cachedResponse = data;
                ApplyLicense(license);
                if (showMessages && !silent && license.Flag02)
                    ShowMessage("Trial licence: " + daysLeft + " days left.");
                return new ActivationLicenseProvider.ActivationLicense(this, System.Convert.ToBase64String(data));
            }
            licenseMessage = message;
            if (!silent)
                ShowError(message);
            if (allowExceptions)
                throw new System.ComponentModel.LicenseException(type, instance, message);
            return null;
        }

        /// <summary>
        /// Assembly.GetManifestResourceStream returns null for a missing resource name, so a type
        /// without an embedded key gives no stream rather than an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetLicenseKeyFromResources(System.Reflection.Assembly assembly, System.Type type)
        {
            using (System.IO.Stream stream = assembly.GetManifestResourceStream(type.FullName + ".license"))
                return stream == null ? null : new System.IO.StreamReader(stream).ReadToEnd().Trim();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowMessage(string message)
        {
            try
            {
                System.Windows.Forms.MessageBox.Show(message, GetProductName(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Information);
            }
            catch (System.Exception)
            {
                System.Console.Error.WriteLine(message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowError(string message)
        {
            // Without a display (Mono on a server) MessageBox throws, and the message goes to stderr.
            try
            {
                System.Windows.Forms.MessageBox.Show(message, GetProductName(), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
            catch (System.Exception)
            {
                System.Console.Error.WriteLine(message);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetProductName()
        {
            System.Reflection.Assembly entry = System.Reflection.Assembly.GetEntryAssembly();
            return entry != null ? entry.GetName().Name : System.IO.Path.GetFileNameWithoutExtension(System.AppDomain.CurrentDomain.FriendlyName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetHardwareValue(string name)
        {
            switch ((name ?? "").ToLowerInvariant())
            {
                case "cpu": return GetProcessorId();
                case "bios": return GetBiosId();
                case "board": return GetBaseBoardId();
                case "disk": return GetDiskId();
                case "mac": return GetMacAddress();
                case "video": return GetVideoControllerId();
                case "windows": return GetWindowsId();
                case "computer": return GetComputerId();
                case "user": return GetUserSid();
                case "drive": return GetSystemDrive();
                default: return "";
            }
        }

        /// <summary>
        /// Each bool decides whether one hardware component goes into the result, so identifiers
        /// built with different flag sets are not comparable; BuildShortMachineId and
        /// BuildMachineIdWithPrefix take no useWindows flag.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildMachineId(bool useProcessor, bool useBios, bool useBoard, bool useDisk, bool useMac, bool useVideo, bool useWindows)
        {
            string[] parts = { useProcessor ? GetProcessorId() : "", useBios ? GetBiosId() : "", useBoard ? GetBaseBoardId() : "", useDisk ? GetDiskId() : "", useMac ? GetMacAddress() : "", useVideo ? GetVideoControllerId() : "", useWindows ? GetWindowsId() : "" };
            System.Text.StringBuilder text = new System.Text.StringBuilder();
            foreach (string part in parts)
            {
                if (IsValidId(part)) text.Append(part).Append('|');
            }
            return HashValue(text.ToString());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetMachineId()
        {
            return BuildMachineId(true, true, true, true, true, false, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetLegacyMachineId()
        {
            return BuildShortMachineId(true, true, true, false, true, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildShortMachineId(bool useProcessor, bool useBios, bool useBoard, bool useDisk, bool useMac, bool useVideo)
        {
            return BuildMachineId(useProcessor, useBios, useBoard, useDisk, useMac, useVideo, false).Substring(0, 14);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildExtendedMachineId(bool useProcessor, bool useBios, bool useBoard, bool useDisk, bool useMac, bool useVideo, bool useWindows)
        {
            string adapters = useMac ? GetNetworkId(true) : "";
            return HashValue(BuildMachineId(useProcessor, useBios, useBoard, useDisk, false, useVideo, useWindows) + "|" + adapters + "|" + GetComputerId());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildMachineIdWithPrefix(string prefix, bool useProcessor, bool useBios, bool useBoard, bool useDisk, bool useMac, bool useVideo)
        {
            return prefix + "-" + BuildMachineId(useProcessor, useBios, useBoard, useDisk, useMac, useVideo, false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string BuildMachineIdHash(bool useProcessor, bool useBios, bool useBoard, bool useDisk, bool useMac, bool useVideo, bool useWindows)
        {
            return HashValue(BuildMachineId(useProcessor, useBios, useBoard, useDisk, useMac, useVideo, useWindows) + "|" + GetUserSid());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string HashValue(string value)
        {
            byte[] hash;
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
            {
                hash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(value ?? ""));
            }
            string hex = System.BitConverter.ToString(hash, 0, 10).Replace("-", "");
            return hex.Substring(0, 4) + "-" + hex.Substring(4, 4) + "-" + hex.Substring(8, 4) + "-" + hex.Substring(12, 4) + "-" + hex.Substring(16, 4);
        }

        /// <summary>
        /// includeVirtual decides whether virtual adapters count, which changes the identifier on
        /// machines that have them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetNetworkId(bool includeVirtual)
        {
            System.Collections.ArrayList ids = new System.Collections.ArrayList();
            try
            {
                foreach (System.Net.NetworkInformation.NetworkInterface adapter in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    string mac = adapter.GetPhysicalAddress().ToString();
                    bool isVirtual = IsVirtualMachineValue(adapter.Description) || IsVirtualMachineValue(adapter.Name) || IsVirtualMachineValue(mac);
                    if (adapter.NetworkInterfaceType != System.Net.NetworkInformation.NetworkInterfaceType.Loopback && IsValidId(mac) && (includeVirtual || !isVirtual)) ids.Add(mac);
                }
            }
            catch (System.Exception)
            {
            }
            ids.Sort();
            return string.Join("-", (string[])ids.ToArray(typeof(string)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetMacAddress()
        {
            if (!macAddressLoaded) { macAddress = GetNetworkId(false); macAddressLoaded = true; }
            return macAddress;
        }

        /// <summary>
        /// Returns the serial as uint; GetDiskSerial below has the same parameter list but is
        /// private.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static uint GetVolumeSerial(string drive, string name, string value)
        {
            if (volumeIdCache[drive] == null) volumeIdCache[drive] = GetDiskSerial(drive, name, value);
            return (uint)volumeIdCache[drive];
        }

        /// <summary>
        /// WMI classes and properties are named by string; ManagementBaseObject's indexer throws
        /// ManagementException for a property the class does not have, and
        /// ManagementObjectCollection is IDisposable, so results from ExecuteWmiQuery should be
        /// disposed after GetPropertyValue reads them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetWmiValue(string className, string propertyName)
        {
            try
            {
                return QueryWmi(className, propertyName) ?? "";
            }
            catch (System.Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Builds the nested RsaKey from XML and a size in bits; VerifySignature then checks
        /// signature bytes against data with that key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ActivationLicenseProvider.RsaKey CreateRsa(string keyXml, int keySize)
        {
            ActivationLicenseProvider.RsaKey key = new ActivationLicenseProvider.RsaKey(keySize);
            key.FromXmlString(keyXml);
            return key;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool VerifySignature(ActivationLicenseProvider.RsaKey key, byte[] data, byte[] signature)
        {
            return key != null && key.VerifyData(data, signature);
        }

        /// <summary>
        /// WriteFileBytes is public while its partner ReadFileBytes is internal; both move whole
        /// byte arrays to and from a path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static byte[] ReadFileBytes(string path)
        {
            try
            {
                return System.IO.File.Exists(path) ? Protection.SharedHelpers.ReadAllBytes(path) : null;
            }
            catch (System.Exception e) when (e is System.IO.IOException || e is System.UnauthorizedAccessException)
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteFileBytes(string path, byte[] data)
        {
            System.IO.File.WriteAllBytes(path, data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CombinePath(string directory, string fileName)
        {
            return System.IO.Path.Combine(directory ?? "", fileName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static uint GetDiskSerial(string drive, string name, string value)
        {
            if (diskIdCache[drive] == null)
            {
                uint serial = 0u;
                try { serial = System.Convert.ToUInt32(GetWmiValue(name + " WHERE DeviceID = '" + drive + "'", value), 16); }
                catch (System.Exception) { }
                diskIdCache[drive] = serial;
            }
            return (uint)diskIdCache[drive];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetProcessorId()
        {
            if (!processorIdLoaded) { processorId = GetWmiValue("Win32_Processor", "ProcessorId"); processorIdLoaded = true; }
            return processorId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetBiosId()
        {
            if (!biosIdLoaded) { biosId = GetWmiValue("Win32_BIOS", "SerialNumber"); biosIdLoaded = true; }
            return biosId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetBaseBoardId()
        {
            if (!boardIdLoaded) { boardId = GetWmiValue("Win32_BaseBoard", "SerialNumber"); boardIdLoaded = true; }
            return boardId;
        }

        /// <summary>
        /// Called on identifier strings before they are used in a machine id.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsValidId(string value)
        {
            if (value == null || value.Trim().Length == 0) return false;
            if (value.Replace("-", "").Replace(":", "").Replace(".", "").Replace(" ", "").Trim('0').Length == 0) return false;
            foreach (string placeholder in new string[] { "To be filled by O.E.M.", "None", "Default string" })
            {
                if (string.Equals(value.Trim(), placeholder, System.StringComparison.OrdinalIgnoreCase)) return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetDiskId()
        {
            if (!diskIdLoaded) { diskId = GetWmiValue("Win32_DiskDrive", "SerialNumber"); diskIdLoaded = true; }
            return diskId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string QueryWmi(string className, string propertyName)
        {
            using (System.Management.ManagementObjectCollection objects = ExecuteWmiQuery("SELECT " + propertyName + " FROM " + className))
            {
                return GetPropertyValue(objects, propertyName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetPropertyValue(System.Management.ManagementObjectCollection objects, string propertyName)
        {
            foreach (System.Management.ManagementBaseObject item in objects)
            {
                object value = item[propertyName];
                if (value != null && value.ToString().Trim().Length > 0) return value.ToString().Trim();
            }
            return "";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static System.Management.ManagementObjectCollection ExecuteWmiQuery(string query)
        {
            return new System.Management.ManagementObjectSearcher(query).Get();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetVideoControllerId()
        {
            if (!videoIdLoaded) { videoId = GetWmiValue("Win32_VideoController", "PNPDeviceID"); videoIdLoaded = true; }
            return videoId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetWindowsId()
        {
            if (!windowsIdLoaded) { windowsId = GetWmiValue("Win32_OperatingSystem", "SerialNumber"); windowsIdLoaded = true; }
            return windowsId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetComputerId()
        {
            if (!computerIdLoaded) { computerId = System.Environment.MachineName; computerIdLoaded = true; }
            return computerId;
        }

        /// <summary>
        /// Tests one identifier value against virtual-machine markers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsVirtualMachineValue(string value)
        {
            string text = (value ?? "").ToUpperInvariant();
            foreach (string marker in new string[] { "VMWARE", "VIRTUAL", "HYPER-V", "DOCKER", "VETH" })
            {
                if (text.Contains(marker)) return true;
            }
            text = text.Replace("-", "").Replace(":", "");
            foreach (string prefix in new string[] { "000569", "000C29", "005056", "080027", "00155D" })
            {
                if (text.StartsWith(prefix, System.StringComparison.Ordinal)) return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFingerprint()
        {
            if (!fingerprintLoaded)
            {
                string drive = GetSystemDrive();
                fingerprint = HashValue(BuildExtendedMachineId(true, true, true, true, true, true, true) + "|" + BuildMachineIdHash(true, true, true, true, true, true, true) + "|" + drive + GetVolumeSerial(drive.TrimEnd('\\'), "Win32_LogicalDisk", "VolumeSerialNumber"));
                fingerprintLoaded = true;
            }
            return fingerprint;
        }

        /// <summary>
        /// Static helpers for the current user's SID and the system drive letter, available to the
        /// identifier builders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetUserSid()
        {
            try
            {
                return System.Security.Principal.WindowsIdentity.GetCurrent().User.Value;
            }
            catch (System.Exception)
            {
                return System.Environment.UserName;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetSystemDrive()
        {
            string directory = System.Environment.SystemDirectory;
            string root = string.IsNullOrEmpty(directory) ? "" : System.IO.Path.GetPathRoot(directory);
            return string.IsNullOrEmpty(root) ? "/" : root;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActivationLicenseProvider()
        {
            Reseed(GetTickSeed());
        }

        /// <summary>
        /// Parameterless bool checks kept separate from the license state fields; the nested
        /// LicenseData has its own pair of checks with the first two names.
        /// </summary>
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

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsGuardOneActive()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsGuardTwoActive()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsGuardThreeActive()
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsGuardFourActive()
        {
            return true;
        }

        /// <summary>
        /// Forty name strings filled once by the static constructor; the CLR runs a static
        /// constructor exactly once, before the first access to any field, so every reader sees all
        /// forty set.
        /// </summary>
        internal class SettingNames
        {
            internal static string Name01;
            internal static string Name02;
            internal static string Name03;
            internal static string Name04;
            internal static string Name05;
            internal static string Name06;
            internal static string Name07;
            internal static string Name08;
            internal static string Name09;
            internal static string Name10;
            internal static string Name11;
            internal static string Name12;
            internal static string Name13;
            internal static string Name14;
            internal static string Name15;
            internal static string Name16;
            internal static string Name17;
            internal static string Name18;
            internal static string Name19;
            internal static string Name20;
            internal static string Name21;
            internal static string Name22;
            internal static string Name23;
            internal static string Name24;
            internal static string Name25;
            internal static string Name26;
            internal static string Name27;
            internal static string Name28;
            internal static string Name29;
            internal static string Name30;
            internal static string Name31;
            internal static string Name32;
            internal static string Name33;
            internal static string Name34;
            internal static string Name35;
            internal static string Name36;
            internal static string Name37;
            internal static string Name38;
            internal static string Name39;
            internal static string Name40;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public SettingNames()
            {
            }

            static SettingNames()
            {
                // These two calls open this static constructor, as they open most static
                // constructors in this class, so they finish before any NameNN is assigned or
                // read.
                Protection.SharedHelpers.RunSharedSetup();
                Protection.SetupHooks.TriggerSetup();
                // Each name is looked up by a numeric id; the ids must stay exactly as written,
                // since changing one yields a different string.
                Name01 = Protection.SharedHelpers.GetHiddenString(52052);
                Name02 = Protection.SharedHelpers.GetHiddenString(52056);
                Name03 = Protection.SharedHelpers.GetHiddenString(52060);
                Name04 = Protection.SharedHelpers.GetHiddenString(52064);
                Name05 = Protection.SharedHelpers.GetHiddenString(52068);
                Name06 = Protection.SharedHelpers.GetHiddenString(52072);
                Name07 = Protection.SharedHelpers.GetHiddenString(52076);
                Name08 = Protection.SharedHelpers.GetHiddenString(52080);
                Name09 = Protection.SharedHelpers.GetHiddenString(52084);
                Name10 = Protection.SharedHelpers.GetHiddenString(52088);
                Name11 = Protection.SharedHelpers.GetHiddenString(52092);
                Name12 = Protection.SharedHelpers.GetHiddenString(52096);
                Name13 = Protection.SharedHelpers.GetHiddenString(52100);
                Name14 = Protection.SharedHelpers.GetHiddenString(52104);
                Name15 = Protection.SharedHelpers.GetHiddenString(52108);
                Name16 = Protection.SharedHelpers.GetHiddenString(52112);
                Name17 = Protection.SharedHelpers.GetHiddenString(52116);
                Name18 = Protection.SharedHelpers.GetHiddenString(52120);
                Name19 = Protection.SharedHelpers.GetHiddenString(52124);
                Name20 = Protection.SharedHelpers.GetHiddenString(52128);
                Name21 = Protection.SharedHelpers.GetHiddenString(52132);
                Name22 = Protection.SharedHelpers.GetHiddenString(52136);
                Name23 = Protection.SharedHelpers.GetHiddenString(52140);
                Name24 = Protection.SharedHelpers.GetHiddenString(52144);
                Name25 = Protection.SharedHelpers.GetHiddenString(52148);
                Name26 = Protection.SharedHelpers.GetHiddenString(52152);
                Name27 = Protection.SharedHelpers.GetHiddenString(9624);
                Name28 = Protection.SharedHelpers.GetHiddenString(52156);
                Name29 = Protection.SharedHelpers.GetHiddenString(15912);
                Name30 = Protection.SharedHelpers.GetHiddenString(43668);
                Name31 = Protection.SharedHelpers.GetHiddenString(52160);
                Name32 = Protection.SharedHelpers.GetHiddenString(9076);
                Name33 = Protection.SharedHelpers.GetHiddenString(52164);
                Name34 = Protection.SharedHelpers.GetHiddenString(52168);
                Name35 = Protection.SharedHelpers.GetHiddenString(30276);
                Name36 = Protection.SharedHelpers.GetHiddenString(9048);
                Name37 = Protection.SharedHelpers.GetHiddenString(9056);
                Name38 = Protection.SharedHelpers.GetHiddenString(34124);
                Name39 = Protection.SharedHelpers.GetHiddenString(52172);
                Name40 = Protection.SharedHelpers.GetHiddenString(2276);
            }
        }
    }
}
