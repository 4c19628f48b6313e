/*
 * Plain data record pairing a display name and an identifier string with a LanguageCode; it has no
 * behaviour of its own.
 */
using Common;

namespace EvsaNia.ViewModels
{
    public class Language
    {
        public string Name
        {
            get;
            set;
        }

        public string Id
        {
            get;
            set;
        }

        public LanguageCode Code
        {
            get;
            set;
        }
    }
}
