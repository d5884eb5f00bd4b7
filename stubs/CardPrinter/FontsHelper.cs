// Stand-in for the maker's Common.UI library: which fonts the machine has.
using System;
using System.Drawing.Text;
using System.Linq;

namespace Common.UI
{
    public class FontsHelper
    {
        public bool IsFontInstalled(string familyName)
        {
            using (var fonts = new InstalledFontCollection())
            {
                return fonts.Families.Any(f => string.Equals(f.Name, familyName, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}
