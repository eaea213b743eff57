// Stand-in: the MSHTML interop's IHTMLDocument2, only its body (all the window uses); compiled into the exe so the window compiles.
namespace mshtml
{
    public interface IHTMLDocument2
    {
        IHTMLElement body { get; }
    }
}
