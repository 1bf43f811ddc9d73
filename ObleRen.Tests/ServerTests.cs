/*
 * Runs the server end to end: each test opens loopback connections through CTerminal, sends 0x7E
 * frames and checks the replies, the text added to the main window's view, or the day's log file.
 * Every test shares the one window, its listener and its view. So view checks read only the text
 * added after a mark taken first, and replies are read on the connection that sent the frame.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ObleRen.Tests
{
    /// <summary>
    /// The window, and terminals served on its port over loopback.
    /// </summary>
    public class ServerTests
    {
        private static readonly byte[] m_bsEmpty = new byte[0];

        /// <summary>
        /// Waits up to five seconds for the first reply and asserts that exactly one frame had
        /// arrived by then.
        /// </summary>
        private static byte[] FunOneReply(CTerminal p_Terminal)
        {
            var l_Replies = p_Terminal.FunReplies(1);
            Assert.Single(l_Replies);
            return l_Replies[0];
        }

        [Fact]
        public void Start_OpensWindowWithPortBoxButtonsAndView()
        {
            CWindow.FunUi(() =>
            {
                Assert.True(CWindow.m_Form.Visible);
                Assert.True(CWindow.m_Form.m_textBoxPort.Visible);
                Assert.Equal("Start", CWindow.m_Form.m_buttonStart.Text);
                Assert.Equal("Stop", CWindow.m_Form.m_buttonStop.Text);
                Assert.True(CWindow.m_Form.m_textBoxView.Multiline && CWindow.m_Form.m_textBoxView.ReadOnly);
            });
        }

        [Fact]
        public void Listen_PortBoxTakesDigitsOnly_EmptyOrTakenPortDoesNoHarm()
        {
            // OnKeyPress is protected, so it is called by reflection to raise the port box's
            // KeyPress handlers. Handled set to true means the key is refused.
            MethodInfo l_OnKeyPress = typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<char, bool> l_Refused = p_Key =>
            {
                KeyPressEventArgs l_Args = new KeyPressEventArgs(p_Key);
                CWindow.FunUi(() => l_OnKeyPress.Invoke(CWindow.m_Form.m_textBoxPort, new object[] { l_Args }));
                return l_Args.Handled;
            };
            Assert.True(l_Refused('a'));
            Assert.False(l_Refused('7'));
            // Backspace passes, so a typed port can still be edited.
            Assert.False(l_Refused('\b'));

            int l_iMark = CWindow.FunView().Length;
            // Start is clicked first with an empty port box, then with a port another listener
            // holds. The view must report the attempt on that taken port.
            CWindow.FunUi(() => { CWindow.m_Form.m_textBoxPort.Text = ""; CWindow.m_Form.m_buttonStart.PerformClick(); });
            TcpListener l_Other = new TcpListener(IPAddress.Any, CWindow.FunFreePort());
            l_Other.Start();
            int l_iTaken = ((IPEndPoint)l_Other.LocalEndpoint).Port;
            CWindow.FunStart(l_iTaken);
            CWindow.FunWaitView(l_iMark, "FunListen: Port[" + l_iTaken + "]");
            l_Other.Stop();

            int l_iPort = CWindow.FunFreePort();
            // A fresh port afterwards still serves terminals: the reply echoes serial 9, message
            // 0x0002 and result 00.
            CWindow.FunStart(l_iPort);
            using (CTerminal l_Terminal = new CTerminal(l_iPort))
            {
                l_Terminal.FunSend(CTerminal.FunFrame(0x0002, m_bsEmpty, 9));
                CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8001, "0009000200");
            }
        }

        [Fact]
        public void Register_RepliesSerialResultAndPhoneText()
        {
            byte[] l_Body = HardwareGprs.CPublic.Fun16StrToByteArray("002C012C" + "4142434445" + "5431".PadRight(40, '0') + "31323334353637" + "01" + "D4C142");
            using (CTerminal l_Terminal = new CTerminal())
            {
                l_Terminal.FunSend(CTerminal.FunFrame(0x0100, l_Body, 0x0102));
                // The reply holds serial 0x0102 and result 00, then the header's BCD phone 01 39
                // 12 34 56 78 as ASCII without its leading zero, then 00.
                CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8100, "010200" + BitConverter.ToString(Encoding.ASCII.GetBytes("13912345678")).Replace("-", "") + "00");
            }
        }

        [Fact]
        public void Authenticate_RepliesGeneralAnswer()
        {
            using (CTerminal l_Terminal = new CTerminal())
            {
                l_Terminal.FunSend(CTerminal.FunFrame(0x0102, Encoding.ASCII.GetBytes("13912345678"), 2));
                // The general answer body is serial 0x0002, then the answered message 0x0102, then
                // result 00.
                CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8001, "0002010200");
            }
        }

        [Fact]
        public void Heartbeat_RepliesGeneralAnswer()
        {
            using (CTerminal l_Terminal = new CTerminal())
            {
                l_Terminal.FunSend(CTerminal.FunFrame(0x0002, m_bsEmpty, 3));
                CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8001, "0003000200");
            }
        }

        [Fact]
        public void GeneralAnswer_NoReply_FrameShownInView()
        {
            int l_iMark = CWindow.FunView().Length;
            using (CTerminal l_Terminal = new CTerminal())
            {
                l_Terminal.FunSend(CTerminal.FunFrame(0x0001, HardwareGprs.CPublic.Fun16StrToByteArray("0065810000"), 4));
                CWindow.FunWaitView(l_iMark, "接收数据: 7E 00 01 00 05 01 39 12 34 56 78 00 04 00 65 81 00 00");
                // The terminal's own general answer 0x0001 is shown in the view, and half a second
                // with no frame shows that nothing is sent back.
                Assert.Empty(l_Terminal.FunReplies(1, 500));
            }
        }

        [Fact]
        public void Position_RepliesAndShowsParsedTextInViewAndLog()
        {
            int l_iMark = CWindow.FunView().Length;
            using (CTerminal l_Terminal = new CTerminal())
            {
                // Status 0x3 and alarm 1 give ACC on, positioned and emergency alarm. Extra 61 02
                // 0190 gives 400, shown as 4V, 30 01 1F gives signal 31, and 31 01 09 gives 9
                // satellites.
                l_Terminal.FunSend(CTerminal.FunFrame(0x0200, CTerminal.FunPosition(0x3, "61020190" + "30011F" + "310109"), 5));
                CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8001, "0005020000");
            }
            // From the body: 22543096 and 114057865 are divided by a million, altitude 0x32 = 50,
            // speed 0x0258 = 600 is shown as 60, and direction 0x5A = 90.
            string l_Parsed = "设备ID：13912345678\r\n紧急报警\r\nACC开\r\n定位\r\n北纬\r\n东经\r\n纬度：22.543096\r\n经度：114.057865\r\n海拔：50\r\n"
                            + "速度：60\r\n方向：90\r\n2026-12-18 12:34:56\r\n电量：4V\r\n信号：31\r\n定位卫星数：9\r\n";
            CWindow.FunWaitView(l_iMark, l_Parsed);
            Assert.Contains("FunProcessPosition-Main;  --- 解析的报文：位置信息 ----- ：\r\n" + l_Parsed, FunLog());
        }

        [Fact]
        public void Frames_EscapedJoinedAndSplitAreAnswered()
        {
            using (CTerminal l_Terminal = new CTerminal())
            {
                // Serial 0x7E7D makes FunFrame escape both marks, 7E as 7D 02 and 7D as 7D 01. The
                // reply body shows that the server undid them.
                byte[] l_Escaped = CTerminal.FunFrame(0x0002, m_bsEmpty, 0x7E7D);
                Assert.Contains((byte)0x7D, HardwareGprs.CPublic.FunCutBytes(l_Escaped, 1, l_Escaped.Length - 2));
                l_Terminal.FunSend(l_Escaped);
                CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8001, "7E7D000200");

                byte[] l_First = CTerminal.FunFrame(0x0002, m_bsEmpty, 21);
                byte[] l_Second = CTerminal.FunFrame(0x0002, m_bsEmpty, 22);
                l_Terminal.FunSend(HardwareGprs.CPublic.FunAddBytes(l_First, l_Second, 0, l_Second.Length));
                // FunReplies returns every frame on the connection, so the earlier reply is index
                // 0 and the two new ones are 1 and 2.
                var l_Replies = l_Terminal.FunReplies(3);
                Assert.Equal(3, l_Replies.Count);
                // Each frame is handled on its own thread-pool thread, so the two replies may come in either order.
                if (l_Replies[1][13] == 22) l_Replies.Reverse(1, 2);
                CTerminal.FunAssertReply(l_Replies[1], 0x8001, "0015000200");
                CTerminal.FunAssertReply(l_Replies[2], 0x8001, "0016000200");

                byte[] l_Split = CTerminal.FunFrame(0x0002, m_bsEmpty, 23);
                l_Terminal.FunSend(HardwareGprs.CPublic.FunCutBytes(l_Split, 0, 6));
                // The pause lets the first six bytes arrive alone, so the server must hold a
                // partial frame until the rest comes.
                Thread.Sleep(300);
                l_Terminal.FunSend(HardwareGprs.CPublic.FunCutBytes(l_Split, 6, l_Split.Length - 6));
                // Asking for five frames within 1.5 seconds and getting four shows that the split
                // frame got exactly one reply, serial 23 = 0x17.
                l_Replies = l_Terminal.FunReplies(5, 1500);
                Assert.Equal(4, l_Replies.Count);
                CTerminal.FunAssertReply(l_Replies[3], 0x8001, "0017000200");
            }
        }

        [Fact]
        public void Frames_BadCheckLengthOrEscapeGetNoReply()
        {
            using (CTerminal l_Terminal = new CTerminal())
            {
                byte[] l_BadCheck = CTerminal.FunFrame(0x0002, m_bsEmpty, 31);
                l_BadCheck[l_BadCheck.Length - 2] ^= 0x01;
                // Attribute 0x0002 claims a two-byte body while none is sent.
                byte[] l_BadLength = CTerminal.FunFrame(0x0002, m_bsEmpty, 32, 0x0002);
                // The frame contains 7D followed by 03, which is neither escape code 01 nor 02.
                byte[] l_BadEscape = HardwareGprs.CPublic.Fun16StrToByteArray("7E0002000001391234567800217D037E");
                l_Terminal.FunSend(l_BadCheck);
                l_Terminal.FunSend(l_BadLength);
                l_Terminal.FunSend(l_BadEscape);
                Assert.Empty(l_Terminal.FunReplies(1, 1000));
                // A good frame after the three bad ones is still answered (serial 34 = 0x22), so
                // bad frames don't end the connection.
                l_Terminal.FunSend(CTerminal.FunFrame(0x0002, m_bsEmpty, 34));
                CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8001, "0022000200");
            }
        }

        [Fact]
        public void Frames_BadStartOrOverlongStreamClosesConnection()
        {
            using (CTerminal l_Terminal = new CTerminal())
            {
                // A first byte other than 0x7E makes the server close the connection.
                l_Terminal.FunSend(new byte[] { 0x7F, 0x00, 0x02, 0x7E });
                Assert.True(l_Terminal.FunClosed());
            }
            using (CTerminal l_Terminal = new CTerminal())
            {
                byte[] l_Long = new byte[4200];
                l_Long[0] = 0x7E;
                l_Terminal.FunSend(HardwareGprs.CPublic.FunCutBytes(l_Long, 0, 4000));
                // 4000 bytes without an end mark keep the connection open, but at 4200 it is
                // closed, so the limit lies between them.
                Assert.False(l_Terminal.FunClosed(500));
                l_Terminal.FunSend(HardwareGprs.CPublic.FunCutBytes(l_Long, 4000, 200));
                Assert.True(l_Terminal.FunClosed());
            }
        }

        [Fact]
        public void Stop_EndsListening_StartListensAgain()
        {
            int l_iMark = CWindow.FunView().Length;
            CWindow.FunUi(() => CWindow.m_Form.m_buttonStop.PerformClick());
            CWindow.FunWaitView(l_iMark, "Listen close:Port[" + CWindow.m_iPort + "]");
            // The pause gives the listener time to close before a connect is expected to be
            // refused.
            Thread.Sleep(300);
            Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", CWindow.m_iPort));

            CWindow.FunStart(CWindow.m_iPort);
            using (CTerminal l_Terminal = new CTerminal())
            {
                l_Terminal.FunSend(CTerminal.FunFrame(0x0002, m_bsEmpty, 41));
                CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8001, "0029000200");
            }
        }

        [Fact]
        public void Slots_MoreTerminalsThanConnectionsOneAfterAnother_AllServed()
        {
            // A frame then a bad byte: its reply is sent after the server closed the connection, and the slot must still send for the next terminal.
            using (CTerminal l_Terminal = new CTerminal())
            {
                byte[] l_Frame = CTerminal.FunFrame(0x0002, m_bsEmpty, 0x0100);
                l_Terminal.FunSend(HardwareGprs.CPublic.FunAddBytes(l_Frame, new byte[] { 0x7F }, 0, 1));
                // This only waits for the reply or the close; what arrives is not checked.
                l_Terminal.FunReplies(2, 2000);
            }
            // 105 terminals connect one after another, each closed before the next connects, and
            // each reply echoes its own serial as four hex digits.
            for (ushort i = 1; i <= 105; i++)
            {
                using (CTerminal l_Terminal = new CTerminal())
                {
                    l_Terminal.FunSend(CTerminal.FunFrame(0x0002, m_bsEmpty, i));
                    CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8001, i.ToString("X4") + "000200");
                }
            }
            // Connections that the server closes for a bad first byte give their slots back too.
            for (int i = 0; i < 105; i++)
            {
                using (CTerminal l_Terminal = new CTerminal())
                {
                    l_Terminal.FunSend(new byte[] { 0x7F });
                    Assert.True(l_Terminal.FunClosed());
                }
            }
            using (CTerminal l_Terminal = new CTerminal())
            {
                l_Terminal.FunSend(CTerminal.FunFrame(0x0002, m_bsEmpty, 0x0101));
                CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8001, "0101000200");
            }
        }

        [Fact]
        public void Log_EachCallAddsLineWithArgumentsInPlace()
        {
            using (CTerminal l_Terminal = new CTerminal())
            {
                l_Terminal.FunSend(CTerminal.FunFrame(0x0002, m_bsEmpty, 0x0B0B));
                FunOneReply(l_Terminal);
            }
            // A log line holds the date and time to milliseconds, [8], the method tag and the
            // received bytes in spaced hex.
            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3} \[8\] FunReceiveThread-Log; 接收到数据:7E 00 02 00 00 01 39 12 34 56 78 0B 0B ", FunLog());

            CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(3, "first %s, second %s, %d stays", "one", 2);
            // Each %s takes the next argument's text, the int 2 included, and the %d left without
            // an argument stays as written.
            Assert.Contains("] first one, second 2, %d stays\r\n", FunLog());
        }

        [Fact]
        public void Subpackage_HeartbeatIsAnswered_PositionAnsweredButNotParsed()
        {
            int l_iMark = CWindow.FunView().Length;
            using (CTerminal l_Terminal = new CTerminal())
            {
                // Attribute 0x2000 sets the subpackage bit, and the total 2 and index 1 follow the
                // serial as two 16-bit values.
                l_Terminal.FunSend(CTerminal.FunFrame(0x0002, m_bsEmpty, 51, 0x2000, 2, 1));
                CTerminal.FunAssertReply(FunOneReply(l_Terminal), 0x8001, "0033000200");
                l_Terminal.FunSend(CTerminal.FunFrame(0x0200, CTerminal.FunPosition(0x3, ""), 52, 0x2000, 2, 1));
                // Index 1 is used because FunReplies returns the heartbeat's reply first; this
                // reply has serial 52 = 0x34 and message 0x0200.
                CTerminal.FunAssertReply(l_Terminal.FunReplies(2)[1], 0x8001, "0034020000");
            }
            Thread.Sleep(500);
            // Half a second later the view has no position text, so the subpackaged position was
            // answered but not parsed.
            Assert.DoesNotContain("位置信息", CWindow.FunView().Substring(l_iMark));
        }

        internal static string FunLog()
        {
            // The log is one file per day in the Log folder next to the server's assembly.
            // FileShare.ReadWrite lets the read open a file the server also writes to.
            string l_Path = Path.Combine(Path.GetDirectoryName(typeof(FormMain).Assembly.Location), "Log", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
            using (FileStream l_Stream = new FileStream(l_Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader l_Reader = new StreamReader(l_Stream, Encoding.UTF8))
            {
                return l_Reader.ReadToEnd();
            }
        }
    }
}
