/*
 * Appends timestamped rows to a CSV file, either an exception chain with its stack traces or plain
 * text. Both share a static separator and swallow every error so logging never throws to the
 * caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Utilities
{
    public static class Log
    {
        /// <summary>
        /// Static, so a change affects every later write from any caller.
        /// </summary>
        private static char _csvSeperator = ';';
        public static char CSVSeperator
        {
            get { return _csvSeperator; }
            set { _csvSeperator = value; }
        }

        public static void ToCSV(Exception exception, Version version, string filePath)
        {
            try
            {
                // The true argument appends, creating the file if it does not exist.
                using (StreamWriter file = new StreamWriter(filePath, true, System.Text.Encoding.UTF8))
                {
                    // Rows start with the version if one is given, then the time of day only, with
                    // no date.
                    if (version != null)
                        file.Write(version.ToString() + CSVSeperator + DateTime.Now.ToString("HH:mm:ss") + CSVSeperator);
                    else
                        file.Write(DateTime.Now.ToString("HH:mm:ss") + CSVSeperator);

                    string messages = "";
                    string stackTraces = "";
                    // Walks from the outer exception inward and stops at the first one whose
                    // StackTrace is null, such as one never thrown, which leaves only the prefix
                    // and an empty second row.
                    for (Exception e = exception; e != null && e.StackTrace != null; e = e.InnerException)
                    {
                        messages += e.Message + CSVSeperator;
                        // Each newline gains a separator, so every later stack line starts one
                        // column in on its own row.
                        stackTraces += e.StackTrace.Replace(Environment.NewLine, Environment.NewLine + CSVSeperator) + CSVSeperator;
                    }
                    // All messages share the first row; the traces begin in the second column of
                    // the next row.
                    file.WriteLine(messages + "\r\n" + CSVSeperator + stackTraces);
                    file.Flush();
                    file.Close();
                }
            }
            catch (Exception)
            { }
        }

        public static void ToCSV(string text, Version version, string savePath)
        {
            try
            {
                using (StreamWriter file = new StreamWriter(savePath, true, System.Text.Encoding.UTF8))
                {
                    if (version != null)
                        file.Write(version.ToString() + CSVSeperator + DateTime.Now.ToString("HH:mm:ss") + CSVSeperator);
                    else
                        file.Write(DateTime.Now.ToString("HH:mm:ss") + CSVSeperator);

                    // Writes the text, then a row holding only a separator.
                    file.WriteLine(text + "\r\n" + CSVSeperator);
                    file.Flush();
                    file.Close();
                }
            }
            catch (Exception)
            { }
        }
    }
}
