using System.Collections.Generic;

namespace BatteryView.Utilities
{
    /// <summary>
    /// The language in use and the texts of the program's message keys in each language.
    /// </summary>
    public static class MultiLanguages
    {
        private static readonly Dictionary<string, string[]> _items = new Dictionary<string, string[]>
        {
            { "app_exceptionquit", new[] { "An unexpected error occurred, the program will quit.", "程序发生异常，即将退出。" } },
            { "not_exist", new[] { "does not exist.", "不存在。" } }
        };

        public static Language Language { get; set; }

        /// <summary>
        /// The text of the key in the current language; an unknown key gives the key itself.
        /// </summary>
        public static string GetItemName(string key)
        {
            string[] texts;
            if (_items.TryGetValue(key, out texts))
            {
                return texts[(int)Language];
            }
            return key;
        }
    }
}
