/*
 * Event arguments carrying one settable tab value of type TabPageType to handlers.
 */
using System;
namespace Fendenia.Frag {
	public class SwitchTabEventArgs : EventArgs {
		public Views.CercaHome.TabPageType tab { get; set; }
        public SwitchTabEventArgs() { }
	}
}
