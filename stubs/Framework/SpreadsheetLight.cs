// Stand-in for SpreadsheetLight (not served here), with the members the area calls; it writes a real
// .xlsx through DocumentFormat.OpenXml.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace SpreadsheetLight
{
    public class SLDocumentProperties
    {
        public string Creator { get; set; }
        public string ContentStatus { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
    }

    public class SLFont
    {
        public bool Bold { get; set; }
    }

    public class SLStyle
    {
        public SLFont Font { get; } = new SLFont();
    }

    public class SLDocument
    {
        public const string DefaultFirstSheetName = "Sheet1";

        readonly SortedDictionary<int, SortedDictionary<int, string>> rows = new SortedDictionary<int, SortedDictionary<int, string>>();
        readonly HashSet<System.Tuple<int, int>> boldCells = new HashSet<System.Tuple<int, int>>();
        readonly Dictionary<int, double> widths = new Dictionary<int, double>();
        string sheetName = DefaultFirstSheetName;

        public SLDocumentProperties DocumentProperties { get; } = new SLDocumentProperties();

        public bool RenameWorksheet(string oldName, string newName)
        {
            if (oldName != sheetName) return false;
            sheetName = newName;
            return true;
        }

        public SLStyle CreateStyle()
        {
            return new SLStyle();
        }

        /// <summary>
        /// This stub stores any row and column and returns true, unlike SpreadsheetLight, which
        /// returns false for an index outside the worksheet's limits.
        /// </summary>
        public bool SetCellValue(int row, int column, string value)
        {
            if (!rows.ContainsKey(row)) rows[row] = new SortedDictionary<int, string>();
            rows[row][column] = value;
            return true;
        }

        public bool SetCellStyle(int row, int column, SLStyle style)
        {
            if (style.Font.Bold) boldCells.Add(System.Tuple.Create(row, column));
            else boldCells.Remove(System.Tuple.Create(row, column));
            return true;
        }

        /// <summary>Sizes the columns from start to end (1-based; 0 is taken as 1) to their longest text.</summary>
        public void AutoFitColumn(int startColumn, int endColumn)
        {
            // This stub sets each width from the character count of the longest text plus 2, kept
            // within 8 to 255, unlike SpreadsheetLight, which measures the text with the cell's
            // font.
            for (int column = Math.Max(1, startColumn); column <= endColumn; column++)
            {
                int longest = rows.Values.Select(r => r.ContainsKey(column) && r[column] != null ? r[column].Length : 0).DefaultIfEmpty(0).Max();
                widths[column] = Math.Min(255, Math.Max(8, longest + 2));
            }
        }

        public void SaveAs(Stream stream)
        {
            using (SpreadsheetDocument document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
            {
                document.PackageProperties.Creator = DocumentProperties.Creator;
                document.PackageProperties.ContentStatus = DocumentProperties.ContentStatus;
                document.PackageProperties.Title = DocumentProperties.Title;
                document.PackageProperties.Description = DocumentProperties.Description;

                WorkbookPart workbookPart = document.AddWorkbookPart();
                workbookPart.Workbook = new Workbook();
                WorkbookStylesPart stylesPart = workbookPart.AddNewPart<WorkbookStylesPart>();
                stylesPart.Stylesheet = new Stylesheet(
                    new Fonts(new Font(), new Font(new Bold())),
                    new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }), new Fill(new PatternFill { PatternType = PatternValues.Gray125 })),
                    new Borders(new Border()),
                    new CellFormats(new CellFormat(), new CellFormat { FontId = 1, ApplyFont = true }));

                WorksheetPart sheetPart = workbookPart.AddNewPart<WorksheetPart>();
                Worksheet worksheet = new Worksheet();
                if (widths.Count > 0)
                    worksheet.Append(new Columns(widths.OrderBy(w => w.Key).Select(w =>
                        new Column { Min = (uint)w.Key, Max = (uint)w.Key, Width = w.Value, CustomWidth = true })));
                SheetData data = new SheetData();
                foreach (KeyValuePair<int, SortedDictionary<int, string>> row in rows)
                {
                    Row sheetRow = new Row { RowIndex = (uint)row.Key };
                    foreach (KeyValuePair<int, string> cell in row.Value)
                        sheetRow.Append(new Cell(new InlineString(new Text(cell.Value ?? "")))
                        {
                            CellReference = ColumnName(cell.Key) + row.Key,
                            DataType = CellValues.InlineString,
                            StyleIndex = boldCells.Contains(System.Tuple.Create(row.Key, cell.Key)) ? 1U : 0U
                        });
                    data.Append(sheetRow);
                }
                worksheet.Append(data);
                sheetPart.Worksheet = worksheet;
                workbookPart.Workbook.AppendChild(new Sheets(new Sheet
                {
                    Id = workbookPart.GetIdOfPart(sheetPart),
                    SheetId = 1,
                    Name = sheetName
                }));
            }
        }

        static string ColumnName(int column)
        {
            string name = "";
            for (; column > 0; column = (column - 1) / 26)
                name = (char)('A' + (column - 1) % 26) + name;
            return name;
        }
    }
}
