// Stand-in for the obfuscator's string table, which the first commit does not hold.
// It decodes nothing: each key comes back as its own number written as text, so equal keys
// stay equal and different keys differ.
namespace StringTable
{
    public static class StringDecoder
    {
        public static string Decode(int key)
        {
            return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
