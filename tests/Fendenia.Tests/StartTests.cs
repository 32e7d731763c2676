using Xunit;

namespace Fendenia.Tests
{
    /// <summary>
    /// The app's start on the phone host (MainActivity run as Android does): the first page
    /// follows the saved state; the hardware back button reaches the page.
    /// </summary>
    public class StartTests
    {
        [Fact]
        public void EmptyDataFolderShowsTheTutorial()
        {
            using var phone = new PhoneRun();
            Assert.Contains("page: Tutorial", phone.Send("screen"));
        }

        [Fact]
        public void TutorialSeenWithoutMunicipalityShowsMunicipalitySelection()
        {
            using var phone = new PhoneRun();
            phone.Tap("\"Salta\"");
            phone.Send("restart");
            Assert.Contains("page: SelezioneComune", phone.Send("screen"));
        }

        [Fact]
        public void SavedMunicipalityShowsTheShell()
        {
            using var phone = WithMunicipality();
            Assert.Contains("tab bar: ", phone.Send("screen"));
        }

        [Fact]
        public void BackOnTheSearchTabMovesTheAppToTheBackground()
        {
            using var phone = WithMunicipality();
            phone.Send("tab Cerca");
            Assert.Contains("moved to the background", phone.Send("back"));
            Assert.Contains("in the background", phone.Send("screen"));
        }

        // Roccalta has no zones: found by GPS, saved by Procedi; then the app starts again.
        static PhoneRun WithMunicipality()
        {
            var phone = PhoneRun.Saved("45.41 11.15");
            phone.Send("restart");
            return phone;
        }
    }
}
