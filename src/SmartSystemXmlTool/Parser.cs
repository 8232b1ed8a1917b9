/*
 * Reshapes a generic Subsystem/Group/Field XML document into an XML document whose element names
 * come from the data, using an XSLT 1.0 stylesheet compiled on every call. The input is read from
 * a string, and the output is written into a string as indented XML. Group and Field names, or
 * Instance attributes, become element names, with spaces turned into underscores.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace SmartSystemXmlTool
{
    public class Parser
    {
        // Simple transform using the XslCompiledTransform class
        public static string DoSimpleTransform(string xmlText)
        {

            // The specific Group templates have default priority 0.5, so they win over the bare
            // Group template at priority 0. The IRI Field patterns outrank the bare Field template
            // in the same way. A Subsystem emits its non-Subsystems groups first and its
            // Subsystems group last, wrapped in an extra Subsystems element. Children of that
            // group are sorted by their string value. An Item takes only the text of its first
            // Field. For example, Field Name="Serial No" holding 42 becomes an element named
            // Serial_No whose text is 42.
            string xslText = @"<xsl:stylesheet xmlns:xsl=""http://www.w3.org/1999/XSL/Transform"" version=""1.0"">
                <xsl:output method=""xml"" omit-xml-declaration=""no"" indent=""yes"" encoding=""utf-8""/>
                <xsl:strip-space elements=""*""/>
                <xsl:template match=""Subsystem"">
					<xsl:variable name=""SubSysSection"" select=""./Group[@Name='Subsystems']""/>
					<xsl:element name=""{translate(./@Name,' ','_')}"">
						<xsl:apply-templates select=""Group[@Name!='Subsystems']"" />
						<xsl:element name=""Subsystems"">
							<xsl:apply-templates select=""$SubSysSection""/>
                        </xsl:element>
					</xsl:element>
                </xsl:template>
				<xsl:template match=""Group[@Name='Item']"">
					<xsl:element name=""{translate(./@Instance,' ','_')}"">
                        <xsl:if test=""./Field[@Name='Type']"">
                            <xsl:attribute name=""Type"">
                                <xsl:value-of select=""./Field[@Name='Type']""/>
                            </xsl:attribute>
                        </xsl:if>
						<xsl:value-of select=""./Field""/>
					</xsl:element>
				</xsl:template>
				<xsl:template match=""Group[@Name='Group']"">
					<xsl:element name=""{translate(./@Instance,' ','_')}"">
						<xsl:apply-templates />
					</xsl:element>
				</xsl:template>
				<xsl:template match=""Group[@Name='Subsystems']"">
					<xsl:element name=""{translate(./@Instance,' ','_')}"">
						<xsl:apply-templates>
							<xsl:sort />
						</xsl:apply-templates>
					</xsl:element>
				</xsl:template>
				<xsl:template match=""Group"">
						<xsl:element name=""{translate(./@Name,' ','_')}"">
							<xsl:apply-templates />
						</xsl:element>
				</xsl:template>
				<xsl:template match=""Group[@Name='IRI']"">
					<xsl:element name=""Ready-to-Work"">
						<xsl:apply-templates />
					</xsl:element>
				</xsl:template>
				<xsl:template match=""Group[@Name='IRI']/Field[@Name='Change Reason']"">
					<xsl:element name=""Reason"">
					    <xsl:value-of select="".""/>
					</xsl:element>
				</xsl:template>
				<xsl:template match=""Group[@Name='IRI']/Field[@Name='ChangeReason']"">
					<xsl:element name=""Reason"">
					    <xsl:value-of select="".""/>
					</xsl:element>
				</xsl:template>
				<xsl:template match=""Field"">
					<xsl:element name=""{translate(./@Name,' ','_')}"">
						<xsl:value-of select="".""/>
					</xsl:element>
				</xsl:template>
</xsl:stylesheet>";

            XslCompiledTransform xslt = new XslCompiledTransform();
            System.IO.StringReader xslSR = new System.IO.StringReader(xslText);
            // Passing the stylesheet text through XPathDocument lets Load compile it from memory.
            xslt.Load(new XPathDocument(xslSR));
            
            System.IO.StringReader xmlSR = new System.IO.StringReader(xmlText);
            XmlTextReader xml = new XmlTextReader(xmlSR);
            // A null resolver stops the input reader from fetching external resources, such as
            // referenced DTDs or entities.
            xml.XmlResolver = null;

            // Load the XmlTextReader object with the Transform then
            // transform it into the resulting form and write it out 
            // using an XmlWriter.
            StringBuilder sb = new StringBuilder("");
            System.IO.StringWriter sw = new System.IO.StringWriter(sb);
            XmlTextWriter writer = new XmlTextWriter(sw);
            // This indentation applies to what the writer emits, alongside the stylesheet's own
            // indent="yes" output setting.
            writer.Formatting = Formatting.Indented;
            
            // Execute the Transform and output the results to a string.
            xslt.Transform(xml, writer);
            
            // The writer is flushed and closed before the buffer is read, so that every buffered
            // output character reaches the StringBuilder.
            writer.Flush();
            writer.Close();

            return sb.ToString();
        } // End of 'DoSimpleTransform'
    }
}
