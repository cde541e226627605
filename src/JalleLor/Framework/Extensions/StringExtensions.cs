using System.Globalization;

namespace JalleLor.Framework.Extensions
{
    public static class StringExtensions
    {
        /// <summary>The number a text holds, or null when it is empty or no number.</summary>
        public static decimal? CastToDecimal(this string value)
        {
            return decimal.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal result) ? result : null;
        }
    }
}
