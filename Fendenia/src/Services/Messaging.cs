/*
 * Sends app-wide notifications through Xamarin.Forms MessagingCenter, which delivers a message
 * only to subscribers registered with the same sender type and argument type, so each method fixes
 * those types for its message.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Fendenia.Services
{
    /// <summary>
    /// MessagingCenter wrapper: every app message is sent by "Messaging" with the argument type
    /// its subscribers expect.
    /// </summary>
    public static class Messaging
    {
        /// <summary>
        /// Subscribers that filter by source must match this string; SendBarcodeMsg, SendCommsMsg
        /// and SendBackPressedMsg pass the caller's sender instead.
        /// </summary>
        private const string SENDER = "Messaging";

        /// <summary>
        /// With no argument, 0 is sent. A subscriber registered for &lt;string, string&gt; under
        /// the same name does not receive this message.
        /// </summary>
        public static void SendMessage(string msg, int arg = 0)
        {
            MessagingCenter.Send<string, int>(SENDER, msg, arg);
        }

        public static void SendMessage(string msg, string arg)
        {
            MessagingCenter.Send<string, string>(SENDER, msg, arg);
        }

        public static void SendBarcodeMsg(string sender, string barcode)
        {
            MessagingCenter.Send<string, string>(sender, "NotifMsgBarcode", barcode);
        }

        public static void SendCommsMsg(string sender, string prm)
        {
            MessagingCenter.Send<string, string>(sender, "NotifMsgComms", prm);
        }

        public static void SendNotifMsg(Dictionary<string, string> prms)
        {
            MessagingCenter.Send<string, Dictionary<string, string>>(SENDER, "Notification", prms);
        }

        public static void SendBackPressedMsg(object sender)
        {
            MessagingCenter.Send<object>(sender, "BackPressed");
        }
    }
}
