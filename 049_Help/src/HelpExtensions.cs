/*
 * Merges six resource dictionaries from the Help assembly's Resources folder into the given
 * collection in a fixed order; for duplicate keys, the dictionary added last takes precedence when
 * resources are looked up.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

namespace Help
{
    public static class HelpExtensions
    {
        public static void LoadHelpResourceDictionary(this Collection<ResourceDictionary> resources)
        { 
            // Pack URI pointing at the component resources of the referenced Help assembly.
            string path = $"pack://application:,,,/Help;component/Resources/";
            List<Uri> resourceList = new List<Uri>();
            resourceList.Add(new Uri(path + "Styles.xaml"));
            resourceList.Add(new Uri(path + "EnglishResources.xaml"));
            resourceList.Add(new Uri(path + "HelpResources.xaml"));
            resourceList.Add(new Uri(path + "SelviTixEnumResources.xaml"));
            resourceList.Add(new Uri(path + "SelviTixResources.xaml"));
            resourceList.Add(new Uri(path + "IndexPaths.xaml"));
            foreach (Uri resource in resourceList)
            {
                resources.Add(new ResourceDictionary() { Source = resource });
            }
        }
    }
}
