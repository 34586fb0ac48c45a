using System;
using System.IO;

namespace WenKu.DAL
{
    /// <summary>
    /// Class Name:  SysError 
    /// Functional description: one class to manager the program error Log
    /// </summary>
    public class SysError
    {
        /// <summary>
        /// the SqlLog Name
        /// </summary>
        const string FILE_NAME = @"c:\SqlErrorLog.txt";

        //Error message 
        private static string errMsg = "";

        /// <summary>
        /// write the Error Log
        /// </summary>
        /// <param name="message">the message will be written</param>
        public static void Log(string message)
        {
            // Stored before the file is written, so ErrMsg holds the message even if the write
            // throws.
            errMsg = message;
            if (File.Exists(FILE_NAME))
            {      // Retrieve the file
                StreamWriter w = File.AppendText(FILE_NAME);
                // Writing "\n" with WriteLine adds two line breaks, so entries in an existing file
                // are separated by a blank line.
                w.WriteLine("\n");
                w.WriteLine(System.DateTime.Now.ToString() + message);
                w.Close();
            }
            else
            {                         // Create the file
                StreamWriter w = File.CreateText(FILE_NAME);
                w.WriteLine(System.DateTime.Now.ToString() + message);
                w.Close();
            }
        }

        /// <summary>
        /// the err information
        /// </summary>
        public static string ErrMsg
        {
            get { return SysError.errMsg; }
        }
    }

}
