namespace ZenviNia
{
    /// <summary>
    /// The stored form of the last-run date: the date text ("yyyyMMdd") as Base64 of its UTF-8
    /// bytes. Decode gives back the text Encode was given.
    /// </summary>
    public static class DateCodec
    {
        public static string Encode(string date)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(date));
        }

        public static string Decode(string stored)
        {
            return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(stored));
        }
    }
}
