using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace PriraFen.Resources.Localization
{
    // You exclude the 'Extension' suffix when using in Xaml markup
    [ContentProperty("Name")]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Name { get; set; }
        public IValueConverter Converter { get; set; }

        /// <summary>
        /// The path wraps Name in brackets so the binding goes through the indexer of the shared
        /// LocalizationResourceManager instance; OneWay lets a raised change on that instance
        /// refresh every bound label when the language switches.
        /// </summary>
        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            // Devuelve un Binding OneWay que hace path "[Key]" sobre el gestor de recursos
            return new Binding
            {
                Mode = BindingMode.OneWay,
                Path = "[" + Name + "]",
                Source = LocalizationResourceManager.Instance,
                Converter = Converter
            };
        }

        /// <summary>
        /// The non-generic interface member forwards to the typed overload, so both return the same
        /// binding.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
