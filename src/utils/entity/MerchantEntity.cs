namespace Front.utils.entity
{
    /// <summary>
    /// A store of the signed-in account. logo is a picture URL printed at the top of tickets.
    /// </summary>
    public class MerchantEntity
    {
        public long merchantId;
        public string merchantName;
        public string logo;
        public string address;
        public string concatMobile;
    }
}
