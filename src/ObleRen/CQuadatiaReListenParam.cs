using System;

namespace ObleRen
{
    /// <summary>
    /// 监听自动恢复参数
    /// </summary>
    public class CQuadatiaReListenParam
    {
        /// <summary>
        /// 端口
        /// </summary>
        public Int32 m_iPort = 0;
        /// <summary>
        /// 协议
        /// </summary>
        public Int32 m_iProtocol = 0;
    }
}
