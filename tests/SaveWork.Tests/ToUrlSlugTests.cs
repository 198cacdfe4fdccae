/*
 * Checks Program.ToUrlSlug's expectations: accents dropped, whitespace and hyphen runs become one
 * hyphen, punctuation and edge hyphens removed, and empty input stays empty.
 */
using SaveWork;
using Xunit;

public class ToUrlSlugTests
{
    [Fact]
    public void TurnsANameIntoASlug()
    {
        Assert.Equal("jose-de-vries", Program.ToUrlSlug("José  de Vries!"));
        Assert.Equal("anna-maria", Program.ToUrlSlug("Anna\tMaria"));
        Assert.Equal("kim", Program.ToUrlSlug(" -Kim?- "));
        Assert.Equal("a-b", Program.ToUrlSlug("a - b"));
        Assert.Equal("", Program.ToUrlSlug(""));
    }
}
