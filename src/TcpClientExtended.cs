/*
 * Adds a connection timeout to TcpClient by starting a timer before a blocking Connect. If the
 * timer fires while the client is still unconnected, it closes the client, which aborts the
 * connect and reports a ConnectionTimeoutException.
 */
using System;
using System.Net.Sockets;

namespace ValmeRio.ASPNET.Components
{
    class TcpClientExtended : TcpClient
    {
        /// <summary>
        /// The timeout in milliseconds, used as the timer interval; the default is 30 seconds.
        /// </summary>
        int m_nConnectionTimeOut = 30000;
        public int ConnectionTimeOut
        {
            get { return m_nConnectionTimeOut; }
            set { m_nConnectionTimeOut = value; }
        }
        Boolean m_bIsConnectionTimedOut = false;
        public Boolean IsConnectionTimedOut
        {
            get { return m_bIsConnectionTimedOut; }
            set { m_bIsConnectionTimedOut = value; }
        }
        public new void Connect(String hostname, Int32 port)
        {
            System.Timers.Timer oTimer = new System.Timers.Timer(ConnectionTimeOut);
            oTimer.Elapsed += new System.Timers.ElapsedEventHandler(tcpTimeouttimer_Elapsed);
            oTimer.Start();
            try
            {
                base.Connect(hostname, port);
            }
            catch (System.ObjectDisposedException e)
            {
                // Closing the client from the timer disposes it, so the pending Connect fails with
                // ObjectDisposedException, which is reported here as a timeout.
                throw new ConnectionTimeoutException();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally {
                oTimer.Stop();
                oTimer.Close();
                oTimer.Dispose();
            }

            if (IsConnectionTimedOut == true)
            {
                throw new ConnectionTimeoutException();
            }
        }
        private void tcpTimeouttimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            System.Timers.Timer tmr= ((System.Timers.Timer)sender);
            tmr.Enabled = false;
            // Only an unconnected client is closed, so a timer firing just after a successful
            // connect does nothing.
            if (!Connected)
            {
                if (this.LingerState != null)
                    this.LingerState.Enabled = false;
                Close();
                IsConnectionTimedOut = true;
            }
        }
    }
}
