/*
 * Shared static helpers for a GPRS device server: a cell-tower position lookup over HTTP,
 * big-endian byte reads, a LAC-to-database-name mapping, a distance formula, a digit-only keypress
 * filter, and packers for several binary frames (0x29 0x29, and 0x58 0x28 with its 5A variants),
 * each closed by an XOR byte and 0x0D. Other helpers handle format-string packing, a char-based
 * framing where two bytes make one char, phone numbers decoded from a 32-bit id, and hand-built
 * JSON. Most methods catch exceptions, log them at WARMING through CQuadatiaPublic.FunLogWrite and
 * return "", null, 0 or an empty array. FunGetSendByte feeds Fun5AXieYiDaBao or
 * Fun5AXieYiDaBaoChild, and both pass-through packers feed Fun58QuadatiaXieYiDaBao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CQuadatiaPublicNameSpace;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;
using System.Net.Sockets;
using System.Net;


namespace HardwareGprs
{
    /// <summary>
    /// All members are static. The one shared value is the public hashtable g_hsZuiHouWeiZhi, which
    /// no method here reads or writes. The methods can be called in any order.
    /// </summary>
    static class CPublic
    {
        #region 静态变量
        /// <summary>
        /// 存储最后位置
        /// </summary>
        public static System.Collections.Hashtable g_hsZuiHouWeiZhi = new System.Collections.Hashtable();
        #endregion


        #region 定位、经纬度、运算
        /// <summary>
        /// 获取高德的LBS接口
        /// </summary>
        /// <param name="strLac">LAC</param>
        /// <param name="strCell">CI</param>
        /// <param name="strMcc">MCC</param>
        /// <param name="strMnc">MNC</param>
        /// <returns></returns>
        public static string FunLBSFromGaoDe(string strLac, string strCell, string strMcc, string strMnc)
        {
            // The result stays empty on every failure and every non-OK reply. Only status "1",
            // with info "OK" and a location node, fills it.
            string strResult = "";

            try
            {
                //create a HttpWebRequest and submit to webserver 
                string strServicePath = "http://apilocate.amap.com/position?accesstype=0&cdma=0&bts=" + strMcc + "," + strMnc + "," + strLac + "," + strCell + ",-65&output=xml&key=YOUR_AMAP_KEY";
                //创建请求 
                System.Net.WebRequest request = System.Net.WebRequest.Create(strServicePath);
                // The parameters travel in the URL. The POST body comes from the InnerXml of a
                // new, empty XmlDocument, so zero bytes are written to the request stream.
                request.Method = "POST";
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                string strContent = doc.InnerXml;
                byte[] bsPostData = System.Text.Encoding.Default.GetBytes(strContent);
                //写入请求 
                Stream s = request.GetRequestStream();
                s.Write(bsPostData, 0, bsPostData.Length);
                s.Close();
                //创建响应 
                string rspMsg;
                // GetResponse throws a WebException for HTTP error statuses and network failures.
                // The outer catch logs it and the method returns "".
                using (WebResponse response = request.GetResponse())
                {
                    // 获取响应流
                    s = response.GetResponseStream();
                    StreamReader sr = new StreamReader(s, System.Text.Encoding.GetEncoding("utf-8"));
                    rspMsg = sr.ReadToEnd();
                    // The reply text has already been read at this point. This inner catch keeps a
                    // failure while closing the streams from discarding it.
                    try
                    {
                        s.Dispose();
                        s.Close();
                        sr.Dispose();
                        sr.Close();
                    }
                    catch
                    { }
                }
                System.Xml.XmlDocument oDoc = new System.Xml.XmlDocument();
                // LoadXml throws on an empty or non-XML body. The outer catch handles that and
                // picks out the localized root-element-missing message.
                oDoc.LoadXml(rspMsg);
                // If the reply has no status child, SelectSingleNode gives null and reading
                // InnerText throws. The outer catch then logs it and returns "".
                string status = oDoc.DocumentElement.SelectSingleNode("status").InnerText;
                // Status "1" only means the request was accepted. The info node then gives the
                // detailed outcome, and each known code is logged at WARMING.
                if (status == "1")
                {
                    try
                    {
                        System.Xml.XmlNodeList nodes = oDoc.DocumentElement.GetElementsByTagName("info");
                        // If there is no info node, indexing the empty list gives null and
                        // InnerText throws. The inner catch swallows this silently and the result
                        // stays "".
                        string strJieGuo = nodes[0].InnerText;
                        if (strJieGuo == "OK")
                        {
                            System.Xml.XmlNodeList nodes2 = oDoc.DocumentElement.GetElementsByTagName("location");
                            if (nodes2.Count > 0)
                            {
                                // The first location node's text is returned verbatim with no
                                // parsing. Because strResult starts empty, += works as a plain
                                // assignment here.
                                strResult += nodes2[0].InnerText;
                            }
                        }
                        else if (strJieGuo == "INVALID_USER_KEY")
                        {
                            // Each failure code in info is only logged, with its description
                            // substituted for %s. The method still returns "". Info values not
                            // listed here pass with no log.
                            CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-INVALID_USER_KEY; %s", "GAO_DE-------------------------- 用户 key 非法或过期");
                        }
                        else if (strJieGuo == "SERVICE_NOT_EXIST")
                        {
                            CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-SERVICE_NOT_EXIST; %s", "GAO_DE-------------------------- 请求服务不存在");
                        }
                        else if (strJieGuo == "SERVICE_RESPONSE_ERRO")
                        {
                            CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-SERVICE_RESPONSE_ERRO; %s", "GAO_DE-------------------------- 请求服务响应错误");
                        }
                        else if (strJieGuo == "INSUFFICIENT_PRIVILEGES")
                        {
                            CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-INSUFFICIENT_PRIVILEGES; %s", "GAO_DE-------------------------- 无权限访问此服务");
                        }
                        else if (strJieGuo == "OVER_QUOTA")
                        {
                            CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-OVER_QUOTA; %s", "GAO_DE-------------------------- 请求超出配额");
                        }
                        else if (strJieGuo == "INVALID_PARAMS")
                        {
                            CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-INVALID_PARAMS; %s", "GAO_DE-------------------------- 请求参数非法");
                        }
                        else if (strJieGuo == "UNKNOWN_ERROR")
                        {
                            CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-UNKNOWN_ERROR; %s", "GAO_DE-------------------------- 未知错误");
                        }
                    }
                    catch
                    { }
                }
                else if (status == "0")
                {
                    // Status values other than "1" are only logged. A status not in this list
                    // produces neither a log line nor a result.
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-0; %s", "GAO_DE-------------------------- 没有取到数据");
                }
                else if (status == "100")
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-100; %s", "GAO_DE-------------------------- 站点数据维护中");
                }
                else if (status == "110")
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-110; %s", "GAO_DE-------------------------- 参数格式错误\t一般为正则校验错误：字符、长度。");
                }
                else if (status == "120")
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-120; %s", "GAO_DE-------------------------- 参数校验错误 一般为数据值范围或可选值错误");
                }
                else if (status == "300")
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-300; %s", "GAO_DE-------------------------- 执行数据查询时出错");
                }
                else if (status == "404")
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-404; %s", "GAO_DE-------------------------- 未收录此数据");
                }
                else if (status == "701")
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-701; %s", "GAO_DE-------------------------- 未订阅该api服务 订阅后才可以使用");
                }
                else if (status == "702")
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-702; %s", "GAO_DE-------------------------- 订阅过期 续费继续订阅后可用");
                }
                else if (status == "709")
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-709; %s", "GAO_DE-------------------------- 违规暂停 账户违规锁定或因违规当天暂停");
                }
                else if (status == "900")
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-900; %s", "GAO_DE-------------------------- 拒绝请求 KEY不正确或IP/网址未绑定");
                }
                else if (status == "901")
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe-901; %s", "GAO_DE-------------------------- 超过套餐限额 可第二天使用或升级套餐");
                }
            }
            catch (Exception ExceptionReason)
            {
                try
                {
                    // The match uses the XmlException message text "缺少根元素" (root element is
                    // missing), which is in the runtime's display language. Under another language
                    // the full exception text is logged instead.
                    if (ExceptionReason.ToString().IndexOf("缺少根元素") >= 0)
                    {
                        CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe; %s", "System.Xml.XmlException: 缺少根元素。");
                    }
                    else
                    {
                        CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunLBSFromGaoDe; %s", ExceptionReason.ToString());
                    }
                }
                catch
                { }
                // Any exception in the request or the parsing ends here, so the caller gets ""
                // rather than a partial value.
                strResult = "";
            }

            return strResult;
        }

        /// <summary>
        /// 双字节转正序整形
        /// </summary>
        /// <param name="p_Begin"></param>
        /// <param name="p_Offset"></param>
        /// <returns></returns>
        public static UInt16 FunBytesToUInt16Big(Byte[] p_Begin, int p_Offset)
        {
            // Reads two bytes big-endian, the first byte being the high one: {0x12, 0x34} at
            // offset 0 gives 0x1234 = 4660. There is no bounds check, so offset+1 past the end
            // throws to the caller.
            return (UInt16)(((p_Begin[p_Offset + 0] << 8) & 0xFF00) | ((p_Begin[p_Offset + 1]) & 0xFF));
        }

        /// <summary>
        /// 四字节转正序整形
        /// </summary>
        /// <param name="p_Begin"></param>
        /// <param name="p_Offset"></param>
        /// <returns></returns>
        public static UInt32 FunBytesToUInt32Big(Byte[] p_Begin, int p_Offset)
        {
            // Shift binds tighter than &, which binds tighter than |, so each term is (byte << n)
            // & mask. Example: {0x00, 0x01, 0x02, 0x03} gives 0x00010203 = 66051. An offset too
            // near the end throws to the caller.
            return (UInt32)p_Begin[p_Offset + 0] << 24 & 0xFF000000
                | (UInt32)p_Begin[p_Offset + 1] << 16 & 0xFF0000
                | (UInt32)p_Begin[p_Offset + 2] << 8 & 0xFF00
                | (UInt32)(p_Begin[p_Offset + 3]) & 0xFF;
        }

        /// <summary>
        /// 获取库名
        /// </summary>
        /// <param name="p_iLac">LAC</param>
        /// <returns></returns>
        public static String FunGetLbsDbNameEX(int p_iLac)
        {
            String dbname = "";

            try
            {
                // LAC values are bucketed in steps of 2000, with an exclusive lower bound and an
                // inclusive upper one: 0–2000 gives Jz0020, 2001–4000 gives Jz2040, and so on.
                // Examples: LAC 5000 gives Jz4060, while exactly 4000 still gives Jz2040.
                if (p_iLac > -1 && p_iLac <= 2000)
                {
                    dbname = "Jz0020";
                }
                else if (p_iLac > 2000 && p_iLac <= 4000)
                {
                    dbname = "Jz2040";
                }
                else if (p_iLac > 4000 && p_iLac <= 6000)
                {
                    dbname = "Jz4060";
                }
                else if (p_iLac > 6000 && p_iLac <= 8000)
                {
                    dbname = "Jz6080";
                }
                else if (p_iLac > 8000 && p_iLac <= 10000)
                {
                    dbname = "Jz8010";
                }

                else if (p_iLac > 10000 && p_iLac <= 12000)
                {
                    dbname = "Jz1012";
                }
                else if (p_iLac > 12000 && p_iLac <= 14000)
                {
                    dbname = "Jz1214";
                }
                else if (p_iLac > 14000 && p_iLac <= 16000)
                {
                    dbname = "Jz1416";
                }
                else if (p_iLac > 16000 && p_iLac <= 18000)
                {
                    dbname = "Jz1618";
                }
                else if (p_iLac > 18000 && p_iLac <= 20000)
                {
                    dbname = "Jz1820";
                }

                else if (p_iLac > 20000 && p_iLac <= 22000)
                {
                    dbname = "Jz2022";
                }
                else if (p_iLac > 22000 && p_iLac <= 24000)
                {
                    dbname = "Jz2224";
                }
                else if (p_iLac > 24000 && p_iLac <= 26000)
                {
                    dbname = "Jz2426";
                }
                else if (p_iLac > 26000 && p_iLac <= 28000)
                {
                    dbname = "Jz2628";
                }
                else if (p_iLac > 28000 && p_iLac <= 30000)
                {
                    dbname = "Jz2830";
                }
                else if (p_iLac > 30000 && p_iLac <= 32000)
                {
                    dbname = "Jz3032";
                }
                else if (p_iLac > 32000 && p_iLac <= 34000)
                {
                    dbname = "Jz3234";
                }
                else if (p_iLac > 34000 && p_iLac <= 36000)
                {
                    dbname = "Jz3436";
                }
                else if (p_iLac > 36000 && p_iLac <= 38000)
                {
                    dbname = "Jz3638";
                }
                else if (p_iLac > 38000 && p_iLac <= 40000)
                {
                    dbname = "Jz3840";
                }
                else if (p_iLac > 40000 && p_iLac <= 42000)
                {
                    dbname = "Jz4042";
                }
                else if (p_iLac > 42000 && p_iLac <= 44000)
                {
                    dbname = "Jz4244";
                }
                else if (p_iLac > 44000 && p_iLac <= 46000)
                {
                    dbname = "Jz4446";
                }
                else if (p_iLac > 46000 && p_iLac <= 48000)
                {
                    dbname = "Jz4648";
                }
                else if (p_iLac > 48000 && p_iLac <= 50000)
                {
                    dbname = "Jz4850";
                }
                else if (p_iLac > 50000 && p_iLac <= 52000)
                {
                    dbname = "Jz5052";
                }
                else if (p_iLac > 52000 && p_iLac <= 54000)
                {
                    dbname = "Jz5254";
                }
                else if (p_iLac > 54000 && p_iLac <= 56000)
                {
                    dbname = "Jz5456";
                }
                else if (p_iLac > 56000 && p_iLac <= 58000)
                {
                    dbname = "Jz5658";
                }
                else if (p_iLac > 58000 && p_iLac <= 60000)
                {
                    dbname = "Jz5860";
                }
                else if (p_iLac > 60000 && p_iLac <= 62000)
                {
                    dbname = "Jz6062";
                }
                else if (p_iLac > 62000 && p_iLac <= 64000)
                {
                    dbname = "Jz6264";
                }
                else if (p_iLac > 64000)
                {
                    // Every LAC above 64000 shares this single name. Of all int inputs, only
                    // negative values reach no branch.
                    dbname = "Jz64";
                }

                // A negative LAC such as -1 leaves dbname empty, so it falls back to LbsInfo. Any
                // input therefore yields a non-empty name.
                if (String.IsNullOrEmpty(dbname)) dbname = "LbsInfo";
            }
            catch (Exception ExceptionReason)
            {

                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunGetLbsDbNameEX; %s", ExceptionReason.ToString());
            }

            return dbname;
        }

        /// <summary>
        /// 由角度转换来的距离(相差)
        /// </summary>
        /// <param name="p_JingDu1">经度1</param>
        /// <param name="p_WeiDu1">纬度1</param>
        /// <param name="p_JingDu2">经度2</param>
        /// <param name="p_WeiDu2">纬度2</param>
        /// <returns></returns>
        public static Double FunDegreesToMetres(Double p_JingDu1, Double p_WeiDu1, Double p_JingDu2, Double p_WeiDu2)
        {
            try
            {
                // Degrees-to-radians factor (pi/180, truncated). Its reciprocal, about 57.2958,
                // turns the angle back into degrees below.
                double dRadianPerDegree = 0.017453292;
                double dDegreePerRadian = 1 / dRadianPerDegree;
                p_WeiDu1 *= dRadianPerDegree;
                p_JingDu1 *= dRadianPerDegree;
                p_WeiDu2 *= dRadianPerDegree;
                p_JingDu2 *= dRadianPerDegree;
                // The arguments are longitude first, then latitude. The spherical law of cosines
                // gives the central angle. It is turned into degrees, multiplied by the 111120
                // metres-per-degree factor and then by 1.0005. Clamping to [-1, 1] stops Acos from
                // giving NaN when rounding pushes the cosine just past 1 for equal points.
                // Example: two equator points 1 degree of longitude apart give 1 degree, so 111120
                // × 1.0005 ≈ 111175.6 m.
                return 111120 * dDegreePerRadian * Math.Acos(Math.Max(-1, Math.Min(1, Math.Sin(p_WeiDu1) * Math.Sin(p_WeiDu2) + Math.Cos(p_WeiDu1) * Math.Cos(p_WeiDu2) * Math.Cos(p_JingDu2 - p_JingDu1)))) * 1.0005;
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunDegreesToMetres--Main %s", ex.ToString());
                return 0.0;
            }
        }
        #endregion


        #region 文本框非法输入检查

        /// <summary>
        /// 文本框非法输入检查
        /// </summary>
        /// <param name="e">按键事件参数</param>
        /// <param name="textboxName">文本框名称</param>
        public static void FunCheckIn(KeyPressEventArgs e, string textboxName)
        {
            try
            {
                // Setting Handled to true swallows the key, so only '0'–'9' reach the text box.
                e.Handled = (e.KeyChar < '0' || e.KeyChar > '9');
                // Character 8 is Backspace. It is allowed again so the user can still delete
                // digits.
                if (e.KeyChar == (char)8)
                {
                    e.Handled = false;
                }
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "textboxName;Msg:%s", ex.ToString());
            }
        }
        #endregion


        #region 字符串与字节流转换
        /// <summary>
        /// 字符串转字节数组
        /// </summary>
        /// <param name="p_Data"></param>
        /// <returns></returns>
        public static byte[] FunStrToBytes(string p_Data)
        {
            // Both null and "" give null, not an empty array, so callers must check for null.
            if (p_Data == null) return null;
            if (p_Data.Length == 0) return null;
            // Each UTF-16 char is copied as two bytes in the machine's byte order through
            // unmanaged memory, which is freed before returning. On a little-endian host "A"
            // (0x0041) becomes {0x41, 0x00}, the same as UTF-16LE.
            byte[] btResult = new byte[p_Data.Length * 2];
            IntPtr hGlobal = System.Runtime.InteropServices.Marshal.AllocHGlobal(p_Data.Length * 2);
            System.Runtime.InteropServices.Marshal.Copy(p_Data.ToCharArray(), 0, hGlobal, p_Data.Length);
            System.Runtime.InteropServices.Marshal.Copy(hGlobal, btResult, 0, p_Data.Length * 2);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(hGlobal);
            return btResult;
        }

        /// <summary>
        /// 字节数组转字符串
        /// </summary>
        /// <param name="p_Data"></param>
        /// <param name="p_Index"></param>
        /// <param name="p_Len"></param>
        /// <returns></returns>
        public static string FunBytesToStr(byte[] p_Data, int p_Index, int p_Len)
        {
            if (p_Data == null) return "";
            if (p_Data.Length == 0) return "";

            // An odd length drops the last byte, so p_Len 5 reads 4 bytes as 2 chars. If p_Index
            // plus nSize×2 runs past the array, Marshal.Copy throws to the caller.
            int nSize = p_Len / 2;
            char[] chsTemp = new char[nSize];
            IntPtr hGlobal = System.Runtime.InteropServices.Marshal.AllocHGlobal(nSize * 2);
            System.Runtime.InteropServices.Marshal.Copy(p_Data, p_Index, hGlobal, nSize * 2);
            System.Runtime.InteropServices.Marshal.Copy(hGlobal, chsTemp, 0, nSize);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(hGlobal);

            return new string(chsTemp);
        }

        /// <summary>
        /// 获取int
        /// </summary>
        /// <param name="p_Src"></param>
        /// <param name="p_Index"></param>
        /// <param name="p_Result"></param>
        /// <returns></returns>
        public static bool FunGetInt32(string p_Src, ref int p_Index, ref int p_Result)
        {
            // Two chars make one int: the first gives the low 16 bits and the second the high 16.
            // Chars 0x0001, 0x0002 give 0x00020001 = 131073. With fewer than two chars left it
            // returns false and leaves the index alone. This reverses FunIntToStringEx.
            if (p_Index + 2 > p_Src.Length) return false;
            p_Result = p_Src[p_Index] + (p_Src[p_Index + 1] << 16);
            p_Index += 2;
            return true;
        }

        /// <summary>
        /// 获取字符串
        /// </summary>
        /// <param name="p_Src"></param>
        /// <param name="p_Index"></param>
        /// <returns></returns>
        public static string FunGetString(string p_Src, ref int p_Index)
        {
            // Reads a NUL-terminated string and moves the index past the terminator: "ab\0cd" from
            // 0 returns "ab" with index 3. With no terminator the index jumps to the end and null
            // is returned, so later reads also fail.
            int nEnd = p_Src.IndexOf('\0', p_Index);
            if (nEnd == -1)
            {
                p_Index = p_Src.Length;
                return null;
            }
            string strResult = p_Src.Substring(p_Index, nEnd - p_Index);
            p_Index = nEnd + 1;
            return strResult;
        }

        /// <summary>
        /// 整数转换为字符串(字符串含2个字符)
        /// </summary>
        /// <param name="p_Data"></param>
        /// <returns></returns>
        public static string FunIntToStringEx(int p_Data)
        {
            // Splits an int into two chars, low 16 bits first, then the high 16 bits after an
            // arithmetic shift. 131073 gives chars 0x0001, 0x0002, and -1 gives 0xFFFF, 0xFFFF.
            // FunGetInt32 rebuilds the value.
            char[] chsTemp = new char[2];
            chsTemp[0] = (char)(p_Data & ushort.MaxValue);
            chsTemp[1] = (char)(p_Data >> 16);
            return new string(chsTemp);
        }

        /// <summary>
        /// 封装指令
        /// </summary>
        /// <param name="p_ZhiLing"></param>
        /// <param name="p_NeiRong"></param>
        /// <returns></returns>
        public static string FunFengZhuang(char p_ZhiLing, string p_NeiRong)
        {
            string strZhiLing;
            {
                // The four-char header is the 0xFDFE marker, a length equal to the content length
                // plus one for the command char, the XOR of those two chars, and then the command
                // char. Example: content "ab" gives length 3 and check 0xFDFE ^ 0x0003 = 0xFDFD.
                char[] chsTemp = new char[4];
                chsTemp[0] = (char)0xFDFE;
                chsTemp[1] = (char)(p_NeiRong.Length + 1);
                chsTemp[2] = (char)(chsTemp[0] ^ chsTemp[1]);
                chsTemp[3] = (char)p_ZhiLing;
                strZhiLing = new string(chsTemp);
            }
            strZhiLing += p_NeiRong;
            return strZhiLing;
        }

        /// <summary>
        /// 发送
        /// </summary>
        /// <param name="p_Stream"></param>
        /// <param name="p_ZhiLing"></param>
        /// <param name="p_NeiRong"></param>
        /// <returns></returns>
        public static bool FunFaSong(NetworkStream p_Stream, char p_ZhiLing, string p_NeiRong)
        {
            // The frame is built before the try, so null content throws here and reaches the
            // caller instead of returning false. FunStrToBytes then turns every char into two
            // bytes, putting 2 × (4 + content length) bytes on the wire.
            string strZhiLing = FunFengZhuang(p_ZhiLing, p_NeiRong);

            try
            {
                byte[] btZhiLing = FunStrToBytes(strZhiLing);
                p_Stream.Write(btZhiLing, 0, btZhiLing.Length);
                return true;
            }
            catch
            {
                // Any write failure, such as a closed socket or an I/O error, is reported only as
                // false, with no log.
                return false;
            }
        }

        /// <summary>
        /// 手机号码转换
        /// </summary>
        /// <param name="p_Id"></param>
        /// <returns></returns>
        public static string FunIdToPhone(uint p_Id)
        {
            string strResult;

            // Each of the four bytes, lowest first, carries two decimal digits in its low 7 bits,
            // and its top bit adds 8, 4, 2 or 1 to the base 130, giving a prefix from 130 to 145.
            // Example: 0x04030281 gives b=0x81, so a=138 and b=1, then c=2, d=3, e=4, giving
            // "13801020304". A 7-bit value from 100 to 127 prints three digits and lengthens the
            // string.
            uint a = 130;
            uint b = 0;
            uint c = 0;
            uint d = 0;
            uint e = 0;

            b = (p_Id) & 0xff;
            if (b >= 128)
            {
                a += 8;
                b -= 128;
            }

            c = (p_Id >> 8) & 0xff;
            if (c >= 128)
            {
                a += 4;
                c -= 128;
            }

            d = (p_Id >> 16) & 0xff;
            if (d >= 128)
            {
                a += 2;
                d -= 128;
            }

            e = (p_Id >> 24) & 0xff;

            if (e >= 128)
            {
                a += 1;
                e -= 128;
            }

            strResult = a.ToString() + b.ToString("d02") + c.ToString("d02") + d.ToString("d02") + e.ToString("d02");

            return strResult;
        }

        /// <summary>
        /// 手机号码转换
        /// </summary>
        /// <param name="p_Id"></param>
        /// <returns></returns>
        public static string FunIdToPhoneEx(uint p_Id)
        {
            string strResult;

            // Same decoding as FunIdToPhone, but from base 146, so the prefix runs from 146 to
            // 161.
            uint a = 146;
            uint b = 0;
            uint c = 0;
            uint d = 0;
            uint e = 0;

            b = (p_Id) & 0xff;
            if (b >= 128)
            {
                a += 8;
                b -= 128;
            }

            c = (p_Id >> 8) & 0xff;
            if (c >= 128)
            {
                a += 4;
                c -= 128;
            }

            d = (p_Id >> 16) & 0xff;
            if (d >= 128)
            {
                a += 2;
                d -= 128;
            }

            e = (p_Id >> 24) & 0xff;

            if (e >= 128)
            {
                a += 1;
                e -= 128;
            }

            strResult = a.ToString() + b.ToString("d02") + c.ToString("d02") + d.ToString("d02") + e.ToString("d02");

            return strResult;
        }
        /// <summary>
        /// 手机号码转换
        /// </summary>
        /// <param name="p_Id"></param>
        /// <returns></returns>
        public static string FunIdToPhoneEx180(uint p_Id)
        {
            string strResult;

            // Same decoding again from base 178, giving prefixes 178 to 193. For example, an id
            // whose four bytes all lack the top bit starts with "178".
            uint a = 178;
            uint b = 0;
            uint c = 0;
            uint d = 0;
            uint e = 0;

            b = (p_Id) & 0xff;
            if (b >= 128)
            {
                a += 8;
                b -= 128;
            }

            c = (p_Id >> 8) & 0xff;
            if (c >= 128)
            {
                a += 4;
                c -= 128;
            }

            d = (p_Id >> 16) & 0xff;
            if (d >= 128)
            {
                a += 2;
                d -= 128;
            }

            e = (p_Id >> 24) & 0xff;

            if (e >= 128)
            {
                a += 1;
                e -= 128;
            }

            strResult = a.ToString() + b.ToString("d02") + c.ToString("d02") + d.ToString("d02") + e.ToString("d02");

            return strResult;
        }

        /// <summary>
        /// 组织自定义协议
        /// </summary>
        /// <param name="p_ZhiLing"></param>
        /// <param name="p_WeiYiHao"></param>
        /// <param name="p_NeiRong"></param>
        /// <returns></returns>
        public static byte[] FunZuZhiFaSong(byte p_ZhiLing, byte[] p_WeiYiHao, byte[] p_NeiRong)
        {
            ushort len = 6;
            // The frame is 0x29 0x29, the command, a 2-byte big-endian length, 4 id bytes, the
            // content, an XOR byte and 0x0D. The length counts the id, content, check and tail, so
            // it is content + 6. Example: 3 content bytes give len 9 and 14 bytes in total.
            if (p_NeiRong != null) len = (ushort)(p_NeiRong.Length + 6);

            byte[] btResult = new byte[5 + len];

            btResult[0] = 0x29;
            btResult[1] = 0x29;
            btResult[2] = p_ZhiLing;
            btResult[3] = (byte)(len >> 8);
            btResult[4] = (byte)(len & 0xff);
            int Index = 0;
            for (Index = 0; Index < 4; Index++)
            {
                // Only the first four bytes of the id are used. An id shorter than four bytes
                // throws, and there is no catch here.
                btResult[Index + 5] = p_WeiYiHao[Index];
            }

            if (p_NeiRong != null)
            {
                for (Index = 0; Index < p_NeiRong.Length; Index++)
                {
                    btResult[Index + 9] = p_NeiRong[Index];
                }
            }

            byte verify = btResult[0];
            // The XOR runs from byte 0 up to, but not including, the check slot. The loop leaves
            // Index at Length - 2, which is where the check goes, with the 0x0D tail right after
            // it.
            for (Index = 1; Index < btResult.Length - 2; Index++)
                verify ^= btResult[Index];
            btResult[Index] = verify;
            btResult[Index + 1] = 0x0D;
            return btResult;
        }

        /// <summary>
        /// 经纬度转BCD码
        /// </summary>
        /// <param name="p_dbJwd"></param>
        /// <returns></returns>
        public static byte[] FunJwdToBCD4(double p_dbJwd)
        {
            try
            {
                // The result is the digit string DDDMMmmm: degrees padded to 3 digits, whole
                // minutes padded to 2, then 3 decimal minute digits. It is packed two digits per
                // byte. Example: 116.5 becomes "116" + "30" + "000" = "11630000", giving bytes
                // 0x11 0x63 0x00 0x00.
                string strJwd = "";
                // A value of 180 or more returns null before any conversion.
                if (p_dbJwd >= 180) return null;
                if (p_dbJwd.ToString().Contains("."))
                {
                    string[] strJwds = p_dbJwd.ToString().Split('.');
                    strJwd = strJwds[0];
                    while (strJwd.Length < 3)
                    {
                        strJwd = "0" + strJwd;
                    }
                    // The minutes are the fractional degrees × 60. A zero result is skipped,
                    // leaving only the degree digits, which the zero padding below fills to 8.
                    double dbTemp = (p_dbJwd - double.Parse(strJwds[0])) * 60;
                    if (dbTemp > 0)
                    {
                        // The minutes are rounded to three decimals and split at the point. For
                        // example, 7.25 minutes gives "07" after padding, then "250".
                        string[] strTemps = dbTemp.ToString("f3").Split('.');
                        string strTemp = strTemps[0];
                        while (strTemp.Length < 2)
                        {
                            strTemp = "0" + strTemp;
                        }
                        strJwd += strTemp + strTemps[1];
                    }
                }
                else
                {
                    // A whole-number value has no fraction part. For example, 5 becomes "005",
                    // then "00500000" after padding.
                    strJwd = p_dbJwd.ToString();
                    while (strJwd.Length < 3)
                    {
                        strJwd = "0" + strJwd;
                    }
                }
                while (strJwd.Length < 8)
                {
                    // Right-pad with '0' to eight digits, so the result is four bytes for any
                    // normal input.
                    strJwd = strJwd + "0";
                }
                byte[] bTemp = new byte[strJwd.Length / 2];
                for (int i = 0; i < bTemp.Length; i++)
                {
                    // Each character contributes only its low nibble. For '0'–'9' (0x30–0x39) that
                    // nibble is the digit itself, so "63" packs to 0x63.
                    bTemp[i] = (byte)((strJwd[i * 2] << 4) & 0xF0 | (strJwd[i * 2 + 1]) & 0xF);
                }
                return bTemp;
            }
            catch (Exception ExceptionReason)
            {

                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunJwdToBCD4; %s", ExceptionReason.ToString());
                return null;
            }

        }

        /// <summary>
        /// 字符串转BCD码(Ascii转16进制)
        /// </summary>
        /// <param name="p_Data"></param>
        /// <returns></returns>
        public static byte[] FunStringToBcd(string p_Data)
        {
            // An odd length gets a '?' appended. Its low nibble is 0xF, so "123" becomes {0x12,
            // 0x3F}. Each char contributes only its low nibble, so a letter like 'A' (0x41) packs
            // as 1.
            if (p_Data.Length % 2 != 0)
            {
                p_Data += "?";
            }
            byte[] btResult = new byte[p_Data.Length / 2];
            for (int i = 0; i < btResult.Length; i++)
            {
                btResult[i] = (byte)((p_Data[i * 2] << 4) & 0xF0 | (p_Data[i * 2 + 1]) & 0xF);
            }
            return btResult;
        }

        /// <summary>
        /// 58的打包协议
        /// </summary>
        /// <param name="p_ZhiLing"></param>
        /// <param name="p_Other"></param>
        /// <param name="p_WeiYiHao"></param>
        /// <param name="p_NeiRong"></param>
        /// <returns></returns>
        public static byte[] Fun58QuadatiaXieYiDaBao(UInt16 p_ZhiLing, UInt16 p_Other, UInt32 p_WeiYiHao, byte[] p_NeiRong)
        {
            try
            {
                // The frame is 0x58 0x28, a 2-byte length, the 2-byte command, the 2-byte p_Other,
                // the 4-byte p_WeiYiHao, the content, an XOR byte and 0x0D. The length is 8 field
                // bytes + content + check + tail = content + 10, and the total is len + 4.
                // Example: 2 content bytes give len 12 and 16 bytes in total.
                UInt16 len = 10;
                if (p_NeiRong != null) len = (UInt16)(p_NeiRong.Length + len);

                byte[] btResult = new byte[4 + len];

                int iIndex = 0;
                btResult[0] = 0x58;
                btResult[1] = 0x28;
                iIndex += 2;
                // BitConverter writes in host order, so on a little-endian host every multi-byte
                // field here starts with its low byte. FunVerify58 reads the length back the same
                // way.
                Array.Copy(BitConverter.GetBytes(len), 0, btResult, iIndex, 2);
                iIndex += 2;
                Array.Copy(BitConverter.GetBytes(p_ZhiLing), 0, btResult, iIndex, 2);
                iIndex += 2;
                Array.Copy(BitConverter.GetBytes(p_Other), 0, btResult, iIndex, 2);
                iIndex += 2;
                Array.Copy(BitConverter.GetBytes(p_WeiYiHao), 0, btResult, iIndex, 4);
                iIndex += 4;

                if (p_NeiRong != null)
                {
                    Array.Copy(p_NeiRong, 0, btResult, iIndex, p_NeiRong.Length);
                    iIndex += p_NeiRong.Length;
                }

                // The check byte is the XOR of bytes 0 up to Length - 3 and is stored at Length -
                // 2. So the XOR of bytes 0 through Length - 2 is zero, which is what FunVerify58
                // tests.
                byte bVerify = btResult[0];
                int iEnd = btResult.Length - 2;
                for (int index = 1; index < iEnd; index++) bVerify ^= btResult[index];
                btResult[iEnd] = bVerify;
                btResult[btResult.Length - 1] = 0x0D;

                return btResult;
            }
            catch (Exception ExceptionReason)
            {

                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunQuadatiaXieYiDaBao; %s", ExceptionReason.ToString());
                return null;
            }


        }

        /// <summary>
        /// 58协议效验
        /// </summary>
        /// <param name="p_Data"></param>
        /// <returns></returns>
        public static bool FunVerify58(byte[] p_Data)
        {
            try
            {
                // The shortest valid frame is 14 bytes: header, length, command, p_Other, id,
                // check and tail with no content.
                if (p_Data.Length < 4 + 10) return false;
                if (p_Data[0] != 0x58 || p_Data[1] != 0x28 || p_Data[p_Data.Length - 1] != 0x0D) return false;

                //长度检验
                UInt16 len = BitConverter.ToUInt16(p_Data, 2);
                // The stored length must equal the total minus 4, because the frame is built as
                // len + 4 bytes.
                if (len != p_Data.Length - 4) return false;

                //协议校验
                len += 2;
                byte bVerify = p_Data[0];
                for (; len > 0; len--) bVerify ^= p_Data[len];
                if (bVerify != 0) return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 组织透传协议数据
        /// </summary>
        /// <param name="p_UartNo"></param>
        /// <param name="p_Msg"></param>
        /// <returns></returns>
        public static byte[] FunQuadatiaUartTouChuanPack(UInt16 p_UartNo, byte[] p_Msg)
        {
            // The payload is the 2-byte channel number in BitConverter order followed by the
            // message. It is sent as command 0x15 with p_Other and id both 0. A null message
            // throws to the caller.
            byte[] btMsg = new byte[p_Msg.Length + 2];
            Array.Copy(BitConverter.GetBytes(p_UartNo), btMsg, 2);
            Array.Copy(p_Msg, 0, btMsg, 2, p_Msg.Length);

            return Fun58QuadatiaXieYiDaBao(0x15, 0, 0, btMsg);
        }

        /// <summary>
        /// 组织透传协议数据
        /// </summary>
        /// <param name="p_SpiNo"></param>
        /// <param name="p_Msg"></param>
        /// <returns></returns>
        public static byte[] FunQuadatiaSpiTouChuanPack(UInt16 p_SpiNo, byte[] p_Msg)
        {
            // Same layout as the UART version, but wrapped as command 0x13.
            byte[] btMsg = new byte[p_Msg.Length + 2];
            Array.Copy(BitConverter.GetBytes(p_SpiNo), btMsg, 2);
            Array.Copy(p_Msg, 0, btMsg, 2, p_Msg.Length);

            return Fun58QuadatiaXieYiDaBao(0x13, 0, 0, btMsg);
        }

        /// <summary>
        /// 打包图片开始信息
        /// </summary>
        /// <param name="p_ImageNo"></param>
        /// <param name="p_ImageSize"></param>
        /// <param name="p_PackSize"></param>
        /// <returns></returns>
        public static byte[] FunImageBeginPack(UInt16 p_ImageNo, int p_ImageSize, UInt16 p_PackSize)
        {
            // A fixed 10-byte template. Byte 3 is set from the size code: 0, 1 and 2 give 0x80,
            // 0x81 and 0x82, and any other code keeps the template's 0x81. Bytes 4–5 hold the
            // image number and bytes 6–7 the packet size, both in BitConverter order.
            byte[] btInfo = { 0x40, 0x40, 0x61, 0x81, 0x01, 0x00, 0x00, 0x03, 0x0D, 0x0A };

            switch (p_ImageSize)
            {
                case 0: btInfo[3] = 0x80; break;
                case 1: btInfo[3] = 0x81; break;
                case 2: btInfo[3] = 0x82; break;
            }

            Array.Copy(BitConverter.GetBytes(p_ImageNo), 0, btInfo, 4, 2);
            Array.Copy(BitConverter.GetBytes(p_PackSize), 0, btInfo, 6, 2);
            return btInfo;
        }

        /// <summary>
        /// 数据发送
        /// </summary>
        /// <param name="p_Stream"></param>
        /// <param name="p_btData"></param>
        /// <returns></returns>
        public static bool FunSend(NetworkStream p_Stream, byte[] p_btData)
        {
            try
            {
                // A stream that cannot write returns false with no log. Exceptions are logged,
                // then also return false.
                if (p_Stream.CanWrite)
                {
                    p_Stream.Write(p_btData, 0, p_btData.Length);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunSend:%s", ex.ToString());
                return false;
            }
        }

        /// <summary>
        /// 字节数组转字符串（2个字符一组）
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public static string FunBytesToString(byte[] byteArray)
        {
            try
            {
                // null or an empty array gives "". Otherwise every byte becomes two upper-case hex
                // digits plus a space, so {0x0A, 0xFF} gives "0A FF " with a trailing space.
                if (byteArray == null || byteArray.Length == 0) return string.Empty;
                return FunByteArrayToHexStr(byteArray);
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunByteArrayToHexStr;Msg:%s", ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public static string FunByteArrayToHexStr(byte[] byteArray)
        {
            try
            {
                int iStrLength = byteArray.Length * 2;
                // The capacity of two chars per byte is only a starting size. The extra space
                // after each byte makes the builder grow as needed.
                System.Text.StringBuilder sbStr = new System.Text.StringBuilder(iStrLength);
                if (byteArray != null)
                {
                    for (int i = 0; i < byteArray.Length; i++)
                    {
                        sbStr.Append(byteArray[i].ToString("X2") + " ");
                    }
                }

                return sbStr.ToString();
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunByteArrayToHexStr;Msg:%s", ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取MD5字符串
        /// </summary>
        /// <param name="p_Msg"></param>
        /// <returns></returns>
        public static string FunGetMD5(string p_Msg)
        {
            try
            {
                StringBuilder sbResult = new StringBuilder();
                using (MD5 md5 = MD5.Create())
                {
                    // The input is trimmed and then ASCII-encoded, so any non-ASCII char is hashed
                    // as '?'. The 16-byte hash comes out as 32 lower-case hex digits, for example
                    // "abc" gives 900150983cd24fb0d6963f7d28e17f72.
                    byte[] btSource = Encoding.ASCII.GetBytes(p_Msg.Trim());
                    byte[] btHash = md5.ComputeHash(btSource);
                    foreach (byte bTemp in btHash)
                    {
                        sbResult.Append(bTemp.ToString("x2"));
                    }
                }
                return sbResult.ToString();
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "（城管平台）FunGetMD5;Msg:%s", ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// 获取定长字符串（不足补空格）
        /// </summary>
        /// <param name="p_str"></param>
        /// <param name="p_iLength">长度</param>
        /// <param name="p_iFangxiang">补齐方向（0.左侧补齐，1.右侧补齐）</param>
        /// <returns></returns>
        public static string FunGetDingChangStr(string p_str, int p_iLength, int p_iFangxiang)
        {
            try
            {
                // Each char at or above 128 counts as two columns. Spaces are added until chars +
                // wide count reach p_iLength. Example: 4 chars with one wide char and length 8 get
                // 3 spaces. Direction 0 pads on the left and 1 on the right, and any other value
                // or a longer string is returned unchanged, never truncated.
                int iShuangZiJie = 0;
                string strResult = p_str;
                for (int i = 0; i < strResult.Length; i++)
                {
                    if (strResult[i] >= 128)
                    {
                        iShuangZiJie++;
                    }
                }
                if (p_iFangxiang == 0)
                {
                    while (p_iLength - iShuangZiJie - strResult.Length > 0)
                    {
                        strResult = strResult.Insert(0, " ");
                    }
                }
                else if (p_iFangxiang == 1)
                {
                    while (p_iLength - iShuangZiJie - strResult.Length > 0)
                    {
                        strResult = strResult.Insert(strResult.Length, " ");
                    }
                }
                return strResult;
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "（城管平台）FunGetDingChangStr获取定长车牌号码、运营商ID;Msg:%s", ex.ToString());
                return string.Empty;
            }
        }

        /// <summary>
        /// 字节数组转换为整型（ASC码）
        /// </summary>
        /// <param name="p_bRef"></param>
        /// <returns></returns>
        public static int FunByteToInt(byte[] p_bRef)
        {
            int iResult = 0;
            try
            {
                // The bytes are read as ASCII decimal text, so {0x31, 0x32} gives 12. Null, empty
                // or non-numeric input is logged and gives 0.
                iResult = int.Parse(Encoding.ASCII.GetString(p_bRef));
                return iResult;
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "（城管平台）FunByteToInt;Msg字节数组转换为整型出错ASC码转换:%s", ex.ToString());
                return iResult;
            }
        }

        /// <summary>
        /// 整型转换为字节数组（ASC码）
        /// </summary>
        /// <param name="p_iSource"></param>
        /// <param name="p_arrayLengh"></param>
        /// <returns></returns>
        public static byte[] FunIntToByte(int p_iSource, int p_arrayLengh)
        {
            byte[] btResult = new byte[p_arrayLengh];
            try
            {
                // The ASCII digits go left-aligned into a zero-filled array of p_arrayLengh bytes.
                // Example: 7 with length 3 gives {0x37, 0, 0}. The 1- to 3-digit cases need the
                // array strictly longer than the digits, while 4 digits fit an array of 4.
                if (p_iSource < 10 && p_arrayLengh > 1)
                {
                    btResult[0] = Encoding.ASCII.GetBytes(p_iSource.ToString())[0];
                    for (int i = 1; i < p_arrayLengh; i++)
                    {
                        if (p_arrayLengh - i > 0) btResult[i] = 0;
                    }
                }
                else if (p_iSource < 100 && p_iSource >= 10 && p_arrayLengh > 2)
                {
                    btResult[0] = Encoding.ASCII.GetBytes(p_iSource.ToString())[0];
                    btResult[1] = Encoding.ASCII.GetBytes(p_iSource.ToString())[1];
                    for (int i = 2; i < p_arrayLengh; i++)
                    {
                        if (p_arrayLengh - i > 0) btResult[i] = 0;
                    }
                }
                else if (p_iSource < 1000 && p_iSource >= 100 && p_arrayLengh > 3)
                {
                    btResult[0] = Encoding.ASCII.GetBytes(p_iSource.ToString())[0];
                    btResult[1] = Encoding.ASCII.GetBytes(p_iSource.ToString())[1];
                    btResult[2] = Encoding.ASCII.GetBytes(p_iSource.ToString())[2];
                    for (int i = 3; i < p_arrayLengh; i++)
                    {
                        if (p_arrayLengh - i > 0) btResult[i] = 0;
                    }
                }
                else if (p_iSource < 10000 && p_iSource >= 1000 && p_arrayLengh > 3)
                {
                    btResult[0] = Encoding.ASCII.GetBytes(p_iSource.ToString())[0];
                    btResult[1] = Encoding.ASCII.GetBytes(p_iSource.ToString())[1];
                    btResult[2] = Encoding.ASCII.GetBytes(p_iSource.ToString())[2];
                    btResult[3] = Encoding.ASCII.GetBytes(p_iSource.ToString())[3];
                    for (int i = 4; i < p_arrayLengh; i++)
                    {
                        if (p_arrayLengh - i > 0) btResult[i] = 0;
                    }
                }
                else
                {
                    // When the value fits none of the cases above, such as five or more digits or
                    // too short an array, the result is just the digit bytes. p_arrayLengh is
                    // ignored, so 12345 with length 3 gives five bytes.
                    btResult = Encoding.ASCII.GetBytes(p_iSource.ToString());
                }
                return btResult;
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "（城管平台）FunIntToByte整型转换为字节数组出错ASC码转换;Msg:%s", ex.ToString());
                return btResult;
            }
        }

        /// <summary>
        /// 按格式打包（大端）
        /// </summary>
        /// <param name="p_Str">格式字符串</param>
        /// <param name="p_Data"></param>
        /// <returns></returns>
        public static byte[] FunGetByteBig(string p_Str, params object[] p_Data)
        {
            try
            {
                // The buffer is an upper bound: the format length plus, for each argument, either
                // its byte-array length or 4 × its text length + 8. Example: "%d" with 5 gives 2 +
                // 4 + 8 = 14, and the result is trimmed to the 4 bytes written.
                int iTotalLen = p_Str.Length;
                for (int i = 0; i < p_Data.Length; i++)
                {
                    iTotalLen += p_Data[i] is byte[] ? ((byte[])p_Data[i]).Length : p_Data[i].ToString().Length * 4 + 8;
                }
                byte[] btBuffer = new byte[iTotalLen];
                int iDataIndex = 0;
                int iStart = 0;
                int iPos = p_Str.IndexOf("%", iStart);
                int iLen = 0;
                // Only % codes produce output. Literal text between them is skipped, not copied.
                // Each code takes the next argument in order, except %%. An unknown code letter
                // writes nothing and takes no argument.
                while (iPos != -1)
                {
                    iPos++;
                    // A lone % at the very end of the format ends parsing.
                    if (iPos >= p_Str.Length) break;

                    switch (p_Str[iPos])
                    {
                        case 's':
                            {
                                // %s writes the string's UTF-8 bytes with no length prefix or
                                // terminator. The argument must be a string, or the cast throws.
                                byte[] btTemp = Encoding.GetEncoding("UTF-8").GetBytes((string)p_Data[iDataIndex]);
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'd':
                            {
                                // %d writes an Int32. BitConverter gives host order, and reversing
                                // it on a little-endian host makes it big-endian, so 1 gives 00 00
                                // 00 01.
                                byte[] btTemp = BitConverter.GetBytes(Convert.ToInt32(p_Data[iDataIndex]));
                                Array.Reverse(btTemp);
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'u':
                            {
                                // %u does the same with a UInt32. A negative argument makes
                                // Convert throw, and the method returns an empty array.
                                byte[] btTemp = BitConverter.GetBytes(Convert.ToUInt32(p_Data[iDataIndex]));
                                Array.Reverse(btTemp);
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'm':
                            {
                                // %m writes a UInt16 in two bytes, so 0x1234 gives 12 34 on a
                                // little-endian host.
                                byte[] btTemp = BitConverter.GetBytes(Convert.ToUInt16(p_Data[iDataIndex]));
                                Array.Reverse(btTemp);
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'x':
                            {
                                // %x copies a byte array in reverse, so {1, 2, 3} gives 03 02 01.
                                // The clone leaves the caller's array unchanged.
                                byte[] btTemp = (byte[])((byte[])p_Data[iDataIndex]).Clone();
                                Array.Reverse(btTemp);
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'f':
                            {
                                // %f rounds the double to 6 decimals through its text form, then
                                // writes its 8 IEEE bytes reversed.
                                byte[] btTemp = BitConverter.GetBytes(Convert.ToDouble(Convert.ToDouble(p_Data[iDataIndex]).ToString("f6")));
                                Array.Reverse(btTemp);
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 't':
                            {
                                // %t writes the 23 ASCII characters of "yyyy-MM-dd HH:mm:ss.fff"
                                // in their normal order.
                                byte[] btTemp = Encoding.ASCII.GetBytes(Convert.ToDateTime(p_Data[iDataIndex]).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'c':
                            {
                                byte[] btTemp = new byte[1];
                                // %c writes one byte parsed from the argument's text. 255 fits,
                                // while 256 throws and ends in the empty-array return.
                                btTemp[0] = Convert.ToByte(p_Data[iDataIndex].ToString());
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case '%':
                            {
                                // %% writes one '%' byte. Reversing a one-byte array changes
                                // nothing.
                                byte[] btTemp = Encoding.ASCII.GetBytes("%");
                                Array.Reverse(btTemp);
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                            }
                            break;
                    }

                    // The next search starts just past the code letter. For "%d%u" the first % is
                    // at 0 with its code at 1, so the search resumes at 2.
                    iStart = iPos + 1;
                    if (iStart >= p_Str.Length) break;
                    iPos = p_Str.IndexOf("%", iStart);
                }
                byte[] btResult = new byte[iLen];
                Array.Copy(btBuffer, btResult, iLen);
                return btResult;
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunGetByte国标--打包函数; %s", ex.ToString());
                // Any failure, such as too few arguments, a wrong type or an overflow, gives an
                // empty array rather than null.
                return new byte[0];
            }
        }

        /// <summary>
        /// 按格式打包
        /// </summary>
        /// <param name="p_Str">格式字符串</param>
        /// <param name="p_Data"></param>
        /// <returns></returns>
        public static byte[] FunGetByte(string p_Str, params object[] p_Data)
        {
            try
            {
                // Same parser and size bound as FunGetByteBig, but numbers stay in BitConverter
                // host order, so %d with 1 gives 01 00 00 00 on a little-endian host.
                int iTotalLen = p_Str.Length;
                for (int i = 0; i < p_Data.Length; i++)
                {
                    iTotalLen += p_Data[i] is byte[] ? ((byte[])p_Data[i]).Length : p_Data[i].ToString().Length * 4 + 8;
                }
                byte[] btBuffer = new byte[iTotalLen];
                int iDataIndex = 0;
                int iStart = 0;
                int iPos = p_Str.IndexOf("%", iStart);
                int iLen = 0;
                while (iPos != -1)
                {
                    iPos++;
                    if (iPos >= p_Str.Length) break;

                    switch (p_Str[iPos])
                    {
                        case 's':
                            {
                                byte[] btTemp = Encoding.GetEncoding("UTF-8").GetBytes((string)p_Data[iDataIndex]);
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'd':
                            {
                                byte[] btTemp = BitConverter.GetBytes(Convert.ToInt32(p_Data[iDataIndex]));
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'u':
                            {
                                byte[] btTemp = BitConverter.GetBytes(Convert.ToUInt32(p_Data[iDataIndex]));
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'm':
                            {
                                byte[] btTemp = BitConverter.GetBytes(Convert.ToUInt16(p_Data[iDataIndex]));
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'x':
                            {
                                // %x copies the array unchanged here. It is only read, so no clone
                                // is taken.
                                byte[] btTemp = (byte[])p_Data[iDataIndex];
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'f':
                            {
                                // %f rounds to 6 decimals like the big-endian packer, but writes
                                // the 8 bytes without reversing them.
                                byte[] btTemp = BitConverter.GetBytes(Convert.ToDouble(Convert.ToDouble(p_Data[iDataIndex]).ToString("f6")));
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 't':
                            {
                                byte[] btTemp = Encoding.ASCII.GetBytes(Convert.ToDateTime(p_Data[iDataIndex]).ToString("yyyy-MM-dd HH:mm:ss.fff"));
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case 'c':
                            {
                                byte[] btTemp = new byte[1];
                                btTemp[0] = Convert.ToByte(p_Data[iDataIndex].ToString());
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            break;
                        case '%':
                            {
                                byte[] btTemp = Encoding.ASCII.GetBytes("%");
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                            }
                            break;
                    }

                    iStart = iPos + 1;
                    if (iStart >= p_Str.Length) break;
                    iPos = p_Str.IndexOf("%", iStart);
                }
                byte[] btResult = new byte[iLen];
                Array.Copy(btBuffer, btResult, iLen);
                return btResult;
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunGetByte国标--打包函数; %s", ex.ToString());
                return new byte[0];
            }
        }

        /// <summary>
        /// 对象转Json
        /// </summary>
        /// <param name="jsonObject"></param>
        /// <returns></returns>
        public static string ObjectToJson(object jsonObject)
        {
            // Names are written in double quotes, while DateTime, Guid, TimeSpan and string values
            // are written in single quotes. For a type with properties A=1 and B="x" the output is
            // {"A":1,"B":'x'}.
            string strJson = "{";
            try
            {
                System.Reflection.PropertyInfo[] propertyInfos = jsonObject.GetType().GetProperties();
                for (int i = 0; i < propertyInfos.Length; i++)
                {
                    // Indexers are skipped, because their getters need index arguments.
                    if (propertyInfos[i].GetIndexParameters().Length > 0) continue;
                    // If a getter is not public, GetGetMethod gives null and Invoke throws. The
                    // catch then keeps whatever properties were already written and still closes
                    // the object.
                    object objValue = propertyInfos[i].GetGetMethod().Invoke(jsonObject, null);
                    string strValue = string.Empty;
                    if (objValue == null)
                    {
                        strValue = "null";
                    }
                    else if (objValue is DateTime || objValue is Guid || objValue is TimeSpan)
                    {
                        strValue = "'" + objValue.ToString() + "'";
                    }
                    else if (objValue is string)
                    {
                        // Strings must be tested before IEnumerable, because string implements it.
                        // The other way round, a string would come out as an array of per-char
                        // objects.
                        strValue = "'" + StringToJson(objValue.ToString()) + "'";
                    }
                    else if (objValue is System.Collections.IEnumerable)
                    {
                        strValue = JiHeToJson((System.Collections.IEnumerable)objValue);
                    }
                    else
                    {
                        // Numbers, bools and enums are written bare from ToString, so true appears
                        // as True and decimals follow the current culture.
                        strValue = StringToJson(objValue.ToString());
                    }
                    strJson += "\"" + StringToJson(propertyInfos[i].Name) + "\":" + strValue + ",";
                }
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "ObjectToJson; %s", ex.ToString());
            }
            // DeleteLast drops the trailing comma. With no properties the text is just "{", which
            // DeleteLast leaves alone, giving "{}".
            return DeleteLast(strJson) + "}";
        }

        /// <summary>
        /// 字符串转Json（替换特殊字符）
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string StringToJson(string value)
        {
            // null and "" both give "", so a null string property comes out as '' rather than
            // null.
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            string strResult = "";
            try
            {
                strResult = value;
                // Braces, colons, commas, brackets and semicolons become full-width look-alikes,
                // so the output contains none of those ASCII characters. Newlines become "<br/>"
                // and carriage returns are removed.
                strResult = strResult.Replace("{", "｛").Replace("}", "｝").Replace(":", "：").Replace(",", "，").Replace("[", "【").Replace("]", "】").Replace(";", "；").Replace("\n", "<br/>").Replace("\r", "");
                strResult = strResult.Replace("\t", " ");
                strResult = strResult.Replace("'", "＇");
                // Backslashes are doubled after the other replacements, and a double quote becomes
                // two double quotes: a"b becomes a""b.
                strResult = strResult.Replace("\\", "\\\\");
                strResult = strResult.Replace("\"", "\"\"");
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "StringToJson; %s", ex.ToString());
            }
            return strResult;
        }

        /// <summary>
        /// 集合转Json
        /// </summary>
        /// <param name="array"></param>
        /// <returns></returns>
        public static string JiHeToJson(System.Collections.IEnumerable array)
        {
            string strJson = "[";
            try
            {
                // Each item goes through ObjectToJson, so an item is written as its public
                // properties. An int gives {}, a string like "ab" gives {"Length":2}, and a null
                // item gives {}.
                foreach (object item in array)
                {
                    strJson = strJson + ObjectToJson(item) + ",";
                }
                // For an empty collection the text is just "[", which DeleteLast keeps, giving
                // "[]".
                strJson = DeleteLast(strJson);
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "JiHeToJson; %s", ex.ToString());
            }
            return strJson + "]";
        }

        /// <summary>
        /// 删除最后一个字符
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string DeleteLast(string str)
        {
            // A string of length 0 or 1 comes back unchanged. That keeps a lone "{" or "[" intact
            // for empty objects and arrays. null throws.
            if (str.Length > 1)
            {
                return str.Substring(0, str.Length - 1);
            }
            return str;
        }

        /// <summary>
        /// 从Json中获取字符串
        /// </summary>
        /// <param name="p_bsData"></param>
        /// <param name="p_Parameter"></param>
        /// <returns></returns>
        public static string FunGetStringFromJson(byte[] p_bsData, string p_Parameter)
        {
            string strResult = "";
            try
            {
                string strJson = Encoding.GetEncoding("UTF-8").GetString(p_bsData);
                // This is a flat scan: braces are blanked, the text is split at every comma, and
                // each piece is split at its first colon only. For {"a":"x","t":"12:30"} with "t"
                // the result is "12:30". A value that itself contains a comma is cut at that
                // comma.
                string[] strItems = strJson.Replace('{', ' ').Replace('}', ' ').Split(',');
                for (int i = 0; i < strItems.Length; i++)
                {
                    try
                    {
                        string[] strKeyValue = strItems[i].Split(new char[] { ':' }, 2);
                        // The key matches after both quote kinds are blanked and the text trimmed.
                        // The first match wins because of the break, and a missing key gives "".
                        if (strKeyValue[0].Replace('\'', ' ').Replace('"', ' ').Trim() == p_Parameter)
                        {
                            // Quotes inside the value also become spaces and only the ends are
                            // trimmed, so a"b comes back as a b.
                            strResult = strKeyValue[1].Replace('\'', ' ').Trim().Replace('"', ' ').Trim();
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunGetStringFromJson 001 %s", ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunGetStringFromJson 002 %s", ex.ToString());
            }
            return strResult;
        }

        /// <summary>
        /// 从Json中获取时间
        /// </summary>
        /// <param name="p_bsData"></param>
        /// <param name="p_Parameter"></param>
        /// <returns></returns>
        public static DateTime FunGetDateTimeFromJson(byte[] p_bsData, string p_Parameter)
        {
            DateTime dtResult = default(DateTime);
            try
            {
                string strJson = Encoding.GetEncoding("UTF-8").GetString(p_bsData);
                // Quotes are blanked across the whole text before splitting. There is no break, so
                // the last matching key wins. An unparsable value is logged and the earlier result
                // kept, and a missing key gives DateTime.MinValue.
                string[] strItems = strJson.Replace('{', ' ').Replace('}', ' ').Replace('\'', ' ').Trim().Replace('"', ' ').Trim().Split(',');
                for (int i = 0; i < strItems.Length; i++)
                {
                    try
                    {
                        string[] strKeyValue = strItems[i].Split(new char[] { ':' }, 2);
                        if (strKeyValue[0].Trim() == p_Parameter)
                        {
                            dtResult = DateTime.Parse(strKeyValue[1]);
                        }
                    }
                    catch (Exception ex)
                    {
                        CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunGetDateTimeFromJson 001 %s", ex.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunGetDateTimeFromJson 002 %s", ex.ToString());
            }
            return dtResult;
        }

        /// <summary>
        /// 追加字节数组
        /// </summary>
        /// <param name="p_Bytelist"></param>
        /// <param name="p_Byte"></param>
        /// <param name="p_Index"></param>
        /// <param name="p_Length"></param>
        /// <returns></returns>
        public static byte[] FunAddBytes(byte[] p_Bytelist, byte[] p_Byte, int p_Index, int p_Length)
        {
            try
            {
                // Returns a new array and leaves both inputs unchanged. Example: {1, 2} plus {9,
                // 8, 7} from index 1, length 2, gives {1, 2, 8, 7}. A bad range is logged and
                // gives null.
                byte[] btTemp = new byte[p_Bytelist.Length + p_Length];
                p_Bytelist.CopyTo(btTemp, 0);
                Array.Copy(p_Byte, p_Index, btTemp, p_Bytelist.Length, p_Length);
                return btTemp;
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunAddBytes; Msg:%s", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 计算异或校验
        /// </summary>
        /// <param name="p_Bytes"></param>
        /// <param name="p_Index"></param>
        /// <param name="p_Length"></param>
        /// <returns></returns>
        public static byte FunGetEOByBytes(byte[] p_Bytes, int p_Index, int p_Length)
        {
            try
            {
                byte bVerify = 0;
                // XORs p_Length bytes from p_Index, so {0x01, 0x02, 0x04} from 0 with length 3
                // gives 0x07. A length below 2 or a range past the end gives 0, which callers
                // cannot tell apart from a real XOR of 0.
                if (p_Bytes != null & p_Length > 1 & p_Bytes.Length - p_Index >= p_Length)
                {
                    bVerify = p_Bytes[p_Index];
                    for (int i = p_Index + 1; i < p_Index + p_Length; i++)
                    {
                        bVerify ^= p_Bytes[i];
                    }
                }
                return bVerify;
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunGetEOByBytes; Msg:%s", ex.ToString());
                return 0;
            }
        }

        /// <summary>
        /// 截取字节数组
        /// </summary>
        /// <param name="p_Bytes"></param>
        /// <param name="p_Index"></param>
        /// <param name="p_Length"></param>
        /// <returns></returns>
        public static byte[] FunCutBytes(byte[] p_Bytes, int p_Index, int p_Length)
        {
            try
            {
                byte[] btResult = new byte[p_Length];
                // Returns a copy of the range. An out-of-range or negative request logs the array
                // length, the range and a hex dump of the source, then returns null.
                Array.Copy(p_Bytes, p_Index, btResult, 0, p_Length);
                return btResult;
            }
            catch (Exception)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunCutBytes; Msg:%s", "目标数组长度：" + p_Bytes.Length + "；截取开始索引：" + p_Index + "；截取的长度：" + p_Length + "；目标数组数据：" + FunByteArrayToHexStr(p_Bytes));
                return null;
            }
        }

        /// <summary>
        /// 查找结束符 ]
        /// </summary>
        /// <param name="p_Byte"></param>
        /// <returns></returns>
        public static bool FunFindEnd_SJTC(byte p_Byte)
        {
            if (p_Byte == 0x5D) return true;
            return false;
        }

        /// <summary>
        /// 查找结束符 #
        /// </summary>
        /// <param name="p_Byte"></param>
        /// <returns></returns>
        public static bool FunFindEnd(byte p_Byte)
        {
            if (p_Byte == 0x23) return true;
            return false;
        }

        /// <summary>
        /// 查找基站结束符 @
        /// </summary>
        /// <param name="p_Byte"></param>
        /// <returns></returns>
        public static bool FunFindEndJiZhan(byte p_Byte)
        {
            if (p_Byte == 0x40) return true;
            return false;
        }

        /// <summary>
        /// 查找开始符 *
        /// </summary>
        /// <param name="p_Byte"></param>
        /// <returns></returns>
        public static bool FunFindBegin(byte p_Byte)
        {
            if (p_Byte == 0x2A) return true;
            return false;
        }

        /// <summary>
        /// 58的打包协议
        /// </summary>
        /// <param name="p_ZhiLing"></param>
        /// <param name="p_Other"></param>
        /// <param name="p_WeiYiHao"></param>
        /// <param name="p_NeiRong"></param>
        /// <returns></returns>
        public static byte[] Fun58XieYiDaBao(UInt16 p_ZhiLing, UInt16 p_Other, UInt32 p_WeiYiHao, byte[] p_NeiRong)
        {
            // Same frame layout and check as Fun58QuadatiaXieYiDaBao, but with no catch: any
            // exception, such as a copy out of range, goes to the caller instead of being logged
            // as null.
            UInt16 len = 10;
            if (p_NeiRong != null) len = (UInt16)(p_NeiRong.Length + len);

            byte[] btResult = new byte[4 + len];

            int iIndex = 0;
            btResult[0] = 0x58;
            btResult[1] = 0x28;
            iIndex += 2;
            Array.Copy(BitConverter.GetBytes(len), 0, btResult, iIndex, 2);
            iIndex += 2;
            Array.Copy(BitConverter.GetBytes(p_ZhiLing), 0, btResult, iIndex, 2);
            iIndex += 2;
            Array.Copy(BitConverter.GetBytes(p_Other), 0, btResult, iIndex, 2);
            iIndex += 2;
            Array.Copy(BitConverter.GetBytes(p_WeiYiHao), 0, btResult, iIndex, 4);
            iIndex += 4;

            if (p_NeiRong != null)
            {
                Array.Copy(p_NeiRong, 0, btResult, iIndex, p_NeiRong.Length);
                iIndex += p_NeiRong.Length;
            }

            byte bVerify = btResult[0];
            int iEnd = btResult.Length - 2;
            for (int index = 1; index < iEnd; index++) bVerify ^= btResult[index];
            btResult[iEnd] = bVerify;
            btResult[btResult.Length - 1] = 0x0D;

            return btResult;
        }

        /// <summary>
        /// 16进制字符串转化成字节数组
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] Fun16StrToByteArray(string hexString)
        {
            try
            {
                // Spaces are removed first, so FunByteArrayToHexStr output such as "0A FF " turns
                // back into {0x0A, 0xFF}. An odd digit count or a non-hex pair is logged and gives
                // null.
                hexString = hexString.Replace(" ", "");
                if (hexString.Length % 2 != 0)
                    throw new ArgumentException("十六进制字符串长度不对");
                byte[] returnBytes = new byte[hexString.Length / 2];
                for (int i = 0; i < returnBytes.Length; i++)
                {
                    returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2).Trim(), 16);
                }
                return returnBytes;
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "HexStrToByteArray; Msg:%s", ex.ToString());
                return null;
            }

        }

        /// <summary>
        /// 二进制字符串转化成字节数组
        /// </summary>
        /// <param name="binaryString"></param>
        /// <returns></returns>
        public static byte[] Fun2StrToByteArray(string binaryString)
        {
            try
            {
                // Every 8 binary digits, most significant first, make one byte: "00000001
                // 11111111" gives {0x01, 0xFF}. A length that is not a multiple of 8, or any other
                // digit, gives null.
                binaryString = binaryString.Replace(" ", "");
                if (binaryString.Length % 8 != 0)
                    throw new ArgumentException("二进制字符串长度不对");
                byte[] returnBytes = new byte[binaryString.Length / 8];
                for (int i = 0; i < returnBytes.Length; i++)
                {
                    returnBytes[i] = Convert.ToByte(binaryString.Substring(i * 8, 8).Trim(), 2);
                }
                return returnBytes;
            }
            catch (Exception ex)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "BinaryStringToByteArray; Msg:%s", ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 获取完整（可直接发送至终端）的数据包，在此处组包以确保此函数调用方不需了解协议格式
        /// </summary>
        /// <param name="p_usCmd"></param>
        /// <param name="p_iXieYiLeiXing">协议类型（0.SGW协议，1.原协议，2.5A协议）</param>
        /// <param name="p_Data"></param>
        /// <returns></returns>
        public static byte[] FunGetSendByte(UInt16 p_usCmd, int p_iXieYiLeiXing, params object[] p_Data)
        {
            try
            {
                // Only commands 0x5A and 0x5B build content, and any other command leaves it
                // empty. For 0x5A, argument 0 is a UInt16 in two host-order bytes, arguments 1–4
                // are one byte each, argument 5 sets iHunHeDingWei, argument 6 sets
                // iChuChangSheZhi, and the rest are ignored. For 0x5B only argument 0 is used.
                int iHunHeDingWei = 0;
                int iChuChangSheZhi = 0;
                int iDataIndex = 0;
                int iLen = 0;
                byte[] btBuffer = new byte[0];
                switch (p_usCmd)
                {
                    case 0x5A:
                        btBuffer = new byte[7];
                        while (iDataIndex != p_Data.Length)
                        {
                            if (iDataIndex == 0)
                            {
                                byte[] btTemp = BitConverter.GetBytes(Convert.ToUInt16(p_Data[iDataIndex]));
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            else if (iDataIndex == 1)
                            {
                                btBuffer[iLen] = Convert.ToByte(p_Data[iDataIndex]);
                                iLen++;
                                iDataIndex++;
                            }
                            else if (iDataIndex == 2)
                            {
                                btBuffer[iLen] = Convert.ToByte(p_Data[iDataIndex]);
                                iLen++;
                                iDataIndex++;
                            }
                            else if (iDataIndex == 3)
                            {
                                btBuffer[iLen] = Convert.ToByte(p_Data[iDataIndex]);
                                iLen++;
                                iDataIndex++;
                            }
                            else if (iDataIndex == 4)
                            {
                                btBuffer[iLen] = Convert.ToByte(p_Data[iDataIndex]);
                                iLen++;
                                iDataIndex++;
                            }
                            else if (iDataIndex == 5)
                            {
                                iHunHeDingWei = int.Parse(p_Data[iDataIndex].ToString());
                                iDataIndex++;
                            }
                            else if (iDataIndex == 6)
                            {
                                iChuChangSheZhi = int.Parse(p_Data[iDataIndex].ToString());
                                iDataIndex++;
                            }
                            else
                            {
                                iDataIndex++;
                            }
                        }
                        break;
                    case 0x5B:
                        btBuffer = new byte[7];
                        while (iDataIndex != p_Data.Length)
                        {
                            if (iDataIndex == 0)
                            {
                                byte[] btTemp = BitConverter.GetBytes(Convert.ToUInt16(p_Data[iDataIndex]));
                                Array.Copy(btTemp, 0, btBuffer, iLen, btTemp.Length);
                                iLen += btTemp.Length;
                                iDataIndex++;
                            }
                            else
                            {
                                iDataIndex++;
                            }
                        }
                        break;
                    default:
                        break;
                }
                // The 7-byte buffer is trimmed to the bytes written: 6 when 0x5A gets all its byte
                // arguments, 2 for 0x5B.
                byte[] btSend = new byte[iLen];
                Array.Copy(btBuffer, btSend, iLen);
                // Only protocol type 2 yields a frame, and every other type gives null. A 0x5A
                // call with at least five arguments also passes argument 4 as p_bXiuMianTianShu,
                // which is already in the content. Any other case uses the Child packer.
                if (p_iXieYiLeiXing == 2)
                {
                    if (p_usCmd == 0x5A && p_Data.Length > 4)
                        return Fun5AXieYiDaBao(p_usCmd, iHunHeDingWei, iChuChangSheZhi, btSend, Convert.ToByte(p_Data[4]));
                    else
                        return Fun5AXieYiDaBaoChild(p_usCmd, iHunHeDingWei, iChuChangSheZhi, btSend);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ExceptionReason)
            {

                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunGetSendByte--获取可直接发送至终端的数据包函数; %s", ExceptionReason.ToString());
                return null;
            }
        }

        /// <summary>
        /// 打包 5A 协议
        /// </summary>
        /// <param name="p_ZhiLing"></param>
        /// <param name="p_iHunHeDingWei"></param>
        /// <param name="p_iChuChangSheZhi"></param>
        /// <param name="p_NeiRong">数据内容</param>
        /// <param name="p_bXiuMianTianShu"></param>
        /// <returns></returns>
        public static byte[] Fun5AXieYiDaBao(ushort p_ZhiLing, int p_iHunHeDingWei, int p_iChuChangSheZhi, byte[] p_NeiRong, byte p_bXiuMianTianShu)
        {
            // Same outer frame as Fun58QuadatiaXieYiDaBao. The two bytes after the command come
            // from the flags, and the next four bytes are zero.
            UInt16 len = 10;
            if (p_NeiRong != null) len = (UInt16)(p_NeiRong.Length + len);

            byte[] btResult = new byte[4 + len];

            // 0 - 11
            int iIndex = 0;
            btResult[0] = 0x58;
            btResult[1] = 0x28;
            iIndex += 2;
            Array.Copy(BitConverter.GetBytes(len), 0, btResult, iIndex, 2);
            iIndex += 2;
            Array.Copy(BitConverter.GetBytes(p_ZhiLing), 0, btResult, iIndex, 2);
            iIndex += 2;
            // Offsets 6–7 get two bytes. The first is 0x01 when p_bXiuMianTianShu > 1, else 0x00.
            // The second is 0x01 if p_iHunHeDingWei ≠ 0, OR 0x80 if p_iChuChangSheZhi ≠ 0.
            // Example: both flags set and a value of 3 give 01 81. On a little-endian host the int
            // 1 copies as 01 00, which fits the same rule.
            if (p_iHunHeDingWei == 0)
            {
                if (p_iChuChangSheZhi == 0)
                {
                    if (p_bXiuMianTianShu > 1)
                        Array.Copy(BitConverter.GetBytes(0x01), 0, btResult, iIndex, 2);
                    else
                    {
                        byte[] btGuiDingTemp = new byte[2] { 0, 0 };
                        Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                    }

                }
                else
                {
                    if (p_bXiuMianTianShu > 1)
                    {
                        byte[] btGuiDingTemp = new byte[2] { 0x01, 0x80 };
                        Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                    }
                    else
                    {
                        byte[] btGuiDingTemp = new byte[2] { 0x00, 0x80 };
                        Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                    }
                }
            }
            else
            {
                if (p_iChuChangSheZhi == 0)
                {
                    if (p_bXiuMianTianShu > 1)
                    {
                        byte[] btGuiDingTemp = new byte[2] { 0x01, 0x01 };
                        Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                    }
                    else
                    {
                        byte[] btGuiDingTemp = new byte[2] { 0x00, 0x01 };
                        Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                    }
                }
                else
                {
                    if (p_bXiuMianTianShu > 1)
                    {
                        byte[] btGuiDingTemp = new byte[2] { 0x01, 0x81 };
                        Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                    }
                    else
                    {
                        byte[] btGuiDingTemp = new byte[2] { 0x00, 0x81 };
                        Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                    }
                }
            }
            iIndex += 2;
            // Offsets 8–11 are written as four zero bytes, where the plain 58 frame carries
            // p_WeiYiHao.
            byte[] btCmdFlowShu = new byte[4] { 0, 0, 0, 0 };
            Array.Copy(btCmdFlowShu, 0, btResult, iIndex, 4);
            iIndex += 4;

            if (p_NeiRong != null)
            {
                Array.Copy(p_NeiRong, 0, btResult, iIndex, p_NeiRong.Length);
                iIndex += p_NeiRong.Length;
            }

            // The check works as in the other 58 frames, so FunVerify58 accepts the result.
            byte bVerify = btResult[0];
            int iEnd = btResult.Length - 2;
            for (int index = 1; index < iEnd; index++) bVerify ^= btResult[index];
            btResult[iEnd] = bVerify;
            btResult[btResult.Length - 1] = 0x0D;

            return btResult;
        }

        /// <summary>
        /// 打包 5A 子协议
        /// </summary>
        /// <param name="p_ZhiLing"></param>
        /// <param name="p_iHunHeDingWei"></param>
        /// <param name="p_iChuChangSheZhi"></param>
        /// <param name="p_NeiRong">数据内容</param>
        /// <returns></returns>
        public static byte[] Fun5AXieYiDaBaoChild(ushort p_ZhiLing, int p_iHunHeDingWei, int p_iChuChangSheZhi, byte[] p_NeiRong)
        {
            UInt16 len = 10;
            if (p_NeiRong != null) len = (UInt16)(p_NeiRong.Length + len);

            byte[] btResult = new byte[4 + len];

            // 0 - 11
            int iIndex = 0;
            btResult[0] = 0x58;
            btResult[1] = 0x28;
            iIndex += 2;
            Array.Copy(BitConverter.GetBytes(len), 0, btResult, iIndex, 2);
            iIndex += 2;
            Array.Copy(BitConverter.GetBytes(p_ZhiLing), 0, btResult, iIndex, 2);
            iIndex += 2;

            // Same rule as Fun5AXieYiDaBao, except the first byte is always 0x00: the second byte
            // is 0x01 for p_iHunHeDingWei and 0x80 for p_iChuChangSheZhi.
            if (p_iHunHeDingWei == 0)
            {
                if (p_iChuChangSheZhi == 0)
                {
                    byte[] btGuiDingTemp = new byte[2] { 0, 0 };
                    Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                }
                else
                {
                    byte[] btGuiDingTemp = new byte[2] { 0x00, 0x80 };
                    Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                }
            }
            else
            {
                if (p_iChuChangSheZhi == 0)
                {
                    byte[] btGuiDingTemp = new byte[2] { 0x00, 0x01 };
                    Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                }
                else
                {
                    byte[] btGuiDingTemp = new byte[2] { 0x00, 0x81 };
                    Array.Copy(btGuiDingTemp, 0, btResult, iIndex, 2);
                }
            }

            iIndex += 2;
            byte[] btCmdFlowShu = new byte[4] { 0, 0, 0, 0 };
            Array.Copy(btCmdFlowShu, 0, btResult, iIndex, 4);
            iIndex += 4;

            if (p_NeiRong != null)
            {
                Array.Copy(p_NeiRong, 0, btResult, iIndex, p_NeiRong.Length);
                iIndex += p_NeiRong.Length;
            }

            byte bVerify = btResult[0];
            int iEnd = btResult.Length - 2;
            for (int index = 1; index < iEnd; index++) bVerify ^= btResult[index];
            btResult[iEnd] = bVerify;
            btResult[btResult.Length - 1] = 0x0D;

            return btResult;
        }
        #endregion

    }
}
