/*
 * Appends timestamped lines to a log file for each day, kept in a log folder under the
 * application's base directory and created when needed.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace PRIRONOR.Tools
{
    /// <summary>
    /// 日志记录
    /// </summary>
    /// <remarks>
    /// <para>写入日志信息  日志文档存储到项目目录下 /log/yyyyMMdd.log</para>
    /// </remarks>
    public class Log
    {
        private static string GetFileName()
        {
            string strPath = AppDomain.CurrentDomain.BaseDirectory + @"\log";
            if (!System.IO.Directory.Exists(strPath))
            {
                System.IO.Directory.CreateDirectory(strPath);
            }
            // The file name is the current date as yyyyMMdd, so each day starts a new file.
            return strPath + "\\" + DateTime.Now.ToString("yyyyMMdd") + ".log";
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="Msg">需要写入的日志信息</param>
        public static void Write(string Msg)
        {
            // The file is opened, appended to and closed on every call.
            using (StreamWriter w = File.AppendText(GetFileName()))
            {
                w.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + Msg);
            }
        }


    }
}
