namespace Visualizer
{
    using System;
    using System.Windows.Media;

    /// <summary>
    /// Глобальные переменные - аналог глобального namespace в PHP.
    /// Место хранения глобальных переменных, к которым будут обращаться все классы
    /// </summary>
    static class GlobalVariables
    {
        /// <summary>
        /// Gets the font barcode.
        /// </summary>
        public static FontFamily FontFamilyBarcode 
            { 
                // A new FontFamily is built on every get, from a font stored as an application
                // resource.
                get { return new FontFamily(new Uri("pack://application:,,,/Visualizer;component/visualizerplugin.xaml"), @"Resources/__aV100001_.TTF#C39HrP24DhTt"); } 
            }

        /// <summary>
        /// Stays "ru" until it is set.
        /// </summary>
        private static string cultureName = "ru";
       
        /// <summary>
        /// Gets or sets the culture name.
        /// </summary>
        public static string CultureName
        {
            get
            {
                return cultureName;
            }

            set
            {
                cultureName = value;
            }
        }
    }
}
