// Stand-in: Microsoft.Office.Interop.Excel.Workbook over an NPOI workbook.
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbook
    {
        internal IWorkbook book;
        public Sheets Sheets;

        internal Workbook(IWorkbook book)
        {
            this.book = book;
            Sheets = new Sheets(book);
        }
    }
}
