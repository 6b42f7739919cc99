/*
 * Stores two names and an export flag, but only the flag raises PropertyChanged, so later edits to
 * Name1 or Name2 are not pushed to bound views.
 */
using System.ComponentModel;

namespace CYROTRO.Additional
{
    public class ManufacturerAlias : INotifyPropertyChanged
    {
        private bool _useAsDefaultExport;
        public string Name1 { get; set; }

        public string Name2 { get; set; }

        public bool UseAsDefaultExport {
            get => _useAsDefaultExport;
            set
            {
                // Assigning the current value again raises no event, so repeated assignments
                // trigger no refresh.
                if (_useAsDefaultExport != value)
                {
                    _useAsDefaultExport = value;
                    OnPropertyChanged(nameof(UseAsDefaultExport));
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
