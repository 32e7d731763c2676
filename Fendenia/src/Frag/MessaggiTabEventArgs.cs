/*
 * Event arguments that pass one TabPageType value to event handlers.
 */
using System;
using static Fendenia.Views.MessaggiHome;

namespace Fendenia.Frag
{
    public class MessaggiTabEventArgs : EventArgs
    {
        #region Properties 

        /// <summary>
        /// TabPageType resolves through the static import of MessaggiHome.
        /// </summary>
        public TabPageType tab { get; set; }

        #endregion
    }
}
