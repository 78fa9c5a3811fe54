<?xml version="1.0" encoding="UTF-8"?>
<!-- BIBFRAME 2 RDF/XML (a bf:Work with its bf:Instance) to MARCXML: the title goes into 245,
     the first contributor into 100. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim"
  xmlns:rdf="http://www.w3.org/1999/02/22-rdf-syntax-ns#" xmlns:rdfs="http://www.w3.org/2000/01/rdf-schema#"
  xmlns:bf="http://id.loc.gov/ontologies/bibframe/" exclude-result-prefixes="rdf rdfs bf">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>

  <xsl:template match="/">
    <marc:collection>
      <xsl:apply-templates select="//bf:Work"/>
    </marc:collection>
  </xsl:template>

  <xsl:template match="bf:Work">
    <xsl:variable name="instance" select="(../bf:Instance | bf:hasInstance/bf:Instance)[1]"/>
    <xsl:variable name="title" select="($instance/bf:title/bf:Title | bf:title/bf:Title)[1]"/>
    <xsl:variable name="agent" select="(bf:contribution/bf:Contribution/bf:agent/bf:Agent)[1]"/>
    <marc:record>
      <marc:leader>00000nam a2200000 i 4500</marc:leader>
      <xsl:if test="$agent">
        <marc:datafield tag="100" ind1="1" ind2=" ">
          <marc:subfield code="a"><xsl:value-of select="normalize-space(($agent/rdfs:label | $agent/bf:name)[1])"/></marc:subfield>
        </marc:datafield>
      </xsl:if>
      <marc:datafield tag="245" ind2="0">
        <xsl:attribute name="ind1"><xsl:choose><xsl:when test="$agent">1</xsl:when><xsl:otherwise>0</xsl:otherwise></xsl:choose></xsl:attribute>
        <marc:subfield code="a">
          <xsl:value-of select="normalize-space(($title/bf:mainTitle | $title/rdfs:label)[1])"/>
        </marc:subfield>
        <xsl:if test="$title/bf:subtitle">
          <marc:subfield code="b"><xsl:value-of select="normalize-space($title/bf:subtitle)"/></marc:subfield>
        </xsl:if>
      </marc:datafield>
    </marc:record>
  </xsl:template>
</xsl:stylesheet>
