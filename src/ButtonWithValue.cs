using Xamarin.Forms;

namespace Dalrero
{
    public class ButtonWithValue : Button
    {
        /// <summary>
        /// The bindable property is registered as "sValue", but the sValue property below is a
        /// plain auto-property that does not read or write it.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            propertyName: "sValue",
            returnType: typeof(string),
            declaringType: typeof(ButtonWithValue),
            defaultValue: default(string));

        public string sValue
        {
            get;
            set;
        }
    }
}
