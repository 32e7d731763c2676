/*
 * Holds the process-wide set of endpoint names that have a request in flight, which ApiTask uses
 * to refuse duplicate calls. The list is created lazily, and every read or change takes the same
 * static lock.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;

namespace Fendenia.Api
{
    public class ApiTaskList
    {
        private static object lk = new object();
        private static List<string> list = null;

        /// <summary>
        /// Double-checked creation; lk is initialized statically, so it exists before the list
        /// does.
        /// </summary>
        private static List<string> Instance()
        {
            if (list == null)
            {
                lock (lk)
                {
                    if (list == null)
                    {
                        list = new List<string>();
                    }
                }
            }
            return list;
        }

        public static bool Contains(string obj)
        {
            List<string> tmp = Instance();

            lock (lk)
            {
                return tmp.Contains(obj);
            }
        }

        public static void Add(string obj)
        {
            List<string> tmp = Instance();

            lock (lk)
            {
                tmp.Add(obj);
            }
        }

        public static void Remove(string obj)
        {
            List<string> tmp = Instance();

            lock (lk)
            {
                // List.Remove drops only the first occurrence and does nothing if the name is
                // absent.
                tmp.Remove(obj);
            }
        }
    }
}
