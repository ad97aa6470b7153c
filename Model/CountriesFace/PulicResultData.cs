/*
 * Keeps two process-wide lists of UserDataList items and appends text log lines. The lists are
 * static, so every instance and caller shares the same two collections for the life of the
 * process.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Model.CountriesFace
{
    /// <summary>In-memory command queues and a text log.</summary>
    public class PulicResultData
    {
        /// <summary>
        /// Static fields are created once per application domain and survive between requests until
        /// it restarts.
        /// </summary>
        public static List<Model.CountriesFace.UserDataList> UserDataList = new List<Model.CountriesFace.UserDataList>();
        public static List<Model.CountriesFace.UserDataList> ExecutionResult = new List<Model.CountriesFace.UserDataList>();

        /// <summary>
        /// Appends one timestamped line to Log/&lt;name&gt;.txt. Unlike LogManage, it does not
        /// catch I/O errors.
        /// </summary>
        public void AddLgoToTXT(string name, string message)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Log");
            Directory.CreateDirectory(dir);
            File.AppendAllText(Path.Combine(dir, name + ".txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + message + Environment.NewLine);
        }
    }
}
