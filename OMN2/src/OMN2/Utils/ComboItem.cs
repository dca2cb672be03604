/*
 * Pairs a display name with an integer index, settable through either constructor or the
 * properties.
 */
using OMN2.Grids;

namespace OMN2.Utils
{
    public class ComboItem
    {
        public ComboItem()
        {
        }

        public ComboItem(string aName, int aIndex)
        {
            Name = aName;
            Index = aIndex;
        }

        public string Name { get; set; }
        public int Index { get; set; }
    }
}
