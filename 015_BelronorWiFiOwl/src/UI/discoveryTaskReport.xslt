<?xml version="1.0" encoding="utf-8"?>
<!-- Discovery task report: the report-data that DiscoveryTask stores for its action (summary,
     parameters, log, discovered instances, or the agent's response when the merge failed) as an
     HTML fragment. BTaskCustomReport shows it; SendMail attaches it for tech support. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" indent="yes"/>

  <xsl:template match="/report-data">
    <div class="discoveryReport">
      <h3>Discovery task report</h3>
      <xsl:apply-templates select="summary"/>
      <xsl:apply-templates select="parameters"/>
      <xsl:apply-templates select="log"/>
      <xsl:apply-templates select="discovered"/>
      <xsl:apply-templates select="agent-response"/>
    </div>
  </xsl:template>

  <!-- A running task's interim report has no status and no finish time. -->
  <xsl:template match="summary">
    <h4>Summary</h4>
    <table border="1" cellspacing="0" cellpadding="3">
      <tr><th align="left">Site</th><td><xsl:value-of select="@site"/></td></tr>
      <tr><th align="left">Task</th><td><xsl:value-of select="@task-name"/></td></tr>
      <tr><th align="left">Status</th><td>
        <xsl:choose>
          <xsl:when test="@status"><xsl:value-of select="@status"/></xsl:when>
          <xsl:otherwise>executing</xsl:otherwise>
        </xsl:choose>
      </td></tr>
      <tr><th align="left">Started</th><td><xsl:value-of select="@start-time"/></td></tr>
      <tr><th align="left">Finished</th><td><xsl:value-of select="@finish-time"/></td></tr>
    </table>
  </xsl:template>

  <!-- Encrypted parameters keep only the count of their values; a running task's interim report keeps the values. -->
  <xsl:template match="parameters">
    <h4>Parameters</h4>
    <table border="1" cellspacing="0" cellpadding="3">
      <tr><th>Name</th><th>Value</th></tr>
      <xsl:for-each select="param">
        <tr>
          <td><xsl:value-of select="@name"/></td>
          <td>
            <xsl:choose>
              <xsl:when test="@encrypted = 'true'">
                <xsl:value-of select="@encrypted-count"/>
                <xsl:if test="not(@encrypted-count)"><xsl:value-of select="count(item)"/></xsl:if> encrypted value(s)
              </xsl:when>
              <xsl:otherwise>
                <xsl:apply-templates select="item" mode="list"/>
              </xsl:otherwise>
            </xsl:choose>
          </td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <!-- Event types as EventType declares them. -->
  <xsl:template match="log">
    <h4>Log</h4>
    <xsl:if test="@hostsProcessed">
      <p>Hosts processed: <xsl:value-of select="@hostsProcessed"/></p>
    </xsl:if>
    <table border="1" cellspacing="0" cellpadding="3">
      <tr><th>Time</th><th>Type</th><th>Name</th><th>Description</th></tr>
      <xsl:for-each select="event">
        <tr>
          <td><xsl:value-of select="@time"/></td>
          <td>
            <xsl:choose>
              <xsl:when test="@type = 1">critical error</xsl:when>
              <xsl:when test="@type = 2">error</xsl:when>
              <xsl:when test="@type = 4">warning</xsl:when>
              <xsl:when test="@type = 8">info</xsl:when>
              <xsl:otherwise><xsl:value-of select="@type"/></xsl:otherwise>
            </xsl:choose>
          </td>
          <td><xsl:value-of select="@name"/></td>
          <td style="white-space: pre-wrap"><xsl:value-of select="description"/></td>
        </tr>
      </xsl:for-each>
    </table>
  </xsl:template>

  <!-- A merged instance names the class it had (old-class) and the class it has now (result-class). -->
  <xsl:template match="discovered">
    <h4>Discovered</h4>
    <xsl:for-each select="member">
      <h5><xsl:value-of select="@name"/></h5>
      <xsl:for-each select="instance">
        <p>
          <xsl:choose>
            <xsl:when test="@result-class"><xsl:value-of select="@result-class"/></xsl:when>
            <xsl:otherwise><xsl:value-of select="@class"/></xsl:otherwise>
          </xsl:choose>
          <xsl:choose>
            <xsl:when test="@new = 'true'"> (new)</xsl:when>
            <xsl:otherwise> (changed)</xsl:otherwise>
          </xsl:choose>
          <xsl:if test="@old-class and @old-class != @result-class">
            , was <xsl:value-of select="@old-class"/>
          </xsl:if>
        </p>
        <table border="1" cellspacing="0" cellpadding="3">
          <tr><th>Attribute</th><th>Value</th><th>Old value</th></tr>
          <xsl:for-each select="attribute">
            <tr>
              <td><xsl:value-of select="@name"/></td>
              <xsl:choose>
                <xsl:when test="@encrypted = 'true'">
                  <td>
                    <xsl:value-of select="@encrypted-count"/> encrypted value(s)
                    <xsl:if test="@new = 'true'"> (changed)</xsl:if>
                  </td>
                  <td><xsl:value-of select="@old-encrypted-count"/> encrypted value(s)</td>
                </xsl:when>
                <xsl:otherwise>
                  <td><xsl:apply-templates select="element" mode="list"/></td>
                  <td><xsl:apply-templates select="old-element" mode="list"/></td>
                </xsl:otherwise>
              </xsl:choose>
            </tr>
          </xsl:for-each>
        </table>
      </xsl:for-each>
    </xsl:for-each>
  </xsl:template>

  <!-- A list of values, joined by commas. -->
  <xsl:template match="*" mode="list">
    <xsl:if test="position() &gt; 1">, </xsl:if>
    <xsl:value-of select="."/>
  </xsl:template>

  <!-- The merge failed: the agent's response is shown as the XML it was received in. -->
  <xsl:template match="agent-response">
    <h4>Agent response</h4>
    <pre><xsl:apply-templates select="*" mode="xml"/></pre>
  </xsl:template>

  <xsl:template match="*" mode="xml">
    <xsl:param name="indent"/>
    <xsl:value-of select="concat($indent, '&lt;', name())"/>
    <xsl:for-each select="@*">
      <xsl:value-of select="concat(' ', name(), '=&quot;', ., '&quot;')"/>
    </xsl:for-each>
    <xsl:choose>
      <xsl:when test="*">
        <xsl:text>&gt;&#10;</xsl:text>
        <xsl:apply-templates select="*" mode="xml">
          <xsl:with-param name="indent" select="concat($indent, '  ')"/>
        </xsl:apply-templates>
        <xsl:value-of select="concat($indent, '&lt;/', name(), '&gt;&#10;')"/>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select="concat('&gt;', ., '&lt;/', name(), '&gt;&#10;')"/>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
