// Stand-in for Gazette's resource helper (the MVVM library is not in the repository).
using System;
using System.Globalization;
using System.Resources;

namespace Gazette.Resources
{
    /// <summary>
    /// Reads the strings of the resources named after a type, in the given culture (null: the
    /// current UI culture).
    /// </summary>
    public class ResourceHelper
    {
        private readonly ResourceManager _resourceManager;
        private readonly CultureInfo _culture;

        public ResourceHelper(Type type, CultureInfo culture)
        {
            _resourceManager = new ResourceManager(type);
            _culture = culture;
        }

        public string GetString(string name)
        {
            return _resourceManager.GetString(name, _culture);
        }
    }
}
