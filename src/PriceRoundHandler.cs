namespace MELDADEX.Fashion.BO
{
    /// <summary>
    /// A delegate allowing a client application to round a price
    /// </summary>
    /// <param name="price">The price</param>
    public delegate decimal PriceRoundHandler(decimal price);
}
