/*
 * Extends Picker with a string property and a Label property that callers set.
 */
using Xamarin.Forms;

namespace Dalrero
{
    public class PickerWithValue : Picker
    {
        public string sValue { get; set; }





        public Label lLinkedLabel { get; set; }


    }
}
