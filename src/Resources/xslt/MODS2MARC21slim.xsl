<?xml version="1.0" encoding="UTF-8"?>
<!-- MODS 3 to MARCXML: a marc:record per mods, with name/namePart as 100 $a and
     titleInfo/title as 245 $a. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim"
  xmlns:mods="http://www.loc.gov/mods/v3" exclude-result-prefixes="mods">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>

  <xsl:template match="/">
    <marc:collection>
      <xsl:apply-templates select="//mods:mods"/>
    </marc:collection>
  </xsl:template>

  <xsl:template match="mods:mods">
    <marc:record>
      <marc:leader>00000nam a2200000 a 4500</marc:leader>
      <xsl:if test="mods:name/mods:namePart">
        <marc:datafield tag="100" ind1="1" ind2=" ">
          <marc:subfield code="a"><xsl:value-of select="normalize-space(mods:name[1]/mods:namePart[1])"/></marc:subfield>
        </marc:datafield>
      </xsl:if>
      <marc:datafield tag="245" ind1="1" ind2="0">
        <marc:subfield code="a"><xsl:value-of select="normalize-space(mods:titleInfo[1]/mods:title)"/></marc:subfield>
      </marc:datafield>
    </marc:record>
  </xsl:template>
</xsl:stylesheet>
