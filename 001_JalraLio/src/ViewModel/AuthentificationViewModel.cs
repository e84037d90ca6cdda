/*
 * Holds the email and password a WPF view binds to, plus a command that, once both are non-empty,
 * writes their concatenation into ResultValue for display. Each property setter raises
 * PropertyChanged only when the new value differs, so identical assignments do not refresh
 * bindings.
 */
using System.Windows.Input;
using GalaSoft.MvvmLight.CommandWpf;
using System;
using System.ComponentModel;

namespace JalraLio.ViewModel
{
    public class AuthentificationViewModel : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        private string _email = "user@mail.example";
        private string _password = "PASSWORD_PLACEHOLDER";
        private string _resultValue;
        private ICommand _sendCommand;


        public AuthentificationViewModel()
        {
            // ResultValue shows "No result" until the command first runs.
            _resultValue = "No result";
        }

        public string Email
        {
            get { return _email; }
            set
            {
                // The comparison is ordinal, so "A" replacing "a" still counts as a change and
                // raises the event.
                if (value != _email)
                {
                    _email = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Email"));
                }
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                if (value != _password)
                {
                    _password = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Password"));
                }
            }
        }

        public string ResultValue
        {
            get { return _resultValue; }
            set
            {
                if (value != _resultValue)
                {
                    _resultValue = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ResultValue"));
                }
            }
        }

        public ICommand SendCommand
        {
            get
            {
                if (_sendCommand == null)
                {
                    // Built once and cached; the enable check reads the fields each time WPF
                    // requeries it.
                    _sendCommand = new RelayCommand(Authentification, () => { return !String.IsNullOrEmpty(_email) && !String.IsNullOrEmpty(_password); });
                }

                return _sendCommand;

            }
            set
            {
                ResultValue = _email + _password;
            }
        }

        private void Authentification()
        {
            // This assigns the ResultValue property rather than the field, so bound views receive
            // the change notification; email "a@b" with password "x" yields "a@bx".
            ResultValue = _email + _password;
        }

    }
}
