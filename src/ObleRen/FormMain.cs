/*
 * Builds a window where a port is typed and listening is started or stopped, and shows queued
 * debug text. The constructor lays out the controls and passes the connection limit and receive
 * buffer size to CQuadatiaProtocolYP.FunInit before any button can be clicked. It then starts a
 * 200 ms timer. Start parses the port and hands it to CObleRen.FunListen, reporting any exception,
 * while Stop calls CObleRen.FunStopListen. Each timer tick moves every pending string from
 * CQuadatiaDebug.FunGetView into the view box.
 */
using System;
using System.Windows.Forms;
using HardwareGprs;

namespace ObleRen
{
    /// <summary>
    /// 主窗口：输入端口，开始、停止监听，显示调试信息
    /// </summary>
    public class FormMain : Form
    {
        /// <summary>
        /// 最大连接数
        /// </summary>
        private const int m_iNumConnections = 100;
        /// <summary>
        /// 接收缓冲区大小
        /// </summary>
        private const int m_iReceiveBufferSize = 1024;

        /// <summary>
        /// 端口
        /// </summary>
        internal TextBox m_textBoxPort = new TextBox();
        /// <summary>
        /// 开始监听
        /// </summary>
        internal Button m_buttonStart = new Button();
        /// <summary>
        /// 停止监听
        /// </summary>
        internal Button m_buttonStop = new Button();
        /// <summary>
        /// 调试信息
        /// </summary>
        internal TextBox m_textBoxView = new TextBox();
        /// <summary>
        /// 刷新调试信息
        /// </summary>
        private Timer m_timerView = new Timer();

        /// <summary>
        /// 构造函数
        /// </summary>
        public FormMain()
        {
            Text = "ObleRen";
            ClientSize = new System.Drawing.Size(800, 600);

            m_textBoxPort.SetBounds(10, 10, 100, 24);
            m_textBoxPort.KeyPress += new KeyPressEventHandler(FunTextBoxPortKeyPress);
            m_buttonStart.SetBounds(120, 10, 80, 24);
            m_buttonStart.Text = "Start";
            m_buttonStart.Click += new EventHandler(FunButtonStartClick);
            m_buttonStop.SetBounds(210, 10, 80, 24);
            m_buttonStop.Text = "Stop";
            m_buttonStop.Click += new EventHandler(FunButtonStopClick);
            m_textBoxView.SetBounds(10, 44, 780, 546);
            // Anchoring all four sides lets the view box grow with the window while the port box
            // and buttons stay fixed in the top row.
            m_textBoxView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_textBoxView.Multiline = true;
            m_textBoxView.ReadOnly = true;
            m_textBoxView.ScrollBars = ScrollBars.Vertical;
            Controls.AddRange(new Control[] { m_textBoxPort, m_buttonStart, m_buttonStop, m_textBoxView });

            // Runs once per form, before the timer starts, with 100 connections and 1024-byte
            // receive buffers.
            CQuadatiaProtocolYP.FunInit(m_iNumConnections, m_iReceiveBufferSize);

            // A Windows Forms timer raises Tick on the UI thread, so the handler can append to the
            // text box without Invoke.
            m_timerView.Interval = 200;
            m_timerView.Tick += new EventHandler(FunTimerViewTick);
            m_timerView.Start();
        }

        //端口只能输入数字
        private void FunTextBoxPortKeyPress(object sender, KeyPressEventArgs e)
        {
            CPublic.FunCheckIn(e, "m_textBoxPort");
        }

        //开始监听
        private void FunButtonStartClick(object sender, EventArgs e)
        {
            int l_iPort;
            // Empty or non-numeric text, or a value outside the int range, makes TryParse fail and
            // the click does nothing; no port range check is made here, so a value such as 70000
            // still reaches FunListen.
            if (!int.TryParse(m_textBoxPort.Text, out l_iPort))
            {
                return;
            }
            try
            {
                CObleRen.FunListen(l_iPort, CObleRen.QUADATIA_TcpTokenProtocolType_QUADATIA_YP);
            }
            catch (Exception ex)
            {
                // A failed listen is shown in the view and written to the log with the full
                // exception text, so the exception does not escape the click handler.
                CQuadatiaDebug.FunView("FunListen: Port[%d] %s", l_iPort, ex.Message);
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunButtonStartClick-Main; %s", ex.ToString());
            }
        }

        //停止监听
        private void FunButtonStopClick(object sender, EventArgs e)
        {
            CObleRen.FunStopListen();
        }

        //显示调试信息
        private void FunTimerViewTick(object sender, EventArgs e)
        {
            string l_strView;
            // Loops until FunGetView returns null, so every queued message is shown on each tick
            // rather than one message per 200 ms.
            while (null != (l_strView = CQuadatiaDebug.FunGetView()))
            {
                m_textBoxView.AppendText(l_strView);
            }
        }
    }
}
