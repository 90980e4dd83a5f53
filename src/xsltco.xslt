<?xml version="1.0" encoding="UTF-8"?>
<!-- Hoja de ejemplo: se reemplaza por la real antes de compilar. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="text" encoding="UTF-8"/>
  <xsl:template match="/">|<xsl:for-each select="//@*"><xsl:value-of select="normalize-space(.)"/>|</xsl:for-each>|</xsl:template>
</xsl:stylesheet>
