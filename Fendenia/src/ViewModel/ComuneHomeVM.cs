/*
 * Carries what a home screen shows for one area: names, a logo, info pages, a registration state
 * with its HTML text, and three commands supplied from outside. Each setter announces its own
 * property. LogoUrl also announces LogoStream, which builds an image from the stored URL on every
 * read. IsBusy is tied to CambiaCmd and asks that command to recheck whether it can run.
 */
using System.Collections.Generic;
using System.Windows.Input;
using Fendenia.Utils.Command;
using Xamarin.Forms;
using Fendenia.Api.Output;

namespace Fendenia.ViewModel
{
	public class ComuneHomeVM : BaseVM
	{
		string customer;
		private string nome;
		private string zona;
		private string logo_url;
		private List<ApiAreaInfoPage> infoPages;
		private bool isRegistered;
		private string notRegisteredHtml;


		ICommand cambiaCmd;
		ICommand sondaggioCmd;

		ICommand writeToSupportCmd;


		public string Customer
		{
			get => customer;
			set
			{
				customer = value;
				OnPropertyChanged(nameof(Customer));
			}
		}

		public string Nome
		{
			get => nome;

			set
			{
				nome = value;
				OnPropertyChanged(nameof(Nome));
			}
		}

		public string Zona
		{
			get => zona;
			set
			{
				zona = value;
				OnPropertyChanged(nameof(Zona));
			}
		}

		/// <summary>
		/// A null value is ignored, so the previous logo remains. An empty or whitespace string is
		/// stored, and LogoStream turns it into no image.
		/// </summary>
		public string LogoUrl
		{

			set
			{
				if (value != null)
				{
					logo_url = value;
					OnPropertyChanged(nameof(LogoUrl));
					OnPropertyChanged(nameof(LogoStream));
				}
			}
		}
		public ImageSource LogoStream
		{
			get
			{
				ImageSource image = null;
				if (!string.IsNullOrWhiteSpace(logo_url))
				{
					image = ImageSource.FromUri(new System.Uri(logo_url));
				}

				return image;
			}
		}


		public ICommand CambiaCmd
		{
			get => cambiaCmd; set
			{
				cambiaCmd = value;
				OnPropertyChanged(nameof(CambiaCmd));

			}
		}


		public ICommand SondaggioCmd
		{
			get => sondaggioCmd;

			set
			{
				sondaggioCmd = value;
				OnPropertyChanged(nameof(SondaggioCmd));
			}
		}

		public ICommand WriteToSupportCmd
		{
			get => writeToSupportCmd; set
			{
				writeToSupportCmd = value;
				OnPropertyChanged(nameof(WriteToSupportCmd));

			}
		}

		public List<ApiAreaInfoPage> InfoPages
		{
			get => infoPages; set
			{
				infoPages = value;
				OnPropertyChanged(nameof(InfoPages));
			}
		}

		public bool IsRegistered { get => isRegistered; set { isRegistered = value; OnPropertyChanged(nameof(IsRegistered)); } }
		public string NotRegisteredHtml { get => notRegisteredHtml; set { notRegisteredHtml = value; OnPropertyChanged(nameof(NotRegisteredHtml)); } }

		bool isBusy;

		/// <summary>
		/// Setting IsBusy needs CambiaCmd to hold an AsyncCommand, because the cast fails
		/// otherwise. The command is told to re-query CanExecute, and IsBusy itself announces
		/// nothing.
		/// </summary>
		public bool IsBusy
		{
			get => isBusy; set
			{
				isBusy = value;
				((AsyncCommand)cambiaCmd).RaiseCanExecuteChanged();
			}
		}
	}
}
