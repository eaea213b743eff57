// Stand-in: Microsoft.Office.Interop.Excel.Sheets; sheets are numbered from 1 as in Excel.
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Sheets
    {
        private IWorkbook book;

        internal Sheets(IWorkbook book)
        {
            this.book = book;
        }

        public object this[int index]
        {
            get { return new Worksheet(book.GetSheetAt(index - 1)); }
        }
    }
}
