/*
 * Converts between CSV text and TextDataRecords, where each line becomes a TextDataFields row
 * numbered from 1 and each non-empty field a TextDataNode numbered by its column from 1. Parsing
 * accepts quoted fields with doubled quotes as escapes, skips leading spaces and tabs, and leaves
 * the output untouched on an unclosed quote. Writing quotes every field through mGetEncodedCSVText
 * and fills gaps in row and column numbers with empty lines and empty fields.
 */
using System;

namespace ExtServerLib.Tools
{
    public static class TextDataRecordTools
    {
        const Char FIELD_CHAR_COMMA = ',';
        const Char FIELD_CHAR_DQUOTE = '"';
        const Char FIELD_CHAR_CR = '\r'; // 0x0D
        const Char FIELD_CHAR_LF = '\n'; // 0x0A
        const Char ESCAPE_CHAR_EMPTY = ' ';
        const Char ESCAPE_CHAR_TAB = '\t'; // 0x09

        /// <summary>
        /// Parses strCSVText into OutTextDataRecords and returns 0, or 1 after an unclosed quote.
        /// Both ',' and '\n' end a field; a CR before '\n' is removed by TrimEnd in unquoted fields
        /// and skipped after a closing quote.
        /// </summary>
        public static Int32 mGetTextDataRecordFromCSVText2(string strCSVText, TextDataRecords OutTextDataRecords)
        {
            string strTarget = strCSVText;

            Int32 iTargetMax = strTarget.Length;
            Int32 iCursor = 0;
            Int32 iCursor2 = 0;
            string strString = "";
            bool bAbort = false;
            // Column and row numbers start at 1; the column number advances for every field, empty
            // or not, so "a,,c" yields nodes 1 and 3.
            Int32 iThisTime_DNIndex = 1;
            Int32 iThisTime_DFIndex = 1;
            TextDataFields OutDF = new TextDataFields();
            TextDataRecords OutDR = new TextDataRecords();

            while (iCursor < iTargetMax)
            {

                // Spaces and tabs are skipped only before a field starts.
                while (
                    (iCursor < iTargetMax) &&
                    (strTarget[iCursor] == ESCAPE_CHAR_EMPTY || strTarget[iCursor] == ESCAPE_CHAR_TAB)
                )
                {
                    iCursor++;
                }


                if ((iCursor < iTargetMax) && (strTarget[iCursor] == FIELD_CHAR_DQUOTE))
                {
                    iCursor2 = iCursor;

                    // Finds the closing quote; a quote followed by another quote is an escape and
                    // is stepped over. For "a""b" the search hits index 2, sees a quote at 3 and
                    // moves on, then stops at index 5, the last character.
                    while (true)
                    {
                        iCursor2 = strTarget.IndexOf(FIELD_CHAR_DQUOTE, iCursor2 + 1);
                        if (iCursor2 < 0)
                        {   // Not match DQ
                            bAbort = true;
                            Debug.mWriteComment(Debug.enSpace.WARN, "TextDataRecordTools.mGetTextDataRecordFromCSVText2 (\") error.");
                            break;
                        }

                        if (iCursor2 + 1 == iTargetMax)
                        {
                            break;
                        }
                        else if (strTarget[iCursor2 + 1] != FIELD_CHAR_DQUOTE)
                        {
                            break;
                        }

                        iCursor2++;
                    }

                    if (bAbort == true)
                    {
                        break;
                    }

                    // From iCursor to iCursor2

                    strString = strTarget.Substring(iCursor, iCursor2 - iCursor + 1);
                    // Drops the enclosing quotes and turns each doubled quote into one, so the
                    // example above yields a"b.
                    strString = strString.Substring(1, strString.Length - 2);
                    strString = strString.Replace("\"\"", "\"");
                    // Node is saved.

                    iCursor2++;


                    // Anything between the closing quote and the next separator is skipped and not
                    // kept in the field.
                    while (
                        (iCursor2 < iTargetMax) &&
                        (strTarget[iCursor2] != FIELD_CHAR_COMMA) &&
                        (strTarget[iCursor2] != FIELD_CHAR_LF)
                    )
                    {   //  Note iCursor2 may have DQ itself.
                        iCursor2++;
                        continue;
                    }
                    // Pointed ',' or '\n'

                }
                else
                {
                    iCursor2 = iCursor;

                    while (
                        (iCursor2 < iTargetMax) &&
                        (strTarget[iCursor2] != FIELD_CHAR_COMMA) &&
                        (strTarget[iCursor2] != FIELD_CHAR_LF)
                    )
                    {   // Note iCursor2 may have DQ itself.
                        iCursor2++;
                        continue;
                    }
                    // Pointed ',' or '\n'


                    strString = strTarget.Substring(iCursor, iCursor2 - iCursor);
                    // TrimEnd removes trailing whitespace, including a CR left before '\n'.
                    strString = strString.TrimEnd();
                    // Node is saved.
                }

                if (bAbort == true)
                {
                    break;
                }

                // Empty fields add no node, but their column number is still used up.
                if (strString != "")
                {
                    TextDataNode OutDN = new TextDataNode();
                    OutDN.iIndex = iThisTime_DNIndex;
                    OutDN.strTextData = strString;

                    OutDF.mAddDataNode(OutDN);
                }
                iThisTime_DNIndex++;

                // A row ends at '\n' or when the field reached the last character or beyond; the
                // first test also keeps strTarget from being indexed at iTargetMax. A trailing
                // '\n' therefore adds no extra empty row.
                if ((iCursor2 + 1 >= iTargetMax) || (strTarget[iCursor2] == FIELD_CHAR_LF))
                {
                    OutDF.iIndex = iThisTime_DFIndex;
                    OutDF.mSortDataNode();
                    OutDR.mAddDataFields(OutDF);

                    iThisTime_DFIndex++;
                    iThisTime_DNIndex = 1;

                    // OutDF is reused for the next row, so it is emptied once handed to OutDR.
                    OutDF.mDeleteAllDataNode(); // clear !

                    if (iCursor2 >= iTargetMax)
                    {
                        break;
                    }
                }
                iCursor = iCursor2 + 1;


                continue;
            }  // while


            if (bAbort == true)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "TextDataRecordTools.mGetTextDataRecordFromCSVText2 error.");
                return 1;
            }

