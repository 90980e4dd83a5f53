<?xml version="1.0" encoding="UTF-8"?>
<!-- Hoja de ejemplo: se reemplaza por la real antes de compilar. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template name="Requerido">
    <xsl:param name="valor"/>|<xsl:value-of select="normalize-space($valor)"/>
  </xsl:template>
</xsl:stylesheet>
