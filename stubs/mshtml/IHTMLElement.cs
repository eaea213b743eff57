// Stand-in: the MSHTML interop's IHTMLElement, only innerHTML (all the window uses); compiled into the exe so the window compiles.
namespace mshtml
{
    public interface IHTMLElement
    {
        string innerHTML { get; set; }
    }
}
