/*
 * Checks the emoji tables. EmojiData.Lookup maps text to an Emoji and its variations,
 * SelectedGroups lists nine named groups whose sizes add up to AllEmoji, and WeChatEmoji.Lookup
 * resolves bracketed names in English or Chinese.
 */
using System.Linq;
using GarlanixEmoji;
using GarlanixEmoji.AppSpecific;
using Xunit;

namespace FenleRix.Tests
{
    public class EmojiTests
    {
        [Fact]
        public void LookupFindsEmojiAndVariationsByText()
        {
            EmojiData.Emoji wave = EmojiData.Lookup["\U0001F44B"];
            Assert.Equal("waving hand", wave.Name);
            Assert.Equal(5, wave.VariationList.Count);
            // The first variation is the same object the lookup returns for the base emoji
            // followed by U+1F3FB.
            Assert.Same(wave.VariationList[0], EmojiData.Lookup["\U0001F44B\U0001F3FB"]);
            // The indexer returns null for text with no entry rather than throwing.
            Assert.Null(EmojiData.Lookup["no emoji"]);
        }

        [Fact]
        public void GroupsHoldTheTableEmoji()
        {
            Assert.Equal(new[] { "Smileys & Emotion", "People & Body", "Animals & Nature", "Food & Drink", "Travel & Places",
                "Activities", "Objects", "Symbols", "Flags" }, EmojiData.SelectedGroups.Select(g => g.Name));
            Assert.All(EmojiData.SelectedGroups, g => Assert.NotEmpty(g.Emojis));
            Assert.Same(EmojiData.SelectedGroups[0].Emojis, EmojiData.SmileysAndEmotion);
            Assert.Equal("\u2764\uFE0F", EmojiData.RecommendedEmoji.ElementAt(1).Text);
            Assert.DoesNotContain(null, EmojiData.RecommendedEmoji);
            // Ties AllEmoji to the sum of the group sizes, so a group added to SelectedGroups must
            // also show up in AllEmoji.
            Assert.Equal(EmojiData.SelectedGroups.Sum(g => g.Emojis.Count), EmojiData.AllEmoji.Count());
        }

        [Fact]
        public void WeChatLookupFindsEitherLanguage()
        {
            Assert.Equal("Smile", WeChatEmoji.Lookup("[Smile]").Title);
            Assert.Equal("微笑", WeChatEmoji.Lookup("[微笑]").Title);
            // The English and Chinese WeChat tables must stay the same length.
            Assert.Equal(WeChatEmoji.EmojiData.Count, WeChatEmoji.EmojiDataChinese.Count);
            Assert.Null(WeChatEmoji.Lookup("[Nothing]"));
        }
    }
}
