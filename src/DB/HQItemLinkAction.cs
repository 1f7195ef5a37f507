namespace MELDADEX.Fashion.DB
{
    /// <summary>
    /// What Commit does with a worksheet row. The row's names are aliases of the worksheet's.
    /// </summary>
    public enum HQItemLinkAction
    {
        None = 0,
        Add = 1,
        Link = 2,
        Ignore = 3,
        NewFromHQ = Add,
        Linked = Link,
        NewFromStore = Ignore
    }

    public enum HQItemLinkReference
    {
        None,
        Component,
        InCollection
    }
}
