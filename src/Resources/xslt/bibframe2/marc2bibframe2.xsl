<?xml version="1.0" encoding="UTF-8"?>
<!-- MARCXML to BIBFRAME 2 RDF/XML: a bf:Work (with the first contributor, 100) and its bf:Instance
     (with the title, 245) per record, named baseuri + the idfield's value (else the record's
     number) + #Work or #Instance. Only the rdfxml serialization is written. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim"
  xmlns:rdf="http://www.w3.org/1999/02/22-rdf-syntax-ns#" xmlns:rdfs="http://www.w3.org/2000/01/rdf-schema#"
  xmlns:bf="http://id.loc.gov/ontologies/bibframe/" exclude-result-prefixes="marc">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>
  <xsl:param name="baseuri" select="'http://www.example.com/'"/>
  <xsl:param name="idfield" select="'001'"/>
  <xsl:param name="serialization" select="'rdfxml'"/>

  <xsl:template match="/">
    <rdf:RDF>
      <xsl:apply-templates select="//marc:record"/>
    </rdf:RDF>
  </xsl:template>

  <xsl:template match="marc:record">
    <xsl:variable name="id">
      <xsl:choose>
        <xsl:when test="marc:controlfield[@tag=$idfield]"><xsl:value-of select="normalize-space(marc:controlfield[@tag=$idfield])"/></xsl:when>
        <xsl:otherwise><xsl:value-of select="position()"/></xsl:otherwise>
      </xsl:choose>
    </xsl:variable>
    <xsl:variable name="agent" select="marc:datafield[@tag='100'][1]"/>
    <xsl:variable name="title" select="marc:datafield[@tag='245'][1]"/>
    <bf:Work rdf:about="{$baseuri}{$id}#Work">
      <xsl:if test="$agent">
        <bf:contribution>
          <bf:Contribution>
            <bf:agent>
              <bf:Agent>
                <rdfs:label><xsl:value-of select="normalize-space($agent/marc:subfield[@code='a'])"/></rdfs:label>
              </bf:Agent>
            </bf:agent>
          </bf:Contribution>
        </bf:contribution>
      </xsl:if>
      <bf:hasInstance rdf:resource="{$baseuri}{$id}#Instance"/>
    </bf:Work>
    <bf:Instance rdf:about="{$baseuri}{$id}#Instance">
      <bf:instanceOf rdf:resource="{$baseuri}{$id}#Work"/>
      <bf:title>
        <bf:Title>
          <bf:mainTitle><xsl:value-of select="normalize-space($title/marc:subfield[@code='a'])"/></bf:mainTitle>
          <xsl:if test="$title/marc:subfield[@code='b']">
            <bf:subtitle><xsl:value-of select="normalize-space($title/marc:subfield[@code='b'])"/></bf:subtitle>
          </xsl:if>
        </bf:Title>
      </bf:title>
    </bf:Instance>
  </xsl:template>
</xsl:stylesheet>
