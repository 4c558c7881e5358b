// Stand-in for Excel automation (Microsoft.Office.Interop.Excel): hands on to NPOI.
using System;
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>An "Excel" that keeps its open workbooks in memory through NPOI.</summary>
    public class Application
    {
        public Application()
        {
            Workbooks = new Workbooks();
        }

        public Workbooks Workbooks { get; }

        /// <summary>No prompts are ever shown here; kept as the caller sets it.</summary>
        public bool DisplayAlerts { get; set; } = true;

        /// <summary>Closes every workbook still open.</summary>
        public void Quit()
        {
            foreach (var workbook in Workbooks.Open_.ToArray())
            {
                workbook.Close();
            }
        }
    }

    public class Workbooks
    {
        internal readonly List<Workbook> Open_ = new List<Workbook>();

        /// <summary>Reads the .xls (HSSF) or .xlsx (XSSF) file into memory; the file itself is not kept open.</summary>
        public Workbook Open(string Filename)
        {
            IWorkbook book;
            using (var stream = new FileStream(Filename, FileMode.Open, FileAccess.Read))
            {
                book = WorkbookFactory.Create(stream);
            }
            var workbook = new Workbook(this, book);
            Open_.Add(workbook);
            return workbook;
        }
    }

    public class Workbook
    {
        private readonly Workbooks owner;
        internal readonly IWorkbook Book;

        internal Workbook(Workbooks owner, IWorkbook book)
        {
            this.owner = owner;
            Book = book;
            Sheets = new Sheets(book);
        }

        public Sheets Sheets { get; }

        /// <summary>Writes the workbook, in the format it was opened in, to the given file (replacing it).</summary>
        public void SaveAs(object Filename)
        {
            using (var stream = new FileStream(Convert.ToString(Filename), FileMode.Create, FileAccess.Write))
            {
                Book.Write(stream);
            }
        }

        public void Close()
        {
            Book.Close();
            owner.Open_.Remove(this);
        }
    }

    public class Sheets
    {
        private readonly IWorkbook book;

        internal Sheets(IWorkbook book)
        {
            this.book = book;
        }

        /// <summary>The sheet at a 1-based index.</summary>
        public object this[object Index] => new Worksheet(book.GetSheetAt(Convert.ToInt32(Index) - 1));
    }

    public class Worksheet
    {
        internal Worksheet(ISheet sheet)
        {
            Cells = new Range(sheet, 1, 1, sheet.Workbook.SpreadsheetVersion.MaxColumns);
        }

        /// <summary>All cells of the sheet, anchored at A1, as wide as the sheet.</summary>
        public Range Cells { get; }
    }

    /// <summary>A place on a sheet given by its top-left cell (1-based row and column) and its width in columns.</summary>
    public class Range
    {
        private readonly ISheet sheet;
        private readonly int row;
        private readonly int column;
        private readonly int columns;

        internal Range(ISheet sheet, int row, int column, int columns)
        {
            this.sheet = sheet;
            this.row = row;
            this.column = column;
            this.columns = columns;
        }

        /// <summary>The cell RowIndex rows and ColumnIndex columns from the top-left one (1 = same); a missing column is the single index below.</summary>
        public Range this[object RowIndex, object ColumnIndex]
        {
            get
            {
                if (ColumnIndex == null || ColumnIndex == Type.Missing)
                    return (Range)this[RowIndex];
                return new Range(sheet, row + Convert.ToInt32(RowIndex) - 1, column + Convert.ToInt32(ColumnIndex) - 1, 1);
            }
        }

        /// <summary>The Index-th cell counted along the range's rows, left to right and then down (1 = top-left): along
        /// the first row of a sheet's Cells, down the column of a one-cell range. Setting it writes the cell's value.</summary>
        public object this[object Index]
        {
            get
            {
                int i = Convert.ToInt32(Index) - 1;
                return new Range(sheet, row + i / columns, column + i % columns, 1);
            }
            set { ((Range)this[Index]).SetValue(value); }
        }

        private void SetValue(object value)
        {
            IRow r = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            ICell cell = r.GetCell(column - 1) ?? r.CreateCell(column - 1);
            if (value == null)
                cell.SetBlank();
            else if (value is double d)
                cell.SetCellValue(d);
            else
                cell.SetCellValue(Convert.ToString(value));
        }
    }
}
