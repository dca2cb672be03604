using System.ComponentModel;
using System;
using Foundation;
using OMN2.Models;
using System.Threading;
using OMN2.Services;
using System.Runtime.CompilerServices;

namespace OMN2.ViewModels
{
    /// <summary>
    /// Base view model.
    /// </summary>
    public abstract class BaseViewModel : NSObject, INotifyPropertyChanged
    {
        private CustomError customError;
        protected MessagesService messagesService;
        public ServiceLocator serviceLocator;
        private int busyLoading;
        private readonly ManualResetEvent dataLoadedEvent = new ManualResetEvent(false);

        public BaseViewModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="OMN2.ViewModels.BaseViewModel"/> class.
        /// </summary>
        /// <param name="serviceLocator">Service locator.</param>
		public BaseViewModel(ServiceLocator serviceLocator)
        {
            this.serviceLocator = serviceLocator;
            messagesService = serviceLocator.GetService<MessagesService>();
        }

        // ============================================================================
        // UPDATE SECTION
        // ============================================================================
        /// <summary>
        /// Sets the property.
        /// </summary>
        /// <returns><c>true</c>, if property was set, <c>false</c> otherwise.</returns>
        /// <param name="field">Field.</param>
        /// <param name="value">Value.</param>
        /// <param name="propertyName">Property name.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (object.Equals(field, value))
            {
                return false;
            }

            field = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <returns><c>true</c>, if property changed was raised, <c>false</c> otherwise.</returns>
        /// <param name="field">Field.</param>
        /// <param name="value">Value.</param>
        /// <param name="propertyName">Property name.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        protected bool RaiseProperty<T>(T field, T value, [CallerMemberName] string propertyName = "")
        {
            if (object.Equals(field, value))
            {
                return false;
            }

            RaisePropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="propertyName">Property name.</param>
        protected void RaisePropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the property changed event.
        /// </summary>
        /// <param name="propertyName">The name of the property that changes.
        /// Optional: When omitted the compiler will use the name of the calling member.</param>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the view model that something has changed.
        /// </summary>
        /// <param name="propName">Property name.</param>
        public void NotifyPropertyChanged(string propName)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        protected void InitializeOnceOrWait(Action action)
        {
            if (Interlocked.CompareExchange(ref busyLoading, 1, 0) == 1)
            {
                dataLoadedEvent.WaitOne();
                return;
            }

            dataLoadedEvent.Reset();
            try
            {
                action.Invoke();
            }
            catch
            {
                dataLoadedEvent.Set();
                Interlocked.Exchange(ref busyLoading, 0);
                throw;
            }
            dataLoadedEvent.Set();
        }

        // ============================================================================
        // ERROR SECTION
        // ============================================================================
        /// <summary>
        /// Gets or sets the error message.
        /// </summary>
        /// <value>The error message.</value>
        public CustomError Error
        {
            get { return customError; }
            set { SetProperty(ref customError, value); }
        }
    }
}
