namespace Dallevia.MobileControls
{
    /// <summary>
    /// Kinds of list rows; the second names stand for the same kinds.
    /// </summary>
    public enum ItemType
    {
        Application,
        Ad,
        Review,
        PreviousPageLink,
        NextPageLink,

        Advertisment = Ad,
        TextAd = Ad,
        New = Review,
        PrevPage = PreviousPageLink,
        NextPage = NextPageLink
    }
}
