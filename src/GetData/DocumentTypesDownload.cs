namespace CalreRio.Portals.Data.GetData
{
    /// <summary>
    /// The explicit values 0, 4 and 5 are fixed codes. Adding or reordering members must keep these
    /// numbers.
    /// </summary>
    public enum DocumentTypesDownload
    {
        /// <summary>
        /// It corresponds to an Invoice(PV).
        /// </summary>
        Invoice,

        /// <summary>
        /// It corresponds to a Utility Document.
        /// </summary>
        UtilitiesDocument = 4,

        /// <summary>
        /// It corresponds to a contract.
        /// </summary>
        Contract = 5,
    }
}
