<?xml version="1.0" encoding="utf-8"?>
<!-- Model file (ModelProduct.getXml()) to class hierarchy, read by hierarchy2sql.xsl. Per class: its base, its level
     below the root of its hierarchy, the columns of its own configurable attributes (with SQL types), its primitive
     members (drwifi_attribute rows, with the $Cardinality/$ClassName members ModelProduct adds to collectable arrays)
     and its composite and reference members (drwifi_member rows). Members that a base class declares are left out. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="xml" indent="yes"/>
	<xsl:key name="class" match="class" use="@name"/>

	<xsl:template match="/model">
		<hierarchy product="{@product}" version="{@version}">
			<xsl:apply-templates select="class"/>
		</hierarchy>
	</xsl:template>

	<xsl:template match="class">
		<class name="{@name}">
			<xsl:if test="@base">
				<xsl:attribute name="base"><xsl:value-of select="@base"/></xsl:attribute>
			</xsl:if>
			<xsl:attribute name="level"><xsl:call-template name="level"/></xsl:attribute>
			<xsl:for-each select="member">
				<xsl:variable name="inherited">
					<xsl:call-template name="declared">
						<xsl:with-param name="cls" select="key('class', ../@base)"/>
					</xsl:call-template>
				</xsl:variable>
				<xsl:if test="$inherited = ''">
					<xsl:apply-templates select="."/>
				</xsl:if>
			</xsl:for-each>
		</class>
	</xsl:template>

	<xsl:template match="member">
		<xsl:variable name="type" select="type/@name"/>
		<xsl:variable name="primitive" select="not($type) or contains(' boolean string int smallint tinyint bigint double datetime ip mac ', concat(' ', $type, ' '))"/>
		<xsl:variable name="def" select="definitionType/@type"/>
		<xsl:choose>
			<xsl:when test="$primitive">
				<attribute name="{@name}"/>
				<xsl:if test="$type and ($def = 'configurable' or $def = 'stateMachine')">
					<column name="{@name}">
						<xsl:attribute name="type">
							<xsl:choose>
								<xsl:when test="isArray or $type = 'string' or $type = 'ip' or $type = 'mac'">nvarchar(max)</xsl:when>
								<xsl:when test="$type = 'boolean'">smallint</xsl:when>
								<xsl:when test="$type = 'double'">float</xsl:when>
								<xsl:otherwise><xsl:value-of select="$type"/></xsl:otherwise>
							</xsl:choose>
						</xsl:attribute>
					</column>
				</xsl:if>
			</xsl:when>
			<xsl:otherwise>
				<member name="{@name}"/>
			</xsl:otherwise>
		</xsl:choose>
		<xsl:if test="$def = 'collectable' and isArray">
			<attribute name="{@name}$Cardinality"/>
			<xsl:if test="not($primitive) and $type != 'reference'">
				<attribute name="{@name}$ClassName"/>
				<column name="{@name}$ClassName" type="nvarchar(max)"/>
			</xsl:if>
		</xsl:if>
	</xsl:template>

	<!-- Number of base classes above the current class. -->
	<xsl:template name="level">
		<xsl:param name="cls" select="."/>
		<xsl:param name="n" select="0"/>
		<xsl:choose>
			<xsl:when test="$cls/@base">
				<xsl:call-template name="level">
					<xsl:with-param name="cls" select="key('class', $cls/@base)"/>
					<xsl:with-param name="n" select="$n + 1"/>
				</xsl:call-template>
			</xsl:when>
			<xsl:otherwise><xsl:value-of select="$n"/></xsl:otherwise>
		</xsl:choose>
	</xsl:template>

	<!-- Non-empty when $cls or one of its bases declares a member named like the current one. -->
	<xsl:template name="declared">
		<xsl:param name="cls"/>
		<xsl:param name="name" select="@name"/>
		<xsl:if test="$cls">
			<xsl:choose>
				<xsl:when test="$cls/member[@name = $name]">yes</xsl:when>
				<xsl:otherwise>
					<xsl:call-template name="declared">
						<xsl:with-param name="cls" select="key('class', $cls/@base)"/>
						<xsl:with-param name="name" select="$name"/>
					</xsl:call-template>
				</xsl:otherwise>
			</xsl:choose>
		</xsl:if>
	</xsl:template>
</xsl:stylesheet>
