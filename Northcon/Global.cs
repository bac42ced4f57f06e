/*
 * Holds program-wide static state and helpers: dictionary names and version strings any caller can
 * read or assign, a loose numeric test, and a writer that emits a NAACCR XML user-defined
 * dictionary file. CreateDictionaryFile takes the target path, dictionary URI and version strings,
 * picks one of two fixed blocks of item definitions by version, joins them after an XML header and
 * writes the result in one pass. The static properties carry no ordering rule of their own; they
 * start as null until something assigns them, except SMF_FileName, which starts empty.
 */
using System;
using System.IO;

namespace Northcon {
  public class Global {

    /// <summary>
    /// Pairs a stored Value with the Label shown to users; it is a separate type from the top-level
    /// ListItem, which pairs Label with Code instead.
    /// </summary>
    public class ListItem {
      public string Value { get; set; }
      public string Label { get; set; }
      /// <summary>
      /// List and combo controls display items through ToString, so returning Label makes the
      /// control show the label while Value stays reachable on the selected item.
      /// </summary>
      public override string ToString() {
        return Label;
      }
    }


 
    /// <summary>
    /// Starts as an empty string, so SMF_FileName reads as "" rather than null until it is set.
    /// </summary>
    static string sSMF_FileName = "";
    public static string SMF_FileName {
      get {
        return sSMF_FileName;
      }
      set {
        sSMF_FileName = value;
      }
    }

    /// <summary>
    /// Returns true for nulls and dates only as false, for the listed numeric and Boolean types
    /// without parsing, and otherwise by whether the value's text parses as a Double; for example
    /// "3.5" gives true, "abc" gives false, and a boxed Byte 7 falls through to the parse of "7"
    /// and gives true.
    /// </summary>
    public static bool IsNumeric(object Expression) {
      // DateTime is ruled out before parsing because its text could otherwise be tested like any
      // other object.
      if (Expression == null || Expression is DateTime)
        return false;
      // Boolean is counted as numeric here even though true and false would not parse as Double.
      if (Expression is Int16 || Expression is Int32 || Expression is Int64 || Expression is Decimal || Expression is Single || Expression is Double || Expression is Boolean)
        return true;
      // Double.Parse uses the current culture, so whether a string such as "1,5" passes depends on
      // the machine's number format settings.
      try {
        if (Expression is string)
          Double.Parse(Expression as string);
        else
          Double.Parse(Expression.ToString());
        // Reached only when the parse did not throw; the parsed value itself is discarded.
        return true;
      } catch { } // just dismiss errors but return false
      return false;
    }

