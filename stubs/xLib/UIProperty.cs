// Stands in for the xLib library (see README.md): a named value that a bound view follows.
using System.ComponentModel;

namespace xLib.UI_Propertys;

public class UIProperty<T> : INotifyPropertyChanged
{
    private T value;

    public event PropertyChangedEventHandler PropertyChanged;

    public string Name { get; set; }

    public T Value
    {
        get => value;
        set
        {
            this.value = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }
}
