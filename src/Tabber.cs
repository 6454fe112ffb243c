using System.Windows.Input;
using Dalrero.Models;
using Xamarin.Forms;

namespace Dalrero
{
    /// <summary>
    /// One stop in the remote's focus order. The pages keep a list of these, move isFocussed
    /// along it by TabIndex and run RunCommand on select.
    /// </summary>
    public class Tabber
    {
        public string sName;
        public int TabIndex;
        public bool isFocussed;
        public View BorderView;
        public ICommand RunCommand;
        public FeatureView TabFeature;
        public MenuChannel TabMenu;
        public MenuNext TabNextButton;
        public View vOtherView;

        /// <summary>
        /// An empty stop that belongs to no list; GetTabber returns it when no name matches.
        /// </summary>
        public Tabber() : this("", 0, null)
        {
        }

        /// <summary>
        /// A new stop starts unfocused, and its border shows that, even where a stop that was
        /// dropped from the list had left it highlighted.
        /// </summary>
        public Tabber(string vsName, int viTabIndex, View vBorderView)
        {
            sName = vsName;
            TabIndex = viTabIndex;
            BorderView = vBorderView;
            isFocussed = false;
            ShowFocus();
        }

        public void Focus()
        {
            isFocussed = true;
            ShowFocus();
        }

        public void UnFocus()
        {
            isFocussed = false;
            ShowFocus();
        }

        /// <summary>
        /// A framed stop shows focus as a white border. The menu's Back and Next stops show it on
        /// their MenuNext button.
        /// </summary>
        void ShowFocus()
        {
            if (BorderView is Frame frBorder)
            {
                frBorder.BorderColor = isFocussed ? Color.White : Color.Default;
            }

            if (TabNextButton != null)
            {
                if (isFocussed)
                {
                    TabNextButton.SetFocused(sName == "Back", sName == "Next");
                }
                else
                {
                    TabNextButton.SetUnFocused(sName == "Back", sName == "Next");
                }
            }
        }
    }
}
