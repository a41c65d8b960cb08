/*
 * Tests the document lookups: templates offered on the agents portal, documents attached to a
 * contract or an adhesion, the upload size limit, and the content type chosen from a file
 * extension. Both database rows and their SaaS XML counterparts are checked. File bodies are
 * compared through their base64 form.
 */
using System;
using System.Text;
using CalreRio.Portals.Data.DataTypes;
using CalreRio.Portals.Data.GetData;
using Xunit;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Job 23: documents.</summary>
    public class DocumentTests
    {
        /// <summary>
        /// The stored document body. Results carry it in their Template field as base64.
        /// </summary>
        static readonly byte[] File = Encoding.UTF8.GetBytes("%PDF-1.4 contrato de adesão");

        public DocumentTests()
        {
            Settings.Load();
            // Empties the three tables for each new test instance.
            Db.Clear("Utilities Document Setup", "Utilities Contract Documents", "Agents Portal Setup");
        }

        [Fact]
        public void DocumentsOfThePortalOfAContractAndOfAnAdhesion()
        {
            Db.Insert("Utilities Document Setup", "Code", "D1", "Template File Name", "contrato.pdf", "Description", "Contrato", "Blob Extension", "pdf", "Template", File, "Available on Agents Portal", 1);
            // D2 lacks a description, an extension and template bytes. A single result is
            // expected, so only D1 is listed.
            Db.Insert("Utilities Document Setup", "Code", "D2", "Template File Name", "vazio.pdf", "Available on Agents Portal", 1);
            Db.Insert("Utilities Contract Documents", "Contract No_", "K1", "Document ID", 3, "Document Name", "fatura.pdf", "Document Note", "Fatura", "Document Extension", "pdf", "Document", File);
            Db.Insert("Utilities Contract Documents", "Contract No_", "A1", "Document ID", 4, "Document Name", "adesao.pdf", "Document Note", "Adesão", "Document Extension", "pdf", "Document", File);
            Db.Insert("Agents Portal Setup", "Max_ Upload File Size", 5);

            DocumentBean template = Assert.Single(GetDocuments.GetUtilitiesDocument());
            // Download carries the Descarregar label.
            Assert.Equal(("D1", "contrato.pdf", "Contrato", "pdf", "Descarregar"), (template.Code, template.Name, template.Description, template.Extension, template.Download));
            DocumentBean contract = Assert.Single(GetDocuments.GetContractDocument("K1"));
            Assert.Equal(("3", "fatura.pdf", "Descarregar"), (contract.Code, contract.Name, contract.Download));
            // The adhesion lookup reads the same contract documents table by contract number A1.
            // Template holds the stored bytes as base64.
            DocumentBean adhesion = Assert.Single(GetDocuments.GetAdhesionDocument("A1"));
            Assert.Equal(File, Convert.FromBase64String(adhesion.Template));
            Assert.Equal(5, GetDocuments.GetDocumentMaxSize());
        }

        [Fact]
        public void ContentTypesFollowTheExtensionFamily()
        {
            // Extensions match regardless of case and by family: CSV maps to the Excel type and
            // odt to the Word type. An unknown extension falls back to application/octet-stream.
            Assert.Equal("application/vnd.ms-excel", GetDocuments.getDocumentContentType("CSV"));
            Assert.Equal("application/msword", GetDocuments.getDocumentContentType("odt"));
            Assert.Equal("image/png", GetDocuments.getDocumentContentType("png"));
            Assert.Equal("application/octet-stream", GetDocuments.getDocumentContentType("exe"));
        }

        [Fact]
        public void SaaSDocumentsComeFromTheAgentsPortal()
        {
            Bc.Records("GetUtilitiesDocument", "<L><R><Code>D1</Code><Name>contrato.pdf</Name><Description>Contrato</Description><Extension>pdf</Extension><MESSAGE>Descarregar</MESSAGE></R></L>");
            Bc.Records("GetContractDocument", @"<L><R><companyName>K1</companyName><Code>3</Code><Name>fatura.pdf</Name><Description>Fatura</Description><Extension>pdf</Extension>
                <Template>JVBERi0=</Template><MESSAGE>Descarregar</MESSAGE></R></L>");
            Bc.Records("GetDocumentMaxSize", "<L><R><Size>7</Size></R></L>");
            using (Bc.SaaS())
            {
                Assert.Equal("contrato.pdf", Assert.Single(GetDocuments.GetUtilitiesDocument()).Name);
                Assert.Equal("3", Assert.Single(GetDocuments.GetContractDocument("K1")).Code);
                // No separate adhesion data is given. The adhesion lookup is expected to return
                // the Template of the contract document record.
                Assert.Equal("%PDF-", Encoding.ASCII.GetString(Convert.FromBase64String(Assert.Single(GetDocuments.GetAdhesionDocument("K1")).Template)));
                // The limit comes from the served Size element.
                Assert.Equal(7, GetDocuments.GetDocumentMaxSize());
            }
        }
    }
}
