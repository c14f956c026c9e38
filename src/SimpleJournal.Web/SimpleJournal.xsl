<?xml version="1.0" encoding="utf-8"?>
<!-- Shows a journal saved by EvtaRen.SimpleJournal.Journal as HTML. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" encoding="utf-8" />

  <xsl:template match="/journal">
    <html>
      <head>
        <title><xsl:value-of select="@source" /></title>
      </head>
      <body>
        <h1><xsl:value-of select="@source" /></h1>
        <xsl:apply-templates select="entry" />
      </body>
    </html>
  </xsl:template>

  <xsl:template match="entry">
    <div class="entry">
      <h2><xsl:value-of select="author/name" /></h2>
      <p>Created <xsl:value-of select="dateCreated" />, updated <xsl:value-of select="dateUpdated" /></p>
      <p style="white-space: pre-wrap"><xsl:value-of select="text" /></p>
      <xsl:apply-templates select="supplements/supplement" />
    </div>
  </xsl:template>

  <xsl:template match="supplement">
    <div class="supplement">
      <h3>Supplement added <xsl:value-of select="dateAdded" /></h3>
      <p style="white-space: pre-wrap"><xsl:value-of select="text" /></p>
    </div>
  </xsl:template>
</xsl:stylesheet>
