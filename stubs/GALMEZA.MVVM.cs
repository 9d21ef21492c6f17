// Stand-in for the GALMEZA.MVVM sibling library, which no registry serves: the bindable base
// types that the settings records and DeviceInputOutput derive from.
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GALMEZA.MVVM
{
    public class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged for the calling property when it changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
            => Bindable.SetProperty(this, PropertyChanged, ref field, value, propertyName);
    }

    public abstract record BindableRecordBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Stores the value and raises PropertyChanged for the calling property when it changed.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
            => Bindable.SetProperty(this, PropertyChanged, ref field, value, propertyName);

        // Subscribers are not part of a record's value.
        public virtual bool Equals(BindableRecordBase? other) => other is not null && EqualityContract == other.EqualityContract;

        public override int GetHashCode() => EqualityContract.GetHashCode();
    }

    internal static class Bindable
    {
        internal static bool SetProperty<T>(object sender, PropertyChangedEventHandler? handler, ref T field, T value, string? propertyName)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }

            field = value;
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}
