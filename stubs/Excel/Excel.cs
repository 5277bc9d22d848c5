// Stand-in for Microsoft Excel and its interop assembly: Excel is a host program that this machine
// does not have. It holds only the members that BatteryView.DataStorage calls. A workbook keeps the
// cells written to its sheets, and saving it writes each sheet to the path given as plain text: the
// sheet's name on a line, then its rows as tab-separated values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlSaveAsAccessMode
    {
        xlNoChange = 1
    }

    public class Application
    {
        public bool DisplayAlerts { get; set; }

        public Workbooks Workbooks { get; } = new Workbooks();

        public void Quit()
        {
        }
    }

    public class Workbooks
    {
        /// <summary>A new workbook starts with one empty sheet, as in Excel.</summary>
        public Workbook Add(object template)
        {
            Workbook workbook = new Workbook();
            workbook.Worksheets.Add(null, null, null, null);
            return workbook;
        }
    }

    public class Sheets
    {
        internal List<Worksheet> Items = new List<Worksheet>();

        /// <summary>The new sheet goes before the others, as Excel puts it before the active one.</summary>
        public object Add(object before, object after, object count, object type)
        {
            Worksheet worksheet = new Worksheet { Name = "Sheet" + (Items.Count + 1) };
            Items.Insert(0, worksheet);
            return worksheet;
        }
    }

    public class Workbook
    {
        private string _path;

        public Sheets Worksheets { get; } = new Sheets();

        public void SaveAs(object filename, object fileFormat, object password, object writeResPassword,
            object readOnlyRecommended, object createBackup, XlSaveAsAccessMode accessMode, object conflictResolution,
            object addToMru, object textCodepage, object textVisualLayout, object local)
        {
            _path = (string)filename;
            Save();
        }

        public void Save()
        {
            StringBuilder sb = new StringBuilder();
            foreach (Worksheet worksheet in Worksheets.Items)
            {
                sb.AppendLine(worksheet.Name);
                worksheet.WriteRows(sb);
            }
            File.WriteAllText(_path, sb.ToString(), Encoding.UTF8);
        }

        public void Close(object saveChanges, object filename, object routeWorkbook)
        {
            if (saveChanges is bool && (bool)saveChanges)
            {
                if (filename is string)
                {
                    _path = (string)filename;
                }
                Save();
            }
        }
    }

    public class Worksheet
    {
        internal Dictionary<Tuple<int, int>, object> CellValues = new Dictionary<Tuple<int, int>, object>();

        public string Name { get; set; }

        public Range Cells
        {
            get { return new Range(this, 1, 1, 1, 1); }
        }

        /// <summary>The range between two corners, each a Range or an address such as "B3".</summary>
        public Range get_Range(object cell1, object cell2)
        {
            Range first = ToRange(cell1);
            Range last = ToRange(cell2);
            return new Range(this, first.Row, first.Column, last.Row, last.Column);
        }

        private Range ToRange(object cell)
        {
            Range range = cell as Range;
            if (range != null)
            {
                return range;
            }
            Match match = Regex.Match((string)cell, @"^([A-Za-z]+)(\d+)$");
            int column = match.Groups[1].Value.ToUpper().Aggregate(0, (n, c) => n * 26 + c - 'A' + 1);
            int row = int.Parse(match.Groups[2].Value);
            return new Range(this, row, column, row, column);
        }

        internal void WriteRows(StringBuilder sb)
        {
            if (CellValues.Count == 0)
            {
                return;
            }
            int rows = CellValues.Keys.Max(k => k.Item1);
            int columns = CellValues.Keys.Max(k => k.Item2);
            for (int row = 1; row <= rows; row++)
            {
                object value;
                sb.AppendLine(string.Join("\t", Enumerable.Range(1, columns).Select(column =>
                    CellValues.TryGetValue(Tuple.Create(row, column), out value) ? Convert.ToString(value) : string.Empty)));
            }
        }
    }

    public class Range
    {
        private readonly Worksheet _worksheet;
        internal readonly int Row;
        internal readonly int Column;
        private readonly int _lastRow;
        private readonly int _lastColumn;

        internal Range(Worksheet worksheet, int row, int column, int lastRow, int lastColumn)
        {
            _worksheet = worksheet;
            Row = row;
            Column = column;
            _lastRow = lastRow;
            _lastColumn = lastColumn;
        }

        /// <summary>The cell at that row and column, counted from this range's first cell.</summary>
        public object this[object rowIndex, object columnIndex]
        {
            get
            {
                int row = Row + Convert.ToInt32(rowIndex) - 1;
                int column = Column + Convert.ToInt32(columnIndex) - 1;
                return new Range(_worksheet, row, column, row, column);
            }
        }

        public Range EntireColumn
        {
            get { return this; }
        }

        /// <summary>A two-dimensional array fills the range from its first cell.</summary>
        public object Value2
        {
            set
            {
                object[,] values = (object[,])value;
                for (int i = 0; i <= Math.Min(values.GetUpperBound(0), _lastRow - Row); i++)
                {
                    for (int j = 0; j <= Math.Min(values.GetUpperBound(1), _lastColumn - Column); j++)
                    {
                        _worksheet.CellValues[Tuple.Create(Row + i, Column + j)] = values[i, j];
                    }
                }
            }
        }

        public object AutoFit()
        {
            return true;
        }
    }
}
