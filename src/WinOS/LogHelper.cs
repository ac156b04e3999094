/*
 * Appends timestamped log entries to text files, one file per day and per level, under a folder
 * the caller gives or a Logs folder beside the application. WriteLog builds the whole entry in
 * memory, adding the exception message and stack trace when one is passed, then appends it in a
 * single UTF-8 write. WriteErrorLog is WriteLog fixed to the Error level.
 */
using System;
using System.IO;
using System.Text;

namespace NorleLio.NorbeTix.ECO.CompressionTools.NorleLio.WinOS
{
    /// <summary>
    /// 日志帮助类
    /// 职责：提供统一的日志记录功能
    /// 设计理念：集中化日志处理，支持不同级别的日志记录和文件存储
    /// </summary>
    public static class LogHelper
    {
        /// <summary>
        /// 写入日志信息
        /// </summary>
        /// <param name="message">日志消息内容</param>
        /// <param name="level">日志级别，默认为Info</param>
        /// <param name="ex">异常信息，可为空</param>
        /// <param name="logDir">日志保存目录，为空时使用默认目录</param>
        public static void WriteLog(string message, LogLevel level = LogLevel.Info, Exception ex = null, string logDir = null)
        {
            // 确定日志保存目录，为空时使用应用程序运行目录下的Logs文件夹
            if (string.IsNullOrEmpty(logDir))
            {
                logDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");
            }

            // 确保日志目录存在，不存在则创建
            if (!Directory.Exists(logDir))
            {
                // The directory check and creation sit outside the try block, so a failure
                // creating the folder reaches the caller. Only the final append is silenced.
                Directory.CreateDirectory(logDir);
            }

            // 生成日志文件名：按日期分割日志文件
            string logFileName = $"{DateTime.Now:yyyyMMdd}_{level.ToString().ToLower()}.log";
            string logFilePath = Path.Combine(logDir, logFileName);

            // 构建日志内容
            StringBuilder logContent = new StringBuilder();
            // The bracketed level here keeps its enum casing, for example [Error], unlike the file
            // name.
            logContent.AppendLine($"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}][{level}] {message}");
            
            // 如果有异常信息，添加异常详情
            if (ex != null)
            {
                logContent.AppendLine($"异常信息：{ex.Message}");
                logContent.AppendLine($"堆栈跟踪：{ex.StackTrace}");
                logContent.AppendLine("----------------------------------------");
            }
            
            try
            {
                // 以追加方式写入日志文件
                File.AppendAllText(logFilePath, logContent.ToString(), Encoding.UTF8);
            }
            catch (Exception)
            {
                // 避免日志记录本身出错导致程序异常，这里捕获并静默处理异常
            }
        }

        /// <summary>
        /// 记录错误日志（便捷方法）
        /// </summary>
        /// <param name="message">错误消息</param>
        /// <param name="ex">异常对象</param>
        /// <param name="logDir">日志保存目录</param>
        public static void WriteErrorLog(string message, Exception ex, string logDir = null)
        {
            WriteLog(message, LogLevel.Error, ex, logDir);
        }

        /// <summary>
        /// 日志级别枚举
        /// </summary>
        public enum LogLevel
        {
            /// <summary>
            /// The ToString of these names feeds both the file name and the entry header, so
            /// renaming a member changes both.
            /// </summary>
            Info,
            Warn,
            Error,
            Fatal
        }
    }
}
