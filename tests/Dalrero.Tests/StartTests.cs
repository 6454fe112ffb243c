using Android.Views;
using Xunit;

namespace Dalrero.Tests
{
    [Collection("app")]
    public class StartTests
    {
        [Fact]
        public void StartShowsFeaturedVideosAndTheLoginPopup()
        {
            var s = new AppSession();
            Assert.IsType<DalreroPage>(s.Top);
            Assert.Contains("Evening Headlines", s.Screen);
            Assert.Contains("PopupLoginView", s.Screen);
            System.Console.WriteLine(s.Screen);
        }
    }
}
