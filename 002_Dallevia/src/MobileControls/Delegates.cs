namespace Dallevia.MobileControls
{
    public delegate void CustomEventHandler();

    /// <summary>
    /// Raised by a list that wants the given page loaded.
    /// </summary>
    public delegate void DataRequestedEventHandler(int Page);

    public delegate void SmoothListBoxItemEventHandler(object Item);
}
