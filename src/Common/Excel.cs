/*
 * Moves jagged matrices between arrays and EPPlus workbooks. OpenMatrix reads the first worksheet
 * and turns each cell's text into an element through a caller-supplied parse rule. SaveMatrix
 * writes the elements into a new "rule" sheet and saves it as path plus ".xlsx". Both trace every
 * outcome through Tracer and report failure, including caught exceptions, by returning false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using OfficeOpenXml;
using xLib;

namespace Examples_CSharpFramework.Common;

public class Excel
{
    /// <summary>
    /// Public and static, so one assignment redirects logging for all callers; setting it to null
    /// silences it, since trace calls it with ?.Invoke.
    /// </summary>
    public static xAction<string> Tracer = xTracer.Message;
    private static void trace (string str) => Tracer?.Invoke(str);

    /// <summary>
    /// Drops trailing segments that are exactly "xlsx" and joins the rest with no separator:
    /// "run.xlsx.xlsx" gives "run", "report" comes back unchanged, and a null name throws on Split.
    /// </summary>
    public static string FileExtensionClear(string file_name)
    {
        var file_names = file_name.Split(new char[] { '.' });
        int file_name_count = file_names.Length;
        while(file_name_count > 0)
        {
            if(file_names[file_name_count-1]!="xlsx")
                break;
                file_name_count--;
        }
        file_name = "";
        for(int i=0;i<file_name_count; i++)
            file_name += file_names[i];
        return file_name;
    }

    /// <summary>
    /// Same steps and results as FileExtensionClear.
    /// </summary>
    public static string ClearFileExtension(string file_name)
    {
        var file_names = file_name.Split(new char[] { '.' });
        int file_name_count = file_names.Length;
        while (file_name_count > 0)
        {
            if (file_names[file_name_count - 1] != "xlsx")
                break;
            file_name_count--;
        }
        file_name = "";
        for (int i = 0; i < file_name_count; i++)
            file_name += file_names[i];
        return file_name;
    }

    /// <summary>
    /// On failure matrix stays null, while a workbook without sheets still returns true with an
    /// empty matrix. Rows may differ in length: values in A1:C1 and A2:B2 with A3 empty give rows
    /// of 3 and 2 elements.
    /// </summary>
    public static bool OpenMatrix<TElement>(string path, out TElement[][] matrix, xAction<TElement, string> parse_rule)
    {
        matrix = null;
        if (path == null)
        {
            trace($@"excel file open error: path = null");
            return false;
        }

        if (parse_rule == null)
        {
            trace($@"excel file open error: parse_rule = null");
            return false;
        }

        // EPPlus needs a license context before any package is created, so it is set on every
        // call.
        ExcelPackage.LicenseContext = LicenseContext.Commercial;

        using var excel_package = new ExcelPackage();
        var matrix_data = new List<TElement[]>();
        try
        {
            List<TElement> row_data;
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                excel_package.Load(fs);
                if(excel_package.Workbook.Worksheets.Count>0)
                {
                    int x = 0;
                    int y = 0;
                    // Cells are 1-based, so x and y are incremented before use; at most rows 1 to
                    // 10000 and columns 1 to 65535 are read.
                    while(x<10000)
                    {
                        x++;
                        row_data = new List<TElement>();
                        y = 0;
                        while (y < 65535)
                        {
                            y++;
                            if (excel_package.Workbook.Worksheets[0].Cells[x, y].Value != null)
                                row_data.Add(parse_rule(excel_package.Workbook.Worksheets[0].Cells[x, y].Value.ToString()));
                            else
                                break;
                        }
                        // A row whose first cell is empty ends the scan, so anything below a blank
                        // row is ignored.
                        if (row_data.Count > 0)
                            matrix_data.Add(row_data.ToArray());
                        else
                            break;
                    }
                }
                matrix = matrix_data.ToArray();
                fs.Close();

                trace($@"excel file is open: " + "\r" + $@"{path}");

                return true;
            }
        }
        catch (Exception e)
        {
            trace($@"excel file open error: " + "\r" + $@"{path}" + "\r" + $@"{e}");
        }
        return false;
    }

    public static bool SaveMatrix<TElement>(string path, in TElement[][] matrix)
    {
        if(path == null)
        {
            trace($@"excel file save error: path = null");
            return false;
        }
        if (matrix == null)
        {
            trace($@"excel file save error: matrix = null");
            return false;
        }
        ExcelPackage.LicenseContext = LicenseContext.Commercial;

        ExcelWorksheet excel_worksheet;
        var x = 0;
        int excel_x=1;
        int excel_y=1;
        try
        {
            using var excel_package = new ExcelPackage();
            excel_worksheet = excel_package.Workbook.Worksheets.Add("rule");
            // Adding excel_x and excel_y maps 0-based indices to 1-based cells, so matrix[0][0]
            // lands in A1. A null row throws here and is traced as a failed save.
            while (x < matrix.Length)
            {
                for (var i = 0; i < matrix[x].Length; i++)
                    excel_worksheet.Cells[x + excel_x, i + excel_y].Value = matrix[x][i];
                x++;
            }
            var data = excel_package.GetAsByteArray();
            // The ".xlsx" suffix is always appended, and File.WriteAllBytes overwrites an existing
            // file of that name.
            if (data != null)
                File.WriteAllBytes(path + ".xlsx", data);
            else
            {
                trace($@"excel file save error: out_data = null " + "\r" + $@"{path}");
                return false;
            }
        }
        catch(Exception e)
        {
            trace($@"excel file save error: " + "\r" + $@"{path}" + "\r" + $@"{e}");
            return false;
        }
        trace($@"excel file is save: " + "\r" + $@"{path}.xlsx");
        return true;
    }
}
