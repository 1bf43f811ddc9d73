/*
 * Parses and answers binary frames that devices send over TCP. FunInit registers FunConnectNew,
 * FunReceiveThread, FunConnectClose and FunListenClose as the TCP server's callbacks.
 * FunReceiveThread unescapes each received buffer, checks its length and XOR check byte, then
 * dispatches it by its two-byte message id. Register, authentication, heartbeat and position
 * frames get a reply built from the incoming header (message id at offset 1, the 6-byte device id
 * at offset 5, the 2-byte serial at offset 11), and FunSend packs it and hands it to
 * CObleRen.FunSend. Position frames are also decoded into a readable text report for the debug
 * view and the log, and the receive path and each reply handler catch and log their own
 * exceptions.
 */
using System;
using System.Text;

namespace ObleRen
{
    /// <summary>
    /// Has only static members, so the only state it uses is the per-frame
    /// CQuadatiaTcpTransmisionParam and the connection's AsyncUserToken passed in by the server.
    /// </summary>
    public class CQuadatiaProtocolYP
    {
        //处理接收数据
        public static void FunReceiveThread(Object p_Obj)
        {
            try
            {
                // The server passes its per-frame parameter as object; anything else makes this
                // cast throw, which the catch below logs.
                CQuadatiaTcpTransmisionParam param = (CQuadatiaTcpTransmisionParam)p_Obj;

                // FunEscapeReduction unescapes m_bsBuffer in place and returns the resulting frame
                // length; a zero length drops the frame with no reply and no log entry.
                param.m_iMessageLen = CQuadatiaTcpServer.FunEscapeReduction(ref param.m_bsBuffer);//转义还原
                if (param.m_iMessageLen == 0)
                {
                    return;
                }
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunReceiveThread-Log; %s", "接收到数据:" + HardwareGprs.CPublic.FunByteArrayToHexStr(param.m_bsBuffer));

                // Body length is the low 10 bits of bytes 3 and 4, big-endian. For example, byte 3
                // = 0x01 and byte 4 = 0x2C give 0x012C = 300, and every bit of byte 3 above 0x03
                // is ignored here.
                param.m_iMessageContentLen = (param.m_bsBuffer[3] & 0x03) << 8 & 0xFF00
                                    | param.m_bsBuffer[4] & 0xFF;
                // Bit 0x20 of byte 3 adds four header bytes, so the expected total is body + 15
                // (13 bytes before the body plus two trailing bytes) or body + 19. A frame of any
                // other length is dropped silently, so a body of 300 must arrive as exactly 315 or
                // 319 bytes.
                if ((param.m_bsBuffer[3] & 0x20) == 0)
                {
                    if (param.m_iMessageLen != (param.m_iMessageContentLen + 15))
                    {
                        return;
                    }
                }
                else
                {
                    if (param.m_iMessageLen != (param.m_iMessageContentLen + 19))
                    {
                        return;
                    }
                }

                // Bytes 1 through m_iMessageLen - 2 must XOR to zero, which holds only when the
                // byte at m_iMessageLen - 2 equals the XOR of bytes 1 to m_iMessageLen - 3. Byte 0
                // and the last byte take no part, and a mismatch drops the frame without a reply.
                int iIndex = param.m_iMessageLen - 2;
                Byte bByte = param.m_bsBuffer[1];
                for (; iIndex > 1; iIndex--)
                    bByte ^= param.m_bsBuffer[iIndex];

                if (bByte != 0)
                {
                    return;
                }

                // Reached only after both the length and the check byte have passed.
                CQuadatiaDebug.FunView("接收数据: %s", HardwareGprs.CPublic.FunByteArrayToHexStr(param.m_bsBuffer));

                // Message id is bytes 1 and 2, big-endian; any id not matched below is ignored
                // without a reply.
                UInt16 iMessageFlag = (UInt16)(((param.m_bsBuffer[1]) << 8) | (param.m_bsBuffer[2] & 0xFF));
                if (iMessageFlag == 0x0100)//注册
                {
                    FunProcessRegister(param);
                }
                else if (iMessageFlag == 0x0102)//鉴权
                {
                    FunProcessAuthentication(param);
                }
                else
                {
                    switch (iMessageFlag)
                    {
                        case 0x0001:
                            // FunProcessGenericResponse has an empty body, so 0x0001 frames are
                            // accepted and otherwise ignored.
                            FunProcessGenericResponse(param);
                            break;
                        case 0x0002://心跳
                            FunProcessHeartbeat(param);
                            break;
                        case 0x0200://位置信息汇报
                            FunProcessPosition(param);
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                CQuadatiaDebug.FunView("FunReceiveThread: %s", ex.ToString());
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunReceiveThread-Main; %s", ex.ToString());
            }
        }

       //连接成功
        public static void FunConnectNew(Object p_Obj)
        {
            // Every new connection gets a fresh CQuadatiaTokenCustomYP in m_oUserObj. There is no
            // catch here, so a failed cast reaches the caller.
            AsyncUserToken token = (AsyncUserToken)p_Obj;
            token.m_oUserObj = new CQuadatiaTokenCustomYP();
        }
        //连接关闭
        public static void FunConnectClose(Object p_Obj)
        {
        }
        //发送数据，发送完毕后调用回调函数
        public static void FunSend(AsyncUserToken p_Token, Byte[] p_Phone, UInt16 p_MessageId, UInt16 p_PackageCount, UInt16 p_PackageNumber, Byte[] p_Buffer, int p_Offset, int p_Len, CSendCache.CallBackSendEnd p_CallBack, Object p_Obj, out int p_SerialNumber)
        {
            try
            {
                // FunPack builds the outgoing frame from the device id, message id, package fields
                // and the p_Len bytes of p_Buffer from p_Offset, and reports the serial number it
                // assigned. The whole packed frame is then sent, with p_CallBack and p_Obj passed
                // through unchanged; every handler in this class passes null for both.
                Byte[] bData = CQuadatiaTcpServer.FunPack(p_Token, p_Phone, p_MessageId, p_PackageCount, p_PackageNumber,p_Buffer, p_Offset, p_Len, out p_SerialNumber);
                CObleRen.FunSend(p_Token, bData, 0, bData.Length, p_CallBack, p_Obj);
            }
            catch (System.Exception ex)
            {
                // The out parameter must be assigned on this path because the throw may come
                // before FunPack sets it, so callers see 1 after a failure.
                p_SerialNumber = 1;
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunSend-Main; %s", ex.ToString());
            }
        }

        //处理注册
        public static void FunProcessRegister(CQuadatiaTcpTransmisionParam p_Param)
        {
            try
            {
                CQuadatiaDebug.FunView("注册 接收数据: %s", HardwareGprs.CPublic.FunByteArrayToHexStr(p_Param.m_bsBuffer));

                // BitConverter.ToString gives the 6 id bytes as dash-separated hex pairs, and
                // removing the dashes leaves 12 hex digits. One leading zero is then dropped, so
                // bytes 01 23 45 67 89 01 become "012345678901" and then "12345678901"; only a
                // single zero is stripped.
                String sPhoneOrImei = BitConverter.ToString(p_Param.m_bsBuffer, 5, 6);
                sPhoneOrImei = sPhoneOrImei.Replace("-", "").Replace(" ", "");
                if (sPhoneOrImei.StartsWith("0")) sPhoneOrImei = sPhoneOrImei.Substring(1, sPhoneOrImei.Length - 1);
                // The reply header carries the raw 6 id bytes, not the trimmed text.
                Byte[] bsPhoneOrImei = new Byte[6];
                Buffer.BlockCopy(p_Param.m_bsBuffer, 5, bsPhoneOrImei, 0, 6);
                if (!String.IsNullOrEmpty(sPhoneOrImei))
                {
                    // Body layout is the incoming serial (bytes 11–12), a zero byte, the id text
                    // in ASCII, then a closing zero byte, so an 11-character id gives 3 + 11 + 1 =
                    // 15 bytes.
                    Byte[] bsPhoneOrImeiAscii = Encoding.ASCII.GetBytes(sPhoneOrImei);
                    Byte[] bsBody = new Byte[3 + bsPhoneOrImeiAscii.Length + 1];
                    Buffer.BlockCopy(p_Param.m_bsBuffer, 11, bsBody, 0, 2);//p_Param.m_bsBuffer[11], p_Param.m_bsBuffer[12]
                    bsBody[2] = 0;

                    Buffer.BlockCopy(bsPhoneOrImeiAscii, 0, bsBody, 3, bsPhoneOrImeiAscii.Length);

                    bsBody[bsBody.Length - 1] = 0;

                    int iSerialNumber;
                    // Replies as 0x8100 with no package fields and no callback; the serial number
                    // FunPack assigns is not used afterwards.
                    FunSend(p_Param.m_Token, bsPhoneOrImei, 0x8100, 0, 0, bsBody, 0, bsBody.Length, null, null, out iSerialNumber);
                }
                else
                {
                    CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunProcessRegister-手机号非法; %s", "手机号非法");
                }
            }
            catch (System.Exception ex)
            {
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunProcessRegister-Main; %s", ex.ToString());
            }
        }

        //处理7E 8001平台通用应答
        public static void FunProcessGenericResponse(CQuadatiaTcpTransmisionParam p_Param)
        {
        }

        //认证
        public static void FunProcessAuthentication(CQuadatiaTcpTransmisionParam p_Param)
        {
            try
            {
                // The whole body, m_iMessageContentLen bytes from offset 13, is read as ASCII. A
                // zero-length body gives an empty string, so no reply is sent.
                String sImei = System.Text.Encoding.ASCII.GetString(p_Param.m_bsBuffer, 13, p_Param.m_iMessageContentLen);

                CQuadatiaDebug.FunView("鉴权 接收数据: %s", HardwareGprs.CPublic.FunByteArrayToHexStr(p_Param.m_bsBuffer) + " /// " + sImei);
                Byte[] bsPhoneOrImei = new Byte[6];

                Buffer.BlockCopy(p_Param.m_bsBuffer, 5, bsPhoneOrImei, 0, 6);

                if (!String.IsNullOrEmpty(sImei))
                {
                    // The 5-byte reply body is the incoming serial (bytes 11–12), the incoming
                    // message id (bytes 1–2) and a zero byte, sent as 0x8001. FunProcessHeartbeat
                    // and FunProcessPosition build the same reply.
                    Byte[] bsBody = new Byte[5];

                    Buffer.BlockCopy(p_Param.m_bsBuffer, 11, bsBody, 0, 2);//p_Param.m_bsBuffer[11], p_Param.m_bsBuffer[12]
                    Buffer.BlockCopy(p_Param.m_bsBuffer, 1, bsBody, 2, 2);//p_Param.m_bsBuffer[1], p_Param.m_bsBuffer[2]
                    bsBody[4] = 0;

                    int iSerialNumber;
                    FunSend(p_Param.m_Token, bsPhoneOrImei, 0x8001, 0, 0, bsBody, 0, bsBody.Length, null, null, out iSerialNumber);
                }
            }
            catch (System.Exception ex)
            {
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunProcessAuthentication-Main; %s", ex.ToString());
            }
        }

        //处理心跳
        public static void FunProcessHeartbeat(CQuadatiaTcpTransmisionParam p_Param)
        {
            try
            {
                // Every heartbeat is answered with the same 0x8001 reply as authentication;
                // nothing in its body is read.
                Byte[] bsPhoneOrImei = new Byte[6];

                Buffer.BlockCopy(p_Param.m_bsBuffer, 5, bsPhoneOrImei, 0, 6);

                Byte[] bsBody = new Byte[5];

                Buffer.BlockCopy(p_Param.m_bsBuffer, 11, bsBody, 0, 2);//p_Param.m_bsBuffer[11], p_Param.m_bsBuffer[12]
                Buffer.BlockCopy(p_Param.m_bsBuffer, 1, bsBody, 2, 2);//p_Param.m_bsBuffer[1], p_Param.m_bsBuffer[2]
                bsBody[4] = 0;

                int iSerialNumber;
                FunSend(p_Param.m_Token, bsPhoneOrImei, 0x8001, 0, 0, bsBody, 0, bsBody.Length, null, null, out iSerialNumber);
            }
            catch (System.Exception ex)
            {
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunProcessHeartbeat-Main; %s", ex.ToString());
            }
        }

        //处理定位信息
        public static void FunProcessPosition(CQuadatiaTcpTransmisionParam p_Param)
        {
            try
            {
                // The 0x8001 reply goes out before any decoding, so the device gets it even if
                // parsing below throws.
                Byte[] bsPhoneOrImei = new Byte[6];
                Buffer.BlockCopy(p_Param.m_bsBuffer, 5, bsPhoneOrImei, 0, 6);

                Byte[] bsBody = new Byte[5];
                Buffer.BlockCopy(p_Param.m_bsBuffer, 11, bsBody, 0, 2);//p_Param.m_bsBuffer[11], p_Param.m_bsBuffer[12]
                Buffer.BlockCopy(p_Param.m_bsBuffer, 1, bsBody, 2, 2);//p_Param.m_bsBuffer[1], p_Param.m_bsBuffer[2]
                bsBody[4] = 0;

                int iSerialNumber;
                FunSend(p_Param.m_Token, bsPhoneOrImei, 0x8001, 0, 0, bsBody, 0, bsBody.Length, null, null, out iSerialNumber);

                // Frames with bit 0x20 in byte 3 are answered but not decoded, because the fixed
                // offsets below are laid out for a body starting at 13.
                if ((p_Param.m_bsBuffer[3] & 0x20) != 0)//捆绑
                {
                    return;
                }
                string data = "位置信息 ----- ：";
                data += "\r\n";
                // Set from status bit 0x02. It decides whether altitude is printed and whether
                // WiFi entries in a 0x54 item are resolved.
                bool b定位 = false;


                // Same id-to-text conversion as FunProcessRegister: hex digits without dashes,
                // minus one leading zero.
                String sPhoneOrImei = BitConverter.ToString(p_Param.m_bsBuffer, 5, 6);
                sPhoneOrImei = sPhoneOrImei.Replace("-", "").Replace(" ", "");
                if (sPhoneOrImei.StartsWith("0")) sPhoneOrImei = sPhoneOrImei.Substring(1, sPhoneOrImei.Length - 1);
                data += "设备ID：" + sPhoneOrImei;
                data += "\r\n";

                //报警标志
                if ((p_Param.m_bsBuffer[15] & 0x20) != 0)
                {
                    data += "超速报警";
                    data += "\r\n";
                }
                // Alarm bits come from bytes 15 and 16. Bit 0x01 of either byte adds the same
                // label, so with both set it appears twice.
                if ((p_Param.m_bsBuffer[16] & 0x80) != 0)
                {
                    data += "低压报警";
                    data += "\r\n";
                }
                if ((p_Param.m_bsBuffer[15] & 0x01) != 0)
                {
                    data += "紧急报警";
                    data += "\r\n";
                }
                if ((p_Param.m_bsBuffer[16] & 0x01) != 0)
                {
                    data += "紧急报警";
                    data += "\r\n";
                }

                //状态
                if ((p_Param.m_bsBuffer[20] & 0x01) != 0)
                {
                    data += "ACC开";
                    data += "\r\n";
                }
                else
                {
                    data += "ACC关";
                    data += "\r\n";
                }

                // Status byte 20 holds ACC in 0x01 and the fix flag in 0x02, and only the fix flag
                // changes later parsing.
                if ((p_Param.m_bsBuffer[20] & 0x02) != 0)
                {
                    data += "定位";
                    data += "\r\n";
                    b定位 = true;
                }
                else
                {
                    data += "未定位";
                    data += "\r\n";
                }
                // Hemisphere bits 0x04 and 0x08 only choose a text label. The latitude and
                // longitude below are never negated and are always printed as non-negative
                // numbers.
                if ((p_Param.m_bsBuffer[20] & 0x04) != 0)
                {
                    data += "南纬";
                    data += "\r\n";
                }
                else
                {
                    data += "北纬";
                    data += "\r\n";
                }
                if ((p_Param.m_bsBuffer[20] & 0x08) != 0)
                {
                    data += "西经";
                    data += "\r\n";
                }
                else
                {
                    data += "东经";
                    data += "\r\n";
                }

                // Latitude is a big-endian 32-bit value in millionths of a degree. Masking with
                // the uint 0xFF000000 makes the whole expression long, so a set high bit cannot
                // turn it negative. For example, bytes 01 5A 6C 8E give 22703246, printed as
                // 22.703246.
                double d纬度 = (((p_Param.m_bsBuffer[21] << 24) & 0xFF000000)
                                | ((p_Param.m_bsBuffer[22] << 16) & 0xFF0000)
                                | ((p_Param.m_bsBuffer[23] << 8) & 0xFF00)
                                | (p_Param.m_bsBuffer[24] & 0xFF));
                d纬度 /= 1000000.0;
                data += "纬度：" + d纬度.ToString();
                data += "\r\n";

                // Longitude is decoded the same way from bytes 25–28.
                double d经度 = (((p_Param.m_bsBuffer[25] << 24) & 0xFF000000)
                                | ((p_Param.m_bsBuffer[26] << 16) & 0xFF0000)
                                | ((p_Param.m_bsBuffer[27] << 8) & 0xFF00)
                                | (p_Param.m_bsBuffer[28] & 0xFF));
                d经度 /= 1000000.0;
                data += "经度：" + d经度.ToString();
                data += "\r\n";

                UInt16 iHeight;
                //海拔
                if (b定位)
                {
                    // Altitude, from bytes 29–30, is printed only when the fix flag is set.
                    iHeight = (UInt16)(((p_Param.m_bsBuffer[29] << 8) & 0xFF00)
                              | (p_Param.m_bsBuffer[30] & 0xFF));
                    data += "海拔：" + iHeight.ToString();
                    data += "\r\n";
                }

                //速度
                UInt16 iSpeed = (UInt16)(((p_Param.m_bsBuffer[31] << 8) & 0xFF00)
                                  | (p_Param.m_bsBuffer[32] & 0xFF));
                // Raw speed is in tenths and the division is integer, so a raw 605 prints as 60
                // with the fraction dropped.
                iSpeed /= 10;
                data += "速度：" + iSpeed.ToString();
                data += "\r\n";
                //方向
                Int16 iDirection = (Int16)(((p_Param.m_bsBuffer[33] << 8) & 0xFF00)
                                   | (p_Param.m_bsBuffer[34] & 0xFF));
                // Direction, from bytes 33–34, is cast to Int16, so a raw value of 0x8000 or above
                // prints as negative.
                data += "方向：" + iDirection.ToString();
                data += "\r\n";
                //时间
                StringBuilder sbTime = new StringBuilder("20");
                try
                {
                    // Bytes 35–40 are each printed as two hex digits after "20", so a byte holding
                    // 0x09 prints "09". The text reads as a date and time when each byte packs two
                    // decimal digits.
                    sbTime.Append(p_Param.m_bsBuffer[35].ToString("x2"));
                    sbTime.Append("-");
                    sbTime.Append(p_Param.m_bsBuffer[36].ToString("x2"));
                    sbTime.Append("-");
                    sbTime.Append(p_Param.m_bsBuffer[37].ToString("x2"));
                    sbTime.Append(" ");
                    sbTime.Append(p_Param.m_bsBuffer[38].ToString("x2"));
                    sbTime.Append(":");
                    sbTime.Append(p_Param.m_bsBuffer[39].ToString("x2"));
                    sbTime.Append(":");
                    sbTime.Append(p_Param.m_bsBuffer[40].ToString("x2"));

                    data += sbTime;
                    data += "\r\n";
                }
                catch (System.Exception)
                {
                }

                //附件信息和扩展信息解析
                int iIndex = 41;//41开始都是附件信息和扩展信息

                // Additional items run from offset 41 to the end of the body (13 + body length).
                // Each is an id byte, a length byte and a value, and each case must move iIndex
                // past the whole item or the next id is read from the wrong place.
                while (iIndex < p_Param.m_iMessageContentLen + 13)
                {
                    Byte iData = p_Param.m_bsBuffer[iIndex];
                    switch (iData)
                    {
                        case 0x54:
                            try
                            {
                                // Steps past the id and length bytes, so slen is read from the
                                // byte just passed.
                                iIndex += 2;
                                string strWiFi1 = "";
                                string strWiFi2 = "";
                                string strWiFi3 = "";
                                string strWiFi4 = "";
                                string strWiFi5 = "";
                                string strWiFi6 = "";
                                string strWiFi7 = "";
                                string strWiFi8 = "";

                                Byte slen = p_Param.m_bsBuffer[iIndex - 1];
                                // Entry count is (slen - 1) / 7, because one leading byte is
                                // followed by 7-byte entries. For example, slen 22 gives 21 / 7 =
                                // 3 entries.
                                Byte i54Len = (Byte)((slen - 1) / 7);
                                // Entries are decoded only without a satellite fix and with at
                                // least one entry; otherwise the else branch skips the value.
                                if (b定位 == false && i54Len > 0)
                                {
                                    // Skips the single leading byte before the first entry.
                                    iIndex += 1;
                                    for (; i54Len > 0; i54Len--)//配置位置信息
                                    {
                                        Byte[] bsWiFi = new byte[7];
                                        Array.Copy(p_Param.m_bsBuffer, iIndex, bsWiFi, 0, 7);

                                        String strHex = HardwareGprs.CPublic.FunByteArrayToHexStr(bsWiFi);
                                        strHex = strHex.Replace(" ", "");
                                        // The 7th byte is the signal. A non-zero value is written
                                        // with a minus sign, so 0x3C becomes ",-60,", while zero
                                        // becomes ",0,".
                                        int iSignal = bsWiFi[6];
                                        // The slot comes from the countdown, so the first entry
                                        // lands in strWiFi<count> and the last in strWiFi1. With
                                        // more than 8 entries the first ones hit default and are
                                        // skipped. The Substring calls need the hex text to be two
                                        // characters per byte once spaces are removed.
                                        switch (i54Len)
                                        {
                                            case 8:
                                                if (iSignal == 0)
                                                {
                                                    strWiFi8 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",0,";
                                                }
                                                else
                                                {
                                                    strWiFi8 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",-" + iSignal + ",";
                                                }

                                                iIndex += 7;
                                                break;
                                            case 7:
                                                if (iSignal == 0)
                                                {
                                                    strWiFi7 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",0,";
                                                }
                                                else
                                                {
                                                    strWiFi7 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",-" + iSignal + ",";
                                                }

                                                iIndex += 7;
                                                break;
                                            case 6:
                                                if (iSignal == 0)
                                                {
                                                    strWiFi6 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",0,";
                                                }
                                                else
                                                {
                                                    strWiFi6 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",-" + iSignal + ",";
                                                }

                                                iIndex += 7;
                                                break;
                                            case 5:
                                                if (iSignal == 0)
                                                {
                                                    strWiFi5 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",0,";
                                                }
                                                else
                                                {
                                                    strWiFi5 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",-" + iSignal + ",";
                                                }

                                                iIndex += 7;
                                                break;
                                            case 4:
                                                if (iSignal == 0)
                                                {
                                                    strWiFi4 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",0,";
                                                }
                                                else
                                                {
                                                    strWiFi4 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",-" + iSignal + ",";
                                                }

                                                iIndex += 7;
                                                break;
                                            case 3:
                                                if (iSignal == 0)
                                                {
                                                    strWiFi3 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",0,";
                                                }
                                                else
                                                {
                                                    strWiFi3 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",-" + iSignal + ",";
                                                }

                                                iIndex += 7;
                                                break;
                                            case 2:
                                                if (iSignal == 0)
                                                {
                                                    strWiFi2 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",0,";
                                                }
                                                else
                                                {
                                                    strWiFi2 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",-" + iSignal + ",";
                                                }

                                                iIndex += 7;
                                                break;
                                            case 1:
                                                if (iSignal == 0)
                                                {
                                                    strWiFi1 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",0,";
                                                }
                                                else
                                                {
                                                    strWiFi1 = strHex.Substring(0, 2) + ":" + strHex.Substring(2, 2) + ":" + strHex.Substring(4, 2)
                                                    + ":" + strHex.Substring(6, 2) + ":" + strHex.Substring(8, 2) + ":"
                                                    + strHex.Substring(10, 2) + ",-" + iSignal + ",";
                                                }

                                                iIndex += 7;
                                                break;
                                            default:
                                                iIndex += 7;
                                                break;
                                        }
                                    }
                                    // Unfilled slots leave a run of '|' at the end, and each
                                    // Replace removes whole pairs. For example, 3 entries give
                                    // "a|b|c|||||", then "a|b|c|" after the first Replace, and the
                                    // trailing '|' is trimmed to "a|b|c".
                                    string strMacs = strWiFi1 + "|" + strWiFi2 + "|" + strWiFi3 + "|" + strWiFi4 + "|" + strWiFi5 + "|" + strWiFi6 + "|" + strWiFi7 + "|" + strWiFi8;
                                    strMacs = strMacs.Replace("||", "").Replace("||", "");
                                    if (strMacs.EndsWith("|")) strMacs = strMacs.Substring(0, strMacs.Length - 1);
                                    // The result is split on commas, with the first part shown as
                                    // WiFi longitude and the second as WiFi latitude. An empty
                                    // result adds nothing, and a non-empty one also removes the
                                    // "未定位" label from the report.
                                    string results = OneNETAPI.C_GaoDe.FunWiFiFromGaoDe(strMacs);//高德解析

                                    if (results.Length > 0)
                                    {
                                        data = data.Replace("未定位", "");
                                        data += "WiFi定位";
                                        data += "\r\n";
                                        data += "WiFi 经度：" + results.Split(',')[0];
                                        data += "\r\n";
                                        data += "WiFi 纬度：" + results.Split(',')[1];
                                        data += "\r\n";
                                    }
                                }
                                else
                                {
                                    // With a fix or no entries, the whole value is skipped using
                                    // the length byte.
                                    iIndex += slen;
                                }
                            }
                            catch (System.Exception ex)
                            {
                                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunProcessPositionYC - WiFi - YC41O-4G工牌;Msg:%s", ex.ToString());
                            }
                            break;
                        case 0x61:
                            ////0x61 电池电压
                            iIndex += 2;
                            try
                            {
                                // Battery voltage is 2 bytes, big-endian, in hundredths. For
                                // example, 0x0172 = 370 gives 3.7: "f2" yields "3.70", and parsing
                                // it back drops the zero, so the report shows "3.7V".
                                double iElectricity = (((p_Param.m_bsBuffer[iIndex] << 8) & 0xFF00)
                                                        | (p_Param.m_bsBuffer[iIndex + 1] & 0xFF));
                                iElectricity = iElectricity / 100.0;
                                data += "电量：" + double.Parse(iElectricity.ToString("f2")) + "V";
                                data += "\r\n";
                            }
                            catch (System.Exception ex)
                            {
                                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunProcessPositionYC - 0x61-m_bDiYaBaoJing - Main;Msg:%s", ex.ToString());
                            }
                            // The value is taken as exactly 2 bytes whatever the length byte says.
                            iIndex += 2;
                            break;
                        case 0x30:
                            ////无线信号强度
                            iIndex += 2;
                            // Only the low 5 bits are kept, so the printed signal ranges from 0 to
                            // 31.
                            Byte iSignalStrength = (Byte)(p_Param.m_bsBuffer[iIndex] & 0x1f);
                            data += "信号：" + iSignalStrength;
                            data += "\r\n";
                            // The value is taken as one byte regardless of the length byte.
                            iIndex++;
                            break;
                        case 0x31:
                            ////定位卫星数
                            iIndex += 2;
                            // Satellite count is one byte, printed as its decimal value.
                            data += "定位卫星数：" + p_Param.m_bsBuffer[iIndex];
                            data += "\r\n";
                            iIndex++;
                            break;
                        default:
                            ////其他附件不解析处理，跳过
                            iIndex++;
                            // Unknown items are skipped by moving to the length byte, then past it
                            // and its value. For example, a length of 4 moves iIndex on by 6 in
                            // total.
                            Byte iOtherDataLen = p_Param.m_bsBuffer[iIndex];
                            iIndex++;
                            iIndex = iIndex + iOtherDataLen;
                            break;
                    }
                }
                // The finished report goes only to the debug view and the log; the method returns
                // nothing.
                CQuadatiaDebug.FunView(data);
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunProcessPosition-Main; %s", " --- 解析的报文：" + data);
            }
            catch (System.Exception ex)
            {
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunProcessPosition-Main; %s", ex.ToString());
            }
        }

        //监听关闭
        public static void FunListenClose(Object p_Token)
        {
            try
            {
                // Casts to the listen token and only logs its port.
                AsyncUserTokenListen token = (AsyncUserTokenListen)p_Token;
                CQuadatiaDebug.FunView("Listen close:Port[%d]", token.m_Port);
            }
            catch (System.Exception ex)
            {
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunListenClose-Main; %s", ex.ToString());
            }
        }

        //连接建立关闭初始化
        public static void FunInit(int numConnections, int receiveBufferSize)
        {
            try
            {
                // Sets up CObleRen.FunCObleRen with the connection count and receive buffer size.
                // CQuadatiaTcpServer.Init then wires this class's four handlers as callbacks for a
                // new connection, a received frame, a closed connection and a closed listener.
                CObleRen.FunCObleRen( numConnections,  receiveBufferSize);//初始化Server 监听

                CQuadatiaTcpServer.Init(new QuadatiaCallBack(FunConnectNew), new QuadatiaCallBack(FunReceiveThread), new QuadatiaCallBack(FunConnectClose), new QuadatiaCallBack(FunListenClose));//初始化Tcp
            }
            catch (System.Exception ex)
            {
                CQuadatiaPublicNameSpace.CQuadatiaPublic.FunLogWrite(8, "FunInit-Main; %s", ex.ToString());
            }
        }
    }
}
