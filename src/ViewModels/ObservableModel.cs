using System.ComponentModel;

namespace BririDor.ViewModels
{
    /// <summary>
    /// Base of the models bound to views: a setter calls OnPropertyChanged so bound views update.
    /// </summary>
    public class ObservableModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
