using CalreRio.Portals.Data.Helpers;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Message texts through the SOAP codeunits (not SaaS).</summary>
    public class MessageTextTests
    {
        public MessageTextTests()
        {
            Settings.Load();
            Bc.Records("FxGetMessageByID", @"<Messages text=""Text"">
                <Message><ID>5</ID><source>1</source><Text>Pedido aceite Texto Explicação</Text></Message>
                <Message><ID>5</ID><source>2</source><Text>Pedido recusado Texto Explicação</Text></Message>
                <Message><ID>6</ID><Text>Outra mensagem</Text></Message></Messages>");
        }

        [Fact]
        public void CustomerPortalCodeunitGivesTheMessageText()
        {
            Assert.Equal("Outra mensagem", GenericMethods.getMessagesFromID(6));
        }

        [Fact]
        public void AgentsPortalCodeunitGivesTheMessageOfTheSource()
        {
            Assert.Equal("Pedido recusado Texto Explicação", GenericMethods.getMessagesFromID_Agent("5", 2));
        }
    }
}
