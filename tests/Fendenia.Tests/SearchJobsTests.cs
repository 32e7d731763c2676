/*
 * Checks the search tab in two ways. Phone-host tests drive a fresh run through text commands and
 * read the screen dumps, the log of opened links and the report file the test server writes.
 * In-process tests build pages on the main thread of the Android head through OnMain and call
 * their API callbacks directly. OnMain first forces SilentServer, which listens on a free loopback
 * port and points FENDENIA_API_URL at it, so calls made in process never get an answer.
 * OnSearchTab prepares each phone test, and Number and AfterPolling read the screen dump.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Fendenia.Api.Input;
using Fendenia.Api.Output;
using Fendenia.Frag;
using Fendenia.ViewModel;
using Fendenia.Views;
using Xamarin.Forms;
using Xunit;

namespace Fendenia.Tests
{
    /// <summary>
    /// The search tab and its reports: on the phone host from the start, and the rules they rest
    /// on in process (the Android head started as in AndroidHeadTests).
    /// </summary>
    public class SearchJobsTests
    {
        [Fact]
        public void SearchHomeSwitchesAmongItsModesAndANotifiedBarcodeOpensItsProduct()
        {
            using var phone = OnSearchTab("45.41 11.15");
            // The search home opens on the barcode mode with the camera scanning; each mode button
            // then swaps the view.
            Assert.Contains("scanner camera scanning", phone.Send("screen"));
            phone.Tap("tap \"Cerca\"");
            Assert.Contains("item \"Cartone della pizza\"", phone.Send("screen"));
            phone.Tap("tap \"Simboli\"");
            Assert.Contains("Seleziona la forma del simbolo", phone.Send("screen"));
            phone.Tap("tap \"Foto\"");
            Assert.Contains("Riconoscimento foto", phone.Send("screen"));

            phone.Send("tab Comune");
            // The push arrives while another tab is open; opening its notification jumps to the
            // product of its barcode.
            phone.Send("push type=1 barcode=8001234500016");
            phone.Send("open-notification 1");
            phone.Send("wait");
            Assert.Contains("Acqua minerale naturale", phone.Send("screen"));
            // Back leaves the product for the search home, on the barcode mode.
            phone.Send("back");
            phone.Send("wait");
            string home = phone.Send("screen");
            Assert.Contains("page: CercaHome", home);
            Assert.Contains("scanner camera scanning", home);
        }

        [Fact]
        public void AfterANotifiedBarcodeTheModeTheSearchWasOnCanBeChosenAgain()
        {
            using var phone = OnSearchTab("45.41 11.15");
            phone.Tap("tap \"Cerca\"");
            phone.Send("push type=1 barcode=8001234500016");
            phone.Send("open-notification 1");
            phone.Send("wait");
            phone.Send("back");
            phone.Send("wait");
            // The notified product reset the home to barcode mode, even though the search was on
            // the Cerca mode before.
            Assert.Contains("scanner camera scanning", phone.Send("screen"));
            phone.Tap("tap \"Cerca\"");
            Assert.Contains("item \"Cartone della pizza\"", phone.Send("screen"));
        }

        [Fact]
        public void AScannedBarcodeShowsItsPartsAndBinInfoAndACalendarDetailOpensTheCalendar()
        {
            using var phone = OnSearchTab("45.41 11.15");
            // Code 39 opens the fixed product only for the six-character pattern (no vowels).
            phone.Send("scan ABCDEF code39");
            // ABCDEF fails the pattern, so nothing opens and the home stays.
            Assert.Contains("page: CercaHome", phone.Send("screen"));
            phone.Send("scan B1C2D3 code39");
            phone.Send("wait");
            // B1C2D3 fits the pattern and opens the product page, which reports the product as not
            // found.
            Assert.Contains("Prodotto non trovato", phone.Send("screen"));
            phone.Send("back");
            phone.Send("wait");

            phone.Send("scan 8001234500016");
            phone.Send("wait");
            phone.Tap("\"Bottiglia\"");
            string sheet = phone.Send("screen");
            // A part row lists the part, its bin and its material.
            Assert.Contains("\"Etichetta\" | \"Plastica e metalli\" | \"Plastica PP\"", sheet);
            Assert.Contains("Schiaccia la bottiglia", sheet);
            // The icon of the collection-point detail (two lines above its texts) has an info page.
            phone.Send("tap " + (Number(sheet, "\"Centro di raccolta\"") - 2));
            phone.Send("wait");
            Assert.Contains("Come conferire: Centro di raccolta", phone.Send("screen"));
            phone.Tap("\"Chiudi\"");
            phone.Send("wait");
            phone.Tap("Prossima esposizione");
            // Prossima esposizione opens the calendar.
            Assert.Contains("page: Calendario", phone.Send("screen"));
        }

        [Fact]
        public void DetailKinds_ACircularEconomyDetailOpensItsMapAndACollectionPointDetailTheOther()
        {
            // San Martino del Colle has a collection point (bins 6, 1, 2, 3) and a green reuse
            // point (bins 9, 7).
            using var phone = OnSearchTab("45.47 11.06", "Roma", "12");
            // The oil product's detail is a circular economy one, so its map shows the reuse
            // point.
            phone.Send("scan 8001234500030");
            phone.Send("wait");
            phone.Tap("\"Olio usato\"");
            phone.Tap("Vedi i punti di raccolta");
            phone.Send("wait");
            Assert.Contains("pin \"Riuso e scambio\"", phone.Send("screen"));
            phone.Send("back");
            phone.Send("back");
            phone.Send("wait");

            phone.Send("scan 8001234500016");
            phone.Send("wait");
            phone.Tap("\"Bottiglia\"");
            phone.Tap("Vedi i punti di raccolta");
            phone.Send("wait");
            string map = phone.Send("screen");
            Assert.Contains("pin \"Centro di raccolta\"", map);
            // The bottle's detail is a collection point one, so its map shows the centre and
            // leaves out the reuse point.
            Assert.DoesNotContain("Riuso e scambio", map);
        }

        [Fact]
        public void AReportWithPhotoAndTextReachesTheServerAndEndsOnTheThankYouPage()
        {
            using var phone = OnSearchTab("45.41 11.15");
            phone.Send("scan 8009999999991");
            phone.Send("wait");
            // The photo is set before the report form opens, so that the report can carry it.
            phone.Send("photo " + Path.Combine(Root, "stubs", "FendeniaServer", "photos", "bottle.jpg"));
            phone.Tap("\"Segnala il prodotto\"");
            phone.Send("wait");
            string form = phone.Send("screen");
            Assert.Contains("page: CercaSchedaProdottoSegnalazione", form);
            phone.Send($"type {Number(form, "entry ")} Bottiglia di vetro");
            phone.Tap("\"Invia\"");
            phone.Send("wait");
            Assert.Contains("page: SchermataGrazie", phone.Send("screen"));
            phone.Tap("\"Chiudi\"");
            Assert.Contains("page: CercaHome", phone.Send("screen"));

            string reports = Reports();
            // The report file must hold two entries: a first one with the barcode as msg, and a
            // second one with the barcode, the typed text and feedback true.
            Assert.Contains("\"fields\":{\"type\":1,\"msg\":\"8009999999991\"", reports);
            Assert.Contains("\"barcode\":\"8009999999991\",\"msg\":\"Bottiglia di vetro\",\"feedback\":true", reports);
        }

        [Fact]
        public void TheSyncedGenericsAreFilteredAfterTypingAndAPickOpensTheGenericSheet()
        {
            using var phone = OnSearchTab("45.41 11.15");
            phone.Tap("tap \"Cerca\"");
            string list = phone.Send("screen");
            Assert.Contains("item \"Scontrino\"", list);
            phone.Send($"type {Number(list, "entry ")} la");
            // The filter waits 400 ms after the last key.
            Assert.Contains("item \"Scontrino\"", phone.Send("screen"));
            phone.Send("wait");
            // After the wait only names holding "la" remain: "Scontrino" drops, and "Lattina in
            // alluminio" stays.
            list = phone.Send("screen");
            Assert.DoesNotContain("Scontrino", list);
            Assert.Contains("item \"Lattina in alluminio\"", list);

            phone.Tap("\"Cartone della pizza\"");
            phone.Send("wait");
            string sheet = phone.Send("screen");
            Assert.Contains("page: CercaSchedaGenerici", sheet);
            Assert.Contains("\"Cartone della pizza\" | \"Carta e cartone\" | \"Cartone\"", sheet);
            Assert.Contains("molto unto", sheet);
        }

        [Fact]
        public void SymbolsOfTheChosenShapeFilteredByTextOpenTheSymbolDetailWithItsParts()
        {
            using var phone = OnSearchTab("45.41 11.15");
            phone.Tap("tap \"Simboli\"");
            phone.Tap("forma triangolare");
            phone.Send("wait");
            string grid = phone.Send("screen");
            // The triangle shape has five symbols, all shown as images without text; typing PET
            // leaves two of them.
            Assert.Equal(5, grid.Split('\n').Count(l => l.Contains("item (no text)")));
            phone.Send($"type {Number(grid, "entry ")} PET");
            phone.Send("wait");
            grid = phone.Send("screen");
            Assert.Equal(2, grid.Split('\n').Count(l => l.Contains("item (no text)")));

            phone.Tap("item (no text)");
            phone.Send("wait");
            string detail = phone.Send("screen");
            Assert.Contains("page: CercaSimboliDettaglio", detail);
            Assert.Contains("\"PET\" | \"Plastica e metalli\" | \"Plastica PET\"", detail);
        }

        [Fact]
        public void ARecognisedPhotoRightOpensTheDetailsAnUnknownOneTheGenericsWithValidationsSent()
        {
            using var phone = OnSearchTab("45.41 11.15");
            phone.Tap("tap \"Foto\"");
            phone.Send("photo " + Path.Combine(Root, "stubs", "FendeniaServer", "photos", "bottle.jpg"));
            phone.Tap("\"Procedi\"");
            Assert.Contains("Stiamo analizzando la foto", phone.Send("screen"));
            // AfterPolling keeps reading the screen until the recognised page appears, whose
            // header names the part and its category.
            Assert.Contains("Bottiglia: Imballaggi", AfterPolling(phone, "page: MonocoloFound"));
            phone.Tap("\"Sì, è giusto\"");
            phone.Send("wait");
            // Confirming the result opens the details of the recognised product, with its parts.
            Assert.Contains("\"Tappo\" | \"Plastica e metalli\"", phone.Send("screen"));
            phone.Send("back");

            phone.Send("photo " + Path.Combine(Root, "FendeniaDroid", "Resources", "mipmap", "ic_launcher.png"));
            phone.Tap("\"Procedi\"");
            // The launcher icon is not recognised, so Procedi leads to the generics list, where a
            // pick opens the generic sheet.
            AfterPolling(phone, "page: MonocoloNotFound");
            phone.Tap("\"Procedi\"");
            Assert.Contains("page: MonocoloGenericsList", phone.Send("screen"));
            phone.Tap("\"Mobile vecchio\"");
            phone.Send("wait");
            Assert.Contains("page: CercaSchedaGenerici", phone.Send("screen"));

            string reports = Reports();
            // Both pages send a validation: correct true for the confirmed photo, and correct
            // false with the generic picked from the list.
            Assert.Contains("\"correct\":true,\"genericId\":0,\"sha256\":\"b0bf03c9", reports);
            Assert.Contains("\"correct\":false,\"genericId\":7,", reports);
        }

        [Fact]
        public void LeavingThePhotoProcessingBeforeItsResultIgnoresTheLateAnswers()
        {
            using var phone = OnSearchTab("45.41 11.15");
            phone.Tap("tap \"Foto\"");
            phone.Send("photo " + Path.Combine(Root, "stubs", "FendeniaServer", "photos", "bottle.jpg"));
            phone.Tap("\"Procedi\"");
            phone.Tap("\"Torna indietro\"");
            // The answers would end the polling after two 3 s rounds.
            string late = string.Concat(Enumerable.Range(0, 4).Select(_ => phone.Send("wait"))) + phone.Send("screen");
            Assert.DoesNotContain("[exception]", late);
            Assert.Contains("Riconoscimento foto", late);
        }

        [Fact]
        public void ResponseTypes_1_2_6_ShowNotFound_7_NotManaged_AnyOtherTheParts()
        {
            var bins = new List<ApiVirtualBin> { new ApiVirtualBin { id = 2, desc = "Plastica", color = 0x336699 } };
            var parts = new List<ApiProductPartNew> { new ApiProductPartNew { desc = "Bottiglia", vBinId = 2 } };
            // Response types 1, 2 and 6 must show the not-found view, 7 the not-managed view, and
            // 0 no error view with its single part.
            foreach (var (type, shown) in new[] { (1, typeof(ProdottoNonTrovatoCV)), (2, typeof(ProdottoNonTrovatoCV)), (6, typeof(ProdottoNonTrovatoCV)), (7, typeof(ProdottoNonGestitoCV)), (0, null) })
            {
                var page = OnMain(() =>
                {
                    var p = new CercaSchedaProdotto("8001234500016", null);
                    p.OnApiCallCompleteProduct(new ApiProductNewInput(), HttpStatusCode.OK,
                        new ApiProductNewOutput { response_type = type, desc = "Acqua", parts = parts, vBins = bins });
                    return p;
                });
                var errorCnt = page.FindByName<StackLayout>("ErrorCnt");
                // A hidden error container counts as showing no view; a visible one must hold
                // exactly one child of the expected type.
                Assert.Equal(shown, errorCnt.IsVisible ? errorCnt.Children.Single().GetType() : null);
                // Parts are filled only when no error view shows; a null list counts as 0.
                Assert.Equal(shown == null ? 1 : 0, ((ProdottoVM)page.BindingContext).Parts?.Count ?? 0);
            }
        }

        [Fact]
        public async Task AFailedProductReportShowsTheErrorModalWhichCloses()
        {
            // The modal stack is read once, and the loop then pops until it is empty, so the last
            // modal after the failed call is the one that call opened.
            var modals = OnMain(() => Application.Current.MainPage.Navigation.ModalStack);
            while (modals.Count > 0)
                await OnMain(() => Application.Current.MainPage.Navigation.PopModalAsync(false));
            OnMain(() =>
            {
                new CercaSchedaProdottoSegnalazione(true, "8009999999991", null, null, false)
                    .OnApiCallComplete(new ApiErrorReportInput(), HttpStatusCode.InternalServerError, null);
                return 0;
            });
            var error = Assert.IsType<ErroreGenerico>(OnMain(() => modals.LastOrDefault()));
            // The modal's text is the report error string from the resources.
            Assert.Equal(Resx.AppResources.ErroreSegnalazione, ((ErroreGenericoVM)error.BindingContext).ErroreTxt);

            OnMain(() => { ((ErroreGenericoVM)error.BindingContext).CloseCmd.Execute(null); return 0; });
            // The close command removes that modal from the stack.
            Assert.DoesNotContain(error, OnMain(() => modals.ToList()));
        }

        // ---- helpers ----

        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", ".."));

        // A fresh phone past the tutorial, in the municipality found at the position (an address
        // and house number when given), on the search tab.
        static PhoneRun OnSearchTab(string position, string street = null, string number = null)
        {
            var phone = PhoneRun.Saved(position);
            // A null street or number is skipped; for each given value, a street "Roma" taps item
            // "Via Roma", while a number taps the item with that text itself, and Procedi follows
            // each pick.
            foreach (string text in new[] { street, number }.Where(t => t != null))
            {
                phone.Send($"type {Number(phone.Send("screen"), "entry ")} {text}");
                phone.Send("wait");
                phone.Tap("item \"" + (text == street ? "Via " + text : text) + "\"");
                phone.Tap("\"Procedi\"");
                phone.Send("wait");
            }
            // With an address there is one more Procedi, which confirms the summary page and saves
            // the address.
            if (street != null)
                phone.Tap("\"Procedi\"");
            phone.Send("wait");
            phone.Send("tab Cerca");
            return phone;
        }

        // What the server replacement kept of the reports it accepted in this test run.
        static string Reports() =>
            File.ReadAllText(Path.Combine(Path.GetTempPath(), "fendenia-server-" + Process.GetCurrentProcess().Id, "reports.jsonl"));

        // The number of the first screen line holding the text.
        static int Number(string screen, string text) =>
            int.Parse(screen.Split('\n').First(l => l.Contains(text) && char.IsDigit(l.TrimStart().FirstOrDefault())).Trim().Split(' ')[0]);

        // The photo recognition polls every 3 s; a wait ends after 2.5 s of quiet.
        static string AfterPolling(PhoneRun phone, string page)
        {
            // At most eight rounds: each round reads the screen and, if the page is not there yet,
            // waits, which covers several 3 s polls before the TimeoutException carries the last
            // screen.
            for (int i = 0; i < 8; i++)
            {
                string screen = phone.Send("screen");
                if (screen.Contains(page))
                    return screen;
                phone.Send("wait");
            }
            throw new TimeoutException("no " + page + " on screen:\n" + phone.Send("screen"));
        }

        // In process the API server is a local port that never answers (the built-in address
        // and protocol values are hidden), so no call comes back.
        static readonly Lazy<TcpListener> SilentServer = new Lazy<TcpListener>(() =>
        {
            // Port 0 lets the system pick a free port; the listener is started but never accepts,
            // so connections reach it and then get no answer.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The variable gets the chosen port; MapJobsTests restores this value after its own
            // swap.
            Environment.SetEnvironmentVariable("FENDENIA_API_URL", "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            return listener;
        });

        // Runs on the main thread of the Android head started in process; returns the result.
        internal static T OnMain<T>(Func<T> run)
        {
            // Forcing both lazy values first ensures the silent server address is set and the head
            // is running before any page is built.
            Assert.NotNull(SilentServer.Value);
            Assert.NotNull(AndroidHead.Activity);
            var result = new TaskCompletionSource<T>();
            // The result or the exception of run travels through the TaskCompletionSource; a
            // faulted task makes Wait rethrow, and a run longer than 30 s fails the assert.
            Device.BeginInvokeOnMainThread(() =>
            {
                try { result.SetResult(run()); }
                catch (Exception e) { result.SetException(e); }
            });
            Assert.True(result.Task.Wait(TimeSpan.FromSeconds(30)));
            return result.Task.Result;
        }
    }
}
