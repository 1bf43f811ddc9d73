using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using ObleRen;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ObleRen.Tests
{
    /// <summary>
    /// The one main window of the test run (the server's state is static), on its own STA thread,
    /// listening on a free port the way a user starts it: port typed into the box, then Start.
    /// </summary>
    internal static class CWindow
    {
        internal static FormMain m_Form;
        internal static readonly int m_iPort;

        static CWindow()
        {
            // The window thread must not touch CWindow's statics while this constructor runs.
            ManualResetEvent l_Shown = new ManualResetEvent(false);
            FormMain l_Form = null;
            Thread l_Thread = new Thread(() =>
            {
                l_Form = new FormMain();
                l_Form.Shown += (sender, e) => l_Shown.Set();
                Application.Run(l_Form);
            });
            l_Thread.SetApartmentState(ApartmentState.STA);
            l_Thread.IsBackground = true;
            l_Thread.Start();
            Assert.True(l_Shown.WaitOne(30000), "window not shown");
            m_Form = l_Form;
            int l_iPort = m_iPort = FunFreePort();
            l_Form.Invoke((Action)(() => { l_Form.m_textBoxPort.Text = l_iPort.ToString(); l_Form.m_buttonStart.PerformClick(); }));
        }

        internal static void FunUi(Action p_Action)
        {
            m_Form.Invoke(p_Action);
        }

        internal static void FunStart(int p_Port)
        {
            FunUi(() => { m_Form.m_textBoxPort.Text = p_Port.ToString(); m_Form.m_buttonStart.PerformClick(); });
        }

        internal static string FunView()
        {
            string l_Text = null;
            FunUi(() => l_Text = m_Form.m_textBoxView.Text);
            return l_Text;
        }

        /// <summary>
        /// Waits until the view shows p_Text after position p_From, and returns the view from there.
        /// </summary>
        internal static string FunWaitView(int p_From, string p_Text)
        {
            for (int i = 0; i < 100; i++)
            {
                string l_View = FunView().Substring(p_From);
                if (l_View.Contains(p_Text)) return l_View;
                Thread.Sleep(100);
            }
            throw new Xunit.Sdk.XunitException("view never showed: " + p_Text + "\n" + FunView().Substring(p_From));
        }

        internal static int FunFreePort()
        {
            TcpListener l_Listener = new TcpListener(IPAddress.Loopback, 0);
            l_Listener.Start();
            int l_iPort = ((IPEndPoint)l_Listener.LocalEndpoint).Port;
            l_Listener.Stop();
            return l_iPort;
        }
    }

    /// <summary>
    /// The Amap stand-in (stubs/amap_stub.py) for this test run; requests reach it as their proxy.
    /// </summary>
    internal static class CAmapStub
    {
        static CAmapStub()
        {
            string l_Dir = Path.GetDirectoryName(typeof(CAmapStub).Assembly.Location);
            while (!File.Exists(Path.Combine(l_Dir, "stubs", "amap_stub.py"))) l_Dir = Path.GetDirectoryName(l_Dir);
            int l_iPort = CWindow.FunFreePort();
            Process l_Stub = Process.Start(new ProcessStartInfo("python3", "stubs/amap_stub.py " + l_iPort) { WorkingDirectory = l_Dir, UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => l_Stub.Kill();
            l_Stub.StandardOutput.ReadLine();
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + l_iPort);
        }

        internal static void FunEnsure() { }
    }

    /// <summary>
    /// A GPS terminal on loopback: sends 0x7E frames and reads the replies.
    /// </summary>
    internal class CTerminal : IDisposable
    {
        internal static readonly byte[] m_bsPhone = { 0x01, 0x39, 0x12, 0x34, 0x56, 0x78 };
        private readonly TcpClient m_Client;
        private readonly List<byte> m_Received = new List<byte>();

        internal CTerminal() : this(CWindow.m_iPort) { }

        internal CTerminal(int p_Port)
        {
            m_Client = new TcpClient("127.0.0.1", p_Port);
        }

        internal static byte[] FunFrame(ushort p_MessageId, byte[] p_Body, ushort p_Serial, int p_Attr = 0, params ushort[] p_Package)
        {
            List<byte> l_Raw = new List<byte> { (byte)(p_MessageId >> 8), (byte)p_MessageId, (byte)((p_Body.Length | p_Attr) >> 8), (byte)(p_Body.Length | p_Attr) };
            l_Raw.AddRange(m_bsPhone);
            l_Raw.Add((byte)(p_Serial >> 8));
            l_Raw.Add((byte)p_Serial);
            foreach (ushort l_Value in p_Package) { l_Raw.Add((byte)(l_Value >> 8)); l_Raw.Add((byte)l_Value); }
            l_Raw.AddRange(p_Body);
            byte l_Check = 0;
            foreach (byte l_Byte in l_Raw) l_Check ^= l_Byte;
            l_Raw.Add(l_Check);
            List<byte> l_Frame = new List<byte> { 0x7E };
            foreach (byte l_Byte in l_Raw)
            {
                if (l_Byte == 0x7E) l_Frame.AddRange(new byte[] { 0x7D, 0x02 });
                else if (l_Byte == 0x7D) l_Frame.AddRange(new byte[] { 0x7D, 0x01 });
                else l_Frame.Add(l_Byte);
            }
            l_Frame.Add(0x7E);
            return l_Frame.ToArray();
        }

        /// <summary>
        /// Position body: alarm, status, latitude, longitude, altitude, speed, direction, BCD time, extras.
        /// </summary>
        internal static byte[] FunPosition(uint p_Status, string p_ExtraHex)
        {
            return HardwareGprs.CPublic.Fun16StrToByteArray("00000001" + p_Status.ToString("X8") + (22543096).ToString("X8") + (114057865).ToString("X8")
                          + "0032" + "0258" + "005A" + "261218123456" + p_ExtraHex);
        }


        internal void FunSend(byte[] p_Data)
        {
            m_Client.GetStream().Write(p_Data, 0, p_Data.Length);
        }

        /// <summary>
        /// All reply frames of this connection so far, reading until there are p_Count or p_Timeout
        /// ms have passed; each frame is unescaped and without its 0x7E marks.
        /// </summary>
        internal List<byte[]> FunReplies(int p_Count, int p_Timeout = 5000)
        {
            List<byte[]> l_Frames = new List<byte[]>();
            Stopwatch l_Watch = Stopwatch.StartNew();
            while (true)
            {
                l_Frames.Clear();
                List<byte> l_Frame = null;
                for (int i = 0; i < m_Received.Count; i++)
                {
                    if (m_Received[i] != 0x7E) { if (l_Frame != null) l_Frame.Add(m_Received[i]); continue; }
                    if (l_Frame != null && l_Frame.Count > 0) { l_Frames.Add(FunUnescape(l_Frame)); l_Frame = null; }
                    else l_Frame = new List<byte>();
                }
                int l_iLeft = p_Timeout - (int)l_Watch.ElapsedMilliseconds;
                if (l_Frames.Count >= p_Count || l_iLeft <= 0) return l_Frames;
                m_Client.Client.ReceiveTimeout = l_iLeft;
                byte[] l_Buffer = new byte[4096];
                int l_iLen;
                try { l_iLen = m_Client.Client.Receive(l_Buffer); }
                catch (SocketException) { return l_Frames; }
                if (l_iLen == 0) return l_Frames;
                for (int i = 0; i < l_iLen; i++) m_Received.Add(l_Buffer[i]);
            }
        }

        private static byte[] FunUnescape(List<byte> p_Frame)
        {
            List<byte> l_Result = new List<byte>();
            for (int i = 0; i < p_Frame.Count; i++)
            {
                if (p_Frame[i] == 0x7D) { i++; l_Result.Add(p_Frame[i] == 0x02 ? (byte)0x7E : (byte)0x7D); }
                else l_Result.Add(p_Frame[i]);
            }
            return l_Result.ToArray();
        }

        /// <summary>
        /// True when the server closes the connection within p_Timeout ms.
        /// </summary>
        internal bool FunClosed(int p_Timeout = 5000)
        {
            m_Client.Client.ReceiveTimeout = p_Timeout;
            try { return m_Client.Client.Receive(new byte[4096]) == 0; }
            catch (SocketException l_Ex) { return l_Ex.SocketErrorCode != SocketError.TimedOut && l_Ex.SocketErrorCode != SocketError.WouldBlock; }
        }

        /// <summary>
        /// Asserts a reply: message id, sent to the terminal's phone, with the given body.
        /// </summary>
        internal static void FunAssertReply(byte[] p_Reply, ushort p_MessageId, string p_BodyHex)
        {
            Assert.Equal(p_MessageId, (ushort)(p_Reply[0] << 8 | p_Reply[1]));
            Assert.Equal(m_bsPhone, HardwareGprs.CPublic.FunCutBytes(p_Reply, 4, 6));
            int l_iLen = (p_Reply[2] & 0x03) << 8 | p_Reply[3];
            Assert.Equal(p_BodyHex, BitConverter.ToString(p_Reply, 12, l_iLen).Replace("-", ""));
        }

        public void Dispose()
        {
            m_Client.Close();
        }
    }
}
