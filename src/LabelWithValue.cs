using Xamarin.Forms;

namespace Dalrero
{
    public class LabelWithValue : Label
    {
        /// <summary>
        /// The bindable property is registered as "sValue", but sValue below is a plain
        /// auto-property that does not use it.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            propertyName: "sValue",
            returnType: typeof(string),
            declaringType: typeof(LabelWithValue),
            defaultValue: default(string));

        public string sValue
        {
            get;
            set;
        }
    }
}
