using System;
using System.IO;
using Examples_CSharpFramework.Common;
using Xunit;
using static Examples_CSharpFramework.Habiband;

namespace Examples_CSharpFramework.Tests;

public class JsonTests
{
    [Fact]
    public void Saved_data_opens_back_equal()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
        var data = new SavedDataStructure()
        {
            AccelarationPoints = new[] { new AccelarationPoint() { X = 1, Y = -2, Z = 3 }, new AccelarationPoint() { X = short.MinValue, Y = 0, Z = short.MaxValue } },
            CoordinatesPoints = new[] { new CoordinatesPoint() { X = 7, Y = 8, Z = -9 }, new CoordinatesPoint() { X = 10, Y = 11, Z = 12 } },
            EKG_Points = new[] { new EKG_Point() { IR_AC = 100000, IR_DC = -5, RED_AC = 6, RED_DC = 7 }, new EKG_Point() { IR_AC = 1, IR_DC = 2, RED_AC = 3, RED_DC = int.MaxValue } }
        };
        try
        {
            Assert.True(Json.Save(path, data));
            Assert.True(Json.Open(path, out SavedDataStructure opened));
            Assert.Equal(data.AccelarationPoints, opened.AccelarationPoints);
            Assert.Equal(data.CoordinatesPoints, opened.CoordinatesPoints);
            Assert.Equal(data.EKG_Points, opened.EKG_Points);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void Open_of_a_missing_file_or_of_text_that_is_not_json_answers_false_with_no_data()
    {
        var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
        Assert.False(Json.Open(path, out SavedDataStructure data));
        Assert.Null(data);
        try
        {
            File.WriteAllText(path, "Device MAX30208:\rTemperature:36.6");
            Assert.False(Json.Open(path, out data));
            Assert.Null(data);
        }
        finally
        {
            File.Delete(path);
        }
    }
}
