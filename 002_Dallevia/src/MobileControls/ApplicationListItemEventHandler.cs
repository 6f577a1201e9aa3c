/*
 * Declares a callback type that receives one ApplicationListItem as its argument.
 */
namespace Dallevia.MobileControls
{
    public delegate void ApplicationListItemEventHandler(ApplicationListItem Item);
}
