/*
 * Connects to a sensor device over a serial port or TCP and turns the text packets it sends into
 * readings for three sensors. It keeps those readings in point lists, draws them on WinForms
 * charts hosted in WPF, and saves or loads them as Excel workbooks and JSON. Both transports pass
 * each delimited packet to DataReceiver, which checks an optional binary header and then offers
 * the packet text to the EKG, LSM6DSOX and MAX30208 translators, in that order, until one claims
 * it. Translators append points through Add, which, like the clear, load, copy and redraw paths,
 * brackets its use of a list with that adapter's data_synchronizer. A thread started in the
 * constructor redraws the newest WindowSize points of each chart every 100 ms until Dispose aborts
 * it, and each adapter reads and writes its own named worksheet, so one workbook holds all three
 * series.
 */
using GoniometerLib.Charting;
using Microsoft.Win32;
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.DataVisualization.Charting;
using System.Windows.Forms.Integration;
using xLib;
using xLib.UI_Propertys;
namespace Examples_CSharpFramework
{
    /// <summary>
    /// Owns the two transports, the sensor adapters and the charting thread; EKG and LSM6DSOX get
    /// this instance as their Parent, and DataReceiver routes every received packet to the
    /// adapters.
    /// </summary>
    public class Habiband
    {
        /// <summary>
        /// Runs ChartingThreadHandler from construction until Dispose aborts it and sets this field
        /// to null.
        /// </summary>
        protected Thread ChartingThread;
        /// <summary>
        /// Four-channel series fed by packets carrying the AFE49I30 header; its chart and point
        /// list live in UI_EKG.
        /// </summary>
        public UI_EKG EKG { get; set; }
        /// <summary>
        /// Groups the coordinates and acceleration series and a temperature value, all fed by
        /// packets carrying the LSM6DSOX header.
        /// </summary>
        public UI_LSM6DSOX LSM6DSOX { get; set; }
        /// <summary>
        /// Holds only the latest temperature parsed from a MAX30208 packet, with no history and no
        /// chart.
        /// </summary>
        public UI_MAX30208 MAX30208 { get; set; }

        /// <summary>
        /// Both transports get a receiver with an 8191-byte buffer that splits the stream on the
        /// same two delimiter bytes, so a packet reads the same whichever transport delivered it;
        /// the constructor points both at DataReceiver.
        /// </summary>
        public xTcp Tcp = new xTcp()
        {
            Receiver = new xReceiver(data_buffer_size: 8191,
                                     delimiters: new byte[] { 0xD, 0xD })
        };
        /// <summary>
        /// Configured like Tcp; GetTransmitter prefers this port whenever it is open.
        /// </summary>
        public xSerialPort SerialPort = new xSerialPort()
        {
            Receiver = new xReceiver(data_buffer_size: 8191,
                                     delimiters: new byte[] { 0xD, 0xD })
        };


