/*
 * The login window: signs in (or signs up, then signs in) with the e-mail and the password typed,
 * keeping the account in the settings; Skip carries on as the guest user. Either way the window
 * closes and the start goes on.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using AppKit;
using OMN2.Commands;
using OMN2.CoreWindows;
using OMN2.Models;
using OMN2.Services;
using OMN2.Utils;
using CALROREX.Azure;

namespace OMN2.ViewModels
{
    public class LoginViewModel : BaseViewModel
    {
        bool _signUp;

        public LoginViewModel()
        {
            LoginCommand = new RelayCommand(aPasswordField => _ = Login((aPasswordField as NSTextField)?.StringValue)); // given the password field itself; not waited for on the main thread
            SkipCommand = new RelayCommand(Skip);
            LoginSigninCommand = new RelayCommand(() => { _signUp = !_signUp; RaisePropertyChanged(nameof(ButtonText)); });
        }

        public string Email { get; set; }

        public string ButtonText => _signUp ? "Sign Up" : "Login";

        public ICommand LoginCommand { get; }
        public ICommand SkipCommand { get; }
        public ICommand LoginSigninCommand { get; }

        /// <summary>
        /// True once the account given has been accepted.
        /// </summary>
        public async Task<bool> Login(string aPassword)
        {
            var credential = new Credential(Email ?? "", aPassword ?? "");
            if (_signUp)
                await WebService.RegisterNewAccount(credential);
            if (!await AzureCloud.Login(credential))
            {
                await MessageBoxShared.ShowAsync("The e-mail address or password is not recognised.", "Login failed");
                return false;
            }
            StaticSettings.Credentials = credential;
            StaticSettings.Save();
            CoreLoginWindow.Close();
            return true;
        }

        void Skip()
        {
            StaticSettings.UserId = StaticData.DemoUserId;
            CoreLoginWindow.Close();
        }
    }
}
