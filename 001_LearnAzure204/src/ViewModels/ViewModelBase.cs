/*
 * A base for bindable models. SetProperty stores a value and raises PropertyChanged only when the
 * value differs, then returns whether it did. Setters use that result to raise notices for
 * properties derived from the field, as IsBusy does for IsNotBusy.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace LearnAzure204.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string _title;
        private bool _isBusy;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // IsNotBusy has no field or setter of its own, so its notice has to be sent here
                // whenever IsBusy actually changes.
                if (SetProperty(ref _isBusy, value))
                    OnPropertyChanged(nameof(IsNotBusy));
            }
        }

        public bool IsNotBusy => !IsBusy;

        /// <summary>
        /// When called from a setter without a name, CallerMemberName passes that property's name.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // This uses the default comparer, so reference types without an Equals override
            // compare by reference. Setting the same instance again raises nothing.
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// An empty name tells the bindings that every property has changed.
        /// </summary>
        public void RaiseAllProperties()
        {
            OnPropertyChanged(string.Empty);
        }
    }
}
