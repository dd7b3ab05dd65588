/*
 * Builds the client-side grid configuration for a lookup popup from a lookup definition stored in
 * the database. Page_Load reads the lookup name from the query string, runs one batch of two
 * selects for the header row and its detail rows, and turns the details into two JavaScript array
 * literals: display columns and search columns. Both arrays and an isEdit flag are written as
 * global assignments in one registered script block. Any exception, including a missing
 * query-string parameter, ends in a startup script that shows the exception message in an alert.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Configuration;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Text;
using System.Globalization;

using sysBaseDAL.common;

public partial class PopUpPage : System.Web.UI.Page
{
    /// <summary>
    /// Runs on every request, postbacks included, because there is no IsPostBack check.
    /// </summary>
    protected void Page_Load(object sender, EventArgs e)
    {
        try
        {
            // A missing key yields null, so ToString throws and control jumps to the catch; all
            // four parameters must be present.
            string lookupName = Request.QueryString["lookupName"].ToString();
            string bIsMulti = Request.QueryString["isMulti"].ToString();
            string fields = Request.QueryString["fields"].ToString();
            string searchFields = Request.QueryString["searchFields"].ToString();

            string conn = ConfigurationManager.ConnectionStrings["SysBase"].ConnectionString;
            sqlHelper sh = new sqlHelper(conn);

            // Single quotes are doubled so the name stays inside the quoted SQL literal it is
            // concatenated into; a'b becomes a''b.
            string safeLookupName = lookupName.Replace("'", "''");
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select sOrgionName,sSQL from bscInitLookup where sOrgionName='" + safeLookupName + "' ");
            // Detail rows with null or zero iHidden sort before rows with 1, then by iSerial,
            // which fixes the grid column order.
            strSql.Append("select a.* from bscInitLookupD as a,bscInitLookup as b where b.sOrgionName='" + safeLookupName + "' and a.MainGUID=b.GUID order by isnull(a.iHidden,0) asc,a.iSerial asc ");
            DataSet ds = sh.getTablesData(strSql.ToString());

            // Result tables arrive in statement order: index 0 is the header, index 1 the details.
            DataTable dt = ds.Tables[0];
            DataTable dt2 = ds.Tables[1];

            // Becomes 1 as soon as any emitted column is editable; the client reads it as a
            // global.
            int isEdit = 0;
            // With no matching header row nothing is registered, so this page sets none of the
            // client globals.
            if (dt.Rows.Count > 0)
            {
                //显示列
                StringBuilder columns = new StringBuilder();
                columns.Append("[");
                // Multi-select adds a leading checkbox column; only the exact strings true or 1
                // turn it on.
                if (bIsMulti == "true" || bIsMulti == "1")
                {
                    columns.Append("{field:'cc',checkbox:true},");
                }
                List<string> lstGridCol = new List<string>();
                

                for (int i = 0; i < dt2.Rows.Count; i++)
                {
                    // A repeated field name keeps only its first row in query order.
                    if (!lstGridCol.Contains(dt2.Rows[i]["sFieldName"].ToString()))
                    {
                        lstGridCol.Add(dt2.Rows[i]["sFieldName"].ToString());
                        string w = "80";
                        if (dt2.Rows[i]["iWidth"].ToString() != "" && dt2.Rows[i]["iWidth"].ToString() != "0")
                        {
                            decimal dWidth;
                            // Width defaults to 80 and is replaced only when the text parses with
                            // nothing but a decimal point allowed: 120.5 is kept, while -5, 1,200
                            // or " 90" fall back to 80. The raw text is emitted, not the parsed
                            // number.
                            if (decimal.TryParse(dt2.Rows[i]["iWidth"].ToString(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out dWidth))
                            {
                                w = dt2.Rows[i]["iWidth"].ToString();
                            }
                        }
                        string name = dt2.Rows[i]["sDisplayName"].ToString() == "" ? dt2.Rows[i]["sFieldName"].ToString() : dt2.Rows[i]["sDisplayName"].ToString();
                        // Only the exact value 1 hides a column; null, 0 or anything else leaves
                        // it visible.
                        string hidden = dt2.Rows[i]["iHidden"].ToString() != "1" ? "false" : "true";
                        string edit = "";
                        if (dt2.Rows[i]["iEdit"].ToString() == "1")
                        {
                            isEdit = 1;
                            // Empty or unrecognised field types get the same text editor as
                            // string.
                            switch (dt2.Rows[i]["sFieldType"].ToString())
                            {
                                case "string":
                                    edit = ",editor:{type:'text'}";
                                    break;
                                case "number":
                                    edit = ",editor:{type:'numberbox'}";
                                    break;
                                case "date":
                                    edit = ",editor:{type:'datebox'}";
                                    break;
                                case "datetime":
                                    edit = ",editor:{type:'datetimebox'}";
                                    break;
                                default:
                                    edit = ",editor:{type:'text'}";
                                    break;
                            }
                            // Editable columns also get a cell styler that paints their
                            // background.
                            edit += ",styler:function(){return 'background-color:#ECFFFF;';}";
                        }
                        // Field and title are encoded because they sit inside single-quoted
                        // literals; width and hidden are inserted bare as a number and a boolean.
                        columns.Append("{field:'" + HttpUtility.JavaScriptStringEncode(dt2.Rows[i]["sFieldName"].ToString()) + "',title:'" + HttpUtility.JavaScriptStringEncode(name) + "',sortable:true,width:" + w + ",hidden:" + hidden + edit + "},");
                    }
                }
                if (dt2.Rows.Count > 1)
                {
                    // Drops the trailing comma after the last column object before the bracket
                    // closes.
                    columns.Remove(columns.Length - 1, 1);
                }
                columns.Append("]");

                //查询列
                StringBuilder searchCols = new StringBuilder();
                searchCols.Append("[");
                // Search columns are the detail rows whose iSearch is 1, null counting as 0; no
                // duplicate check is applied here.
                DataRow[] drSearch = dt2.Select("isnull(iSearch,0)=1");
                for (int j = 0; j < drSearch.Length; j++)
                {
                    string sTitle = drSearch[j]["sDisplayName"].ToString() == "" ? drSearch[j]["sFieldName"].ToString() : drSearch[j]["sDisplayName"].ToString() ;
                    // A blank operator defaults to =, a blank type to string.
                    string sComOprt = drSearch[j]["sComOprt"].ToString() == "" ? "=" : drSearch[j]["sComOprt"].ToString();
                    string sFieldType = drSearch[j]["sFieldType"].ToString() == "" ? "string" : drSearch[j]["sFieldType"].ToString();
                    string sLookUpName = drSearch[j]["sLookUpName"].ToString();
                    // Blank filters become 1=1; otherwise {userid} becomes the current user name,
                    // line breaks become spaces and single quotes become &apos; so the filter can
                    // be nested inside quoted option text.
                    string sLookUpFilters = drSearch[j]["sLookUpFilters"].ToString() == "" ? "1=1" : drSearch[j]["sLookUpFilters"].ToString().Replace("{userid}", HttpContext.Current.User.Identity.Name).Replace("\r\n", " ").Replace("\n", " ").Replace("'","&apos;");
                    // Nested lookup options form an inner object literal whose quotes are written
                    // as &quot; entities; the whole text is then JavaScript-encoded into the
                    // lookupOptions string.
                    string sLookupOptions = "lookupName:&quot;" + sLookUpName + "&quot;," +
                                            "fixFilters:&quot;" + sLookUpFilters + "&quot;," +
                                            "editable:true,fields:&quot;*&quot;,searchFields:&quot;*&quot;";

                    // Only rows that name a nested lookup carry lookupOptions.
                    if (sLookUpName != "")
                    {
                        searchCols.Append("{field:'" + HttpUtility.JavaScriptStringEncode(drSearch[j]["sFieldName"].ToString()) + "',title:'" + HttpUtility.JavaScriptStringEncode(sTitle) + "',comOprt:'" + HttpUtility.JavaScriptStringEncode(sComOprt) + "',type:'" + HttpUtility.JavaScriptStringEncode(sFieldType) + "',lookupOptions:'" + HttpUtility.JavaScriptStringEncode(sLookupOptions) + "'},");
                    }
                    else
                    {
                        searchCols.Append("{field:'" + HttpUtility.JavaScriptStringEncode(drSearch[j]["sFieldName"].ToString()) + "',title:'" + HttpUtility.JavaScriptStringEncode(sTitle) + "',comOprt:'" + HttpUtility.JavaScriptStringEncode(sComOprt) + "',type:'" + HttpUtility.JavaScriptStringEncode(sFieldType) + "'},");

                    }
                }
                // The guard matches the count, so the final comma goes whenever any search column
                // was written.
                if (drSearch.Length > 0)
                {
                    searchCols.Remove(searchCols.Length - 1, 1);
                }
                searchCols.Append("]");

                // Both arrays are injected as raw script rather than strings, so they become
                // objects on the client.
                ClientScript.RegisterClientScriptBlock(this.GetType(), "s", "<script>isEdit=" + isEdit + ";showColumns=" + columns.ToString() + ";searchColumns=" + searchCols.ToString() + "</script>");
            }
        }
        catch (Exception ex)
        {
            // The startup script is emitted at the end of the form; the message is encoded for its
            // double-quoted literal.
            ClientScript.RegisterStartupScript(this.GetType(), "f", "<script>$.messager.alert(\"错误\",\"" + HttpUtility.JavaScriptStringEncode(ex.Message) + "\")</script>");
        }
    }
}
