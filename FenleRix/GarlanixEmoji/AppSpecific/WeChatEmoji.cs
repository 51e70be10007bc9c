using System.Collections.Generic;
using System.Linq;

namespace GarlanixEmoji.AppSpecific
{
    /// <summary>
    /// One WeChat emoji: the text that WeChat turns into it, and its title.
    /// </summary>
    public class WeChatEmojiData
    {
        public string Text { get; set; }

        public string Title { get; set; }
    }

    /// <summary>
    /// The WeChat emoji, as the emoji table lists them ("wechat, English title, Chinese title").
    /// WeChat takes an emoji's title in brackets, e.g. "[Smile]" or "[微笑]".
    /// </summary>
    public static class WeChatEmoji
    {
        public static List<WeChatEmojiData> EmojiData { get; } = new List<WeChatEmojiData>();

        public static List<WeChatEmojiData> EmojiDataChinese { get; } = new List<WeChatEmojiData>();

        static WeChatEmoji()
        {
            foreach (string[] row in EmojiTable.ReadRows().Where(r => r[0] == "wechat"))
            {
                EmojiData.Add(new WeChatEmojiData { Text = "[" + row[1] + "]", Title = row[1] });
                EmojiDataChinese.Add(new WeChatEmojiData { Text = "[" + row[2] + "]", Title = row[2] });
            }
        }

        /// <summary>
        /// The emoji of either list with this text; null when there is none.
        /// </summary>
        public static WeChatEmojiData Lookup(string text)
        {
            return EmojiData.Concat(EmojiDataChinese).FirstOrDefault(e => e.Text == text);
        }
    }
}
