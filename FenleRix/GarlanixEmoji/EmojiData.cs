using System.Collections.Generic;
using System.Linq;

namespace GarlanixEmoji
{
    /// <summary>
    /// The emoji that the pickers offer, by group, as the emoji table lists them.
    /// </summary>
    public static class EmojiData
    {
        /// <summary>
        /// One emoji: its English name, its text, the hex code points of that text, and its
        /// variations (skin tones), each an emoji of its own.
        /// </summary>
        public class Emoji
        {
            public string Name { get; set; }

            public string Text { get; set; }

            public string Sequence { get; set; }

            public List<Emoji> VariationList { get; } = new List<Emoji>();
        }

        /// <summary>
        /// The resource key of the icon that stands for a group on its tab.
        /// </summary>
        public class IconInformation
        {
            public string ResourceIconKey { get; set; }
        }

        /// <summary>
        /// One group of emoji (a tab of the picker). Name starts in English; the picker may replace
        /// it by its translation.
        /// </summary>
        public class Group
        {
            public string Name { get; set; }

            public List<Emoji> Emojis { get; } = new List<Emoji>();

            public IconInformation EmojiIconInformation { get; set; }
        }

        /// <summary>
        /// Finds an emoji or one of its variations by its text; null when no emoji has that text.
        /// </summary>
        public class EmojiLookup
        {
            private readonly Dictionary<string, Emoji> _byText = new Dictionary<string, Emoji>();

            public Emoji this[string text] => _byText.TryGetValue(text, out Emoji emoji) ? emoji : null;

            internal void Add(Emoji emoji)
            {
                _byText[emoji.Text] = emoji;
            }
        }

        /// <summary>
        /// The groups shown in the picker, in table order.
        /// </summary>
        public static List<Group> SelectedGroups { get; } = new List<Group>();

        public static IEnumerable<Emoji> SmileysAndEmotion { get; }

        public static IEnumerable<Emoji> RecommendedEmoji { get; }

        /// <summary>
        /// Every emoji of every group, variations left out.
        /// </summary>
        public static IEnumerable<Emoji> AllEmoji => SelectedGroups.SelectMany(g => g.Emojis);

        public static EmojiLookup Lookup { get; } = new EmojiLookup();

        /// <summary>
        /// Rows of the table: "group, name, icon key" starts a group; "code points, name" is an
        /// emoji of the group; a row that starts with a tab is a variation of the emoji above it;
        /// "recommended, code points, code points, ..." names the recommended emoji. Other rows
        /// (the WeChat ones) are not emoji of the picker.
        /// </summary>
        static EmojiData()
        {
            Group group = null;
            Emoji emoji = null;
            List<string> recommended = new List<string>();

            foreach (string[] row in EmojiTable.ReadRows())
            {
                if (row[0] == "group")
                {
                    group = new Group { Name = row[1], EmojiIconInformation = new IconInformation { ResourceIconKey = row[2] } };
                    SelectedGroups.Add(group);
                }
                else if (row[0] == "recommended")
                {
                    recommended.AddRange(row.Skip(1));
                }
                else if (row[0] == "wechat")
                {
                    continue;
                }
                else if (row[0] == "")
                {
                    Emoji variation = new Emoji { Sequence = row[1], Text = EmojiTable.TextOf(row[1]), Name = row[2] };
                    emoji.VariationList.Add(variation);
                    Lookup.Add(variation);
                }
                else
                {
                    emoji = new Emoji { Sequence = row[0], Text = EmojiTable.TextOf(row[0]), Name = row[1] };
                    group.Emojis.Add(emoji);
                    Lookup.Add(emoji);
                }
            }

            SmileysAndEmotion = SelectedGroups.First(g => g.Name == "Smileys & Emotion").Emojis;
            RecommendedEmoji = recommended.Select(sequence => Lookup[EmojiTable.TextOf(sequence)]).ToList();
        }
    }
}
