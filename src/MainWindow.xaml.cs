/*
 * Main window: it owns one live Habiband, shows its graph containers, and restores and saves its
 * serial and TCP settings. Each opened file gets its own Habiband, which passes to a single
 * WindowDataGraph that disposes it when closed. A Closed handler here resets WindowGraph so that a
 * later open can create a new window. On close the main window saves settings, disposes its
 * Habiband, closes the graph window and disposes the shared xLib windows.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Examples_CSharpFramework;

public partial class MainWindow: Window
{
    public ObservableCollection<object> Propertys { get; set; }
    public Habiband Habiband {get; set;}

    protected List<Windows.WindowDataGraph> OpenWindows = new List<Windows.WindowDataGraph>();
    protected Windows.WindowDataGraph WindowGraph;

    public MainWindow()
    {
        // xLib's static context points at this window before the XAML is loaded.
        xLib.xSupport.Context = this;
        InitializeComponent();

        Habiband = new Habiband();
        // Settings are copied into the Habiband here and read back from it in MainWindow_Closed,
        // so changes made through the connection windows persist across runs.
        Habiband.SerialPort.SerialPortOptions = Properties.Settings.Default.SerialPortOptions;
        Habiband.Tcp.LastAddress = Properties.Settings.Default.TcpLastAddres;

        // Each grid's design-time children are replaced by the live graph containers of this
        // window's Habiband.
        GridGraphECG.Children.Clear();
        GridGraphECG.Children.Add(Habiband.EKG.Container);
        GridCoordinates.Children.Clear();
        GridCoordinates.Children.Add(Habiband.LSM6DSOX.Coordinates.Container);
        GridAccelaration.Children.Clear();
        GridAccelaration.Children.Add(Habiband.LSM6DSOX.Accelaretion.Container);

        MenuOpenExcel.Click += MenuOpenExcelClick;
        MenuOpenJson.Click += MenuOpenJsonClick;
        MenuSave.Click += MenuSaveClick;

        Propertys = new ObservableCollection<object>() { Habiband.LSM6DSOX.Temperature, Habiband.MAX30208 };
        ListViewPropertys.ItemsSource = Propertys;

        MenuTcp.Click += xLib.WindowTcpConnection.OpenClick;
        MenuComPort.Click += xLib.WindowSerialPort.OpenClick;
        MenuTerminal.Click += xLib.WindowTerminal.OpenClick;
        // The xLib connection windows are static, so they are pointed at this window's Habiband;
        // graph windows opened from files never get these.
        xLib.WindowTcpConnection.Tcp = Habiband.Tcp;
        xLib.WindowSerialPort.SerialPort = Habiband.SerialPort;

        Closed += MainWindow_Closed;
    }

    /// <summary>
    /// Returns null for null or empty input, otherwise the path without its file name's extension:
    /// "C:\data.1\run.xlsx" gives "C:\data.1\run".
    /// </summary>
    private string FileExtensionClear(string name)
    {
        string file_name = null;
        if (name != null && name.Length > 0)
            file_name = System.IO.Path.ChangeExtension(name, null);
        return file_name;
    }

    private void MenuSaveClick(object sender, RoutedEventArgs e)
    {
        var save_file_dialog = new Microsoft.Win32.SaveFileDialog();
        save_file_dialog.FileName = "graphs_points_sample_1";

        if (save_file_dialog.ShowDialog() == true)
        {
            // The extension is removed before SaveGraphs gets the name, so "C:\out\graphs.xlsx"
            // becomes "C:\out\graphs".
            var file_name = FileExtensionClear(save_file_dialog.FileName);
            Habiband.SaveGraphs(file_name);
        }
    }

    /// <summary>
    /// Each opened file gets a new Habiband, but only one graph window exists at a time. If one is
    /// open, it is only activated, the new data is not shown and the new Habiband is disposed.
    /// </summary>
    private void MenuOpenJsonClick(object sender, RoutedEventArgs e)
    {
        var open_file_dialog = new Microsoft.Win32.OpenFileDialog();
        Habiband habiband = null;
        if (open_file_dialog.ShowDialog() == true)
        {
            habiband = new Habiband();
            habiband.OpenJson(open_file_dialog.FileName);
        }
        if (WindowGraph == null && habiband != null)
        {
            WindowGraph = new Windows.WindowDataGraph(habiband);
            WindowGraph.Closed += (object event_sender, EventArgs event_e) => { WindowGraph = null; };
            WindowGraph.Show();
        }
        else
        {
            habiband?.Dispose();
            WindowGraph?.Activate();
        }
    }

    /// <summary>
    /// Follows the same single-window rule as MenuOpenJsonClick, except that a cancelled dialog
    /// leaves any open graph window alone instead of activating it.
    /// </summary>
    private void MenuOpenExcelClick(object sender, RoutedEventArgs e)
    {
        var open_file_dialog = new Microsoft.Win32.OpenFileDialog();
        Habiband habiband = null;
        if (open_file_dialog.ShowDialog() == true)
        {
            habiband = new Habiband();
            habiband.OpenExcel(open_file_dialog.FileName);
        }
        if (habiband != null)
        {
            if (WindowGraph == null)
            {
                WindowGraph = new Windows.WindowDataGraph(habiband);
                WindowGraph.Closed += (object event_sender, EventArgs event_e) => { WindowGraph = null; };
                WindowGraph.Show();
            }
            else
            {
                habiband.Dispose();
                WindowGraph.Activate();
            }
        }
    }

    private void MainWindow_Closed(object sender, EventArgs e)
    {
        // The settings are read from the Habiband before it is disposed below.
        Properties.Settings.Default.TcpLastAddres = Habiband?.Tcp.LastAddress;
        Properties.Settings.Default.SerialPortOptions = Habiband.SerialPort.SerialPortOptions;
        Properties.Settings.Default.Save();

        Habiband.Dispose();
        // Closing the graph window fires its own Closed handler, which disposes that window's
        // Habiband.
        WindowGraph?.Close();

        xLib.WindowTerminal.Dispose();
        xLib.WindowSerialPort.Dispose();
        xLib.WindowTcpConnection.Dispose();
    }

    private void ContextMenuECG_Click(object sender, RoutedEventArgs e)
    {
    }
}
