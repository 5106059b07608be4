using System;
using System.Linq;

namespace ParameterLoadingUtility.UsefulBits
{
    public static class StringExtensions
    {
        /// <summary>
        /// An empty string counts as not printable, so an all-zero id is saved as the fallback
        /// text.
        /// </summary>
        public static bool IsPrintable(this string text)
        {
            return !String.IsNullOrEmpty(text) && text.All(ch => !Char.IsControl(ch));
        }
    }
}
