/*
 * Checks message texts looked up by ID, and the message lists of a contract as agents and
 * customers see them. Each is tested first from operation rows and then inside a using block
 * around Bc.SaaS(). The records given to Bc.Records in the constructor serve every test, including
 * the SaaS one.
 */
using System;
using System.Linq;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using CalreRio.Portals.Data.Helpers;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Job 19: messages of a contract, their texts from the SOAP codeunits (or, SaaS, the web service).</summary>
    public class MessageTests
    {
        public MessageTests()
        {
            Settings.Load();
            Db.Clear("Cust Portal Operation", "Agents Portal Operation");
            // Message 5 splits its text with '|'. R7 appears twice with different source values,
            // so the lookup must choose by source as well as by ID.
            Bc.Records("FxGetMessageByID", @"<Messages text=""Text"">
                <Message><ID>5</ID><Text>Pedido aceite|O seu pedido foi tratado com sucesso pela equipa</Text></Message>
                <Message><ID>6</ID><Text>Leitura comunicada com sucesso</Text></Message>
                <Message><ID>R7</ID><source>0</source><Text>Reclamação recebida</Text></Message>
                <Message><ID>R7</ID><source>2</source><Text>Fora de prazo</Text></Message></Messages>");
        }

        [Fact]
        public void CodeunitsGiveTheMessageTextsPerPortalAndSource()
        {
            Assert.Equal("Leitura comunicada com sucesso", GenericMethods.getMessagesFromID(6));
            Assert.Equal("Fora de prazo", GenericMethods.getMessagesFromID_Agent("R7", 2));
            // Message 5 has no source element, so asking for it with source 2 gives an empty
            // string rather than its text.
            Assert.Equal("", GenericMethods.getMessagesFromID_Agent("5", 2));
        }

        [Fact]
        public void AgentsSeeCustomerAndAgentMessagesWithTheirRejections()
        {
            // The day comes from Creation Date and the time of day from Creation Time, whose own
            // date part is only a placeholder. The asserts expect the two merged into one send
            // time of 10:30 on that day.
            Db.Insert("Cust Portal Operation", "ID", 5, "Contract No_", "K1", "Change Type", 3, "Accepted", 1, "Creation Date", new DateTime(2026, 11, 2),
                "Creation Time", new DateTime(1754, 1, 1, 10, 30, 0));
            // This customer row is expected not to appear in the agent list.
            Db.Insert("Cust Portal Operation", "ID", 6, "Contract No_", "K1", "Change Type", 1);
            Db.Insert("Agents Portal Operation", "Request No_", "R7", "Utilities Contract No_", "K1", "Change Type", 5, "Status", 2, "Creation Date", new DateTime(2026, 11, 3, 9, 0, 0));

            var messages = GetMessages.GetMessagesByContractID_Agents("K1");

            // The agent request, created a day after the customer row, comes first.
            Assert.Equal(new[] { "R7", "5" }, messages.Select(m => m.ID));
            // Status 2 comes back as Treated "2" and Change Type 5 as TypeId "5". Message and
            // MotiveRejection hold those literal words.
            Assert.Equal(("A", "Message", "MotiveRejection", " / ", "2", "5"), (messages[0].MessageEntitySource, messages[0].Message, messages[0].MotiveRejection, messages[0].Bar, messages[0].Treated, messages[0].TypeId));
            Assert.Equal(("C", "Message", "", new DateTime(2026, 11, 2, 10, 30, 0)), (messages[1].MessageEntitySource, messages[1].Message, messages[1].MotiveRejection, messages[1].SendDate));
        }

        [Fact]
        public void CustomersSeeTheirMessagesShortened()
        {
            Db.Insert("Cust Portal Operation", "ID", 5, "Contract No_", "K1", "Change Type", 3, "Creation Date", new DateTime(2026, 11, 2));
            Db.Insert("Cust Portal Operation", "ID", 6, "Multicom Contract No_", "K1", "Change Type", 2, "Creation Date", new DateTime(2026, 11, 1));

            // The key carries an mc| prefix, yet both the Contract No_ row and the Multicom
            // Contract No_ row are expected.
            var messages = GetMessages.GetMessagesByContractID_Clients("mc|K1");

            // The shortened texts end in " ...", and the '|' of message 5 turns into </br>. The
            // row created later comes first.
            Assert.Equal(new[] { "Pedido aceite</br>O seu pedid ...", "Leitura comunic ..." }, messages.Select(m => m.Message));
        }

        [Fact]
        public void SaaSMessagesComeFromTheCustomerPortal()
        {
            Bc.Records("GetMessagesData", @"<M>
                <R><cntrctId>K1</cntrctId><tipo>true</tipo><ID>R7</ID><MessageSource>A</MessageSource><Tipo_Mensagem_Key>5</Tipo_Mensagem_Key><Status>2</Status><Data_Envio>03-11-2026 09:00</Data_Envio></R>
                <R><cntrctId>K1</cntrctId><tipo>false</tipo><ID>6</ID><MessageSource>C</MessageSource><Tipo_Mensagem_Key>2</Tipo_Mensagem_Key><Status>1</Status><Data_Envio>01-11-2026 08:00</Data_Envio></R></M>");
            using (Bc.SaaS())
            {
                // The agent list is expected to hold only the row with tipo true, and the customer
                // list only the other row. Data_Envio is read as day-month-year with a time.
                MessagesBean agent = Assert.Single(GetMessages.GetMessagesByContractID_Agents("K1"));
                Assert.Equal(("Message", "MotiveRejection", new DateTime(2026, 11, 3, 9, 0, 0)), (agent.Message, agent.MotiveRejection, agent.SendDate));
                MessagesBean customer = Assert.Single(GetMessages.GetMessagesByContractID_Clients("K1"));
                Assert.Equal(("6", "Leitura comunic ..."), (customer.ID, customer.Message));
                Assert.Equal("Fora de prazo", GenericMethods.getMessagesFromID_Agent("R7", 2));
            }
        }
    }
}
