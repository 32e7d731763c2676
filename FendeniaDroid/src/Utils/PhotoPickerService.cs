/*
 * Opens the system chooser for gallery images and returns a task that finishes only when a result
 * is set on MainActivity.PickImageTaskCompletionSource. The request code MainActivity.PickImageId
 * tags the chooser's result.
 */
using System.Threading.Tasks;
using Android.Content;
using Fendenia.Utils;

[assembly: Xamarin.Forms.Dependency(typeof(Fendenia.Droid.Utils.PhotoPickerService))]
namespace Fendenia.Droid.Utils
{
    public class PhotoPickerService : IPhotoPickerService
    {
        public Task<byte[]> GetImageStreamAsync()
        {
            // Create an intent for picking an image from the gallery
            Intent intent = new Intent();
            intent.SetType("image/*");
            intent.SetAction(Intent.ActionGetContent);
            ((Android.App.Activity)MainActivity.Instance).StartActivityForResult(
                Intent.CreateChooser(intent, "Select Picture"),
                MainActivity.PickImageId
             );

            // Each call replaces the previous source, so an earlier caller's unfinished task can
            // no longer be completed through this field.
            MainActivity.PickImageTaskCompletionSource = new TaskCompletionSource<byte[]>();
            return MainActivity.PickImageTaskCompletionSource.Task;
        }
    }
}
