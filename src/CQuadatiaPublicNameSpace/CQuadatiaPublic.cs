/*
 * 程序日志：FunLogWrite 每调用一次，就向程序目录下 Log 文件夹中当天的日志文件追加一行
 * （时间、级别、把格式中的每个 %s 依次换成下一个参数后的内容），多线程调用时加锁写入。
 */
using System;
using System.IO;
using System.Text;

namespace CQuadatiaPublicNameSpace
{
    /// <summary>
    /// 日志级别
    /// </summary>
    public enum tagDebugLevel
    {
        /// <summary>
        /// 警告
        /// </summary>
        WARMING = 4
    }

    /// <summary>
    /// 公共函数
    /// </summary>
    public static class CQuadatiaPublic
    {
        /// <summary>
        /// 日志文件锁
        /// </summary>
        private static readonly Object m_oLogLock = new Object();
        /// <summary>
        /// 日志目录：程序目录下的 Log
        /// </summary>
        private static readonly string m_strLogDir = Path.Combine(Path.GetDirectoryName(typeof(CQuadatiaPublic).Assembly.Location), "Log");

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="p_Level">级别</param>
        /// <param name="p_Format">格式，每个 %s 依次换成下一个参数</param>
        /// <param name="p_Data">参数</param>
        public static void FunLogWrite(uint p_Level, string p_Format, params object[] p_Data)
        {
            // Every exception from formatting, the directory or the file write lands in the empty
            // catch below, so a logging failure is not passed on to the caller and the line is
            // simply lost.
            try
            {
                StringBuilder l_Content = new StringBuilder();
                int l_IndexSource = 0;
                int l_Sequence = 0;
                // Placeholders are filled left to right and the loop stops at whichever runs out
                // first. For "a%sb%s" with the single argument "X" the text becomes "aXb%s": the
                // unmatched %s stays literal. Surplus arguments are dropped.
                int l_Index = p_Format.IndexOf("%s", StringComparison.Ordinal);
                while (l_Index != -1 && l_Sequence < p_Data.Length)
                {
                    l_Content.Append(p_Format, l_IndexSource, l_Index - l_IndexSource).Append(p_Data[l_Sequence]);
                    l_Sequence++;
                    // Skip the two characters of "%s" so the next search starts after the
                    // placeholder just filled.
                    l_IndexSource = l_Index + 2;
                    l_Index = p_Format.IndexOf("%s", l_IndexSource, StringComparison.Ordinal);
                }
                // Copy the tail after the last filled placeholder. With no placeholder this is the
                // whole format.
                l_Content.Append(p_Format, l_IndexSource, p_Format.Length - l_IndexSource);

                // The time is taken once, so the file name and the line's timestamp come from the
                // same instant even across midnight.
                DateTime l_Now = DateTime.Now;
                // The lock makes concurrent callers in this process append one whole line at a
                // time. CreateDirectory does nothing when the folder already exists.
                lock (m_oLogLock)
                {
                    Directory.CreateDirectory(m_strLogDir);
                    // There is one file per local day, named yyyy-MM-dd.log. The level is written
                    // as its number, so WARMING appears as "[4]".
                    File.AppendAllText(Path.Combine(m_strLogDir, l_Now.ToString("yyyy-MM-dd") + ".log"),
                                       l_Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + p_Level + "] " + l_Content + "\r\n", Encoding.UTF8);
                }
            }
            catch (Exception)
            {
                // 写日志本身出错时无处可记，忽略
            }
        }
    }
}
