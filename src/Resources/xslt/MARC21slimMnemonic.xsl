<?xml version="1.0" encoding="UTF-8"?>
<!-- MARCXML (MARC 21 slim) to mnemonic text: one line a field, a blank line between records. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim">
  <xsl:output method="text" encoding="UTF-8"/>

  <xsl:template match="/">
    <xsl:apply-templates select="//marc:record"/>
  </xsl:template>

  <xsl:template match="marc:record">
    <xsl:text>=LDR  </xsl:text>
    <xsl:value-of select="translate(marc:leader, ' ', '\')"/>
    <xsl:text>&#10;</xsl:text>
    <xsl:apply-templates select="marc:controlfield|marc:datafield"/>
    <xsl:text>&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="marc:controlfield">
    <xsl:text>=</xsl:text>
    <xsl:value-of select="@tag"/>
    <xsl:text>  </xsl:text>
    <xsl:call-template name="escape">
      <xsl:with-param name="text" select="translate(., ' ', '\')"/>
    </xsl:call-template>
    <xsl:text>&#10;</xsl:text>
  </xsl:template>

  <xsl:template match="marc:datafield">
    <xsl:text>=</xsl:text>
    <xsl:value-of select="@tag"/>
    <xsl:text>  </xsl:text>
    <xsl:call-template name="indicator">
      <xsl:with-param name="ind" select="@ind1"/>
    </xsl:call-template>
    <xsl:call-template name="indicator">
      <xsl:with-param name="ind" select="@ind2"/>
    </xsl:call-template>
    <xsl:for-each select="marc:subfield">
      <xsl:text>$</xsl:text>
      <xsl:value-of select="@code"/>
      <xsl:call-template name="escape">
        <xsl:with-param name="text" select="."/>
      </xsl:call-template>
    </xsl:for-each>
    <xsl:text>&#10;</xsl:text>
  </xsl:template>

  <xsl:template name="indicator">
    <xsl:param name="ind"/>
    <xsl:choose>
      <xsl:when test="string-length($ind) = 0 or $ind = ' '">\</xsl:when>
      <xsl:otherwise><xsl:value-of select="substring($ind, 1, 1)"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <!-- A literal $ is written {dollar}. -->
  <xsl:template name="escape">
    <xsl:param name="text"/>
    <xsl:choose>
      <xsl:when test="contains($text, '$')">
        <xsl:value-of select="substring-before($text, '$')"/>
        <xsl:text>{dollar}</xsl:text>
        <xsl:call-template name="escape">
          <xsl:with-param name="text" select="substring-after($text, '$')"/>
        </xsl:call-template>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select="$text"/>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