    /// <summary>
    /// Writes a complete dictionary document to FileWithPath, overwriting any existing file; the
    /// caller supplies the URI and version strings, which are placed unescaped inside attribute
    /// values, so quotes or angle brackets in them change the XML.
    /// </summary>
    public static void CreateDictionaryFile(string FileWithPath, string sUserDefinedDictionaryUri, string sVersion, string sSpecificationVersion) {

      try {


        // The writer opens or truncates the file before any content is built, so a failure after
        // this point can leave an empty file behind.
        StreamWriter sw = new StreamWriter(FileWithPath);

        string sData = "";

        // Item definitions including startColumn attributes; the closing NaaccrDictionary tag is
        // part of this string, so the header built below plus this block forms the whole document.
        string sItemDefsWithStartColumn = @"
                    <ItemDefs>
                       <ItemDef
                         naaccrNum=""9960""
                         naaccrName = ""Height""
                         naaccrId = ""height""
                         length = ""2""
                         startColumn=""1656""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9961""
                         naaccrName = ""Weight""
                         naaccrId = ""weight""
                         length = ""3""
                         startColumn=""1658""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9965""
                         naaccrName = ""Tobacco Use Cigarettes""
                         naaccrId = ""tobaccoUseCigarettes""
                         length = ""1""
                         startColumn=""1661""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9966""
                         naaccrName = ""Tobacco Use Other Smoke""
                         naaccrId = ""tobaccoUseOtherSmoke""
                         length = ""1""
                         startColumn=""1662""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9967""
                         naaccrName = ""Tobacco Use Smokeless""
                         naaccrId = ""tobaccoUseSmokeless""
                         length = ""1""
                         startColumn=""1663""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9968""
                         naaccrName = ""Tobacco Use NOS""
                         naaccrId = ""tobaccoUseNos""
                         length = ""1""
                         startColumn=""1664""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" /> 

                 <ItemDef
                         naaccrNum=""9980""
                         naaccrName = ""EDP MDE Link""
                         naaccrId = ""edpMdeLink""
                         length = ""1""
                         startColumn=""1647""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9981""
                         naaccrName = ""EDP MDE Link Date""
                         naaccrId = ""edpMdeLinkDate""
                         length = ""8""
                         startColumn=""1648""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9990""
                         naaccrName = ""IHS Purchased/Referred Care Delivery Area""
                         naaccrId = ""ihsPurchRefCareDeliveryArea""
                         length = ""1""
                         startColumn=""1678""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9991""
                         naaccrName = ""Urban Indian Health Organization""
                         naaccrId = ""urbanIndianHealthOrganization""
                         length = ""1""
                         startColumn=""1679""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />
                 <ItemDef
                         naaccrNum=""9992""
                         naaccrName = ""Urban Indian Health Organization (UIHO) Facility""
                         naaccrId = ""uihoFacility""
                         length = ""2""
                         startColumn=""1680""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />


                 <ItemDef
                         naaccrNum=""12010""
                         naaccrName = ""ECC Flag""
                         naaccrId = ""eccFlag""
                         length = ""1""
                         startColumn=""1665""
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />
                    </ItemDefs>
                </NaaccrDictionary> ";

        // Same twelve item definitions as above, differing only in having no startColumn
        // attributes; it also closes the root element.
        string sItemDefsWithoutStartColumn = @"
                    <ItemDefs>
                       <ItemDef
                         naaccrNum=""9960""
                         naaccrName = ""Height""
                         naaccrId = ""height""
                         length = ""2""      
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9961""
                         naaccrName = ""Weight""
                         naaccrId = ""weight""
                         length = ""3""        
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9965""
                         naaccrName = ""Tobacco Use Cigarettes""
                         naaccrId = ""tobaccoUseCigarettes""
                         length = ""1""        
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9966""
                         naaccrName = ""Tobacco Use Other Smoke""
                         naaccrId = ""tobaccoUseOtherSmoke""
                         length = ""1""      
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9967""
                         naaccrName = ""Tobacco Use Smokeless""
                         naaccrId = ""tobaccoUseSmokeless""
                         length = ""1""      
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9968""
                         naaccrName = ""Tobacco Use NOS""
                         naaccrId = ""tobaccoUseNos""
                         length = ""1""       
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" /> 

                 <ItemDef
                         naaccrNum=""9980""
                         naaccrName = ""EDP MDE Link""
                         naaccrId = ""edpMdeLink""
                         length = ""1""       
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9981""
                         naaccrName = ""EDP MDE Link Date""
                         naaccrId = ""edpMdeLinkDate""
                         length = ""8""     
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9990""
                         naaccrName = ""IHS Purchased/Referred Care Delivery Area""
                         naaccrId = ""ihsPurchRefCareDeliveryArea""
                         length = ""1""      
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""9991""
                         naaccrName = ""Urban Indian Health Organization""
                         naaccrId = ""urbanIndianHealthOrganization""
                         length = ""1""     
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />
                 <ItemDef
                         naaccrNum=""9992""
                         naaccrName = ""Urban Indian Health Organization (UIHO) Facility""
                         naaccrId = ""uihoFacility""
                         length = ""2""       
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />

                 <ItemDef
                         naaccrNum=""12010""
                         naaccrName = ""ECC Flag""
                         naaccrId = ""eccFlag""
                         length = ""1""       
                         parentXmlElement = ""Tumor""
                         recordTypes = ""A,M,C,I"" />
                    </ItemDefs>
                </NaaccrDictionary> ";

        string sItemDefs = "";

        // Only the exact string "180" selects the block with start columns; any other value,
        // including "210", "18" or null, gets the block without them.
        if (sVersion == "180") {
          sItemDefs = sItemDefsWithStartColumn;
        } else {
          sItemDefs = sItemDefsWithoutStartColumn;
        }

        // The header opens the root element with the supplied URI, naaccrVersion and
        // specificationVersion and an empty description; for example sVersion "180" yields
        // naaccrVersion = "180" followed by the start-column item definitions.
        sData = @"<?xml version=""1.0""?>
                            <NaaccrDictionary dictionaryUri = """ + sUserDefinedDictionaryUri + @""" naaccrVersion = """ + sVersion + @""" specificationVersion = """ + sSpecificationVersion + @""" description = """" xmlns = ""http://naaccr.org/naaccrxml"">" + sItemDefs;

        // The whole document is written as one string; the header's leading line break and
        // indentation inside the item blocks are written as they stand.
        sw.Write(sData);

        // Closing flushes the buffered text to disk; without it the file could stay empty or
        // partial.
        sw.Close();
      } catch (Exception ex) {

        // Errors are shown to the user with message and stack trace and are not rethrown, so
        // callers get no signal that the file was not written.
        System.Windows.Forms.MessageBox.Show(ex.Message + " " + ex.StackTrace);
      }


    }


    /// <summary>
    /// These dictionary name and version properties are plain static storage with no validation;
    /// they hold null until assigned.
    /// </summary>
    public static string BaseDictionaryName_18 { get; set; }

    public static string UserDefinedDictionaryName_18 { get; set; }

    public static string BaseDictionaryName_21 { get; set; }

    public static string UserDefinedDictionaryName_21 { get; set; }

    public static string NAACCRVersion { get; set; }

    public static string SpecificationVersion { get; set; }

  }
}
