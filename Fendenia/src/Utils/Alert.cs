/*
 * Shows localized modal dialogs on a Xamarin.Forms page. The title comes from the alert type:
 * ERROR uses the error text, and any other value uses the alert text. DisplayAlert offers a single
 * OK button. DisplayAlertQuestion offers yes and no buttons and returns true when yes is tapped.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fendenia.Utils
{
    public class Alert
    {
        //enumeratore
        public enum AlertType { ERROR, ALERT };

        //metodo statico
        public static async Task DisplayAlert(Page page, AlertType alertType, string resMsg)
        {

            string title;
            if (alertType == AlertType.ERROR)
            {
                title = Resx.AppResources.AlertTypeError;
            }
            else
            {
                title = Resx.AppResources.AlertTypeAlert;
            }

            string cancelButton = Resx.AppResources.Ok;

            await page.DisplayAlert(title, resMsg, cancelButton);
        }

        public static async Task<bool> DisplayAlertQuestion(Page page, AlertType alertType, string questMsg)
        {

            string title;
            if (alertType == AlertType.ERROR)
            {
                title = Resx.AppResources.AlertTypeError;
            }
            else
            {
                title = Resx.AppResources.AlertTypeAlert;
            }

            return await page.DisplayAlert(title, questMsg, Resx.AppResources.SI, Resx.AppResources.NO);
        }
    }
}
