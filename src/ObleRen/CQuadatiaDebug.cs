/*
 * Collects timestamped debug text in a process-wide FIFO queue that any thread can fill and a
 * reader drains one entry at a time. FunView(string) stamps a message and enqueues it. The params
 * overload first expands printf-like % codes from its argument list, then hands the result to the
 * plain overload. FunGetView removes the oldest entry. Both ends lock on the queue object itself,
 * so any other code touching m_NetReceiveView must take that same lock.
 */
using System;
using System.Collections.Generic;
 
namespace ObleRen
{
    public static class CQuadatiaDebug
    {
        public static void FunView(string p_Str)
        {
            // Each entry is the local time as yyyy-MM-dd HH:mm:ss, a CRLF, the message, then two
            // CRLFs, so consecutive entries read as separate blocks.
            string l_NetReceiveViewContent = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            l_NetReceiveViewContent += "\r\n";
            l_NetReceiveViewContent += p_Str;
            l_NetReceiveViewContent += "\r\n\r\n";        
            lock (m_NetReceiveView)
            {
                m_NetReceiveView.Enqueue(l_NetReceiveViewContent);
            }
        }

        public static string FunGetView()
        {
            // Null, not an empty string, is returned when nothing is queued, so a reader can loop
            // until null.
            string l_Debug = null;
            lock (m_NetReceiveView)
            {
                if(m_NetReceiveView.Count > 0)
                {
                    l_Debug = m_NetReceiveView.Dequeue();
                }
            }
            return l_Debug;
        }

        /// <summary>
        /// Each % consumes the next character and takes arguments in order: %s casts to string, %d
        /// and %u convert to 32-bit signed and unsigned, %x prints a byte array as dash-separated
        /// hex pairs, %f prints six decimals, %t prints a date with milliseconds, and %% gives a
        /// literal percent. Too few arguments raise an index exception. For example, ("id=%d %x",
        /// 5, new byte[]{1,171}) yields "id=5 01-AB".
        /// </summary>
        public static int FunView(string p_Str, params object[] p_Data)
        {
            int l_Sequence = 0;
            string l_Content = "";
            int l_Index = 0;
            int l_IndexSource = 0;
            l_Index = p_Str.IndexOf("%", l_IndexSource);
 
            while (l_Index != -1)
            {
                l_Content += p_Str.Substring(l_IndexSource, l_Index - l_IndexSource);
                l_Index++;
 
                if (l_Index >= p_Str.Length) break;
 
                switch (p_Str[l_Index])
                {
                    case '%':
                        l_Content += "%";
                        break;
                    case 's':
                        l_Content += (string)p_Data[l_Sequence];
                        l_Sequence++;
                        break;
                    case 'd':
                        l_Content += Convert.ToInt32(p_Data[l_Sequence]).ToString();
                        l_Sequence++;
                        break;
                    case 'u':
                        l_Content += Convert.ToUInt32(p_Data[l_Sequence]).ToString();
                        l_Sequence++;
                        break;
                    case 'x':
                        l_Content += BitConverter.ToString((byte[])p_Data[l_Sequence]);
                        l_Sequence++;
                        break;
                    case 'f':
                        l_Content += Convert.ToDouble(p_Data[l_Sequence]).ToString("f6");
                        l_Sequence++;
                        break;
                    case 't':
                        l_Content += Convert.ToDateTime(p_Data[l_Sequence]).ToString("yyyy-MM-dd HH:mm:ss.fff");
                        l_Sequence++;
                        break;
                    // %e, %v, %w and any unlisted letter consume no argument and emit nothing, but
                    // the letter itself is still skipped.
                    case 'e':
                        break;
                    case 'v':
                        break;
                    case 'w':
                        break;
                }
 
                l_IndexSource = l_Index + 1;
                if (l_IndexSource >= p_Str.Length) break;
                l_Index = p_Str.IndexOf("%", l_IndexSource);
            }
 
            // Text after the last code is appended only when the search ran out of % signs; a lone
            // % at the very end breaks out earlier and is dropped.
            if (l_Index == -1)
            {
                l_Content += p_Str.Substring(l_IndexSource);
            }
            FunView(l_Content);
            return 0;
        }

        /// <summary>
        /// Unbounded; it keeps growing until FunGetView drains it.
        /// </summary>
        public static Queue<string> m_NetReceiveView = new Queue<string>();
    }
}
