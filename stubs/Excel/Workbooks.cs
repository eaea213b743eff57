// Stand-in: Microsoft.Office.Interop.Excel.Workbooks; Open reads an .xls or .xlsx file with NPOI.
using System.Collections.Generic;
using System.IO;
using NPOI.SS.UserModel;

namespace Microsoft.Office.Interop.Excel
{
    public class Workbooks
    {
        private List<Workbook> open = new List<Workbook>();

        /// <summary>Only the file name is used; the other arguments are Excel's options, passed as Missing.</summary>
        public Workbook Open(string Filename, object UpdateLinks, object ReadOnly, object Format, object Password,
            object WriteResPassword, object IgnoreReadOnlyRecommended, object Origin, object Delimiter, object Editable,
            object Notify, object Converter, object AddToMru, object Local, object CorruptLoad)
        {
            using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
            {
                Workbook book = new Workbook(WorkbookFactory.Create(fs));
                open.Add(book);
                return book;
            }
        }

        public void Close()
        {
            foreach (Workbook book in open) book.book.Close();
            open.Clear();
        }
    }
}
