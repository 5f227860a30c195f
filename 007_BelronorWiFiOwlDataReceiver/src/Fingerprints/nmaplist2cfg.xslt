<?xml version="1.0" encoding="utf-8"?>
<!-- Fingerprint list (nmaplist.xml, an inspect task's result) to configuration XML for Merge
     (FingerprintsHelper.nmap2cfg): member/instance is the Fingerprints container, and every FPInfo
     becomes a Fingerprint instance. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" indent="no"/>
	<xsl:template match="/">
		<configuration>
			<member name="Fingerprints">
				<instance class="Fingerprints">
					<member name="Fingerprints">
						<xsl:for-each select="//FPInfo">
							<instance class="Fingerprint">
								<xsl:for-each select="ip"><attribute name="IP"><element><xsl:value-of select="."/></element></attribute></xsl:for-each>
								<xsl:for-each select="vendor"><attribute name="Manufacturer"><element><xsl:value-of select="."/></element></attribute></xsl:for-each>
								<xsl:for-each select="model"><attribute name="Model"><element><xsl:value-of select="."/></element></attribute></xsl:for-each>
								<xsl:for-each select="custom"><attribute name="Custom"><element><xsl:value-of select="."/></element></attribute></xsl:for-each>
								<xsl:for-each select="enabled"><attribute name="Enabled"><element><xsl:value-of select="."/></element></attribute></xsl:for-each>
							</instance>
						</xsl:for-each>
					</member>
				</instance>
			</member>
		</configuration>
	</xsl:template>
</xsl:stylesheet>
