<?xml version="1.0" encoding="utf-8"?>
<!-- Turns the MODULES document that CQuestionnaire.GetQuestionnaire builds into the questionnaire's
     HTML. The field names and values are the ones CQuestionnaire.GetInstrumentResponses parses:
     grp<Kind>_<any>_<MID>_<TID>_<QID>[_<RID>], radio and check box values
     <answer>|<RID>|<parent RID>|<OID>|<other text>, and option values <answer>|<parent RID>. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" />

  <xsl:template match="/MODULES">
    <xsl:for-each select="MODULE">
      <div class="questionnaire">
        <h2><xsl:value-of select="MODULE_TITLE" /></h2>
        <xsl:for-each select="TOPICS/TOPIC">
          <fieldset class="topic">
            <legend><xsl:value-of select="TOPIC_TITLE" /></legend>
            <xsl:for-each select="QUESTIONS/QUESTION">
              <!-- Skip patterns show and hide the question blocks by this id. -->
              <div class="question form-group" id="q{QID}">
                <label class="question-text"><xsl:value-of select="QUESTION_TEXT" /></label>
                <xsl:apply-templates select="RESPONSES/RESPONSE" />
              </div>
            </xsl:for-each>
          </fieldset>
        </xsl:for-each>
      </div>
    </xsl:for-each>
  </xsl:template>

  <xsl:template match="RESPONSE">
    <xsl:variable name="ids" select="concat('q', ../../QID, '_', ancestor::MODULE/MID, '_', ancestor::TOPIC/TID, '_', ../../QID)" />
    <xsl:variable name="value" select="concat(RESPONSE_TEXT, '|', RID, '||0|')" />
    <xsl:choose>
      <xsl:when test="DISPLAY_TYPE = 1">
        <div class="radio"><label><input type="radio" name="grpRadio_{$ids}" value="{$value}" data-rid="{RID}" /><xsl:value-of select="RESPONSE_TEXT" /></label></div>
      </xsl:when>
      <xsl:when test="DISPLAY_TYPE = 2">
        <div class="checkbox"><label><input type="checkbox" name="grpCheck_{$ids}" value="{$value}" data-rid="{RID}" /><xsl:value-of select="RESPONSE_TEXT" /></label></div>
      </xsl:when>
      <xsl:when test="DISPLAY_TYPE = 4 or DISPLAY_TYPE = 22">
        <select class="form-control" name="grpSelect_{$ids}_{RID}" data-rid="{RID}">
          <option value="">Choose one</option>
          <xsl:for-each select="OPTIONS/OPTION">
            <option value="{OPTION_TEXT}|{../../RID}"><xsl:value-of select="OPTION_TEXT" /></option>
          </xsl:for-each>
        </select>
      </xsl:when>
      <xsl:otherwise>
        <xsl:value-of select="RESPONSE_TEXT" />
        <input type="text" class="form-control" name="grpCtrlText_{$ids}_{RID}" data-rid="{RID}" />
      </xsl:otherwise>
    </xsl:choose>
  </xsl:template>
</xsl:stylesheet>
