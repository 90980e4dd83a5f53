<?xml version="1.0" encoding="UTF-8"?>
<!-- Hoja de ejemplo: se reemplaza por la real antes de compilar. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:include href="utilerias.xslt"/>
  <xsl:output method="text" encoding="UTF-8"/>
  <xsl:template match="/">|<xsl:apply-templates select="/*"/>|</xsl:template>
  <xsl:template match="*">
    <xsl:for-each select="@*"><xsl:call-template name="Requerido"><xsl:with-param name="valor" select="."/></xsl:call-template></xsl:for-each>
    <xsl:apply-templates select="*"/>
  </xsl:template>
</xsl:stylesheet>
