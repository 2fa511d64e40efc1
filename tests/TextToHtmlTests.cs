/*
 * Checks ConvertTextToHtml's output for one mixed input and for empty and null input.
 */
using Xunit;

public unsafe class TextToHtmlTests
{
    [Fact]
    public void ConvertsLinksImagesAddressesAndLineBreaks()
    {
        // The .png URL with a query stays a link, while the bare .PNG URL becomes an image. Both
        // \r\n and \n become <br/>. The bare address becomes a mailto link, but the bracketed one
        // stays escaped text, like & and quotes.
        string input = "Go https://x.org/p.png?a=1&b=2 or https://x.org/p.PNG\r\n"
            + "to ReleaseMembers@x.org <mailto:ReleaseMembers@x.org> 'a'\nend";

        string html = Module1.ConvertTextToHtml(null, input);

        Assert.Equal("<html><body>Go <a href=\"https://x.org/p.png?a=1&amp;b=2\" target=\"_blank\">"
            + "https://x.org/p.png?a=1&amp;b=2</a> or <img src=\"https://x.org/p.PNG\" alt=\"image\" "
            + "style=\"max-width:100%;\" /><br/>to <a href=\"mailto:ReleaseMembers@x.org\">ReleaseMembers@x.org</a> "
            + "&lt;mailto:ReleaseMembers@x.org&gt; &#39;a&#39;<br/>end</body></html>", html);
    }

    [Fact]
    public void EmptyInputComesBackUnchanged()
    {
        // Empty input returns empty and null returns null, with no html wrapper in either case.
        Assert.Equal("", Module1.ConvertTextToHtml(null, ""));
        Assert.Null(Module1.ConvertTextToHtml(null, null));
    }
}
