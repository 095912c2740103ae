// Stand-in for the mshtml COM interop of Internet Explorer (Microsoft.mshtml, not served):
// plain interfaces with only the members 005 calls on WebBrowser.Document. On Windows the real
// interop assembly takes its place; here the code only compiles against it.
namespace mshtml
{
    public interface HTMLDocument
    {
        IHTMLWindow2 parentWindow { get; }
        IHTMLElement documentElement { get; }
        IHTMLElement body { get; }
    }

    public interface IHTMLWindow2
    {
        object execScript(string code, string language);
    }

    public interface IHTMLElement
    {
        IHTMLStyle style { get; }
        void setAttribute(string strAttributeName, object AttributeValue, int lFlags);
    }

    public interface IHTMLStyle
    {
        string overflow { get; set; }
        string border { get; set; }
    }
}
