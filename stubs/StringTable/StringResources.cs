// Stand-in for the code's hidden-string lookup (StringTable.StringResources): it decodes nothing
// and gives a placeholder made from the key alone.

namespace StringTable
{
    class StringResources
    {
        public static string GetString(int key)
        {
            return "#" + key;
        }
    }
}
