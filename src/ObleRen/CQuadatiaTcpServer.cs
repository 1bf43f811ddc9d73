/*
 * Adapts the CObleRen connection layer to a binary protocol whose frames start and end with 0x7E.
 * Init hooks this class's static handlers into CObleRen and adds the caller's handlers to static
 * multicast delegates that every connection shares. Connect, close and receive events go on only
 * for tokens whose protocol type is the YP constant. Incoming bytes are joined to the token's
 * leftover bytes, split into frames and handed to the receive callback on thread pool threads.
 * FunPack builds outgoing frames with a header, a body, an XOR checksum and byte stuffing from
 * FunEscape, and FunEscapeReduction undoes that stuffing.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;

namespace ObleRen
{
    //连接-回调

    public delegate void QuadatiaCallBack(Object p_Object);

    public delegate void QuadatiaCallBackReceive(AsyncUserToken p_Token, byte[] p_Buffer, int p_Offset, int p_Len);

    public class CQuadatiaTcpServer
    {
        //链接关闭时触发的回调函数。
        private static QuadatiaCallBack OnFunCallBackConnectClose = null;
        //有新连接进来触发的回调函数。
        private static QuadatiaCallBack OnFunCallBackConnectNew = null;
        //收到连接数据时会触发的回调函数。
        private static QuadatiaCallBack OnFunCallBackReceive = null;
        //监听端口关闭
        private static QuadatiaCallBack OnFunCallBackListionClose = null;

        /****
         * 函数名：Init(用户初始化接口)
         * 参数：
         *       p_CallBackConnectNew-有新连接进来触发的回调函数，函数定义为：public delegate void QuadatiaCallBack(Object p_Object);
         *       p_CallBackReceive-收到连接数据时会触发的回调函数。
         *       p_CallBackConnectClose-链接关闭时触发的回调函数。
         *       p_CallBackListenClose-监听端口关闭时触发的回调函数。
         * 返回值：无
         * 附加：
         *       1.用户调用
         *       2.调用该函数，表示用户开始接入平台。一旦收到平台的连接，会根据用户调用时传入的函数进行回调处理。
         *         如果有一个新连接进来，OnFunCallBackConnectNew函数会被调用。
         *         如果收到新连接上的数据包，OnFunCallBackReceive函数会被调用。
         *         如果一个新连接关闭，OnFunCallBackConnectClose函数会被调用。
         *       3.新连接关闭，OnFunCallBackConnectClose会被回调，用户判断传入的参数是否为属于自己。
         */
        public static void Init( QuadatiaCallBack p_CallBackConnectNew, QuadatiaCallBack p_CallBackReceive, QuadatiaCallBack p_CallBackConnectClose, QuadatiaCallBack p_CallBackListenClose)
        {
            // The caller's handlers are added with +=, so calling Init twice registers each
            // handler twice and each one then runs twice per event.
            CObleRen.Init(new CObleRen.CallBack(FunCallBackConnectNew), new CObleRen.CallBackReceive(FunCallBackReceive), new CObleRen.CallBack(FunCallBackConnectClose), new CObleRen.CallBack(FunListenClose));

            if (null != p_CallBackConnectNew)
            {
                OnFunCallBackConnectNew += p_CallBackConnectNew;
            }

            if (null != p_CallBackReceive)
            {
                OnFunCallBackReceive += p_CallBackReceive;
            }

            if (null != p_CallBackConnectClose)
            {
                OnFunCallBackConnectClose += p_CallBackConnectClose;
            }

            if (null != p_CallBackListenClose)
            {
                OnFunCallBackListionClose += p_CallBackListenClose;
            }
        }

        /// <summary>
        /// Undoes byte stuffing in place: 0x7D 0x02 becomes 0x7E and 0x7D 0x01 becomes 0x7D. The
        /// scan starts at index 1, skipping the leading flag. The array keeps its length, and the
        /// return value is the new valid length; bytes past it are stale. It returns 0 when a 0x7D
        /// is the last byte or is followed by any other byte. For example, 7E 01 7D 02 03 7E
        /// becomes 7E 01 7E 03 7E and returns 5.
        /// </summary>
        public static int FunEscapeReduction(ref byte[] p_Data)
        {
            //转义还原
            int iIndex = 1;
            while (iIndex < p_Data.Length)
            {
                if (p_Data[iIndex] == 0x7d)
                {
                    break;
                }
                iIndex++;
            }
            if (iIndex == p_Data.Length)
            {
                //没有需要转义还原的数据
                return iIndex;
            }
            // iStart is the write position and iIndex is the read position. Each escape pair moves
            // the write position one step behind the read position.
            int iStart = iIndex;
            if (iIndex + 1 >= p_Data.Length)
            { //异常转义字符数据
                return 0;
            }
            if (p_Data[iIndex + 1] == 0x02)
            {
                p_Data[iStart] = 0x7e;
            }
            else if (p_Data[iIndex + 1] == 0x01)
            {
                p_Data[iStart] = 0x7d;
            }
            else
            { //异常转义字符数据
                return 0;
            }

            iStart++;
            iIndex += 2;
            while (iIndex < p_Data.Length)
            {
                if (p_Data[iIndex] == 0x7d)
                { //收到转义字符
                    if (iIndex + 1 >= p_Data.Length)
                    {
                        return 0;
                    }
                    if (p_Data[iIndex + 1] == 0x02)
                    {
                        p_Data[iStart] = 0x7e;
                    }
                    else if (p_Data[iIndex + 1] == 0x01)
                    {
                        p_Data[iStart] = 0x7d;
                    }
                    else
                    {
                        return 0;
                    }

                    iIndex++;
                }
                else
                {
                    p_Data[iStart] = p_Data[iIndex];
                }
                iIndex++;
                iStart++;
            }

            return iStart;
        }


        /// <summary>
        /// Stuffs only the inner bytes, from index 1 to Length-2, so the first and last flags stay
        /// as they are. Each inner 0x7E becomes 0x7D 0x02, and each inner 0x7D becomes 0x7D 0x01.
        /// If nothing needs escaping, the same array comes back; otherwise a new array comes back,
        /// longer by one byte per escaped byte. For example, 7E 01 7E 02 7E becomes 7E 01 7D 02 02
        /// 7E.
        /// </summary>
        public static byte[] FunEscape(byte[] p_Data)
        {
            //转义
            Queue<int> qIndex = new Queue<int>();
            int iLength = p_Data.Length - 1;
            int iIndex = 1;
            while (iIndex < iLength)
            {
                if (p_Data[iIndex] == 0x7e || p_Data[iIndex] == 0x7d)
                {
                    qIndex.Enqueue(iIndex);
                }
                iIndex++;
            }
            if (qIndex.Count > 0)
            {
                int iPoolLast = 0;
                int iPoolNow = 0;
                byte[] rsBuffer = new byte[p_Data.Length + qIndex.Count];
                do
                {
                    int iNow = qIndex.Dequeue();
                    int iLen = iNow - iPoolLast;
                    // This copies the plain bytes between the previous escaped byte and this one
                    // before writing its two-byte replacement.
                    Buffer.BlockCopy(p_Data, iPoolLast, rsBuffer, iPoolNow, iLen);
                    iPoolNow += iLen;
                    rsBuffer[iPoolNow] = 0x7d;
                    iPoolNow++;
                    if (p_Data[iNow] == 0x7e)
                    {
                        rsBuffer[iPoolNow] = 0x02;
                    }
                    else
                    {
                        rsBuffer[iPoolNow] = 0x01;
                    }
                    iPoolNow++;
                    iPoolLast = iNow + 1;
                } while (qIndex.Count > 0);
                // This copies the tail after the last escaped byte, including the closing flag.
                Buffer.BlockCopy(p_Data, iPoolLast, rsBuffer, iPoolNow, p_Data.Length - iPoolLast);

                return rsBuffer;
            }
            else
            {
                return p_Data;
            }
        }



        /****
         * 函数名：FunPack(封装协议通用接口函数)
         * 参数：
         *       p_Token-连接令牌
         *       p_Phone-终端号码（6字节）
         *       p_MessageId-数据包ID
         *       p_PackageCount-数据包总个数
         *       p_PackageNumber-数据包发送个数
         *       p_Buffer-数据包内容
         *       p_Offset-数据段在p_Buffer中的偏移量
         *       p_Len-数据段长度
         *       p_SerialNumber-数据包流水号，这个总是自动递增的
         * 返回值：封装好的数据包
         * 附加：
         *       1.用户调用
         *       2.Init初始化之后调用
         *       3.用于封装协议的数据包
         */
        public static byte[] FunPack(AsyncUserToken p_Token, byte[] p_Phone, UInt16 p_MessageId, UInt16 p_PackageCount, UInt16 p_PackageNumber, byte[] p_Buffer, int p_Offset, int p_Len, out int p_SerialNumber)
        {
            byte[] rsBuffer;
            int iIndex;
            // 15 bytes = start flag 1 + message id 2 + attributes 2 + phone 6 + serial 2 +
            // checksum 1 + end flag 1. A split packet adds 4 bytes for the package count and the
            // package number.
            if (p_PackageCount == 0)
            {
                rsBuffer = new byte[p_Len + 15];
            }
            else
            {
                rsBuffer = new byte[p_Len + 19];
            }
            //校验码
            byte iCrc;
            rsBuffer[0] = 0x7E;
            rsBuffer[rsBuffer.Length - 1] = 0x7E;
            rsBuffer[1] = (byte)(p_MessageId >> 8);
            rsBuffer[2] = (byte)(p_MessageId);

            if (p_PackageCount > 0)
            {//分袋发送
                // Bytes 3 and 4 carry only the low 10 bits of p_Len, and 0x20 marks a split
                // packet. For example, p_Len 300 (0x12C) gives byte 3 = 0x21 and byte 4 = 0x2C.
                rsBuffer[3] =(byte)( 0x20 | (p_Len >>8 & 3));
            }
            else
            {
                rsBuffer[3] = (byte)((p_Len >> 8) & 3);
            }
            rsBuffer[4] = (byte)(p_Len);
            // p_Phone must hold at least 6 bytes.
            Buffer.BlockCopy(p_Phone, 0, rsBuffer, 5, 6);
            // Each packet takes the token's next serial number, and the out parameter gives it
            // back to the caller.
            p_SerialNumber = FunGetLastSerialNumberSend(p_Token);
            rsBuffer[11] = (byte)(p_SerialNumber >> 8);
            rsBuffer[12] = (byte)(p_SerialNumber);
            if (p_PackageCount > 0)
            {//分袋发送
                iIndex = 17;
                rsBuffer[13] = (byte)(p_PackageCount >> 8);
                rsBuffer[14] = (byte)(p_PackageCount);
                rsBuffer[15] = (byte)(p_PackageNumber >> 8);
                rsBuffer[16] = (byte)(p_PackageNumber);
            }
            else
            {
                iIndex = 13;
            }
            // With a null p_Buffer nothing is copied and iIndex does not move. The checksum then
            // sits right after the header, and any p_Len bytes reserved for the body stay zero.
            if (null != p_Buffer)
            {
                Buffer.BlockCopy(p_Buffer, p_Offset, rsBuffer, iIndex, p_Len);
                iIndex += p_Len;
            }
            // The checksum XORs every byte from the message id up to the end of the body. It is
            // computed before escaping, so it covers the unescaped bytes.
            iCrc = rsBuffer[1];
            for (int i = 2; i < iIndex; i++)
            {
                iCrc ^= rsBuffer[i];
            }
            rsBuffer[iIndex] = iCrc;
            rsBuffer = FunEscape(rsBuffer);
            return rsBuffer;
        }


        //获取发送报文的流水号
        public static UInt16 FunGetLastSerialNumberSend(AsyncUserToken p_Token)
        {
            // Locking on the token makes concurrent senders on one connection get distinct
            // numbers. When the stored value reaches 0xFFFF it wraps to 100, so numbers run ...,
            // 0xFFFF, 100, 101, ...
            UInt16 rsSerialNumber = 100;
            lock (p_Token)
            {
                if (p_Token.m_LastSerialNumberSend > 0xFFFE )
                    p_Token.m_LastSerialNumberSend = 100;
                else
                    p_Token.m_LastSerialNumberSend++;
                rsSerialNumber = p_Token.m_LastSerialNumberSend;
            }

            return rsSerialNumber;
        }

        //监听端口关闭
        public static void FunListenClose(Object p_Token)
        {
            if (null != OnFunCallBackListionClose)
                OnFunCallBackListionClose(p_Token);
        }

        //有新连接进来触发的回调函数。
        public static void FunCallBackConnectNew(Object p_Obj)
        {
            AsyncUserToken token = (AsyncUserToken)p_Obj;
            // Tokens of any other protocol type return here without reaching the user callback.
            switch (token.m_ProtocolType)
            {
                case CObleRen.QUADATIA_TcpTokenProtocolType_QUADATIA_YP:
                    {
                    }
                    break;
                default:

                    return;
            }

            if (null != OnFunCallBackConnectNew)
                OnFunCallBackConnectNew(p_Obj);
        }


        //链接关闭时触发的回调函数。
        public static void FunCallBackConnectClose(Object p_Obj)
        {
            AsyncUserToken token = (AsyncUserToken)p_Obj;
            // Close events use the same YP-only filter as new connections.
            switch (token.m_ProtocolType)
            {
                case CObleRen.QUADATIA_TcpTokenProtocolType_QUADATIA_YP:
                    {
                    }
                    break;
                default:
                    return;
            }

            if (null != OnFunCallBackConnectClose)
                OnFunCallBackConnectClose(p_Obj);
        }

        //收到连接数据时会触发的回调函数。
        public static void FunCallBackReceive(AsyncUserToken p_Token, byte[] p_Buffer, int p_Offset, int p_Len)
        {
            switch (p_Token.m_ProtocolType)
            {
                case CObleRen.QUADATIA_TcpTokenProtocolType_QUADATIA_YP:
                    {
                        FunReceiveYP(p_Token, p_Buffer, p_Offset, p_Len);
                    }
                    break;
                default:
                    return;
            }
        }


        //分析收到的数据流
        private static void FunReceiveYP(AsyncUserToken p_Token, byte[] p_Buffer, int p_Offset, int p_Len)
        {
            // Leftover bytes from earlier reads come first, so a frame split across reads is
            // joined back together. m_bReseive must not be null.
            byte[] bsBuffer = new byte[p_Token.m_bReseive.Length + p_Len];
            Buffer.BlockCopy(p_Token.m_bReseive, 0, bsBuffer, 0, p_Token.m_bReseive.Length);
            Buffer.BlockCopy(p_Buffer, p_Offset, bsBuffer, p_Token.m_bReseive.Length, p_Len);
            CQuadatiaTcpTransmisionParam param;

            int iStart = 0;
            int iIndex = 0;
            bool bHaveData = false;
            // Each pass expects a 0x7E at iStart and scans for the next 0x7E as the end flag. For
            // example, 7E 41 42 7E 7E 43 gives one frame of 4 bytes, and the leftover becomes 7E
            // 43.
            do
            {
                iStart = iIndex;
                bHaveData = false;
                if (iStart == bsBuffer.Length)
                {//没有剩余数据
                    p_Token.m_bReseive = new byte[0];
                    break;
                }

                // The connection is stopped and the method exits without updating m_bReseive.
                if (bsBuffer[iIndex] != 0x7e)
                { //数据包第一个字节无效
                    CObleRen.FunStopConnection(p_Token);
                    break;
                }
                iIndex++;
                //寻找下一个协议头
                while (iIndex < bsBuffer.Length)
                {
                    if (bsBuffer[iIndex] == 0x7e)
                    {
                        bHaveData = true;
                        break;
                    }
                    iIndex++;
                }
                if (bHaveData)
                {
                    // Stepping past the end flag puts it inside the copied frame and makes the
                    // next pass start right after it.
                    iIndex++;
                    param = new CQuadatiaTcpTransmisionParam();
                    param.m_iTokenId = p_Token.m_Id;
                    param.m_Token = p_Token;
                    param.m_bsBuffer = new byte[iIndex - iStart];
                    Buffer.BlockCopy(bsBuffer, iStart, param.m_bsBuffer, 0, iIndex - iStart);
                    // Frames are still escaped when delivered. Thread pool work items may run
                    // concurrently, so frames from one connection can be handled out of order.
                    // With no receive callback the frame is dropped, but parsing goes on.
                    if (null != OnFunCallBackReceive)
                        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback(OnFunCallBackReceive), param);
                }
                else
                { //没有了新的数据包头数据

                    // An unfinished tail longer than 4096 bytes stops the connection. Otherwise
                    // the tail is kept for the next read, and when iStart is 0 the joined array is
                    // reused without a copy.
                    if ((bsBuffer.Length - iStart) > 4096)
                    { //数据流超过上限
                        CObleRen.FunStopConnection(p_Token);
                        break;
                    }
                    if (iStart == 0)
                    {
                        p_Token.m_bReseive = bsBuffer;
                    }
                    else
                    {
                        p_Token.m_bReseive = new byte[bsBuffer.Length - iStart];
                        Buffer.BlockCopy(bsBuffer, iStart, p_Token.m_bReseive, 0, bsBuffer.Length - iStart);
                    }
                    break;
                }

            } while (true);
        }
    }
}
