namespace CalreRio.Portals.Data.DataTypes
{
    /// <summary>
    /// Change request row. The _str fields hold dates already formatted as text, so they cannot be
    /// sorted as dates.
    /// </summary>
    public class RequestBean
    {
        public string No { get; set; }
        public string RequestDate_str { get; set; }
        public string CPE { get; set; }
        public string ClientId { get; set; }
        public string ClientFiscalId { get; set; }
        public string State { get; set; }
        public string StatusDate_str { get; set; }
        public string MotiveRejection { get; set; }
        public string Message { get; set; }
        /// <summary>
        /// Tem de ser um código interno porque é um "option" e não uma referencia a tabela outra tabela.
        /// </summary>
        public string Bar { get; set; }

        /// <summary>
        /// Tipo de pedido de alteração - Tem de ser um código interno porque é um "option" e não uma referencia a tabela outra tabela.
        /// </summary>
        public string ChangeType { get; set; }

        /// <summary>
        /// Text, like the other _str date fields.
        /// </summary>
        public string CreationDate_str { get; set; }

        public string ContractNo { get; set; }

        public string AgentNo { get; set; }
    }
}
