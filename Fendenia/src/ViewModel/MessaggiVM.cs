/*
 * Holds header and list state for a message list: a customer flag and names, a logo address turned
 * into an image source, and the list of MessaggioVM items.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Fendenia.ViewModel {
	public class MessaggiVM : BaseVM {
		bool isCustomer;
		string customerName, comuneName, logoUrl;
		List<MessaggioVM> _MessaggiList;
		#region Bindings
		public bool IsCustomer { get { return isCustomer; } set { isCustomer = value; OnPropertyChanged(nameof(IsCustomer)); } }
		public string CustomerName { get { return customerName; } set { customerName = value; OnPropertyChanged(nameof(CustomerName)); } }
		public string ComuneName { get { return comuneName; } set { comuneName = value; OnPropertyChanged(nameof(ComuneName)); } }
		/// <summary>
		/// LogoStream is derived from logoUrl, so changing the address also signals LogoStream.
		/// </summary>
		public string LogoUrl { get { return logoUrl; } set { logoUrl = value; OnPropertyChanged(nameof(LogoUrl)); OnPropertyChanged(nameof(LogoStream)); } }
		public ImageSource LogoStream {
			get {
				ImageSource res = null;
				// A null, empty or whitespace-only address gives a null source. Any other text
				// must parse as an absolute URI, or new Uri throws UriFormatException.
				if (!string.IsNullOrWhiteSpace(logoUrl))
					res = ImageSource.FromUri(new Uri(logoUrl));
				return res;
			}
		}

		public List<MessaggioVM> MessaggiList {
			// The list is replaced as a whole; List<T> raises no collection events, so adding or
			// removing items only shows after a new list is assigned.
			get => _MessaggiList; set {
				_MessaggiList = value;
				OnPropertyChanged(nameof(MessaggiList));
			}
		}
		#endregion
	}
}
