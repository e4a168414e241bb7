/*
 * Shows the ECG, coordinate and acceleration graphs of one Habiband handed over by the main
 * window, and disposes that Habiband when the window closes. Its menus load more JSON or Excel
 * data into that same Habiband or save its graphs. With no Habiband, as after the parameterless
 * constructor, every menu action does nothing.
 */
using System;
using System.Windows;

namespace Examples_CSharpFramework.Windows;

public partial class WindowDataGraph: Window
{
    protected Habiband Habiband { get; set; }

    public WindowDataGraph()
    {
        InitializeComponent();

        MenuOpenExcel.Click += MenuOpenExcelClick;
        MenuOpenJson.Click += MenuOpenJsonClick;
        MenuSave.Click += MenuSaveClick;

        Closed += WindowClosed;
    }

    private void MenuSaveClick(object sender, RoutedEventArgs e)
    {
        var save_file_dialog = new Microsoft.Win32.SaveFileDialog();
        save_file_dialog.FileName = "graphs_points_sample_1";

        if (save_file_dialog.ShowDialog() == true)
        {
            // The extension is stripped the same way as in MainWindow, so both windows pass
            // SaveGraphs a name without an extension.
            var file_name = FileExtensionClear(save_file_dialog.FileName);
            Habiband?.SaveGraphs(file_name);
        }
    }

    private void MenuOpenJsonClick(object sender, RoutedEventArgs e)
    {
        var open_file_dialog = new Microsoft.Win32.OpenFileDialog();
        if (open_file_dialog.ShowDialog() == true)
            Habiband?.OpenJson(open_file_dialog.FileName);
    }

    private void MenuOpenExcelClick(object sender, RoutedEventArgs e)
    {
        var open_file_dialog = new Microsoft.Win32.OpenFileDialog();
        if(open_file_dialog.ShowDialog() == true)
            Habiband?.OpenExcel(open_file_dialog.FileName);
    }

    /// <summary>
    /// Drops the file name's extension, not the folders' dots; null or empty input gives null.
    /// </summary>
    private string FileExtensionClear(string name)
    {
        string file_name = null;
        if(name != null && name.Length > 0)
            file_name = System.IO.Path.ChangeExtension(name, null);
        return file_name;
    }

    private void WindowClosed(object sender, EventArgs e)
    {
        Habiband?.Dispose();
    }

    /// <summary>
    /// Chains to the parameterless constructor first, so InitializeComponent has created the grids
    /// and the menu and Closed handlers are attached before the containers are placed.
    /// </summary>
    public WindowDataGraph(Habiband habiband):this()
    {
        Habiband = habiband;

        GridGraphECG.Children.Clear();
        GridGraphECG.Children.Add(habiband.EKG.Container);
        GridCoordinates.Children.Clear();
        GridCoordinates.Children.Add(habiband.LSM6DSOX.Coordinates.Container);
        GridAccelaration.Children.Clear();
        GridAccelaration.Children.Add(habiband.LSM6DSOX.Accelaretion.Container);

        // Makes this window the binding source for its XAML elements.
        DataContext = this;
    }
}
