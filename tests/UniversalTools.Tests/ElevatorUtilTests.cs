/*
 * Builds a two-sheet workbook in a temp file and checks the column the reader returns, then checks
 * the type-name matcher against three name pairs.
 */
using System.IO;
using OfficeOpenXml;
using UniversalTools.ElevatorParameters.Util;
using Xunit;

namespace UniversalTools.Tests
{
    /// <summary>
    /// The spreadsheet reading and type matching that the elevator commands rest on.
    /// </summary>
    public class ElevatorUtilTests
    {
        [Fact]
        public void GetExcelColumnValue_ReadsFirstSheetFromRowThree_KeepingEmptyCells()
        {
            string path = Path.Combine(Path.GetTempPath(), "elevator-" + Path.GetRandomFileName() + ".xlsx");
            using (var package = new ExcelPackage())
            {
                // The second sheet also fills row 3, column 2, so leaving "other sheet" out of the
                // expected result shows that only sheet index 0 is read.
                var sheet = package.Workbook.Worksheets.Add("first");
                package.Workbook.Worksheets.Add("second").Cells[3, 2].Value = "other sheet";
                // The title and header rows are missing from the expected result because reading
                // starts at row three.
                sheet.Cells[1, 2].Value = "title";
                sheet.Cells[2, 2].Value = "header";
                sheet.Cells[3, 2].Value = "DT_A";
                // Row 4 stays empty and comes back as "", and 42 comes back as "42".
                sheet.Cells[5, 2].Value = 42;
                package.SaveAs(new FileInfo(path));
            }

            // Kept empty cells line the column up by row with the others, for the importers.
            Assert.Equal(new[] { "DT_A", "", "42" }, ElevatorUtil.GetExcelColumnValue(path, 0, 2));
            File.Delete(path);
        }

        /// <summary>
        /// Cases one and three share 载货 and differ in whether 2t is present.
        /// </summary>
        [Theory]
        [InlineData("DT_载货_2t", "电梯_2t_载货", true)]
        [InlineData("DT", "anything", true)]
        [InlineData("DT_载货_2t", "电梯_载货", false)]
        public void IsEqualsCategory_MatchesSegmentsAfterTheFirstInAnyOrder(string value1, string value2, bool expected)
        {
            Assert.Equal(expected, ElevatorUtil.IsEqualsCategory(value1, value2));
        }
    }
}
