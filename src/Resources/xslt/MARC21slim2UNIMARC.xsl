<?xml version="1.0" encoding="UTF-8"?>
<!-- MARCXML (MARC 21) to UNIMARC in the same slim form: the leader, 001/005, the coded data
     (100, 101) and the main bibliographic fields. Fields not listed are left out. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>

  <!-- " source=target indicators(# blank, . kept):source code>target code,...;" -->
  <xsl:variable name="map" select="' 020=010##:aa,cd; 022=011##:aa; 035=035##:aa; 050=680##:aa,bb; 082=676##:aa,22; 100=700#1:a%,bd,cc,df,44; 110=7100.:aa,bb; 111=7101.:aa,nd,de,cf; 245=2001#:aa,be,cf,nh,pi; 250=205##:aa,bb; 260=210##:aa,bc,cd; 264=210##:aa,bc,cd; 300=215##:aa,bc,cd,ee; 440=2251#:aa,vv; 490=2251#:aa,vv; 500=300##:aa; 504=320##:aa; 505=327##:aa; 520=330##:aa; 600=600#1:a%,bd,cc,df,xx,yz,zy,vj; 610=601.#:aa,bb,xx,yz,zy,vj; 650=606##:aa,xx,yz,zy,vj,22; 651=607##:aa,xx,yz,zy,vj; 700=701#1:a%,bd,cc,df,44; 710=7110.:aa,bb; 856=856..:uu,zz;'"/>

  <xsl:template match="/">
    <marc:collection>
      <xsl:apply-templates select="//marc:record"/>
    </marc:collection>
  </xsl:template>

  <xsl:template match="marc:record">
    <xsl:variable name="ldr" select="marc:leader"/>
    <xsl:variable name="f008" select="marc:controlfield[@tag='008']"/>
    <marc:record>
      <marc:leader><xsl:value-of select="concat(substring($ldr, 1, 8), '  22', substring(concat(substring($ldr, 13, 5), '     '), 1, 5), substring(concat(substring($ldr, 18, 1), ' '), 1, 1), '  450 ')"/></marc:leader>
      <xsl:copy-of select="marc:controlfield[@tag='001' or @tag='005']"/>
      <xsl:for-each select="marc:datafield[@tag='020' or @tag='022' or @tag='035']">
        <xsl:apply-templates select="."/>
      </xsl:for-each>
      <xsl:if test="$f008">
        <xsl:variable name="century">
          <xsl:choose>
            <xsl:when test="substring($f008, 1, 2) &gt; 50">19</xsl:when>
            <xsl:otherwise>20</xsl:otherwise>
          </xsl:choose>
        </xsl:variable>
        <marc:datafield tag="100" ind1=" " ind2=" ">
          <marc:subfield code="a"><xsl:value-of select="concat($century, substring($f008, 1, 6), 'd', substring(concat(substring($f008, 8, 4), '    '), 1, 4), '    u  y0', substring(concat(substring($f008, 36, 3), 'und'), 1, 3), 'y50      ba')"/></marc:subfield>
        </marc:datafield>
      </xsl:if>
      <xsl:choose>
        <xsl:when test="marc:datafield[@tag='041']/marc:subfield[@code='a']">
          <marc:datafield tag="101" ind1="0" ind2=" ">
            <xsl:for-each select="marc:datafield[@tag='041']/marc:subfield[@code='a']">
              <marc:subfield code="a"><xsl:value-of select="."/></marc:subfield>
            </xsl:for-each>
          </marc:datafield>
        </xsl:when>
        <xsl:when test="normalize-space(substring($f008, 36, 3)) != ''">
          <marc:datafield tag="101" ind1="0" ind2=" ">
            <marc:subfield code="a"><xsl:value-of select="substring($f008, 36, 3)"/></marc:subfield>
          </marc:datafield>
        </xsl:when>
      </xsl:choose>
      <xsl:apply-templates select="marc:datafield[not(@tag='020' or @tag='022' or @tag='035')]">
        <xsl:sort select="substring(substring-after($map, concat(' ', @tag, '=')), 1, 3)"/>
      </xsl:apply-templates>
    </marc:record>
  </xsl:template>

  <xsl:template match="marc:datafield">
    <xsl:variable name="entry" select="substring-before(substring-after($map, concat(' ', @tag, '=')), ';')"/>
    <xsl:if test="$entry != ''">
      <xsl:variable name="codes" select="concat(',', substring-after($entry, ':'))"/>
      <marc:datafield tag="{substring($entry, 1, 3)}">
        <xsl:call-template name="ind"><xsl:with-param name="name">ind1</xsl:with-param><xsl:with-param name="new" select="substring($entry, 4, 1)"/><xsl:with-param name="old" select="@ind1"/></xsl:call-template>
        <xsl:call-template name="ind"><xsl:with-param name="name">ind2</xsl:with-param><xsl:with-param name="new" select="substring($entry, 5, 1)"/><xsl:with-param name="old" select="@ind2"/></xsl:call-template>
        <xsl:for-each select="marc:subfield">
          <xsl:variable name="to" select="substring(substring-after($codes, concat(',', @code)), 1, 1)"/>
          <xsl:variable name="value">
            <xsl:call-template name="clean"><xsl:with-param name="s" select="normalize-space(.)"/></xsl:call-template>
          </xsl:variable>
          <xsl:choose>
            <!-- A personal name "Surname, Forenames" is split into $a and $b. -->
            <xsl:when test="$to = '%' and @code = 'a' and contains($value, ', ')">
              <marc:subfield code="a"><xsl:value-of select="substring-before($value, ', ')"/></marc:subfield>
              <marc:subfield code="b"><xsl:value-of select="substring-after($value, ', ')"/></marc:subfield>
            </xsl:when>
            <xsl:when test="$to = '%'">
              <marc:subfield code="{@code}"><xsl:value-of select="$value"/></marc:subfield>
            </xsl:when>
            <xsl:when test="$to != ''">
              <marc:subfield code="{$to}"><xsl:value-of select="$value"/></marc:subfield>
            </xsl:when>
          </xsl:choose>
        </xsl:for-each>
      </marc:datafield>
    </xsl:if>
  </xsl:template>

  <xsl:template name="ind">
    <xsl:param name="name"/>
    <xsl:param name="new"/>
    <xsl:param name="old"/>
    <xsl:attribute name="{$name}">
      <xsl:choose>
        <xsl:when test="$new = '#'"><xsl:text> </xsl:text></xsl:when>
        <xsl:when test="$new = '.'"><xsl:value-of select="$old"/></xsl:when>
        <xsl:otherwise><xsl:value-of select="$new"/></xsl:otherwise>
      </xsl:choose>
    </xsl:attribute>
  </xsl:template>

  <!-- Drops the ISBD punctuation that closes a MARC 21 subfield (" /", " :", " ;", " =", ","). -->
  <xsl:template name="clean">
    <xsl:param name="s"/>
    <xsl:variable name="last" select="substring($s, string-length($s))"/>
    <xsl:choose>
      <xsl:when test="string-length($s) &gt; 1 and contains('/:;=,', $last)">
        <xsl:value-of select="normalize-space(substring($s, 1, string-length($s) - 1))"/>
      </xsl:when>
      <xsl:otherwise><xsl:value-of select="$s"/></xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
