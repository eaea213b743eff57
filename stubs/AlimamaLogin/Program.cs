// Stand-in: the maker's Alimama login program. It would hand the cookie back to the window titled args[0] by window messages, which do not cross programs here, so it exits without a cookie.
namespace AlimamaLogin
{
    static class Program
    {
        static int Main(string[] args)
        {
            return 0;
        }
    }
}
