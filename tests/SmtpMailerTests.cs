/*
 * Tests SmtpMailer against a scripted SMTP peer on loopback. StartPeer replays a fixed list of
 * reply lines to a single client, a mailer probes that peer, and the test checks the returned
 * connection, the boolean result and the SmtpTranscript. Each test stops its listener in a finally
 * block so that the next peer can bind the same port.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace ValmeRio.ASPNET.Components.Tests
{
    public class SmtpMailerTests
    {
        /// <summary>
        /// An SMTP peer on the code's own port: sends the first reply as its greeting, then one
        /// reply to each line it reads, and keeps reading until the client closes.
        /// </summary>
        private static TcpListener StartPeer(params string[] replies)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 25);
            // ReuseAddress lets the next StartPeer bind port 25 again right after Stop, while the
            // previous socket may still linger.
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    // A client that neither sends nor closes ends the read after 5000 ms with an
                    // IOException, caught below, so the task never blocks forever.
                    client.ReceiveTimeout = 5000;
                    StreamReader reader = new StreamReader(client.GetStream());
                    StreamWriter writer = new StreamWriter(client.GetStream()) { AutoFlush = true, NewLine = "\r\n" };
                    try
                    {
                        writer.WriteLine(replies[0]);
                        // Reply i answers the i-th line read, and lines beyond the list get no
                        // answer. With five replies, HELO, MAIL, RCPT and RSET are answered, and
                        // QUIT (i = 5) is only read.
                        for (int i = 1; reader.ReadLine() != null; i++)
                        {
                            if (i < replies.Length)
                            {
                                writer.WriteLine(replies[i]);
                            }
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            });
            return listener;
        }

        /// <summary>
        /// The mailer uses the validator's default SmtpTimeOut, and its two constructor values
        /// reappear in the transcript as the HELO name and the MAIL FROM sender.
        /// </summary>
        private static SmtpMailer NewMailer()
        {
            SmtpMailer mailer = new SmtpMailer("client.example.com", "probe@example.com");
            mailer.SmtpTimeOut = ValidatorTests.NewValidator().SmtpTimeOut;
            return mailer;
        }

        [Fact]
        public void IsSMTPRespondingNeedsAPositiveGreeting()
        {
            TcpListener peer = StartPeer("220 mail.example.com ESMTP");
            try
            {
                TcpClientExtended connection = NewMailer().IsSMTPResponding("127.0.0.1");
                Assert.NotNull(connection);
                connection.Close();
            }
            finally
            {
                peer.Stop();
            }

            // A 554 greeting makes IsSMTPResponding return null, while the transcript still keeps
            // the peer's reply.
            peer = StartPeer("554 no service");
            try
            {
                SmtpMailer mailer = NewMailer();
                Assert.Null(mailer.IsSMTPResponding("127.0.0.1"));
                Assert.Contains("554 no service", mailer.SmtpTranscript);
            }
            finally
            {
                peer.Stop();
            }

            // With the peer stopped the connect is expected to fail; the result is still null
            // rather than an exception, and the transcript is not left empty.
            SmtpMailer refused = NewMailer();
            Assert.Null(refused.IsSMTPResponding("127.0.0.1"));
            Assert.NotEqual("", refused.SmtpTranscript);
        }

        [Theory]
        [InlineData("250 ok", true)]
        [InlineData("550 no such user", false)]
        public void WillAcceptAddressFollowsTheRcptReply(string rcptReply, bool accepted)
        {
            TcpListener peer = StartPeer("220 mail.example.com ESMTP", "250 hello", "250 sender ok", rcptReply, "250 reset");
            try
            {
                SmtpMailer mailer = NewMailer();
                TcpClientExtended connection = mailer.IsSMTPResponding("127.0.0.1");

                // Only the RCPT reply decides the result. The transcript shows that
                // WillAcceptAddress itself sends RSET and QUIT after RCPT.
                Assert.Equal(accepted, mailer.WillAcceptAddress(connection, "alice@example.com"));
                foreach (string request in new[] { "HELO client.example.com", "MAIL FROM:<probe@example.com>", "RCPT TO:<alice@example.com>", "RSET", "QUIT" })
                {
                    Assert.Contains(request, mailer.SmtpTranscript);
                }
                connection.Close();
            }
            finally
            {
                peer.Stop();
            }
        }
    }
}
