/*
 * Helpers for reading spreadsheet columns with EPPlus and for comparing underscore-separated
 * category names. GetExcelColumnValue opens the file read-only on each call. It disposes the
 * worksheet, package and stream in finally, so the file is not held between calls.
 */
using OfficeOpenXml;
using System;
using System.Collections.Generic;
using System.IO;

namespace UniversalTools.ElevatorParameters.Util
{
    public class ElevatorUtil
    {
        /// <summary>
        /// Returns the values of one column from row 3 down, as strings; rows 1 and 2 are skipped.
        /// An empty cell gives "", so the columns a caller reads line up by row.
        /// </summary>
        public static List<String> GetExcelColumnValue(string path, int sheetIndex, int columnIndex)
        {
            List<String> list = new List<string>();
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read);
            ExcelPackage pckg = new ExcelPackage(fs);
            // With zero-based worksheets, sheetIndex 0 is the first sheet.
            pckg.Compatibility.IsWorksheets1Based = false;
            ExcelWorksheet worksheet = pckg.Workbook.Worksheets[sheetIndex];

            try
            {
                // The last row comes from the sheet's used range, so every column of the same
                // sheet yields the same count.
                for (int rowNumber = 3; rowNumber <= worksheet.Dimension.End.Row; rowNumber++)
                {
                    var cell = worksheet.Cells[rowNumber, columnIndex];
                    if (cell != null && cell.Value != null )
                        list.Add(cell.Value.ToString());
                    else
                        list.Add("");
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                worksheet.Dispose();
                pckg.Dispose();
                fs.Dispose();
            }
            return list;
        }

        /// <summary>
        /// Returns true when every underscore-separated segment of value_1 after its first also
        /// appears among value_2's segments. Order and extra segments do not matter. For example,
        /// "A_B_C" against "X_C_B" gives true, but against "X_B" gives false because "C" is
        /// missing. A value_1 with no underscore gives true.
        /// </summary>
        public static bool IsEqualsCategory(string value_1,string value_2)
        {
            bool result = true;
            string [] value_1_array = value_1.Split('_');
            string [] value_2_array = value_2.Split('_');
            for (int i = 1; i < value_1_array.Length; i++)
            {
                string str_1 = value_1_array[i];
                bool found = false;
                for (int j = 0; j < value_2_array.Length; j++)
                {
                    string str_2 = value_2_array[j];
                    if (str_1.Equals(str_2))
                    {
                        found = true;
                        break;
                    }
                }
                if(found == false)
                {
                    result = false;
                    break;
                }
            }
            return result;
        }
    }
}
