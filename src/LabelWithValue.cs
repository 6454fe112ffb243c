using Xamarin.Forms;

namespace Dalrero
{
    public class LabelWithValue : Label
    {
        /// <summary>
        /// Registered as "sValue"; the sValue property below reads and writes it.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            propertyName: "sValue",
            returnType: typeof(string),
            declaringType: typeof(LabelWithValue),
            defaultValue: default(string));

        public string sValue
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
