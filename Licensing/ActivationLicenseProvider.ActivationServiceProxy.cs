using System.Runtime.CompilerServices;

namespace Licensing
{
    internal partial class ActivationLicenseProvider
    {
        internal delegate void ActivateCompletedEventHandler(object sender, ActivationLicenseProvider.ActivateCompletedEventArgs e);

        [System.Diagnostics.DebuggerStepThrough]
        [System.ComponentModel.DesignerCategory("code")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
        [System.Web.Services.WebServiceBindingAttribute(Name = "ActivationServiceSoap", Namespace = "http://tempuri.org/")]
        internal class ActivationServiceProxy : System.Web.Services.Protocols.SoapHttpClientProtocol
        {
            private System.Threading.SendOrPostCallback activateOperationCompleted;

            private ActivationLicenseProvider.ActivateCompletedEventHandler activateCompleted;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ActivationServiceProxy(string url) : base()
            {
                this.Url = url;
            }

            public event ActivationLicenseProvider.ActivateCompletedEventHandler ActivateCompleted
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                add
                {
                    activateCompleted = (ActivationLicenseProvider.ActivateCompletedEventHandler)System.Delegate.Combine(activateCompleted, value);
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                remove
                {
                    activateCompleted = (ActivationLicenseProvider.ActivateCompletedEventHandler)System.Delegate.Remove(activateCompleted, value);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/Activate", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
            [return: System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")]
            public byte[] Activate([System.Xml.Serialization.XmlElementAttribute(DataType = "base64Binary")] byte[] license)
            {
                return (byte[])this.Invoke("Activate", new object[] { license })[0];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public System.IAsyncResult BeginActivate(byte[] license, System.AsyncCallback callback, object asyncState)
            {
                return this.BeginInvoke("Activate", new object[] { license }, callback, asyncState);
            }
            
            [MethodImpl(MethodImplOptions.NoInlining)]
            public byte[] EndActivate(System.IAsyncResult asyncResult)
            {
                return (byte[])this.EndInvoke(asyncResult)[0];
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ActivateAsync(byte[] license)
            {
                ActivateAsync(license, null);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void ActivateAsync(byte[] license, object userState)
            {
                if (activateOperationCompleted == null)
                    activateOperationCompleted = new System.Threading.SendOrPostCallback(OnActivateOperationCompleted);
                this.InvokeAsync("Activate", new object[] { license }, activateOperationCompleted, userState);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void OnActivateOperationCompleted(object arg)
            {
                if (activateCompleted != null)
                {
                    var args = (System.Web.Services.Protocols.InvokeCompletedEventArgs)arg;
                    activateCompleted(this, new ActivationLicenseProvider.ActivateCompletedEventArgs(args.Results, args.Error, args.Cancelled, args.UserState));
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void CancelActivation(object userState)
            {
                base.CancelAsync(userState);
            }

            static ActivationServiceProxy() => Protection.SharedHelpers.RunSharedSetup();
        } 

        [System.CodeDom.Compiler.GeneratedCode("wsdl", "2.0.50727.42")]
        [System.ComponentModel.DesignerCategory("code")]
        [System.Diagnostics.DebuggerStepThrough]
        internal class ActivateCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
            private object[] results;

            internal ActivateCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : base(exception, cancelled, userState)
            {
                this.results = results;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            [System.Runtime.CompilerServices.SpecialName]
            public byte[] GetResult()
            {
                RaiseExceptionIfNecessary();
                return (byte[])results[0];
            }

            static ActivateCompletedEventArgs() => Protection.SharedHelpers.RunSharedSetup();
        }

        private class TimerCheck {
            internal static System.Threading.Timer CheckTimer;
            private static bool isRunning;
            private static object syncRoot;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void OnTick(object state)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public static void Start()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public TimerCheck()
            {
            }

            static TimerCheck()
            {
                Protection.SharedHelpers.RunSharedSetup();
                Protection.SetupHooks.TriggerSetup();
                isRunning = false;
                syncRoot = new object();
            }
        }

        internal class SessionMonitor
        {
            internal static ActivationLicenseProvider.SessionMonitor Current;
            internal System.Threading.Timer timer; 
            private ulong ticks; 
            private byte[] key; 
            private int port; 
            private string sessionId; 
            private System.DateTime startTime; 
            private System.Guid clientId; 
            private int interval; 
            private ActivationLicenseProvider.LicenseData license;

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void Run(ActivationLicenseProvider.LicenseData license)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public SessionMonitor(ulong ticks, byte[] key, System.Guid clientId, int port, string sessionId, int interval, ActivationLicenseProvider.LicenseData license)
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public void Stop()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Start()
            {
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void OnTimer(object state)
            {
            }

            static SessionMonitor()
            {
                Protection.SharedHelpers.RunSharedSetup();
                Protection.SetupHooks.TriggerSetup();
            }
        }

        [System.ComponentModel.LicenseProviderAttribute(typeof(ActivationLicenseProvider))]
        private class LicensedComponent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            private void Validate()
            {
                System.ComponentModel.LicenseManager.Validate(typeof(LicensedComponent), this).Dispose();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public LicensedComponent()
            {
                Validate();
            }

            static LicensedComponent() => Protection.SharedHelpers.RunSharedSetup();
        }
    }
}
