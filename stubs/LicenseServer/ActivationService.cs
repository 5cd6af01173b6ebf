// Part of the LicenseServer stand-in (see Program.cs). It stands in for the SOAP activation service
// (binding ActivationServiceSoap, operation Activate, SOAP 1.1 over HTTP). This stand-in refuses every
// activation: it answers every request with HTTP 500 and a SOAP fault.
public static class ActivationService
{
    internal const string Refusal = "Activation refused: this stand-in activation service refuses every activation.";

    private static readonly byte[] Fault = System.Text.Encoding.UTF8.GetBytes(
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">" +
        "<soap:Body><soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + Refusal + "</faultstring></soap:Fault></soap:Body></soap:Envelope>");

    public static System.IDisposable Start(int port)
    {
        var listener = new System.Net.HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        listener.BeginGetContext(OnRequest, listener);
        return listener;
    }

    private static void OnRequest(System.IAsyncResult asyncResult)
    {
        var listener = (System.Net.HttpListener)asyncResult.AsyncState;
        System.Net.HttpListenerContext context;
        try
        {
            context = listener.EndGetContext(asyncResult);
            listener.BeginGetContext(OnRequest, listener);
        }
        catch (System.Exception e) when (e is System.ObjectDisposedException || e is System.Net.HttpListenerException || e is System.InvalidOperationException)
        {
            return; // stopped
        }
        context.Request.InputStream.CopyTo(System.IO.Stream.Null);
        context.Response.StatusCode = 500;
        context.Response.ContentType = "text/xml; charset=utf-8";
        context.Response.ContentLength64 = Fault.Length;
        context.Response.OutputStream.Write(Fault, 0, Fault.Length);
        context.Response.Close();
    }
}
