<?xml version="1.0" encoding="UTF-8"?>
<!-- MARCXML (MARC 21 slim) to simple Dublin Core (oai_dc), one oai_dc:dc a record. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim"
  xmlns:oai_dc="http://www.openarchives.org/OAI/2.0/oai_dc/" xmlns:dc="http://purl.org/dc/elements/1.1/" exclude-result-prefixes="marc">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>

  <xsl:template match="/">
    <xsl:choose>
      <xsl:when test="count(//marc:record) = 1">
        <xsl:apply-templates select="//marc:record"/>
      </xsl:when>
      <xsl:otherwise>
        <oai_dc:dcCollection>
          <xsl:apply-templates select="//marc:record"/>
        </oai_dc:dcCollection>
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>

  <xsl:template match="marc:record">
    <oai_dc:dc>
      <xsl:for-each select="marc:datafield[@tag='245']">
        <dc:title>
          <xsl:for-each select="marc:subfield[contains('abfgknp', @code)]">
            <xsl:if test="position() &gt; 1"><xsl:text> </xsl:text></xsl:if>
            <xsl:value-of select="."/>
          </xsl:for-each>
        </dc:title>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='100' or @tag='110' or @tag='111' or @tag='700' or @tag='710' or @tag='711']">
        <dc:creator><xsl:value-of select="marc:subfield[@code='a']"/></dc:creator>
      </xsl:for-each>
      <dc:type>
        <xsl:variable name="type" select="substring(marc:leader, 7, 1)"/>
        <xsl:choose>
          <xsl:when test="$type='a' or $type='t'">text</xsl:when>
          <xsl:when test="$type='e' or $type='f'">cartographic</xsl:when>
          <xsl:when test="$type='c' or $type='d'">notated music</xsl:when>
          <xsl:when test="$type='i' or $type='j'">sound recording</xsl:when>
          <xsl:when test="$type='k'">still image</xsl:when>
          <xsl:when test="$type='g'">moving image</xsl:when>
          <xsl:when test="$type='m'">software, multimedia</xsl:when>
          <xsl:otherwise>mixed material</xsl:otherwise>
        </xsl:choose>
      </dc:type>
      <xsl:for-each select="marc:datafield[@tag='260' or @tag='264']">
        <xsl:for-each select="marc:subfield[@code='b']">
          <dc:publisher><xsl:value-of select="."/></dc:publisher>
        </xsl:for-each>
        <xsl:for-each select="marc:subfield[@code='c']">
          <dc:date><xsl:value-of select="."/></dc:date>
        </xsl:for-each>
      </xsl:for-each>
      <xsl:if test="string-length(normalize-space(substring(marc:controlfield[@tag='008'], 36, 3))) = 3">
        <dc:language><xsl:value-of select="substring(marc:controlfield[@tag='008'], 36, 3)"/></dc:language>
      </xsl:if>
      <xsl:for-each select="marc:datafield[@tag='520']">
        <dc:description><xsl:value-of select="marc:subfield[@code='a']"/></dc:description>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='600' or @tag='610' or @tag='611' or @tag='630' or @tag='650' or @tag='651']">
        <dc:subject>
          <xsl:for-each select="marc:subfield[contains('abcdvxyz', @code)]">
            <xsl:if test="position() &gt; 1"><xsl:text>--</xsl:text></xsl:if>
            <xsl:value-of select="."/>
          </xsl:for-each>
        </dc:subject>
      </xsl:for-each>
      <xsl:for-each select="marc:datafield[@tag='020']/marc:subfield[@code='a'] | marc:datafield[@tag='856']/marc:subfield[@code='u']">
        <dc:identifier><xsl:value-of select="."/></dc:identifier>
      </xsl:for-each>
    </oai_dc:dc>
  </xsl:template>
</xsl:stylesheet>
