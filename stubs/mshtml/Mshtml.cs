// Stand-in for the mshtml COM interop assembly (interfaces of the HTML engine behind the WPF
// WebBrowser). Only the members that the Help viewer calls are declared. These are plain managed
// interfaces, not COM imports: a browser document does not implement them, so a cast of one to
// them gives null and the Help viewer goes on without the document's title and mouse events.
namespace mshtml
{
    public interface IHTMLEventObj
    {
        bool cancelBubble { get; set; }
    }

    public interface IHTMLDocument2
    {
        string nameProp { get; }
    }

    public delegate void HTMLDocumentEvents2_onmousemoveEventHandler(IHTMLEventObj pEvtObj);

    public delegate bool HTMLDocumentEvents2_oncontextmenuEventHandler(IHTMLEventObj pEvtObj);

    public interface HTMLDocumentEvents2_Event
    {
        event HTMLDocumentEvents2_onmousemoveEventHandler onmousemove;

        event HTMLDocumentEvents2_oncontextmenuEventHandler oncontextmenu;
    }
}
