<?xml version="1.0" encoding="utf-8"?>
<!-- Upgrades an unversioned or version 0 job file to version 1: the same content, with its version attribute. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform"
                xmlns:tortevik="http://www.tortevik.example/2012/XMLSchema">
  <xsl:template match="@*|node()">
    <xsl:copy>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
  <xsl:template match="/*/@tortevik:version"/>
  <xsl:template match="/*">
    <xsl:copy>
      <xsl:attribute name="tortevik:version">1</xsl:attribute>
      <xsl:apply-templates select="@*|node()"/>
    </xsl:copy>
  </xsl:template>
</xsl:stylesheet>
