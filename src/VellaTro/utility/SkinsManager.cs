/*
 * Switches the application's colour theme by putting the XAML file mapped to a theme name into the
 * first merged resource dictionary.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace VellaTro.utility {
    public class SkinsManager {
        public static Dictionary<string, string> _styleDic = new Dictionary<string, string> { { "blue", "fg_one.xaml" }, { "green", "fg_two.xaml" } };
        public static void SwitchTo(string name) {
            // An unknown name throws KeyNotFoundException, and the application must already hold a
            // merged dictionary at index 0, because that slot is overwritten.
            ResourceDictionary styleDic = new ResourceDictionary { Source = new Uri("/Themes/skins/" + _styleDic[name], UriKind.RelativeOrAbsolute) };
            //替换之
            Application.Current.Resources.MergedDictionaries[0] = styleDic;
        }
    }
}