            OutDR.mSortDataFields();

            // The caller's object receives the result only here, after the whole text was parsed.
            OutTextDataRecords.mCopy(OutDR);

            return 0;
        }

        /// <summary>
        /// Writes the records as CSV into strOutCSVText with "\r\n" between rows and none after the
        /// last. Returns 1 for null input, and 2 without setting strOutCSVText when a row index
        /// falls outside 1..iMaxRow or a column index outside 1..iMaxColumn.
        /// </summary>
        public static Int32 mGetCSVTextFromTextDataRecord(TextDataRecords TextDataRecords, Int32 iMaxColumn, Int32 iMaxRow, ref string strOutCSVText)
        {
            if (TextDataRecords == null)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "TextDataRecordTools.mGetCSVTextFromTextDataRecord TextDataRecords is null.");
                strOutCSVText = "";
                return 1;
            }

            string strCR = "\r\n";

            // A new TextDataRecords is built from the argument and that one is sorted, rather than
            // calling mSortDataFields on the argument.
            TextDataRecords Records = new TextDataRecords(TextDataRecords);
            Records.mSortDataFields();

            string result = "";

            DataIndexNd TempHdr = null;
            Records.mGetHead(ref TempHdr);

            Int32 iRow = 1;
            while (TempHdr != null)
            {
                DataIndexNd TempHdr2 = null;
                ((TextDataFields)(TempHdr.Data)).mGetHead(ref TempHdr2);

                Int32 iFieldIndex = ((TextDataFields)(TempHdr.Data)).iIndex;
                if ((iFieldIndex < 1) || (iFieldIndex > iMaxRow))
                {
                    Debug.mWriteComment(Debug.enSpace.WARN, "TextDataRecordTools.mGetCSVTextFromTextDataRecord iFieldIndex is over.");
                    return 2;
                }

                for (Int32 i = iRow; i < iFieldIndex; i++)
                {
                    result += strCR;
                }

                Int32 iColumn = 1;
                while (TempHdr2 != null)
                {
                    TextDataNode OutDN = (TextDataNode)TempHdr2.Data;
                    Int32 iNodeIndex = OutDN.iIndex;
                    if ((iNodeIndex < 1) || (iNodeIndex > iMaxColumn))
                    {
                        Debug.mWriteComment(Debug.enSpace.WARN, "TextDataRecordTools.mGetCSVTextFromTextDataRecord iNodeIndex is over.");
                        return 2;
                    }

                    // Same gap rule for columns: nodes 1 and 3 holding a and c are written as
                    // "a",,"c".
                    for (Int32 i = iColumn; i < iNodeIndex; i++)
                    {
                        result += ",";
                    }

                    string strNodeText = "";
                    // Every field is quoted, whatever its content.
                    mGetEncodedCSVText(OutDN.strTextData, ref strNodeText);
                    result += strNodeText;

                    iColumn = iNodeIndex + 1;

                    TempHdr2.mGetNext(ref TempHdr2);

                    if (TempHdr2 != null)
                    {
                        result += ",";
                    }
                }

                iRow = iFieldIndex + 1;

                TempHdr.mGetNext(ref TempHdr);

                if (TempHdr != null)
                {
                    result += "\r\n";
                }
            }

            strOutCSVText = result;

            return 0;
        }

        /// <summary>
        /// Doubles each quote and wraps the result in quotes, e.g. a"b becomes "a""b" and an empty
        /// string becomes a pair of quotes. Null input sets OutEncodedText to an empty string and
        /// returns 1.
        /// </summary>
        public static Int32 mGetEncodedCSVText(string strText, ref string OutEncodedText)
        {
            if (strText == null)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "TextDataRecordTools.mGetEncodedCSVText strText is null.");
                OutEncodedText = "";
                return 1;
            }

            string result = "";

            try
            {
                result = strText.Replace("\"", "\"\"");
            }
            catch (Exception)
            {
                Debug.mWriteComment(Debug.enSpace.WARN, "TextDataRecordTools.mGetEncodedCSVText strText.Replace failed.");
                OutEncodedText = "";
                return 1;
            }
            result = "\"" + result + "\"";

            OutEncodedText = result;

            return 0;
        }
    }
}
