<?xml version="1.0" encoding="utf-8"?>
<!-- Class hierarchy (model2hierarchy.xsl) to the model's SQL script (GO-separated, run by SqlScript): the drwifi_model
     row, one drwifi_class row per class with its drwifi_attribute and drwifi_member rows, and the class tables.
     A class without a base gets a table named after it: instanceId, rowversion and the columns of its configurable
     attributes. A derived class gets a role table <name>_role with the columns it declares, and a view named after it
     that joins the tables of its hierarchy from the root down, with triggers that insert and update through them. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="text"/>
	<xsl:key name="class" match="class" use="@name"/>
	<xsl:variable name="nl" select="'&#10;'"/>
	<xsl:variable name="go" select="'&#10;GO&#10;'"/>
	<xsl:variable name="q">'</xsl:variable>

	<xsl:template match="/hierarchy">
		<xsl:value-of select="concat('INSERT INTO [drwifi_model] ([product], [version], [active]) VALUES (', $q, @product, $q, ', ', $q, @version, $q, ', 0)', $go)"/>
		<xsl:apply-templates select="class"/>
	</xsl:template>

	<xsl:template match="class">
		<xsl:variable name="table" select="concat(@name, substring('_role', 1, 5 * boolean(@base)))"/>
		<xsl:value-of select="concat('DECLARE @classId int', $nl,
			'INSERT INTO [drwifi_class] ([modelId], [name], [tableName], [roleTableName], [inheritanceLevel])', $nl,
			'	SELECT [id], ', $q, @name, $q, ', ', $q, @name, $q, ', ')"/>
		<xsl:choose>
			<xsl:when test="@base"><xsl:value-of select="concat($q, $table, $q)"/></xsl:when>
			<xsl:otherwise>NULL</xsl:otherwise>
		</xsl:choose>
		<xsl:value-of select="concat(', ', @level, ' FROM [drwifi_model] WHERE [product] = ', $q, /hierarchy/@product,
			$q, ' AND [version] = ', $q, /hierarchy/@version, $q, $nl, 'SET @classId = SCOPE_IDENTITY()', $nl)"/>
		<xsl:for-each select="attribute|member">
			<xsl:value-of select="concat('INSERT INTO [drwifi_', local-name(), '] ([ownerClassId], [name]) VALUES (@classId, ', $q, @name, $q, ')', $nl)"/>
		</xsl:for-each>
		<xsl:value-of select="concat($go, 'CREATE TABLE [', $table, '] (', $nl,
			'	[instanceId] int NOT NULL PRIMARY KEY REFERENCES [drwifi_instance]([id]) ON DELETE CASCADE')"/>
		<xsl:if test="not(@base)">,&#10;	[rowversion] rowversion</xsl:if>
		<xsl:for-each select="column">
			<xsl:value-of select="concat(',', $nl, '	[', @name, '] ', @type, ' NULL')"/>
		</xsl:for-each>
		<xsl:value-of select="concat($nl, ')', $go)"/>
		<xsl:if test="@base">
			<xsl:value-of select="concat('CREATE VIEW [', @name, '] AS SELECT t0.[instanceId], t0.[rowversion]')"/>
			<xsl:call-template name="levels"><xsl:with-param name="part" select="'columns'"/></xsl:call-template>
			<xsl:call-template name="levels"><xsl:with-param name="part" select="'from'"/></xsl:call-template>
			<xsl:value-of select="concat($go, 'CREATE TRIGGER [', @name, '_insert] ON [', @name, '] INSTEAD OF INSERT AS')"/>
			<xsl:call-template name="levels"><xsl:with-param name="part" select="'insert'"/></xsl:call-template>
			<xsl:value-of select="concat($go, 'CREATE TRIGGER [', @name, '_update] ON [', @name, '] INSTEAD OF UPDATE AS')"/>
			<xsl:call-template name="levels"><xsl:with-param name="part" select="'update'"/></xsl:call-template>
			<xsl:value-of select="$go"/>
		</xsl:if>
	</xsl:template>

	<!-- One part of the view or a trigger for each class from the root of the hierarchy down to $cls. -->
	<xsl:template name="levels">
		<xsl:param name="part"/>
		<xsl:param name="cls" select="."/>
		<xsl:if test="$cls/@base">
			<xsl:call-template name="levels">
				<xsl:with-param name="part" select="$part"/>
				<xsl:with-param name="cls" select="key('class', $cls/@base)"/>
			</xsl:call-template>
		</xsl:if>
		<xsl:variable name="t" select="concat('t', $cls/@level)"/>
		<xsl:variable name="table" select="concat($cls/@name, substring('_role', 1, 5 * boolean($cls/@base)))"/>
		<xsl:choose>
			<xsl:when test="$part = 'columns'">
				<xsl:for-each select="$cls/column">
					<xsl:value-of select="concat(', ', $t, '.[', @name, ']')"/>
				</xsl:for-each>
			</xsl:when>
			<xsl:when test="$part = 'from'">
				<xsl:choose>
					<xsl:when test="$cls/@base"><xsl:value-of select="concat($nl, '	JOIN [', $table, '] ', $t, ' ON ', $t, '.[instanceId] = t0.[instanceId]')"/></xsl:when>
					<xsl:otherwise><xsl:value-of select="concat($nl, '	FROM [', $table, '] t0')"/></xsl:otherwise>
				</xsl:choose>
			</xsl:when>
			<xsl:when test="$part = 'insert'">
				<xsl:value-of select="concat($nl, '	INSERT INTO [', $table, '] ([instanceId]')"/>
				<xsl:for-each select="$cls/column"><xsl:value-of select="concat(', [', @name, ']')"/></xsl:for-each>
				<xsl:value-of select="') SELECT [instanceId]'"/>
				<xsl:for-each select="$cls/column"><xsl:value-of select="concat(', [', @name, ']')"/></xsl:for-each>
				<xsl:value-of select="' FROM inserted'"/>
			</xsl:when>
			<!-- The root table is always updated, so that its rowversion changes with any attribute. -->
			<xsl:when test="$part = 'update' and ($cls/column or not($cls/@base))">
				<xsl:value-of select="concat($nl, '	UPDATE [', $table, '] SET ')"/>
				<xsl:for-each select="$cls/column">
					<xsl:if test="position() > 1">, </xsl:if>
					<xsl:value-of select="concat('[', @name, '] = (SELECT i.[', @name, '] FROM inserted i WHERE i.[instanceId] = [', $table, '].[instanceId])')"/>
				</xsl:for-each>
				<xsl:if test="not($cls/column)">[instanceId] = [instanceId]</xsl:if>
				<xsl:value-of select="' WHERE [instanceId] IN (SELECT [instanceId] FROM inserted)'"/>
			</xsl:when>
		</xsl:choose>
	</xsl:template>
</xsl:stylesheet>
