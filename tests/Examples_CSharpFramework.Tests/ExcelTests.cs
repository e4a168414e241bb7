using System;
using System.IO;
using Examples_CSharpFramework.Common;
using Xunit;

namespace Examples_CSharpFramework.Tests;

public class ExcelTests
{
    [Fact]
    public void SaveMatrix_then_OpenMatrix_gives_back_a_ragged_matrix()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var matrix = new int[][] { new[] { 1, 2, 3 }, new[] { 4 }, new[] { 5, 6 } };
        try
        {
            Assert.True(Excel.SaveMatrix(path, matrix));
            Assert.True(Excel.OpenMatrix(path + ".xlsx", out int[][] opened, int.Parse));
            Assert.Equal(matrix, opened);
            // A file that only allows reading, as a read-only one or one held by a reader, opens.
            using (File.OpenRead(path + ".xlsx"))
                Assert.True(Excel.OpenMatrix(path + ".xlsx", out opened, int.Parse));
        }
        finally
        {
            File.Delete(path + ".xlsx");
        }
    }

    [Fact]
    public void OpenMatrix_of_a_missing_file_or_a_null_path_answers_false_with_no_matrix()
    {
        var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xlsx");
        Assert.False(Excel.OpenMatrix(missing, out int[][] matrix, int.Parse));
        Assert.Null(matrix);
        Assert.False(Excel.OpenMatrix(null, out matrix, int.Parse));
        Assert.Null(matrix);
    }
}
