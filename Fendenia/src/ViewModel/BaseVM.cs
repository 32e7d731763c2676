/*
 * Base class for the view models here: it implements INotifyPropertyChanged so bound views refresh
 * when a setter calls OnPropertyChanged with the property's name.
 */
using System;
using System.ComponentModel;
using Fendenia.Utils;

namespace Fendenia.ViewModel
{
    public class BaseVM : INotifyPropertyChanged
    {
        private const string TAG = "BaseVM";

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            try
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
            catch (Exception e)
            {
                // If a handler throws, any handlers after it do not run; the error is logged
                // locally and reported, and the setter does not see the exception.
                Logger.Log(Logger.LogSeverity.ERROR, TAG, "OnPropertyChanged", e.ToString());
                FirebaseExceptionLogger.LogException(e);
            }
        }
    }
}
