/*
 * Declares a small activation client wrapper and three sequential structs whose layout matches the
 * native IP_ADAPTER_INFO, IP_ADDR_STRING and IP_ADDRESS_STRING records written by GetAdaptersInfo.
 * Field order, types and SizeConst values decide the byte offsets, so a buffer filled by the
 * native call can be read field by field after marshalling. Records are linked through their Next
 * pointers inside the one native buffer.
 */
using System.Runtime.CompilerServices;

namespace Licensing
{
    internal partial class ActivationLicenseProvider
    {
        /// <summary>
        /// Keeps its service as a plain object, so Activate has to cast it before each call.
        /// </summary>
        internal class ActivationClient
        {
            private object service;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ActivationClient(string url)
            {
                service = new ActivationLicenseProvider.ActivationServiceProxy(url);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] Activate(byte[] license)
            {
                return ((ActivationLicenseProvider.ActivationServiceProxy)service).Activate(license);
            }

            static ActivationClient() => Protection.SharedHelpers.RunSharedSetup();
        }

        [System.Runtime.InteropServices.StructLayoutAttribute(System.Runtime.InteropServices.LayoutKind.Sequential)]
        internal struct AdapterInfo
        {
            /// <summary>
            /// Points to the next adapter record inside the same native buffer and is IntPtr.Zero
            /// on the last one; the buffer must stay allocated while the list is walked.
            /// </summary>
            public System.IntPtr Next; 
            public int ComboIndex; 
            /// <summary>
            /// 260 and 132 are the native name and description buffer sizes (256 + 4 and 128 + 4
            /// characters); ByValTStr stops at the first null character in them.
            /// </summary>
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 260)]
            public string AdapterName; 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 132)]
            public string Description; 
            /// <summary>
            /// Only the first AddressLength bytes of Address are meaningful; an Ethernet adapter
            /// reports 6, and the rest of the 8-byte array is padding.
            /// </summary>
            public uint AddressLength; 
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Address; 
            public int Index; 
            public uint Type; 
            /// <summary>
            /// Nonzero means DHCP is on, matching the native UINT.
            /// </summary>
            public uint DhcpEnabled; 
            public System.IntPtr CurrentIpAddress; 
            public ActivationLicenseProvider.IpAddressString IpAddressList; 
            public ActivationLicenseProvider.IpAddressString GatewayList; 
            public ActivationLicenseProvider.IpAddressString DhcpServer; 
            /// <summary>
            /// A bool field marshals as a 4-byte Win32 BOOL by default, which keeps the offsets of
            /// the fields after it aligned with the native record.
            /// </summary>
            public bool HaveWins; 
            public ActivationLicenseProvider.IpAddressString PrimaryWinsServer; 
            public ActivationLicenseProvider.IpAddressString SecondaryWinsServer; 
            public int LeaseObtained; 
            public int LeaseExpires;

            static AdapterInfo() => Protection.SharedHelpers.RunSharedSetup();
        }

        /// <summary>
        /// Embedded by value in AdapterInfo for the first address of each list; further addresses
        /// are reached through Next.
        /// </summary>
        internal struct IpAddressString
        {
            public System.IntPtr Next;
            public ActivationLicenseProvider.IpAddressText IpAddress; 
            public ActivationLicenseProvider.IpAddressText IpMask; 
            public int Context;

            static IpAddressString() => Protection.SharedHelpers.RunSharedSetup();
        }

        internal struct IpAddressText
        {
            [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Value;

            static IpAddressText() => Protection.SharedHelpers.RunSharedSetup();
        }
    }
}