        /// <summary>
        /// The adapters are created first, then the thread is started, then the receivers are
        /// hooked, so DataReceiver and ChartingThreadHandler find EKG, LSM6DSOX and MAX30208
        /// already assigned when they first run.
        /// </summary>
        public Habiband()
        {
            EKG = new(this);
            LSM6DSOX = new(this);
            MAX30208 = new();
            // The thread's loop has no exit, so Dispose, which aborts it, is what stops the
            // redraws; until then it keeps calling the charts.
            ChartingThread = new Thread(ChartingThreadHandler);
            ChartingThread.Start();
            // Both transports share one handler; DataReceiver answers Rx_Continue while a framed
            // packet's declared payload has not fully arrived and Rx_Accept in every other case.
            Tcp.Receiver.EventPacketReceive = DataReceiver;
            SerialPort.Receiver.EventPacketReceive = DataReceiver;
        }
        /// <summary>
        /// Drops the last extension with Path.ChangeExtension(name, null), so "run1.xlsx" becomes
        /// "run1" and "run1" stays as it is; null or empty input gives null.
        /// </summary>
        private string FileExtensionClear(string name)
        {
            string output = null;
            if (name != null && name.Length > 0)
            {
                output = Path.ChangeExtension(name, null);
            }
            return output;
        }
        /// <summary>
        /// path is a base name without extension: the workbook goes to path + ".xlsx" and the JSON
        /// to path + ".json", so "run1" yields run1.xlsx and run1.json next to each other.
        /// </summary>
        public void SaveGraphs(string path)
        {
            // EPPlus needs LicenseContext set before an ExcelPackage is used; it is a static
            // setting, and every save and open path here sets it again.
            ExcelPackage.LicenseContext = LicenseContext.NonCommercial;
            using (var excel_packager = new ExcelPackage())
            {
                // Each adapter adds its own named worksheet and traces rather than throws on
                // failure, so one failing sheet still leaves the others in the workbook.
                this.LSM6DSOX.Accelaretion.AddWorksheet(excel_packager);
                this.LSM6DSOX.Coordinates.AddWorksheet(excel_packager);
                this.EKG.AddWorksheet(excel_packager);

                byte[] out_data;
                try
                {
                    // A failed Excel write is only traced; execution continues to the JSON below,
                    // so a JSON file can be written without its workbook.
                    out_data = excel_packager.GetAsByteArray();
                    if (out_data != null) File.WriteAllBytes(path + ".xlsx", out_data);
                }
                catch (Exception ex) { xTracer.Message(" file save error: \r" + path + "\r" + ex); }
                string file_name = path + ".json";
                // All three series go into one object whose arrays are copied from the lists at
                // this moment.
                var file_data = new SavedDataStructure(this);
                Common.Json.Save(file_name, file_data);
            }
        }
        /// <summary>
        /// Restores all three series from a file written by SaveGraphs; when Common.Json.Open
        /// yields null the current points stay, otherwise Load swaps in new lists for every series.
        /// </summary>
        public void OpenJson(string path)
        {
            Common.Json.Open(path, out SavedDataStructure data);
            if (data != null)
            {
                data.Load(this);
            }
        }
        /// <summary>
        /// Loads a workbook and lets each adapter look for its own sheet by name; a series whose
        /// sheet is absent keeps its points. A parse error thrown from one LoadWorksheet is caught
        /// and traced here, leaving that series and the ones after it in this order unchanged.
        /// </summary>
        public void OpenExcel(string path)
        {
            ExcelPackage.LicenseContext = LicenseContext.NonCommercial;
            // using var disposes the package when the method returns, after the file stream below
            // has already been closed.
            using var excel_packager = new ExcelPackage();
            try
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    excel_packager.Load(fs);
                    this.LSM6DSOX.Accelaretion.LoadWorksheet(excel_packager);
                    this.LSM6DSOX.Coordinates.LoadWorksheet(excel_packager);
                    this.EKG.LoadWorksheet(excel_packager);
                }
            }
            catch (Exception ex) { xTracer.Message("excel file open error: \r" + path + "\r" + ex); }
        }
        /// <summary>
        /// Redraws roughly ten times a second: each pass copies the visible window of every chart
        /// and hands the drawing to the UI thread, and the sleep sets the pace. Each UpdateTemplate
        /// waits for its Dispatcher.Invoke to finish, so a busy UI thread also slows this loop.
        /// </summary>
        private void ChartingThreadHandler()
        {
            while (true)
            {
                // Both adapters are assigned in the constructor before this thread starts, so they
                // are present on the first pass.
                EKG?.UpdateTemplate();
                LSM6DSOX.UpdateTmplate();
                Thread.Sleep(100);
            }
        }
        /// <summary>
        /// Returns the send method of the live transport: the serial port when it is open, else TCP
        /// when connected, else null, so callers must check for null before sending. When both are
        /// up, data goes out over the serial port.
        /// </summary>
        public xAction<bool, byte[]> GetTransmitter()
        {
            if (SerialPort.Port != null && SerialPort.Port.IsOpen)
                return SerialPort.Send;
            else if (Tcp.IsConnected)
                return Tcp.Send;
            else
                return null;
        }
        /// <summary>
        /// Aborts the charting thread first so it stops touching the charts, then disconnects both
        /// transports.
        /// </summary>
        public void Dispose()
        {
            ChartingThread?.Abort();
            ChartingThread = null;
            Tcp?.Disconnect();
            SerialPort?.Disconnect();
        }
        /// <summary>
        /// Called by either receiver with the bytes gathered so far. When the content is at least a
        /// ResponseT long and its prefix holds the two expected byte values, the header's Info.Size
        /// is compared with the bytes that follow it. Content without that header, or with an exact
        /// size, is offered as text to EKG, LSM6DSOX and MAX30208 in that order, and the first to
        /// claim it ends the call with Rx_Accept.
        /// </summary>
        public xRxResponse DataReceiver(xReceiverData ReceiverData)
        {
            string hex = "";
            string str = "";
            unsafe
            {
                // Payload bytes after the header; it is negative when the content is shorter than
                // a header, but it is only read inside the Size check below.
                int response_data_size = (ReceiverData.Content.Size - sizeof(ResponseT));
                bool content_error = false;

                if (ReceiverData.Content.Size >= sizeof(ResponseT))
                {
                    // The Size test above ensures the content holds a full header before it is
                    // read through the pointer.
                    ResponseT response = *((ResponseT*)ReceiverData.Content.Obj);
                    // Only content opening with these two prefix values is treated as a framed
                    // binary packet; anything else skips the size checks and goes straight to the
                    // text translators.
                    if (response.Prefix.Start == 0x23 && response.Prefix.End == 0x3a)
                    {
                        // Worked case: Info.Size 12 with 10 bytes after the header returns
                        // Rx_Continue, 12 bytes goes on to the translators, and 14 bytes is traced
                        // as a size error.
                        if (response_data_size < response.Info.Size)
                        {
                            // Returning here runs no translator and no trace, so a partial packet
                            // is neither parsed nor logged until more bytes arrive.
                            return xRxResponse.Rx_Continue;
                        }
                        if (response_data_size > response.Info.Size)
                        {
                            xTracer.Message("error content size");
                            // An oversized packet skips the translators, is traced as text and hex
                            // below, and is then accepted, so it is consumed without being
                            // translated.
                            content_error = true;
                        }
                    }
                }
                if (!content_error)
                {
                    // Each translator gets its own string built from the same bytes, and EKG's
                    // header check decides first. The LSM6DSOX and MAX30208 translators parse with
                    // methods that throw on a malformed number, and such an exception leaves
                    // DataReceiver.
                    if (this.EKG.PacketTranslate(xConverter.GetString(ReceiverData.Content.Obj, ReceiverData.Content.Size)))
                        return xRxResponse.Rx_Accept;
                    if (this.LSM6DSOX.PacketTranslate(xConverter.GetString(ReceiverData.Content.Obj, ReceiverData.Content.Size)))
                        return xRxResponse.Rx_Accept;
                    if (this.MAX30208.PacketTranslate(xConverter.GetString(ReceiverData.Content.Obj, ReceiverData.Content.Size)))
                        return xRxResponse.Rx_Accept;
                }
                // Reached when no translator claims the packet or the size check failed; the hex
                // text is taken from the receive buffer's data for Content.Size bytes and the
                // plain text from the content.
                hex = xConverter.ToStrHex(ReceiverData.xRx.Buf.Data, ReceiverData.Content.Size);
                str = xConverter.GetString(ReceiverData.Content.Obj, ReceiverData.Content.Size);
                xTracer.Message("Trace: " + str + " {" + hex + "}");

            }
            // Unclaimed packets are still accepted after being traced, so only an incomplete
            // framed packet ever gets Rx_Continue.
            return xRxResponse.Rx_Accept;
        }

        /// <summary>
        /// A single temperature value that PacketTranslate overwrites from each matching packet;
        /// earlier readings are not kept.
        /// </summary>
        public class UI_MAX30208 : UIProperty<float>
        {
            public UI_MAX30208()
            {
                Name = "MAX30208 Temperature";
            }
            /// <summary>
            /// Returns true only when xConverter.Compare matches the packet against the device and
            /// field header; the value is read from whatever follows that header.
            /// </summary>
            public bool PacketTranslate(string packet)
            {
                if (xConverter.Compare(packet, "Device MAX30208:\rTemperature:"))
                {
                    // The header is replaced by a space rather than removed; float.Parse allows
                    // leading white space, so a packet ending in "36.5" gives 36.5.
                    var temprature = packet.Replace("Device MAX30208:\rTemperature:", " ");
                    // The device sends a decimal point, so the number is parsed with the invariant
                    // culture; a malformed number throws out of the receiver.
                    Value = float.Parse(temprature, CultureInfo.InvariantCulture);
                    // True tells DataReceiver to stop offering the packet; false lets it fall
                    // through to the trace.
                    return true;
                }
                else
                    return false;
            }
        }


        /// <summary>
        /// One object holding all three series as arrays, written by SaveGraphs and read back by
        /// OpenJson, so a single file restores every chart.
        /// </summary>
        [System.Serializable]
        public class SavedDataStructure
        {
            public AccelarationPoint[] AccelarationPoints { get; set; }
            public CoordinatesPoint[] CoordinatesPoints { get; set; }
            public EKG_Point[] EKG_Points { get; set; }
            /// <summary>
            /// Leaves all three arrays null until they are set, for example by a deserializer; Load
            /// turns any that stay null into empty lists.
            /// </summary>
            public SavedDataStructure()
            {

            }
            /// <summary>
            /// Snapshots the three lists into arrays; a null Habiband leaves every array null.
            /// </summary>
            public SavedDataStructure(Habiband habiband)
            {
                if (habiband != null)
                {
                    // ?. stores null instead of throwing when a list is null, and a later Load
                    // reads that back as an empty series.
                    AccelarationPoints = habiband.LSM6DSOX.Accelaretion.Points?.ToArray();
                    CoordinatesPoints = habiband.LSM6DSOX.Coordinates.Points?.ToArray();
                    EKG_Points = habiband.EKG.Points?.ToArray();
                }
            }
            /// <summary>
            /// Assigns fresh lists to every series, so a series missing from the file becomes empty.
            /// </summary>
            public void Load(Habiband habiband)
            {
                // A null Habiband makes Load do nothing.
                if (habiband != null)
                {
                    // ToList makes a separate list, so later adds to the adapter never change this
                    // object's arrays.
                    habiband.LSM6DSOX.Accelaretion.Points = AccelarationPoints?.ToList() ?? new();
                    habiband.LSM6DSOX.Coordinates.Points = CoordinatesPoints?.ToList() ?? new();
                    habiband.EKG.Points = EKG_Points?.ToList() ?? new();
                }
            }
        }

        /// <summary>
        /// One acceleration sample with signed 16-bit axes; X, Y and Z are also the worksheet
        /// columns and the chart series names.
        /// </summary>
        [System.Serializable]
        public struct AccelarationPoint
        {
            public Int16 X { get; set; }
            public Int16 Y { get; set; }
            public Int16 Z { get; set; }
        }

        /// <summary>
        /// Keeps the acceleration samples, draws the newest window of them on a WinForms chart
        /// hosted for WPF, and saves or loads them as a worksheet named WorksheetName or as a JSON
        /// array. Add, Clear, the loads, the worksheet copies and UpdateTemplate bracket their use
        /// of Points with data_synchronizer.WaitOne and Set, so the receiver, the charting thread
        /// and the UI handlers take turns on the list.
        /// </summary>
        public class UI_Accelaretion : PointsAdapterBase<AccelarationPoint>
        {
            /// <summary>
            /// Links the save methods to the load methods: only a sheet with exactly this name is
            /// read back, and adding it twice to one package fails.
            /// </summary>
            protected const string WorksheetName = "Accelaration points";
            /// <summary>
            /// The chart sits inside the WindowsFormsHost built in the constructor; X, Y and Z are
            /// its three line series, refilled by UpdateTemplate.
            /// </summary>
            public virtual System.Windows.Forms.DataVisualization.Charting.Chart Chart { get; set; }
            public virtual System.Windows.Forms.DataVisualization.Charting.Series X { get; set; }
            public virtual System.Windows.Forms.DataVisualization.Charting.Series Y { get; set; }
            public virtual System.Windows.Forms.DataVisualization.Charting.Series Z { get; set; }
            /// <summary>
            /// Builds the chart with its colors, context menu, one chart area and three line
            /// series, wraps it in a WindowsFormsHost and exposes that host as Container; the chart
            /// shows nothing until UpdateTemplate fills the series.
            /// </summary>
            public UI_Accelaretion(Habiband habiband)
            {
                Parent = habiband;
                // Width NaN lets WPF size the host automatically, and the stretch alignments make
                // it fill the space it is given.
                WindowsFormsHost host = new()
                {
                    Width = double.NaN,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                Chart = new();
                Chart.BackColor = ColorTranslator.FromHtml("#FF641818");
                Chart.ForeColor = ColorTranslator.FromHtml("#FFDEC316");
                Chart.BorderlineColor = ColorTranslator.FromHtml("#FFDEC316");  

                var area = new ChartArea() { Name = "Area1" };
                area.BackColor = ColorTranslator.FromHtml("#FF641818");

                // Each menu entry calls one handler below: Clear empties the points, Add random
                // appends a test point, the Open entries replace the points from a chosen file,
                // and Save writes both an .xlsx and a .json.
                System.Windows.Forms.ContextMenu context_menu = new();
                context_menu.MenuItems.Add("Clear", new EventHandler(this.ContextMenuClear_Click));
                context_menu.MenuItems.Add("Add random", new EventHandler(this.ContextMenuAddRandom_Click));
                context_menu.MenuItems.Add("Open excel", new EventHandler(this.ContextMenuOpenExcel_Click));
                context_menu.MenuItems.Add("Open json", new EventHandler(this.ContextMenuOpneJson_Click));
                context_menu.MenuItems.Add("Save", new EventHandler(this.ContextMenuSave_Click));
                Chart.ContextMenu = context_menu;
                // The area is added before the axis settings below, which reach it as
                // ChartAreas[0].
                Chart.ChartAreas.Add(area);

                Chart.ChartAreas[0].AxisY.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisX.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisX.MajorTickMark.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisY.MajorTickMark.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.Transparent;
                Chart.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisY.LabelStyle.ForeColor = Color.Orange;
                Chart.ChartAreas[0].AxisX.LabelStyle.ForeColor = Color.Orange;

                X = new Series { Name = "X", ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line };
                Y = new Series { Name = "Y", ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line };
                Z = new Series { Name = "Z", ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line };
                Chart.Series.Add(X);
                Chart.Series.Add(Y);
                Chart.Series.Add(Z);

                host.Child = Chart;
                // Makes this adapter the binding source for the host and anything placed inside
                // it.
                host.DataContext = this;
                Container = host;
            }
            /// <summary>
            /// Random.Next excludes its upper bound, so each axis lands in -32768..32766 and the
            /// short cast never wraps.
            /// </summary>
            private void ContextMenuAddRandom_Click(object sender, EventArgs e)
            {
                Random r = new Random();
                var test_point = new AccelarationPoint() { X = (short)r.Next(Int16.MinValue, Int16.MaxValue), Y = (short)r.Next(Int16.MinValue, Int16.MaxValue), Z = (short)r.Next(Int16.MinValue, Int16.MaxValue) };
                // Add takes data_synchronizer, as the receiver's adds do.
                Add(test_point);
            }
            /// <summary>
            /// Adds this series' worksheet to a package the caller owns and later saves; a null
            /// package is ignored, and any failure, such as the sheet name already being present,
            /// is traced and not thrown.
            /// </summary>
            public void AddWorksheet(ExcelPackage packager)
            {
                if (packager != null)
                {
                    // row starts on the header row and is incremented before each write, so three
                    // points fill rows 2, 3 and 4.
                    int row = 1;
                    try
                    {
                        var excel_worksheet = packager.Workbook.Worksheets.Add(WorksheetName);
                        excel_worksheet.Cells[1, 1].Value = "X";
                        excel_worksheet.Cells[1, 2].Value = "Y";
                        excel_worksheet.Cells[1, 3].Value = "Z";
                        // The receiver adds while a save runs, so the points are copied under the
                        // lock.
                        data_synchronizer.WaitOne();
                        var points = Points.ToArray();
                        data_synchronizer.Set();
                        // Cells are filled from the copy after the lock is released, so a long
                        // write does not hold up the receiver.
                        foreach (var point in points)
                        {
                            row++;
                            excel_worksheet.Cells[row, 1].Value = point.X;
                            excel_worksheet.Cells[row, 2].Value = point.Y;
                            excel_worksheet.Cells[row, 3].Value = point.Z;
                        }
                    }
                    catch (Exception ex) { xTracer.Message("excel add Worksheet error: \r" + ex); }
                }
            }
            /// <summary>
            /// Writes this series, alone or added to a given package, to path + ".xlsx" and returns
            /// whether the file was written; a passed-in package is written whole, including any
            /// sheets it already held. path must come without extension, as the context-menu Save
            /// arranges.
            /// </summary>
            public bool SaveExcel(ExcelPackage packager, string path)
            {
                ExcelPackage.LicenseContext = LicenseContext.NonCommercial;
                ExcelWorksheet excel_worksheet;
                int row = 1;
                // A package made here is disposed when the method ends; one passed in stays the
                // caller's.
                using var new_packager = packager == null ? new ExcelPackage() : null;
                try
                {
                    if (packager == null)
                    {
                        packager = new_packager;
                    }
                    // The layout matches AddWorksheet, so LoadWorksheet and OpenExcel read files
                    // from either method.
                    excel_worksheet = packager.Workbook.Worksheets.Add(WorksheetName);
                    excel_worksheet.Cells[1, 1].Value = "X";
                    excel_worksheet.Cells[1, 2].Value = "Y";
                    excel_worksheet.Cells[1, 3].Value = "Z";
                    // The receiver adds while a save runs, so the points are copied under the lock.
                    data_synchronizer.WaitOne();
                    var points = Points.ToArray();
                    data_synchronizer.Set();
                    foreach (var point in points)
                    {
                        row++;
                        excel_worksheet.Cells[row, 1].Value = point.X;
                        excel_worksheet.Cells[row, 2].Value = point.Y;
                        excel_worksheet.Cells[row, 3].Value = point.Z;
                    }
                    // GetAsByteArray serialises the whole package; the file is written only when
                    // data comes back, and any exception, including from File.WriteAllBytes, ends
                    // in a trace and false.
                    byte[] out_data = packager.GetAsByteArray();
                    if (out_data != null) File.WriteAllBytes(path + ".xlsx", out_data);
                    else
                    {
                        xTracer.Message("excel file save error: out_data = null \r" + path);
                        return false;
                    }
                }
                catch (Exception ex) { xTracer.Message("excel file save error: \r" + path + "\r" + ex); return false; }
                // The success trace and true come only after the file was written.
                xTracer.Message("excel file is save: \r" + path + ".xlsx");
                return true;
            }
            /// <summary>
            /// Writes the points as a JSON array to path exactly as given, so the caller adds
            /// ".json"; the result is whatever Common.Json.Save reports.
            /// </summary>
            public bool SaveJson(string path)
            {
                return Common.Json.Save(path, Points?.ToArray());
            }
            /// <summary>
            /// Replaces the points with the array read from path; a null or empty array leaves the
            /// current points alone, whereas SavedDataStructure.Load empties a series the file
            /// lacks.
            /// </summary>
            protected void OpenJson(string path)
            {
                Common.Json.Open(path, out AccelarationPoint[] points);
                if (points != null)
                {
                    if (points.Length > 0)
                    {
                        // Clear and the refill happen under one WaitOne, so the charting thread
                        // never copies a half-filled list.
                        data_synchronizer.WaitOne();
                        Points.Clear();
                        foreach (var point in points)
                        {
                            Points.Add(point);
                        }
                        data_synchronizer.Set();
                    }
                }
            }
            /// <summary>
            /// Reads this series back from an already loaded package; a null package, or one
            /// without a sheet named WorksheetName, changes nothing. Cell text goes through
            /// Int16.Parse, which throws on a non-integer or out-of-range value, and that exception
            /// leaves this method before Points is touched.
            /// </summary>
            public void LoadWorksheet(ExcelPackage packager)
            {
                if (packager != null)
                {
                    if (packager.Workbook.Worksheets.Count > 0)
                    {
                        for (var i = 0; i < packager.Workbook.Worksheets.Count; i++)
                        {
                            // Names are compared with ==, which is case-sensitive, so a sheet
                            // whose name differs only in case is not read.
                            if (packager.Workbook.Worksheets[i].Name == WorksheetName)
                            {
                                // The sheet is read into a new list that replaces the points
                                // under the lock, so a workbook without it keeps the old points.
                                var points = new List<AccelarationPoint>();
                                var worksheet = packager.Workbook.Worksheets[i];
                                // Data rows run from 2 to 99999, so a load takes at most 99998
                                // points and ignores filled rows beyond that.
                                for (int row = 2; row < 100000; row++)
                                {
                                    // A gap in any column ends the read: if row 5 lacks its Y
                                    // cell, rows 2 to 4 are loaded and later rows are skipped even
                                    // when filled.
                                    if ((worksheet.Cells[row, 1].Value != null) && (worksheet.Cells[row, 2].Value != null) && (worksheet.Cells[row, 3].Value != null))
                                    {
                                        // Cell values go through ToString and Int16.Parse with the
                                        // current culture; a cell holding 1.5 or 40000 throws
                                        // here.
                                        AccelarationPoint point = new AccelarationPoint() { X = Int16.Parse(worksheet.Cells[row, 1].Value.ToString()), Y = Int16.Parse(worksheet.Cells[row, 2].Value.ToString()), Z = Int16.Parse(worksheet.Cells[row, 3].Value.ToString()) };
                                        points.Add(point);
                                    }
                                    else
                                        break;
                                }
                                // Clear and AddRange run in one lock hold, so no reader sees the
                                // list empty between them.
                                data_synchronizer.WaitOne();
                                this.Points.Clear();
                                this.Points.AddRange(points);
                                data_synchronizer.Set();
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Loads the workbook at path into the given package, or into a new one disposed on
            /// return, then reads the sheet by the same rules as LoadWorksheet. Every failure, from
            /// opening the file to an unparsable cell, is caught and traced, and the points are
            /// replaced only after the whole sheet has parsed.
            /// </summary>
            protected void OpenExcel(ExcelPackage packager, string path)
            {
                ExcelPackage.LicenseContext = LicenseContext.NonCommercial;
                using var new_packager = packager == null ? new ExcelPackage() : null;
                if (packager == null)
                {
                    packager = new_packager;
                }
                try
                {
                    // The file is opened read-only, and the stream is closed once the package has
                    // loaded it.
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        packager.Load(fs);
                        if (packager.Workbook.Worksheets.Count > 0)
                        {
                            for (var i = 0; i < packager.Workbook.Worksheets.Count; i++)
                            {
                                if (packager.Workbook.Worksheets[i].Name == WorksheetName)
                                {
                                    var points = new List<AccelarationPoint>();
                                    var worksheet = packager.Workbook.Worksheets[i];
                                    // Same rules as LoadWorksheet: at most 99998 rows, stopping at
                                    // the first row with an empty cell.
                                    for (int row = 2; row < 100000; row++)
                                    {
                                        if ((worksheet.Cells[row, 1].Value != null) && (worksheet.Cells[row, 2].Value != null) && (worksheet.Cells[row, 3].Value != null))
                                        {
                                            AccelarationPoint point = new AccelarationPoint() { X = Int16.Parse(worksheet.Cells[row, 1].Value.ToString()), Y = Int16.Parse(worksheet.Cells[row, 2].Value.ToString()), Z = Int16.Parse(worksheet.Cells[row, 3].Value.ToString()) };
                                            points.Add(point);
                                        }
                                        else
                                            break;
                                    }
                                    data_synchronizer.WaitOne();
                                    this.Points.Clear();
                                    this.Points.AddRange(points);
                                    data_synchronizer.Set();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) { xTracer.Message("excel file open error: \r" + path + "\r" + ex); }
            }
            /// <summary>
            /// Microsoft.Win32's OpenFileDialog returns a nullable bool, so == true excludes both a
            /// cancelled dialog and a null result; no filter is set, so any file can be picked.
            /// </summary>
            private void ContextMenuOpneJson_Click(object sender, EventArgs e)
            {
                OpenFileDialog openFileDialog = new();
                if (openFileDialog.ShowDialog() == true)
                {
                    this.OpenJson(openFileDialog.FileName);
                }
            }
            /// <summary>
            /// Passes null so OpenExcel builds and disposes its own package; failures go to the
            /// trace, not to the user.
            /// </summary>
            private void ContextMenuOpenExcel_Click(object sender, EventArgs e)
            {
                OpenFileDialog openFileDialog = new();
                if (openFileDialog.ShowDialog() == true)
                {
                    this.OpenExcel(null, openFileDialog.FileName);
                }
            }
            /// <summary>
            /// Drops the last extension, so "run1.xlsx" becomes "run1" and "run1" stays unchanged;
            /// null or empty input gives null.
            /// </summary>
            private string FileExtensionClear(string name)
            {
                string output = null;
                if (name != null && name.Length > 0)
                {
                    output = Path.ChangeExtension(name, null);
                }
                return output;
            }
            /// <summary>
            /// Writes two files from one base name: picking "trial.xlsx" gives the base "trial" and
            /// the files trial.xlsx and trial.json. Both return values are ignored, so a failure
            /// shows only in the trace.
            /// </summary>
            private void ContextMenuSave_Click(object sender, EventArgs e)
            {
                SaveFileDialog saveFileDialog = new();
                saveFileDialog.FileName = "accelaration_points_sample_1";
                if (saveFileDialog.ShowDialog() == true)
                {

                    var clear_file_name = FileExtensionClear(saveFileDialog.FileName);
                    this.SaveExcel(null, clear_file_name);
                    this.SaveJson(clear_file_name + ".json");

                }
            }
            /// <summary>
            /// The chart keeps showing the old points until the next UpdateTemplate pass clears the
            /// series.
            /// </summary>
            private void ContextMenuClear_Click(object sender, EventArgs e)
            {
                data_synchronizer.WaitOne();
                Points.Clear();
                data_synchronizer.Set();
            }
            public override void UpdateTemplate()
            {
                // The shown points are copied under the lock, which is released before the
                // dispatcher call, so a Clear or Open on the UI thread never waits for this thread
                // while it waits for the UI thread; the finally releases it even if the copy throws.
                data_synchronizer.WaitOne();
                // Read once, as a JSON load replaces the whole list.
                var all_points = Points;
                int points_count = all_points.Count;
                // Keeps the newest WindowSize.Value points: with 250 points and a window of 100,
                // start_index is 150 and points 150 to 249 are shown; with 40 points it would be
                // -60, clamped to 0 below, so all 40 are shown.
                int start_index = points_count - WindowSize.Value;
                if (start_index < 0)
                {
                    start_index = 0;
                }
                List<AccelarationPoint> points;
                try
                {
                    // GetRange returns a new list, so the lambda below draws from a copy that
                    // later adds and clears cannot change.
                    points = all_points.GetRange(start_index, points_count - start_index);
                }
                finally
                {
                    data_synchronizer.Set();
                }
                // Dispatcher.Invoke runs the redraw on the UI thread and blocks this thread until
                // it finishes; with no Dispatcher the copy is made but nothing is drawn.
                Dispatcher?.Dispatcher.Invoke(() =>
                {
                    // The series are cleared and refilled on every pass, so each pass shows only
                    // the copied window.
                    X.Points.Clear();
                    Y.Points.Clear();
                    Z.Points.Clear();
                    foreach (var point in points)
                    {
                        // Values are added with no X value, so the chart lays points out in window
                        // order rather than by arrival time.
                        X.Points.Add(point.X);
                        Y.Points.Add(point.Y);
                        Z.Points.Add(point.Z);
                    }
                });
            }
            /// <summary>
            /// Called by the LSM6DSOX translator during DataReceiver and by the Add random entry;
            /// WaitOne blocks while a load, clear, save copy or redraw copy holds the lock.
            /// </summary>
            public override void Add(AccelarationPoint point)
            {
                data_synchronizer.WaitOne();
                Points.Add(point);
                data_synchronizer.Set();
            }
        }
        /// <summary>
        /// Same layout as AccelarationPoint but a separate type, so coordinates and acceleration
        /// never mix in one list or file.
        /// </summary>
        [System.Serializable]
        public struct CoordinatesPoint
        {
            public Int16 X { get; set; }
            public Int16 Y { get; set; }
            public Int16 Z { get; set; }
        }
        /// <summary>
        /// Works like UI_Accelaretion for the coordinates series, with its own worksheet name,
        /// default save name and chart, and the same locking around Points.
        /// </summary>
        public class UI_Coordinates : PointsAdapterBase<CoordinatesPoint>
        {
            /// <summary>
            /// Differs from the acceleration sheet name, which lets SaveGraphs put both sheets in
            /// one workbook.
            /// </summary>
            protected const string WorksheetName = "Coordinates points";
            public virtual System.Windows.Forms.DataVisualization.Charting.Chart Chart { get; set; }
            public virtual System.Windows.Forms.DataVisualization.Charting.Series X { get; set; }
            public virtual System.Windows.Forms.DataVisualization.Charting.Series Y { get; set; }
            public virtual System.Windows.Forms.DataVisualization.Charting.Series Z { get; set; }
            /// <summary>
            /// Builds the same chart layout as the acceleration adapter; only the data behind it
            /// differs.
            /// </summary>
            public UI_Coordinates(Habiband habiband)
            {
                Parent = habiband;
                WindowsFormsHost host = new()
                {
                    Width = double.NaN,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                Chart = new();
                Chart.BackColor = ColorTranslator.FromHtml("#FF641818");
                Chart.ForeColor = ColorTranslator.FromHtml("#FFDEC316");
                Chart.BorderlineColor = ColorTranslator.FromHtml("#FFDEC316");

                var area = new ChartArea() { Name = "Area1" };
                area.BackColor = ColorTranslator.FromHtml("#FF641818");

                // These entries call this class's handlers, so they act on the coordinates list
                // only.
                System.Windows.Forms.ContextMenu context_menu = new();
                context_menu.MenuItems.Add("Clear", new EventHandler(this.ContextMenuClear_Click));
                context_menu.MenuItems.Add("Add random", new EventHandler(this.ContextMenuAddRandom_Click));
                context_menu.MenuItems.Add("Open excel", new EventHandler(this.ContextMenuOpenExcel_Click));
                context_menu.MenuItems.Add("Open json", new EventHandler(this.ContextMenuOpneJson_Click));
                context_menu.MenuItems.Add("Save", new EventHandler(this.ContextMenuSave_Click));
                Chart.ContextMenu = context_menu;
                Chart.ChartAreas.Add(area);

                Chart.ChartAreas[0].AxisY.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisX.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisX.MajorTickMark.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisY.MajorTickMark.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.Transparent;
                Chart.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisY.LabelStyle.ForeColor = Color.Orange;
                Chart.ChartAreas[0].AxisX.LabelStyle.ForeColor = Color.Orange;

                X = new Series { Name = "X", ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line };
                Y = new Series { Name = "Y", ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line };
                Z = new Series { Name = "Z", ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line };
                Chart.Series.Add(X);
                Chart.Series.Add(Y);
                Chart.Series.Add(Z);

                host.Child = Chart;
                host.DataContext = this;
                Container = host;
            }
            /// <summary>
            /// Values stay in -32768..32766 because Random.Next excludes its upper bound.
            /// </summary>
            private void ContextMenuAddRandom_Click(object sender, EventArgs e)
            {
                Random r = new Random();
                var test_point = new CoordinatesPoint() { X = (short)r.Next(Int16.MinValue, Int16.MaxValue), Y = (short)r.Next(Int16.MinValue, Int16.MaxValue), Z = (short)r.Next(Int16.MinValue, Int16.MaxValue) };
                // Add takes data_synchronizer, as the receiver's adds do.
                Add(test_point);
            }
            /// <summary>
            /// Header in row 1 and points from row 2; a null package is ignored and failures are
            /// traced, not thrown.
            /// </summary>
            public void AddWorksheet(ExcelPackage packager)
            {
                if (packager != null)
                {
                    int row = 1;
                    try
                    {
                        var excel_worksheet = packager.Workbook.Worksheets.Add(WorksheetName);
                        excel_worksheet.Cells[1, 1].Value = "X";
                        excel_worksheet.Cells[1, 2].Value = "Y";
                        excel_worksheet.Cells[1, 3].Value = "Z";
                        // Points are copied under the lock and written after it is released, so
                        // the receiver waits only for the copy.
                        data_synchronizer.WaitOne();
                        var points = Points.ToArray();
                        data_synchronizer.Set();
                        foreach (var point in points)
                        {
                            row++;
                            excel_worksheet.Cells[row, 1].Value = point.X;
                            excel_worksheet.Cells[row, 2].Value = point.Y;
                            excel_worksheet.Cells[row, 3].Value = point.Z;
                        }
                    }
                    catch (Exception ex) { xTracer.Message("excel add Worksheet error: \r" + ex); }
                }
            }
            /// <summary>
            /// Writes path + ".xlsx" from the given package or from a new one it disposes,
            /// returning true only once the file is written.
            /// </summary>
            public bool SaveExcel(ExcelPackage packager, string path)
            {
                ExcelPackage.LicenseContext = LicenseContext.NonCommercial;
                ExcelWorksheet excel_worksheet;
                int row = 1;
                // A package made here is disposed when the method ends; one passed in stays the
                // caller's.
                using var new_packager = packager == null ? new ExcelPackage() : null;
                try
                {
                    if (packager == null)
                    {
                        packager = new_packager;
                    }
                    excel_worksheet = packager.Workbook.Worksheets.Add(WorksheetName);
                    excel_worksheet.Cells[1, 1].Value = "X";
                    excel_worksheet.Cells[1, 2].Value = "Y";
                    excel_worksheet.Cells[1, 3].Value = "Z";
                    // Copied under the lock, written outside it, as in AddWorksheet.
                    data_synchronizer.WaitOne();
                    var points = Points.ToArray();
                    data_synchronizer.Set();
                    foreach (var point in points)
                    {
                        row++;
                        excel_worksheet.Cells[row, 1].Value = point.X;
                        excel_worksheet.Cells[row, 2].Value = point.Y;
                        excel_worksheet.Cells[row, 3].Value = point.Z;
                    }
                    // Any exception from serialising or writing ends in a trace and false.
                    byte[] out_data = packager.GetAsByteArray();
                    if (out_data != null) File.WriteAllBytes(path + ".xlsx", out_data);
                    else
                    {
                        xTracer.Message("excel file save error: out_data = null \r" + path);
                        return false;
                    }
                }
                catch (Exception ex) { xTracer.Message("excel file save error: \r" + path + "\r" + ex); return false; }
                xTracer.Message("excel file is save: \r" + path + ".xlsx");
                return true;
            }
            /// <summary>
            /// path is used as given, so callers add ".json".
            /// </summary>
            public bool SaveJson(string path)
            {
                return Common.Json.Save(path, Points?.ToArray());
            }
            /// <summary>
            /// A null or empty array from the file leaves the current points in place.
            /// </summary>
            protected void OpenJson(string path)
            {
                Common.Json.Open(path, out CoordinatesPoint[] points);
                if (points != null)
                {
                    if (points.Length > 0)
                    {
                        data_synchronizer.WaitOne();
                        Points.Clear();
                        foreach (var point in points)
                        {
                            Points.Add(point);
                        }
                        data_synchronizer.Set();
                    }
                }
            }
            /// <summary>
            /// Reads rows from 2 up to 99999 and stops at the first row missing any of its three
            /// cells; a value Int16.Parse rejects throws before Points changes, and a workbook
            /// without a sheet of this exact name leaves Points as they were.
            /// </summary>
            public void LoadWorksheet(ExcelPackage packager)
            {
                if (packager != null)
                {
                    if (packager.Workbook.Worksheets.Count > 0)
                    {
                        for (var i = 0; i < packager.Workbook.Worksheets.Count; i++)
                        {
                            if (packager.Workbook.Worksheets[i].Name == WorksheetName)
                            {
                                var points = new List<CoordinatesPoint>();
                                var worksheet = packager.Workbook.Worksheets[i];
                                for (int row = 2; row < 100000; row++)
                                {
                                    if ((worksheet.Cells[row, 1].Value != null) && (worksheet.Cells[row, 2].Value != null) && (worksheet.Cells[row, 3].Value != null))
                                    {
                                        CoordinatesPoint point = new CoordinatesPoint() { X = Int16.Parse(worksheet.Cells[row, 1].Value.ToString()), Y = Int16.Parse(worksheet.Cells[row, 2].Value.ToString()), Z = Int16.Parse(worksheet.Cells[row, 3].Value.ToString()) };
                                        points.Add(point);
                                    }
                                    else
                                        break;
                                }
                                // The replacement happens in one lock hold, so readers see either
                                // the old points or the new ones.
                                data_synchronizer.WaitOne();
                                this.Points.Clear();
                                this.Points.AddRange(points);
                                data_synchronizer.Set();
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Opens the file itself with a read-only stream, builds its own package when none is
            /// passed, and traces every failure instead of throwing.
            /// </summary>
            protected void OpenExcel(ExcelPackage packager, string path)
            {
                ExcelPackage.LicenseContext = LicenseContext.NonCommercial;
                using var new_packager = packager == null ? new ExcelPackage() : null;
                if (packager == null)
                {
                    packager = new_packager;
                }
                try
                {
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        packager.Load(fs);
                        if (packager.Workbook.Worksheets.Count > 0)
                        {
                            for (var i = 0; i < packager.Workbook.Worksheets.Count; i++)
                            {
                                if (packager.Workbook.Worksheets[i].Name == WorksheetName)
                                {
                                    var points = new List<CoordinatesPoint>();
                                    var worksheet = packager.Workbook.Worksheets[i];
                                    for (int row = 2; row < 100000; row++)
                                    {
                                        if ((worksheet.Cells[row, 1].Value != null) && (worksheet.Cells[row, 2].Value != null) && (worksheet.Cells[row, 3].Value != null))
                                        {
                                            CoordinatesPoint point = new CoordinatesPoint() { X = Int16.Parse(worksheet.Cells[row, 1].Value.ToString()), Y = Int16.Parse(worksheet.Cells[row, 2].Value.ToString()), Z = Int16.Parse(worksheet.Cells[row, 3].Value.ToString()) };
                                            points.Add(point);
                                        }
                                        else
                                            break;
                                    }
                                    data_synchronizer.WaitOne();
                                    this.Points.Clear();
                                    this.Points.AddRange(points);
                                    data_synchronizer.Set();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) { xTracer.Message("excel file open error: \r" + path + "\r" + ex); }
            }
            /// <summary>
            /// Only a confirmed dialog (ShowDialog() == true) loads a file.
            /// </summary>
            private void ContextMenuOpneJson_Click(object sender, EventArgs e)
            {
                OpenFileDialog openFileDialog = new();
                if (openFileDialog.ShowDialog() == true)
                {
                    this.OpenJson(openFileDialog.FileName);
                }
            }
            private void ContextMenuOpenExcel_Click(object sender, EventArgs e)
            {
                OpenFileDialog openFileDialog = new();
                if (openFileDialog.ShowDialog() == true)
                {
                    this.OpenExcel(null, openFileDialog.FileName);
                }
            }
            /// <summary>
            /// Drops the last extension; null or empty input gives null.
            /// </summary>
            private string FileExtensionClear(string name)
            {
                string output = null;
                if (name != null && name.Length > 0)
                {
                    output = Path.ChangeExtension(name, null);
                }
                return output;
            }
            /// <summary>
            /// Choosing "pose.xlsx" writes pose.xlsx and pose.json; the default name differs from
            /// the acceleration one so the two saves do not overwrite each other by default.
            /// </summary>
            private void ContextMenuSave_Click(object sender, EventArgs e)
            {
                SaveFileDialog saveFileDialog = new();
                saveFileDialog.FileName = "coordinates_points_sample_1";
                if (saveFileDialog.ShowDialog() == true)
                {

                    var clear_file_name = FileExtensionClear(saveFileDialog.FileName);
                    this.SaveExcel(null, clear_file_name);
                    this.SaveJson(clear_file_name + ".json");

                }
            }
            /// <summary>
            /// The chart updates on the next redraw pass.
            /// </summary>
            private void ContextMenuClear_Click(object sender, EventArgs e)
            {
                data_synchronizer.WaitOne();
                Points.Clear();
                data_synchronizer.Set();
            }
            /// <summary>
            /// Same windowing as the acceleration chart: with 30 points and a window of 100,
            /// start_index is -70, clamped to 0, so all 30 are drawn.
            /// </summary>
            public override void UpdateTemplate()
            {
                // The lock is held only while the shown points are copied and is released in
                // finally, before the UI thread draws them.
                data_synchronizer.WaitOne();
                var all_points = Points;
                int points_count = all_points.Count;
                int start_index = points_count - WindowSize.Value;
                if (start_index < 0)
                {
                    start_index = 0;
                }
                List<CoordinatesPoint> points;
                try
                {
                    points = all_points.GetRange(start_index, points_count - start_index);
                }
                finally
                {
                    data_synchronizer.Set();
                }
                // Blocks until the UI thread has redrawn; nothing is drawn when Dispatcher is
                // null.
                Dispatcher?.Dispatcher.Invoke(() =>
                {
                    X.Points.Clear();
                    Y.Points.Clear();
                    Z.Points.Clear();
                    foreach (var point in points)
                    {
                        X.Points.Add(point.X);
                        Y.Points.Add(point.Y);
                        Z.Points.Add(point.Z);
                    }
                });
            }
            /// <summary>
            /// Called by the LSM6DSOX translator during DataReceiver and by the Add random entry.
            /// </summary>
            public override void Add(CoordinatesPoint point)
            {
                data_synchronizer.WaitOne();
                Points.Add(point);
                data_synchronizer.Set();
            }
        }

        /// <summary>
        /// One four-channel sample; its fields are int, unlike the 16-bit axis points, and the
        /// worksheet columns follow this field order.
        /// </summary>
        [System.Serializable]
        public struct EKG_Point
        {
            public int IR_AC { get; set; }
            public int IR_DC { get; set; }
            public int RED_AC { get; set; }
            public int RED_DC { get; set; }
        }   

        /// <summary>
        /// Four-channel counterpart of the axis adapters: one chart with a line series per channel,
        /// a worksheet of four columns, and a translator that can add many samples from one packet.
        /// </summary>
        public class UI_EKG : PointsAdapterBase<EKG_Point>
        {
            /// <summary>
            /// The sheet name LoadWorksheet and OpenExcel look for; it differs from the axis sheets
            /// so one workbook holds all three.
            /// </summary>
            protected const string WorksheetName = "EKG points";
            public virtual System.Windows.Forms.DataVisualization.Charting.Chart Chart { get; set; }
            public virtual System.Windows.Forms.DataVisualization.Charting.Series IR_AC { get; set; }
            public virtual System.Windows.Forms.DataVisualization.Charting.Series IR_DC { get; set; }
            public virtual System.Windows.Forms.DataVisualization.Charting.Series RED_AC { get; set; }
            public virtual System.Windows.Forms.DataVisualization.Charting.Series RED_DC { get; set; }
            /// <summary>
            /// Builds the chart like the other adapters but with four series named after the
            /// EKG_Point fields.
            /// </summary>
            public UI_EKG(Habiband habiband)
            {
                Parent = habiband;
                WindowsFormsHost host = new()
                {
                    Width = double.NaN,
                    Margin = new Thickness(0, 0, 0, 0),
                    VerticalAlignment = VerticalAlignment.Stretch,
                    HorizontalAlignment = HorizontalAlignment.Stretch
                };
                Chart = new();
                Chart.BackColor = ColorTranslator.FromHtml("#FF641818");
                Chart.ForeColor = ColorTranslator.FromHtml("#FFDEC316");
                Chart.BorderlineColor = ColorTranslator.FromHtml("#FFDEC316");

                // Same menu as the other adapters, acting on the EKG list.
                System.Windows.Forms.ContextMenu context_menu = new();
                context_menu.MenuItems.Add("Clear", new EventHandler(this.ContextMenuClear_Click));
                context_menu.MenuItems.Add("Add random", new EventHandler(this.ContextMenuAddRandom_Click));
                context_menu.MenuItems.Add("Open excel", new EventHandler(this.ContextMenuOpenExcel_Click));
                context_menu.MenuItems.Add("Open json", new EventHandler(this.ContextMenuOpneJson_Click));
                context_menu.MenuItems.Add("Save", new EventHandler(this.ContextMenuSave_Click));
                Chart.ContextMenu = context_menu;

                var area = new ChartArea() { Name = "Area1" };
                area.BackColor = ColorTranslator.FromHtml("#FF641818");
                // Added before the axis styling below, which addresses it as ChartAreas[0].
                Chart.ChartAreas.Add(area);

                Chart.ChartAreas[0].AxisY.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisX.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisX.MajorTickMark.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisY.MajorTickMark.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.Transparent;
                Chart.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.Green;
                Chart.ChartAreas[0].AxisY.LabelStyle.ForeColor = Color.Orange;
                Chart.ChartAreas[0].AxisX.LabelStyle.ForeColor = Color.Orange;

                IR_AC = new Series { Name = "IR_AC", ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line };
                IR_DC = new Series { Name = "IR_DC", ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line };
                RED_AC = new Series { Name = "RED_AC", ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line };
                RED_DC = new Series { Name = "RED_DC", ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line };
                Chart.Series.Add(IR_AC);
                Chart.Series.Add(IR_DC);
                Chart.Series.Add(RED_AC);
                Chart.Series.Add(RED_DC);

                host.Child = Chart;
                host.DataContext = this;
                Container = host;
            }
            /// <summary>
            /// Creates the chart and then fills its points from a loaded package; a null package or
            /// one without the EKG sheet adds nothing, and a bad cell throws out of the
            /// constructor.
            /// </summary>
            public UI_EKG(Habiband habiband, ExcelPackage packager) : this(habiband)
            {
                LoadWorksheet(packager);
            }
            private void ContextMenuAddRandom_Click(object sender, EventArgs e)
            {
                Random r = new Random();
                // Test values cover only the Int16 range, upper bound excluded, although the
                // fields are int.
                var test_point = new EKG_Point() { IR_AC = r.Next(Int16.MinValue, Int16.MaxValue), IR_DC = r.Next(Int16.MinValue, Int16.MaxValue), RED_AC = r.Next(Int16.MinValue, Int16.MaxValue), RED_DC = r.Next(Int16.MinValue, Int16.MaxValue) };
                // Add takes data_synchronizer, as the receiver's adds do.
                Add(test_point);
            }
            /// <summary>
            /// Four header cells, then one row per point from row 2; a null package is ignored and
            /// failures are traced.
            /// </summary>
            public void AddWorksheet(ExcelPackage packager)
            {
                if (packager != null)
                {
                    int row = 1;
                    try
                    {
                        var excel_worksheet = packager.Workbook.Worksheets.Add(WorksheetName);
                        excel_worksheet.Cells[1, 1].Value = "IR_AC";
                        excel_worksheet.Cells[1, 2].Value = "IR_DC";
                        excel_worksheet.Cells[1, 3].Value = "RED_AC";
                        excel_worksheet.Cells[1, 4].Value = "RED_DC";
                        // Copied under the lock; cells are written after it is released.
                        data_synchronizer.WaitOne();
                        var points = Points.ToArray();
                        data_synchronizer.Set();
                        foreach (var point in points)
                        {
                            row++;
                            excel_worksheet.Cells[row, 1].Value = point.IR_AC;
                            excel_worksheet.Cells[row, 2].Value = point.IR_DC;
                            excel_worksheet.Cells[row, 3].Value = point.RED_AC;
                            excel_worksheet.Cells[row, 4].Value = point.RED_DC;
                        }
                    }
                    catch (Exception ex) { xTracer.Message("excel add Worksheet error: \r" + ex); }
                }
            }
            /// <summary>
            /// Same contract as the other SaveExcel methods: path + ".xlsx", true only after the
            /// write, and a passed-in package left open for its owner.
            /// </summary>
            public bool SaveExcel(ExcelPackage packager, string path)
            {
                ExcelPackage.LicenseContext = LicenseContext.NonCommercial;
                ExcelWorksheet excel_worksheet;
                int row = 1;
                // A package made here is disposed when the method ends; one passed in stays the
                // caller's.
                using var new_packager = packager == null ? new ExcelPackage() : null;
                try
                {
                    if (packager == null)
                    {
                        packager = new_packager;
                    }
                    excel_worksheet = packager.Workbook.Worksheets.Add(WorksheetName);
                    excel_worksheet.Cells[1, 1].Value = "IR_AC";
                    excel_worksheet.Cells[1, 2].Value = "IR_DC";
                    excel_worksheet.Cells[1, 3].Value = "RED_AC";
                    excel_worksheet.Cells[1, 4].Value = "RED_DC";
                    data_synchronizer.WaitOne();
                    var points = Points.ToArray();
                    data_synchronizer.Set();
                    foreach (var point in points)
                    {
                        row++;
                        excel_worksheet.Cells[row, 1].Value = point.IR_AC;
                        excel_worksheet.Cells[row, 2].Value = point.IR_DC;
                        excel_worksheet.Cells[row, 3].Value = point.RED_AC;
                        excel_worksheet.Cells[row, 4].Value = point.RED_DC;
                    }
                    byte[] out_data = packager.GetAsByteArray();
                    if (out_data != null) File.WriteAllBytes(path + ".xlsx", out_data);
                    else
                    {
                        xTracer.Message("excel file save error: out_data = null \r" + path);
                        return false;
                    }
                }
                catch (Exception ex) { xTracer.Message("excel file save error: \r" + path + "\r" + ex); return false; }
                xTracer.Message("excel file is save: \r" + path + ".xlsx");
                return true;
            }
            /// <summary>
            /// Writes the array to path as given; the caller adds ".json".
            /// </summary>
            public bool SaveJson(string path)
            {
                return Common.Json.Save(path, Points?.ToArray());
            }
            /// <summary>
            /// A null or empty array keeps the current points.
            /// </summary>
            protected void OpenJson(string path)
            {
                Common.Json.Open(path, out EKG_Point[] points);
                if (points != null)
                {
                    if (points.Length > 0)
                    {
                        data_synchronizer.WaitOne();
                        Points.Clear();
                        foreach (var point in points)
                        {
                            Points.Add(point);
                        }
                        data_synchronizer.Set();
                    }
                }
            }
            /// <summary>
            /// Rows from 2 are read until one lacks any of its four cells, capped at row 99999;
            /// int.Parse throws on a cell like 2.5 or one beyond int range, which leaves Points
            /// unchanged.
            /// </summary>
            public void LoadWorksheet(ExcelPackage packager)
            {
                if (packager != null)
                {
                    if (packager.Workbook.Worksheets.Count > 0)
                    {
                        for (var i = 0; i < packager.Workbook.Worksheets.Count; i++)
                        {
                            if (packager.Workbook.Worksheets[i].Name == WorksheetName)
                            {
                                var points = new List<EKG_Point>();
                                var worksheet = packager.Workbook.Worksheets[i];
                                for (int row = 2; row < 100000; row++)
                                {
                                    // All four cells must be present; a row with only three ends
                                    // the read there.
                                    if ((worksheet.Cells[row, 1].Value != null) && (worksheet.Cells[row, 2].Value != null) && (worksheet.Cells[row, 3].Value != null) && (worksheet.Cells[row, 4].Value != null))
                                    {
                                        EKG_Point point = new EKG_Point() { IR_AC = int.Parse(worksheet.Cells[row, 1].Value.ToString()), IR_DC = int.Parse(worksheet.Cells[row, 2].Value.ToString()), RED_AC = int.Parse(worksheet.Cells[row, 3].Value.ToString()), RED_DC = int.Parse(worksheet.Cells[row, 4].Value.ToString()) };
                                        points.Add(point);
                                    }
                                    else
                                        break;
                                }
                                data_synchronizer.WaitOne();
                                this.Points.Clear();
                                this.Points.AddRange(points);
                                data_synchronizer.Set();
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Like LoadWorksheet, but it opens the file itself and traces every failure instead of
            /// throwing.
            /// </summary>
            protected void OpenExcel(ExcelPackage packager, string path)
            {
                ExcelPackage.LicenseContext = LicenseContext.NonCommercial;
                using var new_packager = packager == null ? new ExcelPackage() : null;
                if (packager == null)
                {
                    packager = new_packager;
                }
                try
                {
                    using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                    {
                        packager.Load(fs);
                        if (packager.Workbook.Worksheets.Count > 0)
                        {
                            for (var i = 0; i < packager.Workbook.Worksheets.Count; i++)
                            {
                                if (packager.Workbook.Worksheets[i].Name == WorksheetName)
                                {
                                    var points = new List<EKG_Point>();
                                    var worksheet = packager.Workbook.Worksheets[i];
                                    for (int row = 2; row < 100000; row++)
                                    {
                                        if ((worksheet.Cells[row, 1].Value != null) && (worksheet.Cells[row, 2].Value != null) && (worksheet.Cells[row, 3].Value != null) && (worksheet.Cells[row, 4].Value != null))
                                        {
                                            EKG_Point point = new EKG_Point() { IR_AC = int.Parse(worksheet.Cells[row, 1].Value.ToString()), IR_DC = int.Parse(worksheet.Cells[row, 2].Value.ToString()), RED_AC = int.Parse(worksheet.Cells[row, 3].Value.ToString()), RED_DC = int.Parse(worksheet.Cells[row, 4].Value.ToString()) };
                                            points.Add(point);
                                        }
                                        else
                                            break;
                                    }
                                    data_synchronizer.WaitOne();
                                    this.Points.Clear();
                                    this.Points.AddRange(points);
                                    data_synchronizer.Set();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex) { xTracer.Message("excel file open error: \r" + path + "\r" + ex); }
            }
            private void ContextMenuOpneJson_Click(object sender, EventArgs e)
            {
                OpenFileDialog openFileDialog = new();
                if (openFileDialog.ShowDialog() == true)
                {
                    this.OpenJson(openFileDialog.FileName);
                }
            }
            /// <summary>
            /// Passes null so OpenExcel builds and disposes its own package.
            /// </summary>
            private void ContextMenuOpenExcel_Click(object sender, EventArgs e)
            {
                OpenFileDialog openFileDialog = new();
                if (openFileDialog.ShowDialog() == true)
                {
                    this.OpenExcel(null, openFileDialog.FileName);
                }
            }
            /// <summary>
            /// Drops the last extension; null or empty input gives null.
            /// </summary>
            private string FileExtensionClear(string name)
            {
                string output = null;
                if (name != null && name.Length > 0)
                {
                    output = Path.ChangeExtension(name, null);
                }
                return output;
            }
            /// <summary>
            /// Choosing "ecg.xlsx" gives the base "ecg" and writes ecg.xlsx and ecg.json; both
            /// results are ignored.
            /// </summary>
            private void ContextMenuSave_Click(object sender, EventArgs e)
            {
                SaveFileDialog saveFileDialog = new();
                saveFileDialog.FileName = "ekg_points_sample_1";
                if (saveFileDialog.ShowDialog() == true)
                {

                    var clear_file_name = FileExtensionClear(saveFileDialog.FileName);
                    this.SaveExcel(null, clear_file_name);
                    this.SaveJson(clear_file_name+ ".json");
                   
                }
            }
            /// <summary>
            /// The next redraw empties the four series.
            /// </summary>
            private void ContextMenuClear_Click(object sender, EventArgs e)
            {
                data_synchronizer.WaitOne();
                Points.Clear();
                data_synchronizer.Set();
            }
            /// <summary>
            /// Shows the newest WindowSize readings of all four channels from one copy of them,
            /// taken under the lock.
            /// </summary>
            public override void UpdateTemplate()
            {
                data_synchronizer.WaitOne();
                var all_points = Points;
                int points_count = all_points.Count;
                // With 1000 points and a window of 300, start_index is 700 and points 700 to 999
                // are drawn; a shorter list clamps to 0 and is drawn whole.
                int start_index = points_count - WindowSize.Value;
                if(start_index < 0)
                {
                    start_index = 0;
                }
                List<EKG_Point> points;
                try
                {
                    points = all_points.GetRange(start_index, points_count - start_index);
                }
                finally
                {
                    data_synchronizer.Set();
                }
                // All four series are cleared and refilled together on the UI thread, so the
                // channels stay aligned point for point.
                Dispatcher?.Dispatcher.Invoke(() =>
                {
                    IR_AC.Points.Clear();
                    IR_DC.Points.Clear();
                    RED_AC.Points.Clear();
                    RED_DC.Points.Clear();
                    foreach (var point in points)
                    {
                        IR_AC.Points.Add(point.IR_AC);
                        IR_DC.Points.Add(point.IR_DC);
                        RED_AC.Points.Add(point.RED_AC);
                        RED_DC.Points.Add(point.RED_DC);
                    }
                });
            }
            /// <summary>
            /// Each parsed line of a packet calls this, so one packet takes and releases the lock
            /// once per sample.
            /// </summary>
            public override void Add(EKG_Point point)
            {
                data_synchronizer.WaitOne();
                Points.Add(point);
                data_synchronizer.Set();
            }
            /// <summary>
            /// Claims packets that xConverter.Compare matches with the AFE49I30 data header, strips
            /// that header, and treats each carriage-return line as one sample of four
            /// comma-separated integers. Spaces are removed first, so "12, -3, 40, 7" becomes the
            /// point (12, -3, 40, 7). Lines with fewer than four fields or a field int.TryParse
            /// rejects are skipped, and fields past the fourth are ignored.
            /// </summary>
            public bool PacketTranslate(string packet)
            {
                if (xConverter.Compare(packet, "Device AFE49I30:\rData:\r"))
                {
                    // Replace removes every occurrence of the header, not only the leading one.
                    var data = packet.Replace("Device AFE49I30:\rData:\r", "");
                    var lines = data.Split('\r');
                    foreach (string line in lines)
                    {
                        var p = line.Replace(" ", "").Split(',');
                        // TryParse lets a malformed line be skipped instead of throwing, so a bad
                        // number here does not raise out of DataReceiver.
                        if (p.Length > 3
                            && int.TryParse(p[0], out int ir_ac)
                            && int.TryParse(p[1], out int ir_dc)
                            && int.TryParse(p[2], out int red_ac)
                            && int.TryParse(p[3], out int red_dc))
                            Add(new EKG_Point() { IR_AC = ir_ac, IR_DC = ir_dc, RED_AC = red_ac, RED_DC = red_dc });
                    }
                    // True even when no line yields a point, so DataReceiver stops at EKG for any
                    // packet with this header.
                    return true;
                }
                else
                    return false;
            }
        }
        /// <summary>
        /// Groups the two axis adapters of one sensor with a temperature property, redraws both,
        /// and splits a multi-line packet into coordinate, acceleration and temperature readings.
        /// </summary>
        public class UI_LSM6DSOX
        {
            /// <summary>
            /// A concrete UIProperty&lt;float&gt; type used for Temperature.
            /// </summary>
            public class Property : UIProperty<float> { };
            public UI_Coordinates Coordinates { get; set; }
            public UI_Accelaretion Accelaretion { get; set; }

            public Property Temperature;
            /// <summary>
            /// The owning Habiband; the two adapters get the same instance as their Parent.
            /// </summary>
            public Habiband Parent;
            public UI_LSM6DSOX(Habiband habiband) 
            {
                Temperature = new Property() { Name = "LSM6DSOX Temperature"};
                Parent = habiband;
                Coordinates = new UI_Coordinates(habiband);
                Accelaretion = new UI_Accelaretion(habiband);
            }   
            /// <summary>
            /// Called from the charting thread; redraws coordinates, then acceleration.
            /// </summary>
            public void UpdateTmplate()
            {
                Coordinates.UpdateTemplate();
                Accelaretion.UpdateTemplate();
            }
            /// <summary>
            /// Claims packets matched against the LSM6DSOX header and reads each carriage-return
            /// line by its label. A coordinate or acceleration line must split into exactly three
            /// comma parts; each part's text after '=' is parsed as UInt16 and cast to Int16, and
            /// in the default unchecked context 65535 becomes -1 and 32768 becomes -32768. A
            /// temperature line is parsed as a float with the invariant culture, and lines with
            /// other labels are skipped.
            /// </summary>
            public bool PacketTranslate(string packet)
            {
                if (xConverter.Compare(packet, "Device LSM6DSOX:\r"))
                {
                    var data = packet.Replace("Device LSM6DSOX:\r", "");
                    var lines = data.Split('\r');
                    foreach (string line in lines)
                    {
                        string[] p = null;
                        // Labels are tested in order, so a line matching "Coordinates:" is not
                        // also read as acceleration or temperature.
                        if (xConverter.Compare(line, "Coordinates:"))
                        {
                            p = line.Replace("Coordinates:", "").Split(',');
                            // Any part count other than three skips the line. With three, "x=10,
                            // y=65535, z=3" gives (10, -1, 3); a part lacking '=' throws from [1],
                            // and a negative or non-numeric value throws from UInt16.Parse, both
                            // out of DataReceiver.
                            if (p?.Length == 3)
                            {
                                Coordinates.Add(new CoordinatesPoint()
                                {
                                    X = (Int16)UInt16.Parse(p[0].Split('=')[1]),
                                    Y = (Int16)UInt16.Parse(p[1].Split('=')[1]),
                                    Z = (Int16)UInt16.Parse(p[2].Split('=')[1])
                                });
                            }                            
                        }
                        else if (xConverter.Compare(line, "Acceleration:"))
                        {
                            // Parsed the same way as the coordinate line, feeding the acceleration
                            // adapter.
                            p = line.Replace("Acceleration:", "").Split(',');
                            if (p?.Length == 3)
                            {
                                Accelaretion.Add(new AccelarationPoint()
                                {
                                    X = (Int16)UInt16.Parse(p[0].Split('=')[1]),
                                    Y = (Int16)UInt16.Parse(p[1].Split('=')[1]),
                                    Z = (Int16)UInt16.Parse(p[2].Split('=')[1])
                                });
                            }                            
                        }
                        else if (xConverter.Compare(line, "Temperature:"))
                        {
                            // Only the text before the first comma is parsed; float.Parse throws
                            // on text it cannot read, and that exception leaves DataReceiver.
                            p = line.Replace("Temperature:", "").Split(',');
                            if (p.Length > 0)
                                Temperature.Value = float.Parse(p[0], CultureInfo.InvariantCulture);
                        }
                    }
                    // Returned once the header matched, even when no line was recognised.
                    return true;
                }
                else
                    return false;
            }
        }

    }
}
