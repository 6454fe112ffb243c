/*
 * Declares a public class that holds no state and has only an empty public constructor.
 */
namespace Dalrero
{
    public class IsBusy
    {
        public IsBusy()
        {
        }
    }
}
