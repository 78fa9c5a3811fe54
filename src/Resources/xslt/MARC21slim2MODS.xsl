<?xml version="1.0" encoding="UTF-8"?>
<!-- MARCXML to MODS 3: a mods per marc:record, with 245 $a as titleInfo/title and 100 $a as
     name/namePart. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim"
  xmlns="http://www.loc.gov/mods/v3" exclude-result-prefixes="marc">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>

  <xsl:template match="/">
    <modsCollection>
      <xsl:apply-templates select="//marc:record"/>
    </modsCollection>
  </xsl:template>

  <xsl:template match="marc:record">
    <mods version="3.7">
      <titleInfo>
        <title><xsl:value-of select="normalize-space(marc:datafield[@tag='245'][1]/marc:subfield[@code='a'])"/></title>
      </titleInfo>
      <xsl:if test="marc:datafield[@tag='100']">
        <name type="personal">
          <namePart><xsl:value-of select="normalize-space(marc:datafield[@tag='100'][1]/marc:subfield[@code='a'])"/></namePart>
        </name>
      </xsl:if>
    </mods>
  </xsl:template>
</xsl:stylesheet>
