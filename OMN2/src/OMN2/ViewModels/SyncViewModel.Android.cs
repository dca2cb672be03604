/*
 * Shows cloud sync progress by taking the fraction and message from each AzureCloud sync event
 * into bindable properties.
 */
using System.ComponentModel;
using CALROREX.Azure;

namespace OMN2.ViewModels
{
    class SyncViewModel : BaseViewModel, INotifyPropertyChanged
    {
        public SyncViewModel()
        {
            AzureCloud.SyncEvent += Handler;
        }

        private void Handler(double aPct, string aMessage)
        {
            Message = aMessage;
            // The event reports a fraction, so 0.25 becomes a progress value of 25.
            ProgressValue = aPct * 100;
        }

        private double _progressValue;
        private string _message = "Sync will now sync your map list with Melvatra Cloud.";

        public string Message
        {
            get { return _message; }
            set { SetProperty(ref _message, value, "Message"); }
        }

        public double ProgressValue
        {
            get { return _progressValue; }
            set { SetProperty(ref _progressValue, value, "ProgressValue"); }
        }
    }
}
