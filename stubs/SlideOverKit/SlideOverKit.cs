// Replacement for SlideOverKit, which the registry does not serve: a page that holds a slide
// menu. The menu is a child of the page, so its Navigation and focus are the page's; it shows
// when ShowMenu is called and hides again with HideWithoutAnimations.
using Xamarin.Forms;

namespace SlideOverKit
{
    public enum MenuOrientation
    {
        LeftToRight,
        RightToLeft,
        TopToBottom,
        BottomToTop
    }

    public class MenuContainerPage : ContentPage
    {
        SlideMenuView slideMenu;

        public SlideMenuView SlideMenu
        {
            get { return slideMenu; }
            set
            {
                if (slideMenu != null)
                    InternalChildren.Remove(slideMenu);
                slideMenu = value;
                if (slideMenu != null)
                    InternalChildren.Add(slideMenu);
            }
        }

        public void ShowMenu()
        {
            if (slideMenu != null)
                slideMenu.IsVisible = true;
        }
    }

    public class SlideMenuView : ContentView
    {
        public SlideMenuView()
        {
            IsVisible = false;
        }

        public bool IsFullScreen { get; set; }
        public MenuOrientation MenuOrientations { get; set; }
        public Color BackgroundViewColor { get; set; }

        public bool IsShown => IsVisible;

        public void HideWithoutAnimations()
        {
            IsVisible = false;
        }
    }
}
