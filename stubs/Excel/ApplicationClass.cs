// Stand-in: Microsoft.Office.Interop.Excel.ApplicationClass, a hidden "Excel" whose workbooks NPOI reads.
namespace Microsoft.Office.Interop.Excel
{
    public class ApplicationClass
    {
        public bool Visible = true;
        public bool DisplayAlerts = true;
        public bool AlertBeforeOverwriting = true;
        public Workbooks Workbooks = new Workbooks();

        public void Quit()
        {
            Workbooks.Close();
        }
    }
}
