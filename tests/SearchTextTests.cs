/*
 * Checks the text helpers that prepare a name for an accent-free LIKE search.
 */
using Business.CommonHelper;
using Xunit;

// The subject search (DoiTuong2Business.TimKiem) matches names without Vietnamese marks.
public class SearchTextTests
{
    [Fact]
    public void LikeText_DropsMarks_EscapesWildcards_AndWrapsInPercent()
    {
        // Normalize() compares in composed form. Đ becomes D, _ and % get a backslash, and null
        // gives "%", which matches any name.
        Assert.Equal("Nguyen Van Dung", CommonConvert.ConvertToUnSign("Nguyễn Văn Dũng").Normalize());
        Assert.Equal("%Dao\\_10\\%%", CommonConvert.ToOracleSearchLikeNameText("Đào_10%").Normalize());
        Assert.Equal("%", CommonConvert.ToOracleSearchLikeNameText(null));
    }
}
