// Stand-in for the licence web service that the proxies in src/com call. It answers their SOAP
// call IsDemoExpired (namespace http://tempuri.org/) on a localhost prefix and, as a licence
// server stand-in, always answers that the demo has expired. It prints each key it is asked about.
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;

namespace LicenseService
{
    public static class LicenseServer
    {
        private const string DEFAULT_PREFIX = "http://localhost:18080/";
        private const string SOAP_NAMESPACE = "http://tempuri.org/";

        /// <summary>
        /// Starts listening on the prefix and answers on a background thread until the returned
        /// listener is stopped.
        /// </summary>
        public static HttpListener Start(string prefix)
        {
            HttpListener oListener = new HttpListener();
            oListener.Prefixes.Add(prefix);
            oListener.Start();

            Thread oThread = new Thread(() => Serve(oListener));
            oThread.IsBackground = true;
            oThread.Start();
            return oListener;
        }

        private static void Serve(HttpListener listener)
        {
            while (listener.IsListening)
            {
                HttpListenerContext oContext;
                try
                {
                    oContext = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(oContext);
            }
        }

        private static void Answer(HttpListenerContext context)
        {
            XmlNode oKey = null;
            try
            {
                XmlDocument oRequest = new XmlDocument();
                oRequest.Load(context.Request.InputStream);
                XmlNamespaceManager oNamespaces = new XmlNamespaceManager(oRequest.NameTable);
                oNamespaces.AddNamespace("t", SOAP_NAMESPACE);
                oKey = oRequest.SelectSingleNode("//t:IsDemoExpired/t:sKey", oNamespaces);
            }
            catch (XmlException)
            {
            }

            if (oKey == null)
            {
                context.Response.StatusCode = 400;
                context.Response.Close();
                return;
            }

            Console.WriteLine("IsDemoExpired asked for key: " + oKey.InnerText);

            string strResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?>"
                + "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<IsDemoExpiredResponse xmlns=\"" + SOAP_NAMESPACE + "\">"
                + "<IsDemoExpiredResult>true</IsDemoExpiredResult>"
                + "</IsDemoExpiredResponse></soap:Body></soap:Envelope>";
            byte[] b = Encoding.UTF8.GetBytes(strResponse);
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = b.Length;
            context.Response.OutputStream.Write(b, 0, b.Length);
            context.Response.Close();
        }

        public static void Main(string[] args)
        {
            string strPrefix = args.Length > 0 ? args[0] : DEFAULT_PREFIX;
            Start(strPrefix);
            Console.WriteLine("Licence service stand-in listening on " + strPrefix);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
