namespace ObleRen
{
    /// <summary>
    /// 
    /// </summary>
    public class CQuadatiaTcpTransmisionParam
    {
        /// <summary>
        /// 连接对象
        /// </summary>
        public AsyncUserToken m_Token = null;
        /// <summary>
        /// 
        /// </summary>
        public byte[] m_bsBuffer = null;
        /// <summary>
        /// 
        /// </summary>
        public int m_iTokenId = 0;
        /// <summary>
        /// 
        /// </summary>
        public string m_strDeviceId = null;
        /// <summary>
        /// 
        /// </summary>
        public int m_iMessageContentLen = 0;
        /// <summary>
        /// 
        /// </summary>
        public int m_iMessageLen = 0;
    }
}
