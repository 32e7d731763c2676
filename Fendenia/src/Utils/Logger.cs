/*
 * For ERROR severity only, formats the package name, local timestamp, severity, tag, function and
 * message into one bracketed line. The other severities leave the switch without any action.
 */
using System;
using Xamarin.Forms;

namespace Fendenia.Utils
{
    public class Logger
    {
        //enumeratore
        public enum LogSeverity { VERBOSE, DEBUG, INFO, ERROR, Critical };

        private const string PKG_NAME = "it.qualetor.fendenia";
        
        //metodo statico
        public static void Log(LogSeverity type, string tag, string fun, string msg)
        {

            string nowStr = DateTime.Now.ToString();

            switch (type)
            {
                case LogSeverity.ERROR:
                    string.Format("[{0}] - [{1}] - [{2}] - [{3}] - [{4}] - {5}", PKG_NAME, nowStr, type, tag, fun, msg);
                    break;
            }


        }
    }
}
