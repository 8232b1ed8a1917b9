/*
 * Tests that pass asset-message XML strings to Parser.DoSimpleTransform, load the returned text
 * into an XmlDocument and check values by XPath. The expected paths encode the rules: spaces in
 * Name and Instance become underscores, a Subsystems group gets a child named by its Instance, IRI
 * appears as Ready-to-Work with the change reason as Reason, and an Item's Type field becomes an
 * attribute.
 */
using System.Xml;
using SmartSystemXmlTool;
using Xunit;

namespace SmartSystemXmlTool.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// LoadXml makes a test fail if the transform returns text that is not well-formed XML.
        /// </summary>
        private static XmlDocument Transform(string assetMessage)
        {
            XmlDocument dom = new XmlDocument();
            dom.LoadXml(Parser.DoSimpleTransform(assetMessage));
            return dom;
        }

        [Fact]
        public void AssetMessageBecomesTheSimpleFormThatWindow1Reads()
        {
            XmlDocument dom = Transform(@"
<Subsystem Name=""SS Client"">
  <Group Name=""Identity"">
    <Field Name=""Type"">700</Field>
    <Field Name=""Family"">C</Field>
    <Field Name=""Model"">Color</Field>
  </Group>
  <Group Name=""IRI"">
    <Field Name=""Change Reason"">Boot</Field>
  </Group>
  <Group Name=""Subsystems"" Instance=""SS Ref Client"">
    <Group Name=""Info"">
      <Field Name=""Version"">3.40.12</Field>
    </Group>
  </Group>
  <Group Name=""Subsystems"" Instance=""Memory"">
    <Field Name=""Memory Load"">42</Field>
  </Group>
</Subsystem>");

            Assert.Equal("700", dom.SelectSingleNode("//SS_Client/Identity/Type").InnerText);
            // Both spellings, "Change Reason" here and "ChangeReason" in the next test, are
            // expected in the same Reason element.
            Assert.Equal("Boot", dom.SelectSingleNode("//SS_Client/Ready-to-Work/Reason").InnerText);
            Assert.Equal("3.40.12", dom.SelectSingleNode("//SS_Client/Subsystems/SS_Ref_Client/Info/Version").InnerText);
            Assert.Equal("42", dom.SelectSingleNode("//SS_Client/Subsystems/Memory/Memory_Load").InnerText);
        }

        [Fact]
        public void ItemsGroupsAndChangeReasonFollowTheirOwnRules()
        {
            XmlDocument dom = Transform(@"
<Subsystem Name=""SS Client"">
  <Group Name=""IRI"">
    <Field Name=""ChangeReason"">Timer</Field>
  </Group>
  <Group Name=""Subsystems"" Instance=""Battery"">
    <Group Name=""Group"" Instance=""Main Battery"">
      <Group Name=""Item"" Instance=""Battery Load"">
        <Field Name=""Value"">80</Field>
        <Field Name=""Type"">percent</Field>
      </Group>
    </Group>
  </Group>
</Subsystem>");

            Assert.Equal("Timer", dom.SelectSingleNode("//SS_Client/Ready-to-Work/Reason").InnerText);
            // The Group and Item wrapper names are dropped, so only their Instance values form the
            // path.
            XmlElement item = (XmlElement)dom.SelectSingleNode("//SS_Client/Subsystems/Battery/Main_Battery/Battery_Load");
            Assert.NotNull(item);
            Assert.Equal("percent", item.GetAttribute("Type"));
            Assert.Equal("80", item.InnerText);
        }

        [Fact]
        public void MalformedAssetMessageThrows()
        {
            // Group and Subsystem are left unclosed, so an XmlException or a subclass must leave
            // the transform.
            Assert.ThrowsAny<XmlException>(() => Parser.DoSimpleTransform("<Subsystem Name=\"SS Client\"><Group>"));
        }
    }
}
