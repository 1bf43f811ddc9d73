/*
 * 接收缓冲区管理：一次分配一整块大缓冲区，给每个 SocketAsyncEventArgs 分一段固定大小的区域，
 * 避免大量小缓冲区造成内存碎片。
 */
using System.Net.Sockets;

namespace ObleRen
{
    /// <summary>
    /// 接收缓冲区管理
    /// </summary>
    public class BufferManager
    {
        /// <summary>
        /// 缓冲区总字节数
        /// </summary>
        private int m_iTotalBytes = 0;
        /// <summary>
        /// 每段大小
        /// </summary>
        private int m_iBufferSize = 0;
        /// <summary>
        /// 下一段的起始位置
        /// </summary>
        private int m_iCurrentIndex = 0;
        /// <summary>
        /// 缓冲区
        /// </summary>
        private byte[] m_bsBuffer = null;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="p_TotalBytes">缓冲区总字节数</param>
        /// <param name="p_BufferSize">每段大小</param>
        public BufferManager(int p_TotalBytes, int p_BufferSize)
        {
            m_iTotalBytes = p_TotalBytes;
            m_iBufferSize = p_BufferSize;
        }

        /// <summary>
        /// 分配缓冲区
        /// </summary>
        public void InitBuffer()
        {
            m_bsBuffer = new byte[m_iTotalBytes];
            m_iCurrentIndex = 0;
        }

        /// <summary>
        /// 给接收对象分配一段缓冲区，没有剩余时返回 false
        /// </summary>
        /// <param name="p_Args">接收对象</param>
        /// <returns>是否分配成功</returns>
        public bool SetBuffer(SocketAsyncEventArgs p_Args)
        {
            if (m_iCurrentIndex + m_iBufferSize > m_iTotalBytes)
            {
                return false;
            }
            p_Args.SetBuffer(m_bsBuffer, m_iCurrentIndex, m_iBufferSize);
            m_iCurrentIndex += m_iBufferSize;
            return true;
        }
    }
}
