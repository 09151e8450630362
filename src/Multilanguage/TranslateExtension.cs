/*
 * XAML markup extension that resolves a Key to translated text through one static
 * TranslationService shared by all instances, or yields DesignValue inside the designer. When no
 * service is assigned, the key itself is returned, so the service must be set before any XAML that
 * uses it loads.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Markup;

namespace Infrastructure.Core.Multilanguage
{
    public class TranslateExtension : MarkupExtension
    {
        private string key;
        private string designValue;
        public static TranslationService TranslationService;

        public TranslateExtension()
        {

        }

        public TranslateExtension(string key, string designValue)
        {
            this.key = key;
            this.designValue = designValue;
        }

        /// <summary>
        /// ConstructorArgument ties this property to the key constructor parameter, so XAML writers
        /// can emit the positional form.
        /// </summary>
        [ConstructorArgument("key")]
        public string Key
        {
            get { return key; }
            set { key = value; }
        }

        [ConstructorArgument("designValue")]
        public string DesignValue
        {
            get { return designValue; }
            set { designValue = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (IsDesignMode())
            {
                return DesignValue;
            }

            return Translate(Key);
        }

        public static string Translate(string key)
        {
            if (TranslationService != null)
            {
                return TranslationService.Translate(key);
            }

            return key;
        }

        private static bool IsDesignMode()
        {
            // The designer overrides this property's default metadata to true; at run time it
            // stays false.
            return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
        }
    }
}
