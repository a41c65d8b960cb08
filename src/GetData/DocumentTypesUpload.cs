namespace CalreRio.Portals.Data.GetData
{
	/// <summary>
	/// Contract is 0 and Adhesion is 1, so member order defines the stored value.
	/// </summary>
	public enum DocumentTypesUpload
	{
		Contract,

        /// <summary>
        /// This one marks the upload as Proposal.
        /// </summary>
        Adhesion
    }
}
