/*
 * An Image that carries an extra string, bindable as sValue and stored through ValueProperty, with
 * a null default.
 */
using Xamarin.Forms;

namespace Dalrero
{
    public class ImageWithValue : Image
    {
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(
            propertyName: "sValue",
            returnType: typeof(string),
            declaringType: typeof(ImageWithValue),
            defaultValue: default(string));

        public string sValue
        {
            get { return (string)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }
}
