using System;
using CalreRio.Portals.Data.Account;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;

namespace CalreRio.Portals.Example
{
    /// <summary>
    /// Does what the agents portal's pages do with the library: logs an agent in, lists the
    /// agent's customers and shows one customer's contract invoices and readings.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            AgentBean agent = DoLogin.LoginAgent("AG01", "demo");
            if (agent == null)
            {
                Console.WriteLine("Login failed");
                return 1;
            }
            Console.WriteLine($"Agent {agent.AgentID}: {agent.AgentName} <{agent.AgentEmail}>, commissions visible: {agent.AllowViewCommission}");

            Console.WriteLine("Customers:");
            foreach (ClientBean client in GetCustomersInfo.GetClientListByAgentID(agent.AgentID))
                Console.WriteLine($"  {client.ClientID}  {client.ClientName}  {client.ClientVAT}  {client.ClientPostCode}");

            // The page takes the contract from the customer's contract list.
            const string contract = "CT0001";
            Console.WriteLine($"Invoices of contract {contract}:");
            foreach (InvoicesBean invoice in GetInvoicesInfo.GetInvoicesByContractID(contract))
                Console.WriteLine($"  {invoice.DocumentType} {invoice.DocumentNumber}  issued {invoice.EmissionDate:yyyy-MM-dd}  due {invoice.PayDate:yyyy-MM-dd}  {invoice.Value:0.00} EUR, pending {invoice.PendingValue:0.00} ({invoice.Pending})");

            Console.WriteLine($"Readings of contract {contract}:");
            foreach (ReadingsBean reading in GetReadingsInfo.GetReadingsByContractID(contract))
                Console.WriteLine($"  {reading.Period}  meter {reading.MeterSerialNumber}  {reading.Description}: {reading.Read} ({reading.Source}), consumption {reading.RealConsumption}");
            return 0;
        }
    }
}
