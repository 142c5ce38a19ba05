namespace SelveVik.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The part after the first marker, e.g. "jdoe@corp.example.com".After("@") gives
        /// "corp.example.com"; the whole value when the marker is missing.
        /// </summary>
        public static string After(this string value, string marker)
        {
            var index = value.IndexOf(marker);
            return index < 0 ? value : value.Substring(index + marker.Length);
        }

        /// <summary>
        /// The part before the first marker, e.g. "PC1$".Before("$") gives "PC1"; the whole value
        /// when the marker is missing.
        /// </summary>
        public static string Before(this string value, string marker)
        {
            var index = value.IndexOf(marker);
            return index < 0 ? value : value.Substring(0, index);
        }
    }
}
