/*
 * Hosts a barcode scanner for a product search page. On appearing, it fills the view model with
 * the customer logo and municipality names, then runs a camera permission check that adds the
 * scanner view and starts it. Scans come back through DidScan, which filters them by symbology and
 * pushes a product detail page. Disappearing, or app sleep on iOS, removes the scanner, and iOS
 * resume runs the check again. All these paths share the checkingCameraPermission flag, so
 * teardown and a second check are skipped while a check is still running.
 */
using Fendenia.Models;
using Fendenia.Models.Db;
using Fendenia.Services;
using Fendenia.Utils;
using Fendenia.Utils.Command;
using Fendenia.Utils.Localization;
using Fendenia.ViewModel;
using Fendenia.Views;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Fendenia.Frag
{
	public partial class CercaBarcodeCV : BaseCV, ScanditUtils.IScannerDelegate
	{
		#region fields
		private const string TAG = nameof(CercaBarcodeCV);

		public Views.CercaHome pageTarget;
		private CercaProdottoVM bc;

		/// <summary>
		/// Set after the first runtime request, so the user is asked at most once per instance;
		/// later checks only read the current status.
		/// </summary>
		private bool alreadyAskedCameraPermission = false;
		private bool checkingCameraPermission = false;
		private bool haveCameraPermission = false;
		private ScanditUtils.PickerView pickerView;
		#endregion





		/// <summary>
		/// CTOR
		/// </summary>
		public CercaBarcodeCV(Views.CercaHome _pagetarget)
		{
			InitializeComponent();

			this.pageTarget = _pagetarget;

			bc = new CercaProdottoVM();
			this.BindingContext = bc;
		}

		/// <summary>
		/// Settings LogoStreams
		/// </summary>
		public override void OnAppearing()
		{
			base.OnAppearing();
			if (Device.RuntimePlatform == "iOS")
			{
				(Application.Current as App).OnResumeHandler += OnResumeHandler;
				(Application.Current as App).OnSleepHandler += OnSleepHandler;
			}
			RlmCustomer cust = RlmCustomer.GetCustomer();
			// A customer id of 0 counts as no customer, which clears the logo.
			if (cust != null && cust.customerId != 0)
			{
				bc.IsCustomer = true;
				bc.LogoUrl = cust.logo_url;
			}
			else
			{
				bc.IsCustomer = false;
				bc.LogoUrl = null;
			}
			RlmMunicipality municipality = RlmMunicipality.GetMunicipality();
			if (municipality != null)
			{
				// se non è un comune customer non mostro la sua parte!
				if (municipality.customerId == 0)
				{
					bc.IsCustomer = false;
				}
				// With a parent name the municipality is a zone: the parent becomes ComuneName and
				// the municipality's own name becomes ZonaName; otherwise ZonaName is cleared.
				if (string.IsNullOrWhiteSpace(municipality.parentName))
				{
					bc.ComuneName = municipality.name;
					bc.ZonaName = null;
				}
				else
				{
					bc.ComuneName = municipality.parentName;
					bc.ZonaName = municipality.name;
				}
			}


			// start check della camera!
			if (!checkingCameraPermission)
			{
				CheckCameraPermission().SafeFireAndForget();
			}
		}


		public override void OnDisappearing()
		{
			base.OnDisappearing();

			// stop di scanner
			if (!checkingCameraPermission)
			{
				// Skipped while a check runs, so the check's pending start still finds the scanner
				// it added.
				RemoveScanning();
			}

			if (Device.RuntimePlatform == "iOS")
			{
				((App)Application.Current).OnResumeHandler -= OnResumeHandler;
				((App)Application.Current).OnSleepHandler -= OnSleepHandler;
			}
		}

		private void OnResumeHandler(object sender, EventArgs e)
		{
			if (!checkingCameraPermission)
			{
				CheckCameraPermission().SafeFireAndForget();
			}
		}
		private void OnSleepHandler(object sender, EventArgs e)
		{
			if (!checkingCameraPermission)
			{
				RemoveScanning();
			}
		}



		/// <summary>
		/// controllo permesso camera
		/// </summary>
		private async Task CheckCameraPermission()
		{
			// Set before AddScanner and cleared before the Android delay; while it is true,
			// appearing, resume, sleep and disappearing all leave the scanner alone.
			checkingCameraPermission = true;
			try
			{
				// add scanner
				this.AddScanner();

				// check if needed
				var permission = await Permissions.CheckStatusAsync<Permissions.Camera>();
				if (permission != PermissionStatus.Granted)
				{
					if (!alreadyAskedCameraPermission)
					{
						// If we don't have permission, ask
						permission = await Permissions.RequestAsync<Permissions.Camera>();
						alreadyAskedCameraPermission = true;
					}
				}

				haveCameraPermission = (permission == PermissionStatus.Granted);
				checkingCameraPermission = false;


				// check di permesso e start
				if (Device.RuntimePlatform == "Android")
				{
					await Task.Delay(1000);
				}
				
				Device.BeginInvokeOnMainThread(() => {
					// The flag is already false during the one-second Android wait, so a teardown
					// in that window can null pickerView; this check covers that case.
					if (this.pickerView != null)
					{
						this.pickerView.StartScanning();
					}
				});
			}
			catch (Exception ex)
			{
				Logger.Log(Logger.LogSeverity.ERROR, TAG, nameof(CheckCameraPermission), ex.ToString());
				FirebaseExceptionLogger.LogException(ex);
				// Clearing the flag here keeps a failed check from blocking later checks and
				// teardowns.
				checkingCameraPermission = false;
			}
		}

		private void AddScanner()
		{
			// Returning early keeps repeated checks from adding a second picker to the grid.
			if (this.pickerView != null)
			{
				return;
			}
			this.pickerView = new ScanditUtils.PickerView();
			this.pickerView.Settings = new ScanditUtils.PickerSettings();
			this.pickerView.Delegate = this;
			this.ScanditGrid.IsEnabled = true;
			this.ScanditGrid.IsVisible = true;
			this.ScanditGrid.BackgroundColor = Color.Black;
			this.pickerView.IsEnabled = true;
			this.pickerView.IsVisible = true;
			this.ScanditGrid.Children.Add(this.pickerView, 0, 0);
			this.ScanditGrid.ForceLayout();
		}

		private void RemoveScanning()
		{
			if (this.pickerView != null)
			{
				this.pickerView.StopScanning();
				this.pickerView.IsEnabled = false;
				this.pickerView.IsVisible = false;
			}
			this.ScanditGrid.Children.Clear();

			this.ScanditGrid.IsEnabled = false;
			this.ScanditGrid.IsVisible = false;
			this.ScanditGrid.BackgroundColor = Color.DarkOrange;

			// Dropping the reference makes the next AddScanner build a fresh picker, and makes
			// StartScanning and PauseScanning do nothing until then.
			this.pickerView = null;
		}

		/// <summary>
		/// Start scanner
		/// </summary>
		public void StartScanning()
		{
			// Unlike the start inside CheckCameraPermission, this one also requires granted
			// permission.
			if (this.pickerView != null  &&  haveCameraPermission)
			{
				this.pickerView.StartScanning();
			}
		}




		/// <summary>
		/// pause scanner
		/// </summary>
		public void PauseScanning()
		{
			if (this.pickerView != null)
			{
				this.pickerView.PauseScanning();
			}
		}





		/// <summary>
		/// Estraggo codice
		/// </summary>
		public async Task DidScan(string symbology, string code)
		{
			// A code39 result navigates only if it passes IsAICBarcode, and then opens the fixed
			// dummy_barcode_aic code rather than the scanned text; other code39 results are
			// ignored. Any other symbology passes the scanned code through unchanged.
			if (symbology == "code39")
			{
				if (IsAICBarcode(code))
				{
					await OpenDettProdotto(dummy_barcode_aic);
				}
			}
			else
			{
				await OpenDettProdotto(code);
			}
		}


		/// <summary>
		/// Funzione che apre dettaglio prodotto in base al barcode
		/// </summary>
		public async Task OpenDettProdotto(string code)
		{
			var page = new CercaSchedaProdotto(code, this);
			Shell.SetTabBarIsVisible(page, false);
			await Shell.Current.Navigation.PushAsync(page, true);
		}




		#region check barcode
		private bool IsBarcode(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return false;
			}

			try
			{
				// la funzione mi calcola il check digit, e solo se va bene (GS1 ok!) torno true!
				string cds = Utils.BarcodeCheckDigitVerifier.CalcCheckDigit(text);
				// True only when the verifier's result equals the whole input, ignoring case; a
				// mismatch or an exception from the verifier gives false.
				if (cds.Equals(text, StringComparison.InvariantCultureIgnoreCase))
				{
					return true;
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		// dummy barcode aic
		private const string dummy_barcode_aic = "01010101010104";

		// regex barcode aic
		private const string cod39_regex = "^[0123456789BCDFGHJKLMNPQRSTUVWXYZ]{6}$";

		private bool IsAICBarcode(string text)
		{
			if (string.IsNullOrWhiteSpace(text))
			{
				return false;
			}

			try
			{
				// Upper-casing first lets lower-case input match. The pattern accepts exactly six
				// characters from the digits and the listed letters, so "bc1234" passes, while
				// "A12345" and any seven-character text fail.
				if (Regex.Match(text.ToUpper(), cod39_regex).Success)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception){}
			return false;
		}
		#endregion


	}
}
