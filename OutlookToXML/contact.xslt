<?xml version="1.0" encoding="utf-8"?>
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:template match="/Contacts">
    <html>
      <body>
        <table border="1">
          <tr><th>Name</th><th>Firma</th><th>E-Mail</th><th>Telefon</th></tr>
          <xsl:for-each select="Contact">
            <tr><td><xsl:value-of select="@FullName" /></td><td><xsl:value-of select="@CompanyName" /></td><td><xsl:value-of select="@Email1Address" /></td><td><xsl:value-of select="@BusinessTelephoneNumber" /></td></tr>
          </xsl:for-each>
        </table>
      </body>
    </html>
  </xsl:template>
</xsl:stylesheet>
