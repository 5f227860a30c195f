<?xml version="1.0" encoding="utf-8"?>
<!-- Exported Fingerprints instance (Configuration.export) to the fingerprint list format of
     nmaplist.xml (FingerprintsHelper.export, exportExact). -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" indent="no"/>
	<xsl:template match="/">
		<xsl:for-each select="configuration/instance">
			<fingerprints version="{attribute[@name='Version']/element}" source-date="{attribute[@name='LastDateModified']/element}">
				<xsl:for-each select="member[@name='Fingerprints']/instance">
					<FPInfo>
						<xsl:for-each select="attribute[@name='IP']/element"><ip><xsl:value-of select="."/></ip></xsl:for-each>
						<xsl:for-each select="attribute[@name='Manufacturer']/element"><vendor><xsl:value-of select="."/></vendor></xsl:for-each>
						<xsl:for-each select="attribute[@name='Model']/element"><model><xsl:value-of select="."/></model></xsl:for-each>
						<xsl:for-each select="attribute[@name='Custom']/element"><custom><xsl:value-of select="."/></custom></xsl:for-each>
						<xsl:for-each select="attribute[@name='Enabled']/element"><enabled><xsl:value-of select="."/></enabled></xsl:for-each>
					</FPInfo>
				</xsl:for-each>
			</fingerprints>
		</xsl:for-each>
	</xsl:template>
</xsl:stylesheet>
