<?xml version="1.0" encoding="UTF-8"?>
<!-- UNIMARC in MARCXML slim form to MARC 21: the leader, 001/005, 008 from the coded data (100,
     101) and the main bibliographic fields. Fields not listed are left out. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform" xmlns:marc="http://www.loc.gov/MARC21/slim">
  <xsl:output method="xml" indent="yes" encoding="UTF-8"/>

  <!-- " source=target indicators(# blank, . kept):source code>target code,...;" A "+" joins the
       forenames ($b) to the surname ($a) as "Surname, Forenames". -->
  <xsl:variable name="map" select="' 010=020##:aa,dc; 200=245; 011=022##:aa; 035=035##:aa; 101=041##:aa; 205=250##:aa,bb; 210=260##:aa,cb,dc; 215=300##:aa,cb,dc,ee; 225=4900#:aa,vv; 300=500##:aa; 320=504##:aa; 327=5050#:aa; 330=520##:aa; 600=6001#:aa,b+,dd,fd,xx,yz,zy,jv; 601=6102#:aa,bb,xx,yz,zy,jv; 606=650#4:aa,xx,yz,zy,jv; 607=651#4:aa,xx,yz,zy,jv; 676=082##:aa,22; 680=050##:aa,bb; 700=1001#:aa,b+,dd,cc,fd,44; 701=7001#:aa,b+,dd,cc,fd,44; 702=7001#:aa,b+,dd,cc,fd,44; 710=1102#:aa,bb; 711=7102#:aa,bb; 712=7102#:aa,bb; 856=856..:uu,zz;'"/>

  <xsl:template match="/">
    <marc:collection>
      <xsl:apply-templates select="//marc:record"/>
    </marc:collection>
  </xsl:template>

  <xsl:template match="marc:record">
    <xsl:variable name="ldr" select="marc:leader"/>
    <xsl:variable name="f100" select="marc:datafield[@tag='100']/marc:subfield[@code='a']"/>
    <xsl:variable name="lang" select="substring(concat(marc:datafield[@tag='101']/marc:subfield[@code='a'], substring($f100, 23, 3), 'und'), 1, 3)"/>
    <marc:record>
      <marc:leader><xsl:value-of select="concat(substring($ldr, 1, 8), ' a22', substring(concat(substring($ldr, 13, 5), '     '), 1, 5), substring(concat(substring($ldr, 18, 1), ' '), 1, 1), 'i 4500')"/></marc:leader>
      <xsl:copy-of select="marc:controlfield[@tag='001' or @tag='005']"/>
      <marc:controlfield tag="008"><xsl:value-of select="concat(substring(concat(substring($f100, 3, 6), '      '), 1, 6), 's', substring(concat(substring($f100, 10, 4), '    '), 1, 4), '    xx                  ', $lang, ' d')"/></marc:controlfield>
      <xsl:apply-templates select="marc:datafield">
        <xsl:sort select="substring(substring-after($map, concat(' ', @tag, '=')), 1, 3)"/>
      </xsl:apply-templates>
    </marc:record>
  </xsl:template>

  <!-- The title gets the ISBD punctuation that MARC 21 carries at the end of each subfield. -->
  <xsl:template match="marc:datafield[@tag='200']">
    <marc:datafield tag="245" ind2="0">
      <xsl:attribute name="ind1"><xsl:value-of select="number(boolean(../marc:datafield[@tag='700' or @tag='710']))"/></xsl:attribute>
      <xsl:for-each select="marc:subfield[contains('aefhi', @code)]">
        <xsl:variable name="next" select="following-sibling::marc:subfield[contains('aefhi', @code)][1]/@code"/>
        <marc:subfield code="{translate(@code, 'aefhi', 'abcnp')}">
          <xsl:value-of select="."/>
          <xsl:choose>
            <xsl:when test="$next = 'e'"> :</xsl:when>
            <xsl:when test="$next = 'f'"> /</xsl:when>
            <xsl:when test="not($next) and substring(., string-length(.)) != '.'">.</xsl:when>
          </xsl:choose>
        </marc:subfield>
      </xsl:for-each>
    </marc:datafield>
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
          <xsl:if test="$to != '' and $to != '+'">
            <marc:subfield code="{$to}">
              <xsl:value-of select="."/>
              <xsl:if test="@code = 'a' and ../marc:subfield[@code='b'] and starts-with(substring-after($codes, ',b'), '+')">
                <xsl:value-of select="concat(', ', ../marc:subfield[@code='b'])"/>
              </xsl:if>
            </marc:subfield>
          </xsl:if>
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
</xsl:stylesheet>
