/*
 * Turns a list of Wi‑Fi access points into a location string by querying a web location service
 * over HTTP and reading its XML reply. The request is synchronous, so the caller blocks until the
 * reply arrives or fails. Any failure, including network errors and malformed XML, is logged as a
 * warning and yields an empty string.
 */
using System;
using System.IO;
using System.Net;
using CQuadatiaPublicNameSpace;

namespace OneNETAPI
{
    /// <summary>
    /// 高德定位接口
    /// </summary>
    public static class C_GaoDe
    {
        /// <summary>
        /// 获取高德的WiFi定位接口
        /// </summary>
        /// <param name="p_Macs">mac,信号,ssid|mac,信号,ssid|...</param>
        /// <returns>"经度,纬度"，没有取到时为 ""</returns>
        public static string FunWiFiFromGaoDe(string p_Macs)
        {
            string strResult = "";

            try
            {
                // The access-point list goes into the query string exactly as passed, in the
                // mac,signal,ssid|... form described above.
                string strServicePath = "http://apilocate.amap.com/position?accesstype=1&macs=" + p_Macs + "&output=xml&key=YOUR_AMAP_KEY";
                WebRequest request = WebRequest.Create(strServicePath);
                string rspMsg;
                using (WebResponse response = request.GetResponse())
                using (StreamReader sr = new StreamReader(response.GetResponseStream(), System.Text.Encoding.UTF8))
                {
                    rspMsg = sr.ReadToEnd();
                }
                System.Xml.XmlDocument oDoc = new System.Xml.XmlDocument();
                oDoc.LoadXml(rspMsg);
                // If there is no status element, SelectSingleNode returns null and the resulting
                // exception lands in the catch, giving an empty result.
                string status = oDoc.DocumentElement.SelectSingleNode("status").InnerText;
                System.Xml.XmlNodeList nodes = oDoc.DocumentElement.GetElementsByTagName("info");
                string info = nodes.Count > 0 ? nodes[0].InnerText : "";
                // Only status 1 together with info OK counts as success, and then the first
                // location element's text is returned; if there is no location element, the result
                // stays empty.
                if (status == "1" && info == "OK")
                {
                    System.Xml.XmlNodeList nodes2 = oDoc.DocumentElement.GetElementsByTagName("location");
                    if (nodes2.Count > 0)
                    {
                        strResult = nodes2[0].InnerText;
                    }
                }
                else
                {
                    CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunWiFiFromGaoDe-%s; %s", status, "GAO_DE-------------------------- " + info);
                }
            }
            catch (Exception ExceptionReason)
            {
                CQuadatiaPublic.FunLogWrite((uint)tagDebugLevel.WARMING, "FunWiFiFromGaoDe; %s", ExceptionReason.ToString());
                strResult = "";
            }

            return strResult;
        }
    }
}
