// Stand-in: the maker's updater. Called as AutoUpd.exe "serverhost=..&softwarename=..&curver=..&processname=..", it finds no update and exits at once.
namespace AutoUpd
{
    static class Program
    {
        static int Main(string[] args)
        {
            return 0;
        }
    }
}
