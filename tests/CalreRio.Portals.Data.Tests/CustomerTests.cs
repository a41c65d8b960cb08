/*
 * Tests listing customers by agent and looking up a single customer. The constructor seeds one
 * post code and three customers with identical contact data, two for AG01 and one for AG02. Any
 * difference in a result therefore comes from the agent filter or from masking. Lookups depend on
 * the session set through Page.AgentSession: another agent's customer can come back with address,
 * email, post code and phones masked. SaaS tests repeat both paths with XML customer records.
 */
using System.Linq;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Jobs 5 (an agent's customers) and 6 (customer lookup, contacts masked for other agents).</summary>
    public class CustomerTests
    {
        public CustomerTests()
        {
            Settings.Load();
            Db.Clear("Customer", "Post Code");
            Db.Insert("Post Code", "Code", "1000-001", "City", "Lisboa", "Country_Region Code", "PT");
            // The name holds an ampersand to show HTML encoding. Customer Type ES and the ID
            // document columns feed the Spanish lookup.
            foreach (var (no, agent) in new[] { ("C0001", "AG01"), ("C0002", "AG02"), ("C0003", "AG01") })
                Db.Insert("Customer", "No_", no, "Name", "Maria & Filhos", "Agent No_", agent, "Address", "Rua das Flores 12", "Address 2", "2 Esq",
                    "Post Code", "1000-001", "E-Mail", "maria.silva@mail.com", "Phone No_", "912 345 678", "Cell Phone No_", "934 000 111",
                    "Payment Terms Code", "30D", "Payment Method Code", "DD", "Customer Type ES", 1, "ID Doc_ Type Code ES", "NIF", "ID Doc_ No_ ES", "X123");
        }

        [Fact]
        public void AgentsCustomersAreListedByAgent()
        {
            // The agent id is passed already wrapped in single quotes. An empty string, further
            // down, lists all three customers.
            var clients = GetCustomersInfo.GetClientListByAgentID("'AG01'");

            Assert.Equal(new[] { "C0001", "C0003" }, clients.Select(c => c.ClientID).OrderBy(x => x));
            // The ampersand comes back HTML-encoded.
            Assert.Equal("Maria &amp; Filhos", clients[0].ClientName);
            Assert.Equal("934 000 111", clients[0].ClientCellPhone);
            Assert.Equal(3, GetCustomersInfo.GetClientListByAgentID("").Count);
        }

        [Fact]
        public void SaaSAgentsCustomersComeFromTheService()
        {
            Bc.Records("GetClientListByAgentID", @"<Customers>
                <C><agentID>AG01</agentID><No>C0007</No><Name>Rui</Name><VATRegistrationNo>PT1</VATRegistrationNo><PhoneNo>1</PhoneNo><EMail>r@x.pt</EMail>
                <Address>Rua A</Address><Address2></Address2><PostCode>1000-001</PostCode><PaymentTermsCode>30D</PaymentTermsCode><AgentNo>AG01</AgentNo><CellPhoneNo>9</CellPhoneNo></C>
                <C><agentID>AG02</agentID><No>C0008</No><Name>Sara</Name><VATRegistrationNo>PT2</VATRegistrationNo><PhoneNo>2</PhoneNo><EMail>s@x.pt</EMail>
                <Address>Rua B</Address><Address2></Address2><PostCode>1000-001</PostCode><PaymentTermsCode>30D</PaymentTermsCode><AgentNo>AG02</AgentNo><CellPhoneNo>8</CellPhoneNo></C></Customers>");
            using (Bc.SaaS())
            {
                // Passed without quotes here. Of the two served records, only the AG01 one is
                // returned.
                ClientBean client = Assert.Single(GetCustomersInfo.GetClientListByAgentID("AG01"));

                Assert.Equal(("C0007", "Rui", "r@x.pt", "AG01"), (client.ClientID, client.ClientName, client.ClientEmail, client.AgentNo));
            }
        }

        [Fact]
        public void OwnCustomerIsShownPlainAndAnotherAgentsIsMasked()
        {
            // Session for AG01 with true as the second argument: its own customers come back plain
            // and AG02's come back masked.
            Page.AgentSession("AG01", true);

            ClientBean own = GetCustomersInfo.IsExistingClient("C0001");
            // The post code is returned joined with its city from the Post Code table.
            Assert.Equal(("Rua das Flores 12", "maria.silva@mail.com", "1000-001 Lisboa", "912 345 678"), (own.ClientAddress, own.ClientEmail, own.ClientPostCode, own.ClientPhone));
            Assert.Equal(("30D", "DD"), (own.ClientPaymentTermsCode, own.ClientPaymentMethod));

            ClientBean other = GetCustomersInfo.IsExistingClient("C0002");
            // Parts of up to three characters stay as they are, and longer ones keep only their
            // first character: Flores becomes F*****, Lisboa L*****, 1000 1***, and com stays.
            // Phone groups are masked even at three characters, so 912 becomes 9**.
            Assert.Equal(("Rua das F***** 12", "m****.s****@m***.com", "1***-001 L*****", "9** 3** 6**"), (other.ClientAddress, other.ClientEmail, other.ClientPostCode, other.ClientPhone));

            // With false as the second argument, another agent's customer is shown plain.
            Page.AgentSession("AG01", false);
            Assert.Equal("maria.silva@mail.com", GetCustomersInfo.IsExistingClient("C0002").ClientEmail);

            Db.Insert("Customer", "No_", "C0004", "Agent No_", "AG01", "Post Code", "1000-001<br>");
            // No Post Code row matches this code. After the HTML-encoded code, only the separating
            // space remains.
            Assert.Equal("1000-001&lt;br&gt; ", GetCustomersInfo.IsExistingClient("C0004").ClientPostCode);
        }

        [Fact]
        public void SpanishLookupReadsTheIdentityDocumentAndMasks()
        {
            // AG09 owns none of the customers, so C0001's details come back masked.
            Page.AgentSession("AG09", true);

            ClientBean client = GetCustomersInfo.IsExistingClient_ELES("C0001");

            // Customer Type ES 1 is expected as person type "1", beside the document type and
            // number.
            Assert.Equal(("1", "NIF", "X123"), (client.PersonType, client.IdDocType, client.IdDocNumber));
            Assert.Equal("9** 0** 1**", client.ClientCellPhone);
        }

        [Fact]
        public void SaaSLookupMasksByTheRecordsAgent()
        {
            // The second post code is XML-escaped. It therefore reads as 1000-001<br> and is
            // expected HTML-encoded again on output.
            Bc.Records("IsExistingClient", @"<Customers><C><clientID>C0009</clientID><No>C0009</No><Name>Rui</Name><VATRegistrationNo>PT1</VATRegistrationNo>
                <PhoneNo>912 345 678</PhoneNo><EMail>rui.costa@mail.pt</EMail><Address>Avenida Central</Address><Address2></Address2><PostCode>1000-001</PostCode>
                <PaymentTermsCode>30D</PaymentTermsCode><PaymentMethodCode>DD</PaymentMethodCode><CellPhoneNo>9</CellPhoneNo><AgentNo>AG02</AgentNo></C>
                <C><clientID>C0010</clientID><No>C0010</No><Name>Ana</Name><VATRegistrationNo>PT2</VATRegistrationNo><PhoneNo></PhoneNo><EMail></EMail><Address></Address><Address2></Address2>
                <PostCode>1000-001&lt;br&gt;</PostCode><PaymentTermsCode></PaymentTermsCode><PaymentMethodCode></PaymentMethodCode><CellPhoneNo></CellPhoneNo><AgentNo>AG02</AgentNo></C></Customers>");
            Bc.Records("GetCityByPostCode", @"<PostCodes text=""City""><P><PostCode>1000-001</PostCode><City>Lisboa</City></P></PostCodes>");
            using (Bc.SaaS())
            {
                Page.AgentSession("AG02", true);
                // AG02 matches the record's AgentNo, so the address stays plain. The city from the
                // GetCityByPostCode record joins the post code.
                Assert.Equal(("Avenida Central", "1000-001 Lisboa"), (GetCustomersInfo.IsExistingClient("C0009").ClientAddress, GetCustomersInfo.IsExistingClient("C0009").ClientPostCode));
                Assert.Equal("1000-001&lt;br&gt; ", GetCustomersInfo.IsExistingClient("C0010").ClientPostCode);

                // Masking follows the AgentNo of the served record. For AG01 the same record comes
                // back masked.
                Page.AgentSession("AG01", true);
                ClientBean masked = GetCustomersInfo.IsExistingClient("C0009");
                Assert.Equal(("A****** C******", "rui.c****@m***.pt"), (masked.ClientAddress, masked.ClientEmail));
            }
        }

        [Fact]
        public void MaskingKeepsShortPartsAndTheFirstLetterOfLongOnes()
        {
            // The number is the longest part kept whole. With 2, a three-character part keeps only
            // its first letter (com becomes c**); with 1, do becomes d*. The email is split at @
            // and dots, and the text at the given separator.
            Assert.Equal("a**@e******.c**", GetCustomersInfo.MaskEmail("ana@example.com", 2));
            Assert.Equal("R** d* S*******", GetCustomersInfo.MaskText("Rua do Sobreiro", ' ', 1));
        }
    }
}
