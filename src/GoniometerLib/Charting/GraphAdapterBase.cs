using System.Threading;
using System.Windows;
using System.Windows.Threading;
using xLib;
using xLib.UI_Propertys;

namespace GoniometerLib.Charting;

/// <summary>
/// Base of a live chart: the element shown in a grid, the dispatcher that redraws it and the number
/// of newest points it shows.
/// </summary>
public class GraphAdapterBase
{
    public object Parent { get; set; }

    public UIElement Container { get; set; }

    /// <summary>
    /// Runs the redraw on the UI thread; null means nothing is drawn.
    /// </summary>
    public DispatcherObject Dispatcher { get; set; } = xSupport.Context;

    public UIProperty<int> WindowSize { get; set; } = new UIProperty<int>() { Name = "Window size", Value = 200 };

    /// <summary>
    /// Starts set: WaitOne takes it and Set gives it back, as a lock shared between threads.
    /// </summary>
    protected AutoResetEvent data_synchronizer = new AutoResetEvent(true);

    public virtual void UpdateTemplate() { }

    public virtual void Clear() { }
}
