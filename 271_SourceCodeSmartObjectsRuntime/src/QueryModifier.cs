/*
 * Rewrites a query that refers to SmartObjects into SQL the server can run, then rejects the
 * result if it still holds three-part dotted names or any pattern in the reserved-command list.
 * The constructor turns every whitespace character into a space, masks each bracketed and quoted
 * span with 'T' characters of the same length, records each span as an Alias, and swaps bare ?
 * placeholders for parameter names. Other positioned objects are registered through AddIndexedItem
 * into _keyList, which is kept in position order; every text insertion or removal shifts the
 * stored positions of the objects after it. Update removes flagged spans, applies each object's
 * rewrite, restores the masked text, cuts out ORDER BY when paging, and runs the reserved-word
 * check. GetQuery, ReturnColumns and OrderBy report the results afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using SourceCode.Data.DacClient;
using Resources = SourceCode.SmartObjects.Runtime.Properties.Resources;

namespace SourceCode.SmartObjects.Runtime
{
    /// <summary>
    /// QueryModifier: This class has the scope of formatting a query for ServerSQL, 
    /// so that it execute the query in its own server(s)
    /// </summary>
    internal class QueryModifier
    {
        // The query formatted as ServerSQL
        private string _formatQuery;
        private readonly string _orginalQuery;
        /// <summary>
        /// Positioned objects ordered by Index, where each Index is a character offset into
        /// _formatQuery; the private add, remove and replace helpers keep these offsets current as
        /// the text changes.
        /// </summary>
        private List<IndexedObject> _keyList = new List<IndexedObject>();
        /// <summary>
        /// Holds the ORDER BY clause cut out of the query by UpdatePaging; it stays null unless
        /// paging is on and an OrderBy object was registered.
        /// </summary>
        private string _orderBy;
        /// <summary>
        /// Created only when paging is on; UpdateReturnColumn writes to it only in that case, so it
        /// is null otherwise.
        /// </summary>
        private List<string> _returnColumns;
        private readonly SelectParserSQL _selectParserSQL;
        /// <summary>
        /// Regex alternation matched case-insensitively by CheckSQLReservedWords: ';', '@@' and
        /// '--' match anywhere, and each listed word matches only as a whole word because of the \b
        /// anchors.
        /// </summary>
        private const string SQL_RESERVERD_COMMANDS = ";|@@|--|\\bACTION\\b|\\bADA\\b|\\bADD\\b|\\bADMIN\\b|\\bAFTER\\b|\\bAGGREGATE\\b|\\bALIAS\\b|\\bALLOCATE\\b|\\bALTEmonR\\b|\\bANY\\b|\\bAPP_NAME\\b|\\bAPPLICATION\\b|\\bAPPLOCK_MODE\\b|\\bARE\\b|\\bARRAY\\b|\\bASSEMBLY\\b|\\bASSEMBLYPROPERTY\\b|\\bASSERTION\\b|\\bASYMKEY_ID\\b|\\bASYMKEYPROPERTY\\b|\\bASYMMETRIC\\b|\\bAT\\b|\\bAUTHORIZATION\\b|\\bBACKUP\\b|\\bBEFORE\\b|\\bBEGIN\\b|\\bBINDING\\b|\\bBIT\\b|\\bBIT_LENGTH\\b|\\bBLOB\\b|\\bBOTH\\b|\\bBREADTH\\b|\\bBREAK\\b|\\bBROWSE\\b|\\bBULK\\b|\\bCALL\\b|\\bCASCADE\\b|\\bCASCADED\\b|\\bCATALOG\\b|\\bCERT_ID\\b|\\bCERTIFICATE\\b|\\bCHAR_LENGTH\\b|\\bCHARACTER\\b|\\bCHARACTER_LENGTH\\b|\\bCHECK\\b|\\bCHECKPOINT\\b|\\bCLASS\\b|\\bCLOSE\\b|\\bCLUSTERED\\b|\\bCOL_LENGTH\\b|\\bCOL_NAME\\b|\\bCOLLATE\\b|\\bCOLLATION\\b|\\bCOLLATIONPROPERTY\\b|\\bCOLUMN\\b|\\bCOLUMNPROPERTY\\b|\\bCOLUMNS_UPDATED\\b|\\bCOMMIT\\b|\\bCOMPLETE\\b|\\bCOMPLETION\\b|\\bCONNECT\\b|\\bCONNECTION\\b|\\bCONSTRAINT\\b|\\bCONSTRAINTS\\b|\\bCONSTRUCTOR\\b|\\bCONTAINSTABLE\\b|\\bCONTINUE\\b|\\bCONTRACT\\b|\\bCONVERSATION\\b|\\bCORRESPONDING\\b|\\bCREATE\\b|\\bCREDENTIAL\\b|\\bCURRENT\\b|\\bCURRENT_PATH\\b|\\bCURRENT_ROLE\\b|\\bCURRENT_USER\\b|\\bCURSOR\\b|\\bCURSOR_STATUS\\b|\\bCYCLE\\b|\\bDATA\\b|\\bDATABASE\\b|\\bDATABASE_PRINCIPAL_ID\\b|\\bDATABASE_SNAPSHOT\\b|\\bDATABASEPROPERTY\\b|\\bDATABASEPROPERTYEX\\b|\\bDATALENGTH\\b|\\bDB_ID\\b|\\bDB_NAME\\b|\\bDBCC\\b|\\bDEALLOCATE\\b|\\bDEC\\b|\\bDECLARE\\b|\\bDEFAULT\\b|\\bDEFERRABLE\\b|\\bDEFERRED\\b|\\bDELETE\\b|\\bDENY\\b|\\bDEPTH\\b|\\bDEREF\\b|\\bDESCRIBE\\b|\\bDESTROY\\b|\\bDESTRUCTOR\\b|\\bDETERMINISTIC\\b|\\bDIAGNOSTICS\\b|\\bDIALOG\\b|\\bDICTIONARY\\b|\\bDISCONNECT\\b|\\bDISK\\b|\\bDISTRIBUTED\\b|\\bDM_DB_INDEX_PHYSICAL_STATS\\b|\\bDOMAIN\\b|\\bDROP\\b|\\bDUMMY\\b|\\bDUMP\\b|\\bDYNAMIC\\b|\\bEACH\\b|\\bENDPOINT\\b|\\bERRLVL\\b|\\bERROR_LINE\\b|\\bERROR_MESSAGE\\b|\\bERROR_NUMBER\\b|\\bERROR_PROCEDURE\\b|\\bERROR_SEVERITY\\b|\\bERROR_STATE\\b|\\bESCAPE\\b|\\bEVENT\\b|\\bEVERY\\b|\\bEXCEPT\\b|\\bEXCEPTION\\b|\\bEXEC\\b|\\bEXECUTE\\b|\\bEXIT\\b|\\bEXTERNAL\\b|\\bEXTRACT\\b|\\bFALSE\\b|\\bFETCH\\b|\\bFILE\\b|\\bFILE_ID\\b|\\bFILE_IDEX\\b|\\bFILE_NAME\\b|\\bFILEGROUP_ID\\b|\\bFILEGROUP_NAME\\b|\\bFILEGROUPPROPERTY\\b|\\bFILELISTONLY\\b|\\bFILEPROPERTY\\b|\\bFILES\\b|\\bFILLFACTOR\\b|\\bFIRST\\b|\\bFN_HELPCOLLATIONS\\b|\\bFN_LISTEXTENDEDPROPERTY\\b|\\bFN_MY_PERMISSIONS\\b|\\bFN_SERVERSHAREDDRIVES\\b|\\bFN_VIRTUALFILESTATS\\b|\\bFOR\\b|\\bFOREIGN\\b|\\bFORMATMESSAGE\\b|\\bFORTRAN\\b|\\bFOUND\\b|\\bFREE\\b|\\bFREETEXT\\b|\\bFREETEXTTABLE\\b|\\bFULLTEXT\\b|\\bFULLTEXTCATALOGPROPERTY\\b|\\bFULLTEXTSERVICEPROPERTY\\b|\\bFUNCTION\\b|\\bGENERAL\\b|\\bGET\\b|\\bGLOBAL\\b|\\bGO\\b|\\bGOTO\\b|\\bGRANT\\b|\\bHAS_PERMS_BY_NAME\\b|\\bHEADERONLY\\b|\\bHOLDLOCK\\b|\\bHOST\\b|\\bHOST_ID\\b|\\bHOST_NAME\\b|\\bIDENT_CURRENT\\b|\\bIDENT_INCR\\b|\\bIDENT_SEED\\b|\\bIDENTITY\\b|\\bIDENTITY_INSERT\\b|\\bIDENTITYCOL\\b|\\bIGNORE\\b|\\bIMMEDIATE\\b|\\bINCLUDE\\b|\\bINDEX\\b|\\bINDEX_COL\\b|\\bINDEXKEY_PROPERTY\\b|\\bINDEXPROPERTY\\b|\\bINDICATOR\\b|\\bINITIALIZE\\b|\\bINITIALLY\\b|\\bINOUT\\b|\\bINPUT\\b|\\bINSENSITIVE\\b|\\bINSERT\\b|\\bINTERVAL\\b|\\bINTO\\b|\\bIS_MEMBER\\b|\\bIS_SRVROLEMEMBER\\b|\\bISOLATION\\b|\\bISQL\\b|\\bITERATE\\b|\\bJOB\\b|\\bKEY\\b|\\bKEY_GUID\\b|\\bKEY_ID\\b|\\bKEY_NAME\\b|\\bKILL\\b|\\bLABELONLY\\b|\\bLANGUAGE\\b|\\bLARGE\\b|\\bLAST\\b|\\bLATERAL\\b|\\bLEADING\\b|\\bLESS\\b|\\bLEVEL\\b|\\bLIMIT\\b|\\bLINENO\\b|\\bLOAD\\b|\\bLOCAL\\b|\\bLOCALTIME\\b|\\bLOCALTIMESTAMP\\b|\\bLOCATOR\\b|\\bLOGIN\\b|\\bLOGS\\b|\\bLOWER\\b|\\bMAP\\b|\\bMASTER\\b|\\bMATCH\\b|\\bMESSAGE\\b|\\bMODIFIES\\b|\\bMODIFY\\b|\\bMODULE\\b|\\bNAMES\\b|\\bNATIONAL\\b|\\bNATURAL\\b|\\bNEW\\b|\\bNEXT\\b|\\bNO\\b|\\bNOCHECK\\b|\\bNONCLUSTERED\\b|\\bNONE\\b|\\bNOTIFICATION\\b|\\bOBJECT\\b|\\bOBJECT_DEFINITION\\b|\\bOBJECT_ID\\b|\\bOBJECT_NAME\\b|\\bOBJECT_SCHEMA_NAME\\b|\\bOBJECTPROPERTY\\b|\\bOBJECTPROPERTYEX\\b|\\bOCTET_LENGTH\\b|\\bOF\\b|\\bOFF\\b|\\bOFFSETS\\b|\\bOLD\\b|\\bONLY\\b|\\bOPEN\\b|\\bOPENDATASOURCE\\b|\\bOPENQUERY\\b|\\bOPENROWSET\\b|\\bOPENXML\\b|\\bOPERATION\\b|\\bORDINALITY\\b|\\bORIGINAL_LOGIN\\b|\\bOUT\\b|\\bOUTPUT\\b|\\bOVER\\b|\\bOVERLAPS\\b|\\bPARAMETER\\b|\\bPARAMETERS\\b|\\bPARSENAME\\b|\\bPARTIAL\\b|\\bPARTITION\\b|\\bPASCAL\\b|\\bPATH\\b|\\bPERMISSIONS\\b|\\bPLAN\\b|\\bPOSITION\\b|\\bPOSTFIX\\b|\\bPRECISION\\b|\\bPREFIX\\b|\\bPREORDER\\b|\\bPREPARE\\b|\\bPRESERVE\\b|\\bPRIMARY\\b|\\bPRINT\\b|\\bPRIOR\\b|\\bPRIVILEGES\\b|\\bPROC\\b|\\bPROCEDURE\\b|\\bPUBLIC\\b|\\bQUERY\\b|\\bQUEUE\\b|\\bRAISERROR\\b|\\bREAD\\b|\\bREADS\\b|\\bREADTEXT\\b|\\bRECONFIGURE\\b|\\bRECURSIVE\\b|\\bREF\\b|\\bREFERENCES\\b|\\bREFERENCING\\b|\\bRELATIVE\\b|\\bREMOTE\\b|\\bREPLICATION\\b|\\bRESTORE\\b|\\bRESTRICT\\b|\\bRESULT\\b|\\bRETURN\\b|\\bRETURNS\\b|\\bREVERT\\b|\\bREVOKE\\b|\\bREWINDONLY\\b|\\bROLE\\b|\\bROLLBACK\\b|\\bROLLUP\\b|\\bROUTE\\b|\\bROUTINE\\b|\\bROW\\b|\\bROWCOUNT_BIG\\b|\\bROWGUIDCOL\\b|\\bROWS\\b|\\bRULE\\b|\\bSAVE\\b|\\bSAVEPOINT\\b|\\bSCHEMA\\b|\\bSCHEMA_ID\\b|\\bSCHEMA_NAME\\b|\\bSCHEME\\b|\\bSCOPE\\b|\\bSCOPE_IDENTITY\\b|\\bSCROLL\\b|\\bSEARCH\\b|\\bSECOND\\b|\\bSECTION\\b|\\bSEND\\b|\\bSEQUENCE\\b|\\bSERVERPROPERTY\\b|\\bSERVICE\\b|\\bSESSION\\b|\\bSESSION_USER\\b|\\bSESSIONPROPERTY\\b|\\bSET\\b|\\bSETS\\b|\\bSETUSER\\b|\\bSHUTDOWN\\b|\\bSIGNATURE\\b|\\bSIZE\\b|\\bSOME\\b|\\bSPACE\\b|\\bSPECIFIC\\b|\\bSPECIFICTYPE\\b|\\bSQL\\b|\\bSQL_VARIANT_PROPERTY\\b|\\bSQLCA\\b|\\bSQLCODE\\b|\\bSQLERROR\\b|\\bSQLEXCEPTION\\b|\\bSQLSTATE\\b|\\bSQLWARNING\\b|\\bSTART\\b|\\bSTATE\\b|\\bSTATEMENT\\b|\\bSTATIC\\b|\\bSTATISTICS\\b|\\bSTATS\\b|\\bSTATS_DATE\\b|\\bSTRUCTURE\\b|\\bSUSER_ID\\b|\\bSUSER_NAME\\b|\\bSUSER_SID\\b|\\bSUSER_SNAME\\b|\\bSYMKEYPROPERTY\\b|\\bSYMMETRIC\\b|\\bSYNONYM\\b|\\bSYS.FN_BUILTIN_PERMISSIONS\\b|\\bSYSTEM_USER\\b|\\bTABLE\\b|\\bTEMPORARY\\b|\\bTERMINATE\\b|\\bTEXTPTR\\b|\\bTEXTSIZE\\b|\\bTHAN\\b|\\bTIMESTAMP\\b|\\bTIMEZONE_HOUR\\b|\\bTIMEZONE_MINUTE\\b|\\bTO\\b|\\bTRAILING\\b|\\bTRAN\\b|\\bTRANSACTION\\b|\\bTRANSLATE\\b|\\bTRANSLATION\\b|\\bTREAT\\b|\\bTRIGGER\\b|\\bTRUE\\b|\\bTRUNCATE\\b|\\bTRUNCATETABLE\\b|\\bTSEQUAL\\b|\\bTYPE\\b|\\bTYPE_ID\\b|\\bTYPE_NAME\\b|\\bTYPEPROPERTY\\b|\\bUNDER\\b|\\bUNIQUE\\b|\\bUNKNOWN\\b|\\bUNNEST\\b|\\bUPDATE\\b|\\bUPDATETEXT\\b|\\bUSAGE\\b|\\bUSE\\b|\\bUSER\\b|\\bUSER_ID\\b|\\bUSER_NAME\\b|\\bUSING\\b|\\bVALUE\\b|\\bVALUES\\b|\\bVARIABLE\\b|\\bVARYING\\b|\\bVERIFYONLY\\b|\\bVIEW\\b|\\bWAITFOR\\b|\\bWHENEVER\\b|\\bWHILE\\b|\\bWITH\\b|\\bWITHOUT\\b|\\bWORK\\b|\\bWRITE\\b|\\bWRITETEXT\\b|\\bXACT_STATE\\b|\\bZONE\\b";

        /// <summary>
        /// Initializes a new instance of the <see cref="QueryModifier" /> class.
        /// Constructor - Populates the formatQuery with the originalQuery and initializes the formatting replacing the SmartObject references
        /// </summary>
        /// <param name="originalQuery">The original set query</param>
        /// <param name="selectParserSQL"></param>
        public QueryModifier(string originalQuery, SelectParserSQL selectParserSQL)
        {
            _orginalQuery = originalQuery;
            // The working copy is trimmed, so every offset recorded later is measured from the
            // first non-blank character of the original query.
            _formatQuery = originalQuery.Trim();
            _selectParserSQL = selectParserSQL;
            // Paging needs a result column list; without paging ReturnColumns always yields "*".
            if ( _selectParserSQL.IsPaging )
            {
                _returnColumns = new List<string>();
            }

            // Initialize reads _selectParserSQL.Parameters, so the parser must already hold its
            // parameters when this object is constructed.
            Initialize();
        }

        /// <summary>
        /// Builds a new list on each access holding only the Alias objects from _keyList, in the
        /// same position order.
        /// </summary>
        private List<Alias> AliasList
        {
            get
            {
                List<Alias> list = new List<Alias>();
                foreach ( IndexedObject obj in _keyList )
                {
                    if ( obj is Alias )
                    {
                        Alias alias = obj as Alias;
                        list.Add( alias );
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Builds a new filtered list on each access, in _keyList position order.
        /// </summary>
        private List<AutoJoin> AutoJoinList
        {
            get
            {
                List<AutoJoin> list = new List<AutoJoin>();
                foreach ( IndexedObject obj in _keyList )
                {
                    if ( obj is AutoJoin )
                    {
                        AutoJoin alias = obj as AutoJoin;
                        list.Add( alias );
                    }
                }
                return list;
            }
        }

        private List<ExtractSmartObject> ExtractedSmartObjectList
        {
            get
            {
                List<ExtractSmartObject> list = new List<ExtractSmartObject>();
                foreach ( IndexedObject obj in _keyList )
                {
                    if ( obj is ExtractSmartObject )
                    {
                        ExtractSmartObject alias = obj as ExtractSmartObject;
                        list.Add( alias );
                    }
                }
                return list;
            }
        }

        /// <summary>
        /// Null unless UpdatePaging ran with paging on and found an OrderBy object; after Update it
        /// holds the ORDER BY text with column references rewritten.
        /// </summary>
        internal string OrderBy
        {
            get { return _orderBy; }
        }

        /// <summary>
        /// Gives the paging result columns as a bracketed list with one name per line, or "*" when
        /// none were collected. For example, the columns Name and Id become "[Name]," and "[Id]" on
        /// separate lines.
        /// </summary>
        internal string ReturnColumns
        {
            get
            {
                if ( ( _returnColumns == null ) || ( _returnColumns.Count == 0 ) )
                {
                    return "*";
                }
                StringBuilder sb = new StringBuilder();
                foreach ( string item in _returnColumns )
                {
                    sb.AppendLine( string.Format( "[{0}]," ,item) );
                }
                // Every line ends with a comma and a line break, so the last three characters are
                // dropped (the comma plus a two-character newline) to leave no trailing separator.
                sb.Remove( sb.Length - 3, 3 );
                return sb.ToString();
            }
        }

        /// <summary>
        /// Adds the indexed item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void AddIndexedItem( IndexedObject item )
        {
            // Inserts the item before the first entry whose Index is greater than or equal to its
            // own, keeping _keyList sorted. For example, with entries at 3 and 7, an item at 5
            // lands between them, and an item at 9 is appended.
            for ( int i = 0; i < _keyList.Count; i++ )
            {
                // Two ExtractSmartObject entries at the same position are ordered by their insert
                // flag: a non-insert object goes directly after an existing insert object, and in
                // every other case it goes before it.
                if ( _keyList[i].Index == item.Index && _keyList[i] is ExtractSmartObject && item is ExtractSmartObject )
                {
                    ExtractSmartObject platinumpants = _keyList[i] as ExtractSmartObject;
                    ExtractSmartObject normalpants = item as ExtractSmartObject;
                    if ( platinumpants.IsInsertSmartObject && !normalpants.IsInsertSmartObject )
                    {
                        _keyList.Insert( i + 1, normalpants );
                    }
                    else
                    {
                        _keyList.Insert( i, normalpants );
                    }
                    return;
                }
                // For any other tie on Index, the new item goes before the existing entry.
                if ( _keyList[i].Index >= item.Index )
                {
                    _keyList.Insert( i, item );
                    return;
                }
            }
            _keyList.Add( item );
        }

        /// <summary>
        /// Deletes the index item.
        /// </summary>
        /// <param name="item">The item.</param>
        public void DeleteIndexedItem( IndexedObject item )
        {
            // Only removes the entry from the list; the query text and the offsets of other
            // entries are left unchanged.
            _keyList.Remove( item );
        }

        /// <summary>
        /// Gets the alias.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns></returns>
        public Alias GetAlias( int index )
        {
            // Linear search on current offsets, so it only works after every earlier text change
            // has shifted the offsets; it returns the first match, or null.
            foreach ( Alias alias in AliasList )
            {
                if ( alias.Index == index )
                {
                    return alias;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the alias.
        /// </summary>
        /// <param name="matchIndex">Index of the match.</param>
        /// <param name="matchedGroup">The matched group.</param>
        /// <returns></returns>
        public Alias GetAlias( int matchIndex, Group matchedGroup )
        {
            if ( matchedGroup == null )
            {
                return null;
            }

            // Converts an offset inside a matched substring into an absolute query offset. For
            // example, a group at 4 in a match starting at 20 looks up the alias at 24.
            return GetAlias( matchIndex + matchedGroup.Index );
        }

        /// <summary>
        /// Gets the name of the alias.
        /// </summary>
        /// <param name="matchIndex">Index of the match.</param>
        /// <param name="matchedGroup">The matched group.</param>
        /// <returns></returns>
        public string GetAliasName( int matchIndex, Group matchedGroup )
        {
            if ( matchedGroup == null )
            {
                return string.Empty;
            }

            Alias alias = GetAlias( matchIndex + matchedGroup.Index );
            if ( alias == null )
            {
                // Falls back to the matched text when no alias starts at that position.
                return matchedGroup.Value;
            }

            return alias.AliasName;
        }

        /// <summary>
        /// Gets the name of the alias.
        /// </summary>
        /// <param name="matchIndex">Index of the match.</param>
        /// <param name="matchedGroup">The matched group.</param>
        /// <param name="isSingleQuote">if set to <c>true</c> [is single quote].</param>
        /// <returns></returns>
        public string GetAliasName( int matchIndex, Group matchedGroup, out bool isSingleQuote )
        {
            isSingleQuote = false;
            if ( matchedGroup == null )
            {
                return string.Empty;
            }

            Alias alias = GetAlias( matchIndex + matchedGroup.Index );
            if ( alias == null )
            {
                return matchedGroup.Value;
            }

            // Tells the caller whether the alias came from a single-quoted literal rather than a
            // bracketed name.
            isSingleQuote = alias.IsSingleQuote;
            return alias.AliasName;
        }

        /// <summary>
        /// Gets the name of the original.
        /// </summary>
        /// <param name="matchIndex">Index of the match.</param>
        /// <param name="matchedGroup">The matched group.</param>
        /// <returns></returns>
        public string GetOriginalName( int matchIndex, Group matchedGroup )
        {
            if ( matchedGroup == null )
            {
                return string.Empty;
            }

            Alias alias = GetAlias( matchIndex + matchedGroup.Index );
            if ( alias == null )
            {
                return matchedGroup.Value;
            }

            // Returns the alias's stored Text rather than its AliasName, and is used to report the
            // query's own wording in error messages.
            return alias.Text;
        }

        /// <summary>
        /// Gets the query.
        /// </summary>
        /// <returns></returns>
        public string GetQuery()
        {
            // Holds the masked text until Update has restored the aliases and applied the
            // rewrites.
            return _formatQuery.ToString();
        }

        /// <summary>
        /// Updates this instance.
        /// </summary>
        public void Update()
        {
            //Remove points of SQL that shouldnt be execute in ServerSQL
            UpdateRemoveItems();

            // The loop walks _keyList in position order. The helpers it calls change Index values
            // and the query text but never add or remove list entries, so the enumeration stays
            // valid.
            foreach ( IndexedObject obj in _keyList )
            {
                if ( obj.Index == -1 ) continue; // These IndexedObjects are either accounted for, or need a skip
                if ( obj is ExtractProperty || obj is OrderBy ) continue; // These are handled differently in their UpdateExtractSmartObject, skip until then

                // The private two-argument AddIndexedItem overload inserts text at the object's
                // position; this is different from the public overload, which adds to the list.
                if ( obj is AutoJoin )
                {
                    AutoJoin par = obj as AutoJoin;
                    // The join text is inserted at the AutoJoin position and nothing is removed.
                    AddIndexedItem( par, par.JoinString );
                }
                else if ( obj is ExtractSmartObject )
                {
                    UpdateExtractSmartObject( obj );
                }
                else if ( obj is Alias )
                {
                    Alias alias = obj as Alias;
                    // The query still holds the 'T' mask of the same length as alias.Text, so
                    // removing that many characters and inserting alias.Text puts back the
                    // original bracketed or quoted span.
                    ReplaceIndexedItem( alias, alias.Text, alias.Text );
                }
                else if ( obj is UpdateText )
                {
                    UpdateText par = obj as UpdateText;
                    // Replaces the object's stored text with its new name, shifting later offsets
                    // by the difference in length.
                    ReplaceIndexedItem( par, par.Text, par.NewName );
                }
            }
            // Paging runs after all rewrites, because it reads the final property aliases and cuts
            // the ORDER BY text at its updated position.
            UpdatePaging();
            // Validation runs last, on the fully rewritten query and on the separated ORDER BY
            // text.
            CheckSQLReservedWords();
        }

        private void AddIndexedItem( IndexedObject item, string value )
        {
            // Every other object at or after the insertion point moves right by the inserted
            // length, including objects that start at exactly the same offset, so they end up
            // after the new text.
            _formatQuery = _formatQuery.Insert( item.Index, value );
            foreach ( IndexedObject keyList in _keyList )
            {
                if ( keyList == item )
                {
                    continue;
                }

                if ( keyList.Index >= item.Index )
                {
                    keyList.Index += value.Length;
                }
            }
        }

        private void CheckSQLReservedWords()
        {
            // Both the query and the ORDER BY text are checked, because paging may have moved
            // ORDER BY out of the query.
            CheckSQLReservedWords( _formatQuery );
            CheckSQLReservedWords( _orderBy );
        }

        private void CheckSQLReservedWords( string sqlQuery )
        {
            if ( string.IsNullOrEmpty( sqlQuery ) )
            {
                return;
            }

            // Works on a copy; each masking step keeps the length, so match positions still line
            // up with the real text.
            string sql = sqlQuery;

            // Bracketed names become runs of 'T' so they still count as word characters for the
            // dotted-name test below.
            foreach ( Match match in Regex.Matches( sql, @"\[(?<alias>.*?)\]" ) )
            {
                int idxx = match.Index;
                sql = sql.Remove( idxx, match.Length );
                sql = sql.Insert( idxx, SelectParserSQL.ReturnCharRepeat( match.Length, 'T' ) );
            }


            // Quoted literals are blanked so dots inside string values cannot look like a dotted
            // name.
            foreach ( Match match in Regex.Matches( sql, @"'(?<value>.*?)'" ) )
            {
                int idx = match.Index;
                sql = sql.Remove( idx, match.Length );
                sql = sql.Insert( idx, SelectParserSQL.ReturnCharRepeat( match.Length, ' ' ) );
            }

            // Detects three-part names such as a.b.c, for example a masked "[db].[dbo].[t]"
            // becomes TTTT.TTTTT.TTT. The groups may be empty, so two consecutive dots separated
            // only by spaces also match.
            string pattern = @"(?<one>[\w]*?)\s*\.\s*(?<two>[\w]*?)\s*\.\s*(?<three>[\w]*)";
            Match m = Regex.Match( sql, pattern, RegexOptions.IgnoreCase );
            if ( m.Success )
            {
                Group group1 = m.Groups["one"];
                Group group2 = m.Groups["two"];
                Group group3 = m.Groups["three"];

                // Offset 0 is passed because the groups come from a match over the whole string,
                // so their own Index values are already absolute query offsets.
                string original1 = GetOriginalName( 0, group1 );
                string original2 = GetOriginalName( 0, group2 );
                string original3 = GetOriginalName( 0, group3 );

                // The reported position is the offset of the first part within the query text.
                throw new InvalidOperationException( String.Format( CultureInfo.CurrentCulture, Resources.QueryNotSupportedDBQuery, group1.Index, original1, original2, original3 ) );
            }

            // The second pass starts again from the untouched text and blanks both bracketed names
            // and literals with spaces, so reserved words inside brackets or quotes are never
            // flagged.
            sql = sqlQuery;
            foreach ( Match match in Regex.Matches( sql, @"\[(?<alias>.*?)\]" ) )
            {
                int idx = match.Index;
                sql = sql.Remove( idx, match.Length );
                sql = sql.Insert( idx, SelectParserSQL.ReturnCharRepeat( match.Length, ' ' ) );
            }

            foreach ( Match match in Regex.Matches( sql, @"'(?<value>.*?)'" ) )
            {
                int idx = match.Index;
                sql = sql.Remove( idx, match.Length );
                sql = sql.Insert( idx, SelectParserSQL.ReturnCharRepeat( match.Length, ' ' ) );
            }

            // Every character outside letters, digits, '_', '|', '@', ';' and '-' becomes a space,
            // so punctuation such as '(' or '.' separates words. For example, "x;DROP(t)" becomes
            // "x;DROP t " and then matches ';'.
            foreach ( Match match in Regex.Matches( sql, @"[^a-zA-Z0-9|_|@@|;|\-\-]" ) )
            {
                int idx = match.Index;
                sql = sql.Remove( idx, match.Length );
                sql = sql.Insert( idx, SelectParserSQL.ReturnCharRepeat( match.Length, ' ' ) );
            }

            // Only the first reserved match is reported, with its offset in the checked text.
            Match m2 = Regex.Match( sql, SQL_RESERVERD_COMMANDS, RegexOptions.IgnoreCase );
            if ( m2.Success )
            {
                throw new InvalidOperationException( String.Format( CultureInfo.CurrentCulture, Resources.QueryNotSupportedReserverdCommand, m2.Index, m2.Value ) );
            }
        }

        private static string GetExtractSmartObjectName( ExtractSmartObject extractSmO )
        {
            string smartObjectName;

            // Precedence for the name used to qualify columns: the SmartObject alias, then
            // ResultName, then the SmartObject name.
            if ( !string.IsNullOrEmpty( extractSmO.Alias ) )
            {
                smartObjectName = extractSmO.Alias;
            }
            else if ( !string.IsNullOrEmpty( extractSmO.ResultName ) )
            {
                smartObjectName = extractSmO.ResultName;
            }
            else
            {
                smartObjectName = extractSmO.SmartObject.Name;
            }

            return smartObjectName;
        }

        private string GetReturnProperties( ExtractSmartObject extractSmO )
        {
            // The column qualifier follows GetExtractSmartObjectName. The generated column alias
            // below is prefixed with the alias if there is one, otherwise with the SmartObject
            // name, so with no alias the two can differ.
            string smartObjectName = GetExtractSmartObjectName( extractSmO );

            StringBuilder sb = new StringBuilder();
            // Called before the method's return property list is read.
            _selectParserSQL.GetReturnProperties( extractSmO.SmartObject );
            foreach ( ServiceBrokerStore.Model.DirectSmartProperty item in extractSmO.SmartObject.ListMethods[extractSmO.SmartObject.MethodToExecute].ReturnProperties )
            {
                string alias = extractSmO.SmartObject.Name;
                if ( !string.IsNullOrEmpty( extractSmO.Alias ) )
                {
                    alias = extractSmO.Alias;
                }

                string tmpAlias;
                if ( _selectParserSQL.AutoAlias )
                {
                    // With AutoAlias, column aliases are "<alias or SmartObject name>_<property>".
                    // ORDER BY aliases below use the same name.
                    tmpAlias = string.Format( "{0}_{1}", alias, item.Name );
                }
                else
                {
                    tmpAlias = string.Format( "{0}", item.Name );
                }

                // Each line has the form "[qualifier].[property] [column alias],". For example,
                // alias "c" and property "Id" with AutoAlias give "[c].[Id] [c_Id],".
                sb.AppendLine( string.Format( "[{0}].[{1}] [{2}],", smartObjectName, item.Name, tmpAlias ) );
                UpdateReturnColumn( tmpAlias );

                foreach ( ExtractProperty prop in extractSmO.ExtractProperties )
                {
                    // ORDER BY references to this property (compared case-insensitively) take the
                    // generated column alias, so UpdateExtractProperty and UpdatePaging can later
                    // rewrite them as " [alias] ".
                    if ( prop.SQLStringType == SQLStringType.OrderExpression && string.Compare( prop.PropertyName, item.Name, StringComparison.OrdinalIgnoreCase ) == 0 )
                    {
                        prop.Alias = tmpAlias;
                    }
                }
            }

            return sb.ToString();
        }

        private string GetSmartObjectsReturnProperties( ExtractProperty extractProperty )
        {
            StringBuilder sb = new StringBuilder();
            foreach ( ExtractSmartObject extractSmO in extractProperty.ExtractProperties.ExtractSmartObject.ExtractSmartObjectList )
            {
                // Insert SmartObjects add no columns to the expansion.
                if ( extractSmO.IsInsertSmartObject )
                {
                    continue;
                }

                sb.AppendLine( GetReturnProperties( extractSmO ) );
            }

            // Trims the end of the joined text so the last column carries no trailing comma.
            sb.Remove( sb.Length - 5, 4 );
            // The star text is removed and the expansion inserted at the same position; later
            // offsets shift by the net change in length.
            RemoveIndexedItem( extractProperty, extractProperty.Text );
            AddIndexedItem( extractProperty, sb.ToString() );
            return sb.ToString();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize()
        {
            // Each whitespace character becomes a single space, so length and offsets are
            // unchanged and later patterns only need to handle spaces.
            _formatQuery = Regex.Replace( _formatQuery, @"\s", " " );

            // Regex.Matches captures the string as it is now, so reassigning _formatQuery inside
            // the loop does not affect the matches; the masks keep the length, so the captured
            // offsets stay valid.
            foreach ( Match match in Regex.Matches( _formatQuery, @"\[(?<alias>.*?)\]" ) )
            {
                Group group = match.Groups["alias"];
                int matchIdex = match.Index;
                Alias alias = new Alias( match.Value, group.Value, matchIdex );
                // The alias is not yet in _keyList here, so only objects already recorded are
                // shifted. Because the mask has the same length as the text it replaces, their net
                // shift is zero.
                ReplaceIndexedItem( alias, match.Value, SelectParserSQL.ReturnCharRepeat( match.Length, 'T' ) );
                AddIndexedItem( alias );
            }

            // This runs on the text already masked by the bracket pass, so quotes inside brackets
            // were turned into 'T' and are not treated as literals.
            foreach ( Match match in Regex.Matches( _formatQuery, @"'(?<value>.*?)'" ) )
            {
                Group group = match.Groups["value"];
                int matchIdex = match.Index;
                Alias alias = new Alias( match.Value, group.Value, matchIdex, true );
                ReplaceIndexedItem( alias, match.Value, SelectParserSQL.ReturnCharRepeat( match.Length, 'T' ) );
                AddIndexedItem( alias );
            }

            // Runs after masking, so a ? inside brackets or quotes is never treated as a
            // placeholder.
            ReplaceQuestionMarkParameters();
        }

        private void ReplaceQuestionMarkParameters()
        {
            // The n-th bare ? is paired with the n-th parser parameter in query order.
            MatchCollection matchesQuestionMarks = Regex.Matches( _formatQuery, @"\?" );
            List<UpdateText> tempUpdates = new List<UpdateText>();
            for ( int i = 0; i < matchesQuestionMarks.Count; i++ )
            {
                // Extra question marks beyond the number of parameters are left unchanged.
                if (_selectParserSQL.Parameters.Count == i)
                {
                    break;
                }
                Match questionMarkMatch = matchesQuestionMarks[i];

                DacParameter param = _selectParserSQL.Parameters[i];

                int matchIndex = questionMarkMatch.Index;
                UpdateText temp = new UpdateText( questionMarkMatch.Value, param.ParameterName, matchIndex );
                // All placeholders are registered before any replacement, so each replacement
                // shifts the positions of the ones after it. For example, in "a = ? AND b = ?"
                // with "@p1", the second ? moves from offset 14 to 16.
                AddIndexedItem( temp );
                tempUpdates.Add( temp );
            }

            // Replace the question marks with the parameter names after all of them have been indexed
            foreach ( UpdateText temp in tempUpdates )
            {
                // Once its text is substituted the placeholder needs no further tracking, so it is
                // dropped from the list.
                ReplaceIndexedItem( temp, temp.Text, temp.NewName );
                _keyList.Remove( temp );
            }
        }

        // Remove an indexed object, from the keyList and also update the keyList Index properties accordingly so other processing can be done on them
        private void RemoveIndexedItem( IndexedObject item, string value )
        {
            // value must be the exact text currently at item.Index, because its length decides
            // both how much is cut and how far later objects move.
            if ( !string.IsNullOrEmpty( value ) )
            {
                _formatQuery = _formatQuery.Remove( item.Index, value.Length );
            }

            foreach ( IndexedObject keyList in _keyList )
            {
                if ( keyList == item )
                {
                    continue;
                }

                // Objects strictly after the removal point move left; an object at the same offset
                // keeps its position.
                if ( keyList.Index > item.Index )
                {
                    keyList.Index -= value.Length;
                }
            }
        }

        // Similar to RemoveIndexedItem, but also updates the text of the indexed objects that contain the replaced part
        private void ReplaceIndexedItem( IndexedObject item, string oldValue, string newValue )
        {
            if ( !string.IsNullOrEmpty( oldValue ) )
            {
                RemoveIndexedItem( item, oldValue );
            }
            // The old text is removed first, then the new text is inserted at the same offset.
            // Objects after that offset end up shifted by the difference in length.
            AddIndexedItem( item, newValue );

            foreach ( IndexedObject keyList in _keyList )
            {
                if ( keyList is TextIndexedObject )
                {
                    TextIndexedObject keyList2 = keyList as TextIndexedObject;
                    // Any text object whose stored span fully covers the replaced span gets the
                    // new text spliced into its own Text at the same relative offset, so enclosing
                    // text stays in step with the query.
                    if ( keyList2.Index <= item.Index && keyList2.Index + keyList2.Text.Length >= item.Index + oldValue.Length )
                    {
                        int fidix = item.Index - keyList2.Index;
                        keyList2.Text = keyList2.Text.Remove( fidix, oldValue.Length );
                        keyList2.Text = keyList2.Text.Insert( fidix, newValue );
                    }
                }
            }
        }

        private static string ReplaceOrderByProperty( Match m, string propertyName )
        {
            return string.Empty;
        }

        private void UpdateExtractProperty( ExtractSmartObject smo, ExtractProperty extractProperty )
        {
            // Extract properties flagged as removed are not updated
            if ( extractProperty.Index == -1 || ( extractProperty.Asterix && !_selectParserSQL.AutoAlias && !_selectParserSQL.IsPaging && !smo.ExtractSmartObjectList.SelectQuery.HasInsertSmartObject ) )
            {
                return;
            }

            // The qualifier placed in front of every column generated below.
            string smartObjectName = GetExtractSmartObjectName( smo );

            string replaceText;

            // With AutoAlias, select-list columns get generated aliases and ORDER BY items are
            // rewritten to point at them.
            if ( _selectParserSQL.AutoAlias )
            {
                // A bare star in a main select list with one select property expands to the
                // columns of every non-insert SmartObject in the list.
                if ( extractProperty.Asterix && extractProperty.SQLStringType == SQLStringType.SelectListMain && smo.SelectProperties.Count == 1 )
                {
                    replaceText = GetSmartObjectsReturnProperties( extractProperty );
                }
                else if ( extractProperty.SQLStringType == SQLStringType.SelectListMain && !extractProperty.IsAggregate )
                {
                    // A property that already has an alias is only recorded as a return column,
                    // and the method returns early.
                    string alias = extractProperty.Alias;
                    if ( string.IsNullOrEmpty( alias ) )
                    {
                        if ( extractProperty.PropertyName != "*" )
                        {
                            string userGivenSmartObjectAlias = smo.SmartObject.Name;
                            if ( !string.IsNullOrEmpty( smo.Alias ) )
                            {
                                userGivenSmartObjectAlias = smo.Alias;
                            }

                            alias = string.Format( "{0}_{1}", userGivenSmartObjectAlias, extractProperty.PropertyName );
                            // The generated "<alias or SmartObject name>_<property>" name is made
                            // unique by the parser. For example, alias "c" and property "Name"
                            // give "[c].[Name] [c_Name] " unless that name is already taken.
                            alias = _selectParserSQL.GetUniquePropertyName( alias );
                            replaceText = string.Format( "[{0}].[{1}] [{2}] ", smartObjectName, extractProperty.PropertyName, alias );
                            UpdateReturnColumn( alias );

                            foreach ( ExtractProperty prop in smo.ExtractProperties )
                            {
                                if ( prop.SQLStringType == SQLStringType.OrderExpression && string.Compare( prop.PropertyName, extractProperty.PropertyName, StringComparison.OrdinalIgnoreCase ) == 0 )
                                {
                                    prop.Alias = alias;
                                }
                            }
                        }
                        else
                        {
                            // A qualified star expands only this SmartObject's return properties;
                            // each column alias is "<qualifier>_<property>", and every line except
                            // the last ends with a comma.
                            string comma = ",";
                            StringBuilder sb = new StringBuilder();
                            _selectParserSQL.GetReturnProperties( smo.SmartObject );
                            for ( int i = 0; i < smo.SmartObject.ListMethods[smo.SmartObject.MethodToExecute].ReturnProperties.Count; i++ )
                            {
                                if ( i == smo.SmartObject.ListMethods[smo.SmartObject.MethodToExecute].ReturnProperties.Count - 1 )
                                {
                                    comma = string.Empty;
                                }

                                ServiceBrokerStore.Model.DirectSmartProperty directSmartProps = smo.SmartObject.ListMethods[smo.SmartObject.MethodToExecute].ReturnProperties[i];
                                sb.AppendLine( string.Format( "[{0}].[{1}] [{0}_{1}]{2}", smartObjectName, directSmartProps.Name,comma) );
                                UpdateReturnColumn( string.Format( "{0}_{1}" ,smartObjectName, directSmartProps.Name) );

                                foreach ( ExtractProperty prop in smo.ExtractProperties )
                                {
                                    if ( prop.SQLStringType == SQLStringType.OrderExpression && string.Compare( prop.PropertyName, directSmartProps.Name, StringComparison.OrdinalIgnoreCase ) == 0 )
                                    {
                                        prop.Alias = string.Format( "{0}_{1}" ,smartObjectName,directSmartProps.Name);
                                    }
                                }
                            }

                            replaceText = sb.ToString();
                        }
                    }
                    else
                    {
                        // The early return also skips the SmartObject method replacement and the
                        // INSERT expansion further down.
                        UpdateReturnColumn( alias );
                        return;
                    }

                    // An existing text span is replaced; a property with no text gets the
                    // generated columns inserted at its position.
                    if ( !string.IsNullOrEmpty( extractProperty.Text ) )
                    {
                        ReplaceIndexedItem( extractProperty, extractProperty.Text, replaceText );
                    }
                    else
                    {
                        AddIndexedItem( extractProperty, replaceText );
                    }

                }
                else if ( extractProperty.SQLStringType == SQLStringType.OrderExpression && !string.IsNullOrEmpty( extractProperty.Alias ) )
                {
                    // An aliased ORDER BY item is replaced by " [alias] "; the surrounding spaces
                    // keep it apart from neighbouring tokens.
                    ReplaceIndexedItem( extractProperty, extractProperty.Text, string.Format( " [{0}] ", extractProperty.Alias ) );
                }
            }
            else if ( _selectParserSQL.IsPaging && extractProperty.SQLStringType == SQLStringType.SelectListMain )
            {
                // Without AutoAlias, paging only collects result column names and leaves the
                // select text unchanged.
                string alias = extractProperty.Alias;
                if ( string.IsNullOrEmpty( alias ) )
                {
                    // A bare star collects the return properties of every non-insert SmartObject;
                    // a qualified star collects this SmartObject's only; any other property
                    // contributes its own name.
                    if ( extractProperty.Asterix )
                    {
                        foreach ( ExtractSmartObject extractSmO in extractProperty.ExtractProperties.ExtractSmartObject.ExtractSmartObjectList )
                        {
                            if ( extractSmO.IsInsertSmartObject )
                            {
                                continue;
                            }

                            _selectParserSQL.GetReturnProperties( extractSmO.SmartObject );
                            foreach ( ServiceBrokerStore.Model.DirectSmartProperty directSmartProps in extractSmO.SmartObject.ListMethods[extractSmO.SmartObject.MethodToExecute].ReturnProperties )
                            {
                                UpdateReturnColumn( directSmartProps.Name );
                            }
                        }
                    }
                    else if ( extractProperty.PropertyName == "*" )
                    {
                        _selectParserSQL.GetReturnProperties( smo.SmartObject );
                        foreach ( ServiceBrokerStore.Model.DirectSmartProperty directSmartProps in smo.SmartObject.ListMethods[smo.SmartObject.MethodToExecute].ReturnProperties )
                        {
                            UpdateReturnColumn( directSmartProps.Name );
                        }
                    }
                    else
                    {
                        UpdateReturnColumn( extractProperty.PropertyName );
                    }
                }
                else
                {
                    UpdateReturnColumn( alias );
                }
            }

            // The reference text is rewritten to "[qualifier]" unless the AutoAlias branch above
            // already rewrote it, which happens for main select items and aliased ORDER BY items.
            if ( !_selectParserSQL.AutoAlias || ( extractProperty.SQLStringType != SQLStringType.SelectListMain && ( extractProperty.SQLStringType != SQLStringType.OrderExpression || string.IsNullOrEmpty( extractProperty.Alias ) ) ) )
            {
                if ( !string.IsNullOrEmpty( extractProperty.SmartObjectMethod ) )
                {
                    replaceText = string.Format( "[{0}]", smartObjectName );
                    ReplaceIndexedItem( extractProperty, extractProperty.SmartObjectMethod, replaceText );
                }
            }

            // INSERT statements - Get all of the return properties from the select statement
            if ( !_selectParserSQL.AutoAlias && extractProperty.Asterix && extractProperty.SQLStringType == SQLStringType.SelectListMain && smo.SelectProperties.Count == 1 && smo.ExtractSmartObjectList.SelectQuery.HasInsertSmartObject )
            {
                // For INSERT queries without AutoAlias, a lone star is still expanded so the
                // column list is explicit.
                GetSmartObjectsReturnProperties( extractProperty );
            }
        }

        /// <summary>
        /// Takes a ExtractSmartObject and cycles through its ExtractProperty's and updates them into the query
        /// </summary>
        /// <param name="indexObj"></param>
        private void UpdateExtractSmartObject( IndexedObject indexObj )
        {
            ExtractSmartObject extractSmO = indexObj as ExtractSmartObject;

            // The SmartObject reference text is read before any replacement, because
            // ReplaceIndexedItem needs the exact old text.
            string oldValue = extractSmO.Text;

            // The table reference becomes the bracketed ResultName of the SmartObject. For
            // example, "R1" gives "[R1]".
            string tempname = string.Format( "[{0}]", extractSmO.SmartObject.ResultName );
            if ( !extractSmO.IsInsertSmartObject )
            {
                ReplaceIndexedItem( extractSmO, oldValue, tempname );
            }
            else
            {
                // An insert SmartObject has no text to replace, so "[ResultName], " is inserted at
                // its position instead.
                AddIndexedItem( extractSmO, string.Format( "{0}, ", tempname ) );
            }

            // Properties are rewritten only after the SmartObject text, so their offsets already
            // include the length change made above.
            foreach ( ExtractProperty tempprop in extractSmO.ExtractProperties )
            {
                UpdateExtractProperty( extractSmO, tempprop );
            }

        }

        private void UpdatePaging()
        {
            // Without paging the query keeps its ORDER BY and no return columns are collected.
            if ( !_selectParserSQL.IsPaging )
            {
                return;
            }

            foreach ( IndexedObject indexedObject in _keyList )
            {
                if ( indexedObject is OrderBy )
                {
                    OrderBy orderby = indexedObject as OrderBy;

                    // Store SQL OrderBy
                    _orderBy = _formatQuery.Substring( orderby.Index, orderby.Text.Length );
                    // Remove SQL OrderBy
                    RemoveIndexedItem( orderby, orderby.Text );
                    break;
                }
            }

            // The first OrderBy object's text was moved out of the query above. This pass collects
            // result columns from simple properties and rewrites ORDER BY references inside
            // _orderBy.
            foreach ( IndexedObject indexedObject in _keyList )
            {
                if ( indexedObject is ExtractProperty )
                {
                    ExtractProperty extractProperty = indexedObject as ExtractProperty;

                    // if ExtractProperty is simple
                    if ( extractProperty.ExtractProperties == null )
                    {
                        // A property with no nested property list contributes its alias if it has
                        // one, otherwise its property name; UpdateReturnColumn ignores duplicates.
                        if ( string.IsNullOrEmpty( extractProperty.Alias ) )
                        {
                            UpdateReturnColumn( extractProperty.PropertyName );
                        }
                        else
                        {
                            UpdateReturnColumn( extractProperty.Alias );
                        }
                    }

                    // Update Order By column name
                    if ( extractProperty.SQLStringType == SQLStringType.OrderExpression )
                    {
                        if ( !string.IsNullOrEmpty( extractProperty.Alias ) )
                        {
                            // Whitespace followed by the property's text becomes " [alias] "; the
                            // text is used as a pattern without escaping.
                            _orderBy = Regex.Replace( _orderBy, string.Format( @"\s{0}", extractProperty.Text ), string.Format( " [{0}] ", extractProperty.Alias ), RegexOptions.IgnoreCase );
                        }
                        else
                        {
                            // Brackets are escaped so a bracketed reference matches literally. For
                            // example, " ORDER BY c.Name" with PropertyName "Name" becomes " ORDER
                            // BY [Name] ".
                            string escapeIt = extractProperty.Text.Replace( "[", @"\[" ).Replace( "]", @"\]" );

                            _orderBy = Regex.Replace( _orderBy, string.Format( @"(?:)\s(?<replace_text>{0})", escapeIt ), string.Format( " [{0}] ", extractProperty.PropertyName ), RegexOptions.IgnoreCase );
                        }
                    }
                }
            }

            // When no result columns were collected, aliased ORDER BY items are matched by bare
            // property name, followed by whitespace or the end of the text.
            if ( _returnColumns == null || _returnColumns.Count == 0 )
            {
                foreach ( IndexedObject t in _keyList )
                {
                    if ( !( t is ExtractProperty ) )
                    {
                        continue;
                    }

                    ExtractProperty prop = t as ExtractProperty;
                    if ( prop.SQLStringType == SQLStringType.OrderExpression )
                    {
                        if ( !string.IsNullOrEmpty( prop.Alias ) )
                        {
                            _orderBy = Regex.Replace( _orderBy, string.Format( @"\s{0}(\s|$)", prop.PropertyName ), string.Format( " [{0}] ", prop.Alias ), RegexOptions.IgnoreCase );
                        }
                    }
                }
            }
        }

        private void UpdateRemoveItems()
        {
            //Delete all aliases/text items within RemoveText/RemoveText within KeyList
            List<IndexedObject> tempList = new List<IndexedObject>();
            // Removal is two-phase: _keyList cannot change while it is being enumerated, so
            // affected objects are collected first and dropped afterwards.
            foreach ( IndexedObject indexedObject in _keyList )
            {
                if ( !( indexedObject is RemoveText ) )
                {
                    continue;
                }

                RemoveText removeText = indexedObject as RemoveText;
                foreach ( IndexedObject tempObject in _keyList )
                {
                    // Only Alias and ExtractProperty objects whose start lies within the removed
                    // span, end inclusive, are dropped.
                    if ( tempObject.Index < removeText.Index || tempObject.Index > removeText.Index + removeText.Text.Length || ( !( tempObject is Alias ) && !( tempObject is ExtractProperty ) ) )
                    {
                        continue;
                    }

                    tempList.Add( tempObject );
                }

                // Cuts the span from the query and moves later offsets left; the RemoveText object
                // itself stays in the list.
                RemoveIndexedItem( removeText, removeText.Text );
            }

            // Dropped objects get Index -1, which Update and UpdateExtractProperty treat as
            // "skip".
            foreach ( IndexedObject tempObject in tempList )
            {
                _keyList.Remove( tempObject );
                tempObject.Index = -1; // The indexes of removed items are no longer valid
            }
        }

        // Maintain a list of columns in the result set to the query
        private void UpdateReturnColumn( string column )
        {
            // Without paging there is no list, so calls are ignored.
            if ( _selectParserSQL.IsPaging )
            {
                // Names are compared case-insensitively, so "Name" followed by "NAME" records only
                // the first; the first-seen order is kept.
                foreach ( string item in _returnColumns )
                {
                    if ( string.Compare( item, column, StringComparison.OrdinalIgnoreCase ) == 0 )
                    {
                        return;
                    }
                }
                _returnColumns.Add( column );
            }
        }
    }
}
