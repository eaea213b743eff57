// Stand-in: Microsoft.Office.Interop.Excel.Range; Cells[row, column] (from 1) is one cell, get_Value gives what Excel
// would: null for an empty cell, a double for a number, a DateTime for a date, else the text or bool.
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Range
    {
        private ISheet sheet;
        private int row, col;

        internal Range(ISheet sheet, int row, int col)
        {
            this.sheet = sheet;
            this.row = row;
            this.col = col;
        }

        public object this[object RowIndex, object ColumnIndex]
        {
            get { return new Range(sheet, (int)RowIndex, (int)ColumnIndex); }
        }

        public object get_Value(object RangeValueDataType)
        {
            IRow r = sheet.GetRow(row - 1);
            ICell cell = r == null ? null : r.GetCell(col - 1);
            if (cell == null) return null;
            CellType type = cell.CellType == CellType.Formula ? cell.CachedFormulaResultType : cell.CellType;
            switch (type)
            {
                case CellType.Numeric:
                    if (DateUtil.IsCellDateFormatted(cell)) return cell.DateCellValue;
                    return cell.NumericCellValue;
                case CellType.String:
                    return cell.StringCellValue;
                case CellType.Boolean:
                    return cell.BooleanCellValue;
                default:
                    return null;
            }
        }
    }
}
