// Stand-in: Microsoft.Office.Interop.Excel.Worksheet over an NPOI sheet.
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        public Range Cells;

        internal Worksheet(ISheet sheet)
        {
            Cells = new Range(sheet, 0, 0);
        }
    }
}
