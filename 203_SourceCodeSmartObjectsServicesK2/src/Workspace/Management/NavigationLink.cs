/*
 * Stores and reorders workspace navigation links for a scheme in a SQL table, keeping each
 * scheme's links numbered by a contiguous Sequence that starts at 1. Reads go through
 * GetEnumerable, which maps reader rows to objects. CreateNavigationLink and UpdateNavigationLink
 * load the scheme's current links and let FindHeader place the incoming link just below a named
 * header. InsertLinkIntoSequence then renumbers the list and returns every link that must be
 * saved, and each of those is inserted when its ID is empty or updated otherwise, both through
 * WriteNavLink. ExistsInHeader answers separately, in SQL, whether a named link sits between a
 * header and the next header.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SourceCode.SmartObjects.Services.K2Management.Attributes;
using SourceCode.SmartObjects.Services.K2Management.Data;
using System.Data;
using SourceCode.SmartObjects.Services.K2Management.Extensions;
using SourceCode.Data.DacClient;

namespace SourceCode.SmartObjects.Services.K2Management.Workspace.Management
{
    public class NavigationLink
    {
        /// <summary>
        /// First position in a scheme; after renumbering, a scheme of n links occupies positions 1
        /// through n.
        /// </summary>
        private const int BaseSequenceNumber = 1;

        public Guid ID { get; set; }
        public Guid SchemeID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Tooltip { get; set; }
        public Guid StyleID { get; set; }
        public int Sequence { get; set; }
        public bool IsVisible { get; set; }
        public string Icon { get; set; }
        public string IconName { get; set; }
        public Guid? IconID { get; set; }
        public Guid? TargetTypeID { get; set; }
        public string Path { get; set; }
        public bool ForceRefresh { get; set; }

        // Optional Properties
        public Guid HeaderID { get; set; }
        /// <summary>
        /// HeaderID and HeaderName are never filled from the database; only FindHeader reads them,
        /// to choose where a new or moved link goes.
        /// </summary>
        public string HeaderName { get; set; }

        /// <summary>
        /// Lazily yields one link per row as the caller enumerates, so the reader must still be
        /// open while the sequence is consumed. Header fields are left at their defaults.
        /// </summary>
        internal static IEnumerable<NavigationLink> GetEnumerable(IDataReader reader)
        {
            while (reader.Read())
            {
                yield return new NavigationLink
                {
                    ID = reader.GetValueOrDefault<Guid>("ID"),
                    SchemeID = reader.GetValueOrDefault<Guid>("SchemeID"),
                    Name = reader.GetValueOrDefault<string>("Name"),
                    Description = reader.GetValueOrDefault<string>("Description"),
                    Tooltip = reader.GetValueOrDefault<string>("Tooltip"),
                    StyleID = reader.GetValueOrDefault<Guid>("StyleID"),
                    Sequence = reader.GetValueOrDefault<int>("Sequence"),
                    IsVisible = reader.GetValueOrDefault<bool>("IsVisible"),
                    Icon = reader.GetValueOrDefault<string>("Icon"),
                    IconName = reader.GetValueOrDefault<string>("IconName"),
                    IconID = reader.GetValueOrDefault<Guid?>("IconID"),
                    TargetTypeID = reader.GetValueOrDefault<Guid?>("TargetTypeID"),
                    Path = reader.GetValueOrDefault<string>("Path"),
                    ForceRefresh = reader.GetValueOrDefault<bool>("ForceRefresh")
                };
            }
        }

        private static IEnumerable<NavigationLink> GetSchemeLinks(Guid SchemeID)
        {
            var sql = @"SELECT[ID],[SchemeID],[Name],[Description],[Tooltip],[StyleID],[Sequence],[IsVisible],[Icon],[IconName],[IconID],[TargetTypeID],[Path],[ForceRefresh] FROM[dbo].[com_K2_System_Workspace_SmartObject_NavigationLinkData] WHERE SchemeID = @SchemeID";

            using (var command = DatabaseContext.CreateCommand(null))
            {
                command.CommandText = sql;
                command.Parameters.Add(new DacParameter("SchemeID", SchemeID));

                using (var reader = command.ExecuteReader())
                {
                    // ToArray forces every row to be read before the reader and command are
                    // disposed; returning the lazy sequence here would leave it reading from a
                    // disposed reader.
                    return GetEnumerable(reader).ToArray();
                }
            }
        }

        private static NavigationLink GetNavigationLink(Guid ID)
        {
            var sql = @"SELECT[ID],[SchemeID],[Name],[Description],[Tooltip],[StyleID],[Sequence],[IsVisible],[Icon],[IconName],[IconID],[TargetTypeID],[Path],[ForceRefresh] FROM[dbo].[com_K2_System_Workspace_SmartObject_NavigationLinkData] WHERE ID = @ID";

            using (var command = DatabaseContext.CreateCommand(null))
            {
                command.CommandText = sql;
                command.Parameters.Add(new DacParameter("ID", ID));

                using (var reader = command.ExecuteReader())
                {
                    // Yields null when no row has this ID.
                    return GetEnumerable(reader).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Clearing the ID makes the link count as new in InsertLinkIntoSequence, and
        /// UpdateNavigationLink then inserts it under a freshly generated ID.
        /// </summary>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        internal static Guid CreateNavigationLink(NavigationLink navigationLink)
        {
            // Set ID to empty for insert
            navigationLink.ID = Guid.Empty;
            return UpdateNavigationLink(navigationLink);
        }

        /// <summary>
        /// Creates and Returns to the resulting Navigation Link
        /// </summary>
        /// <param name="navigationLink"></param>
        /// <returns></returns>
        [AccessMethod(BrokerType.Management, AuthorizationInfo.ServerAdmin)]
        internal static Guid UpdateNavigationLink(NavigationLink navigationLink)
        {
            // The scheme's links are loaded fresh on each call, so the renumbering below works
            // against stored Sequence values rather than positions the caller may have seen
            // earlier.
            var links = GetSchemeLinks(navigationLink.SchemeID);
            FindHeader(links, navigationLink);  // Set the sequence value to the header value + 1
            // Returns the incoming link plus each existing link whose Sequence changed. The same
            // existing link can appear more than once, but every entry refers to the same object
            // and all writes happen after the reordering is finished, so each write carries its
            // final Sequence.
            var linksResult = InsertLinkIntoSequence(links, navigationLink);

            if (linksResult == null)
                return Guid.Empty;

            foreach (var link in linksResult)
            {
                // An empty ID means a new row. NavLinkDBInsert assigns a new GUID to this same
                // object, which is why navigationLink.ID holds the new ID afterwards. The incoming
                // link is always last in the list, so its values are written after any update of
                // the stored copy that shares its ID.
                if (link.ID == Guid.Empty)
                    NavLinkDBInsert(link);
                else
                    NavLinkDBUpdate(link);
            }

            // Return the updated link
            return navigationLink.ID;
        }

        /// <summary>
        /// Works on positions. It first renumbers the stored links to 1..n in Sequence order, then
        /// either opens a gap for a new link or shifts the links between a moved link's old and new
        /// positions. It finally appends the incoming link and returns only the links that changed,
        /// plus the incoming one.
        /// </summary>
        private static IEnumerable<NavigationLink> InsertLinkIntoSequence(IEnumerable<NavigationLink> links, NavigationLink link)
        {
            // result list of links that need to be updated
            List<NavigationLink> linksResult = new List<NavigationLink>();

            // An empty scheme needs no shifting: the link takes position 1 and is the only row
            // written.
            if (links == null || links.Count() == 0)
            {
                // else if there are no links in the scheme
                link.Sequence = BaseSequenceNumber;
                linksResult.Add(link);
                return linksResult;
            }

            // Must track the the header match, and the sequenance match
            List<NavigationLink> existingLinks = links.Where(l => l != null).OrderBy(l => l.Sequence).ToList();

            // this should always be the header, because the requested sequence always goes under either a header or another link
            int maxSequence = existingLinks.Count - 1 + BaseSequenceNumber;

            // resolves up to find link
            NavigationLink sequenceMatchedLink = new NavigationLink(); // => Target
            // Both trackers start as blank links with an empty ID and Sequence 0, so a missing
            // match shows up as an empty ID.
            NavigationLink idMatchedLink = new NavigationLink(); // => Moving

            for (int i = 0; i < existingLinks.Count; i++)
            {
                // Closes gaps and duplicates in the stored numbering. For example, stored
                // sequences 1, 3, 3, 7 become 1, 2, 3, 4, and the three links whose values changed
                // are queued for saving. The matches below compare against these new positions.
                if (existingLinks[i].Sequence != (i + BaseSequenceNumber))
                {
                    // if existing link sequence needs to change, add to the result...
                    existingLinks[i].Sequence = i + BaseSequenceNumber;
                    linksResult.Add(existingLinks[i]);
                }

                // Track if there is a match
                if (existingLinks[i].Sequence == link.Sequence)
                    sequenceMatchedLink = existingLinks[i];

                // Track if there is an idMatch
                if (existingLinks[i].ID == link.ID)
                    idMatchedLink = existingLinks[i];
            }

            // No stored link has the incoming ID, so it is placed as a new link; a non-empty ID
            // that is not in this scheme also takes this branch.
            if (idMatchedLink.ID == Guid.Empty)
            {
                // If the link doesn't exist, and the target same is empty space, just add the link; befor appending
                if (sequenceMatchedLink.Sequence == int.MaxValue)
                {
                    link.ID = sequenceMatchedLink.ID;
                    linksResult.Add(link);
                    return linksResult;
                }

                // if the link doesn't exist
                // 1) sequence is out of bounds, set to max;
                // 2) else push the other ones down once

                // Out of upper bounds
                if (link.Sequence <= 0 || link.Sequence > maxSequence)
                {
                    // Adding headers, or other links will hit this
                    // Just sequence to the back, so insert break doesn't fire because the referenced item will be a header
                    link.Sequence = maxSequence + 1;
                }
                else
                {
                    // Opens a gap at the requested position. With four links and a request for 2,
                    // the links at 2, 3 and 4 move to 3, 4 and 5, and the new link takes 2. A
                    // request of 0 or of more than 4 instead appends the link at 5 without moving
                    // anything.
                    for (var i = 0; i < existingLinks.Count; i++)
                    {
                        if (existingLinks[i].Sequence >= link.Sequence)
                        {
                            existingLinks[i].Sequence++;
                            linksResult.Add(existingLinks[i]);
                        }
                    }
                }
            }
            else if (idMatchedLink.ID == link.ID)
            {
                // Moving an existing link
                if (link.Sequence <= 0)
                {
                    // A non-positive request, including the 0 that FindHeader sets when the header
                    // sits at int.MaxValue, keeps the link at its renumbered current position.
                    link.Sequence = idMatchedLink.Sequence;
                } // Out of upper bounds -- Has to not be a header in order to be at the end of the list
                else if (link.Sequence > maxSequence)
                {
                    // Now its out of bounds... so everything below comes up once, then this is put at the end of the list
                    for (var i = 0; i < existingLinks.Count; i++)
                    {
                        // Closes the gap left at the old position. With five links, moving the
                        // link at 2 to 9 shifts 3, 4 and 5 up to 2, 3 and 4, and the moved link
                        // ends at 5, the last position.
                        if (existingLinks[i].Sequence > idMatchedLink.Sequence)
                        {
                            existingLinks[i].Sequence--;
                            linksResult.Add(existingLinks[i]);
                        }
                    }

                    // Check to see what the last sequence is
                    idMatchedLink.Sequence = maxSequence;
                    link.Sequence = maxSequence;
                }
                // moving it down
                else if (link.Sequence > 0 && idMatchedLink.Sequence > link.Sequence && link.Sequence <= maxSequence)
                {
                    // if requested sequence is the same ( >= && < )
                    // Everything at or after sequence doesn't move.
                    for (var i = 0; i < existingLinks.Count; i++)
                    {
                        // The moved bottom range is not a breaking link
                        if (existingLinks[i].Sequence >= link.Sequence && existingLinks[i].Sequence < idMatchedLink.Sequence)
                        {
                            // The target is an earlier position, so links from the target up to,
                            // but not including, the old position each move one later. Moving the
                            // link at 4 to 2 turns 2 and 3 into 3 and 4.
                            existingLinks[i].Sequence++;
                            linksResult.Add(existingLinks[i]);
                        }
                    }
                }
                // moving it up
                else if (link.Sequence > 0 && idMatchedLink.Sequence < link.Sequence && link.Sequence <= maxSequence)
                {
                    // Everything at or after sequence doesn't move
                    // Everything below the id was already moved above

                    for (var i = 0; i < existingLinks.Count; i++)
                    {
                        // This is the lower bound, so just coming up by one
                        if (existingLinks[i].Sequence <= link.Sequence && existingLinks[i].Sequence > idMatchedLink.Sequence)
                        {
                            // The target is a later position, so links after the old position up
                            // to and including the target each move one earlier. Moving the link
                            // at 2 to 4 turns 3 and 4 into 2 and 3. When the target equals the
                            // current position no branch runs, and only the link itself is saved.
                            existingLinks[i].Sequence--;
                            linksResult.Add(existingLinks[i]);
                        }
                    }
                }
            }

            // The incoming link is always written last, whether it is new or moved, so its own
            // field values reach the database in every case.
            linksResult.Add(link);
            return linksResult;
        }

        private static void FindHeader(IEnumerable<NavigationLink> links, NavigationLink navigationLink)
        {
            // With no header ID and a blank header name, the caller's requested Sequence is used
            // unchanged.
            if (navigationLink.HeaderID == Guid.Empty && string.IsNullOrWhiteSpace(navigationLink.HeaderName))
                return;

            // Takes the first stored link that matches on either ID or name, using its stored
            // Sequence before InsertLinkIntoSequence renumbers anything. A header at 3 makes the
            // link request position 4, directly below it. If nothing matches, Sequence is left as
            // the caller set it.
            var header = links.FirstOrDefault(l => l.ID == navigationLink.HeaderID || l.Name == navigationLink.HeaderName);

            if (header != null)
            {
                // All Scheme Headers should not be added at the end of all items (always 0).
                // Context Menu (from Property Explorer)
                if (header.Sequence == int.MaxValue)
                {
                    // Sequence 0 is out of range in InsertLinkIntoSequence, so a new link is
                    // appended at the end and an existing link stays where it is.
                    navigationLink.Sequence = 0;
                    return;
                }

                // Set sequence to 1 greater than header
                navigationLink.Sequence = header.Sequence + 1;
            }
        }

        /// <summary>
        /// Overwrites every stored column of the row whose ID matches, including the Sequence that
        /// InsertLinkIntoSequence assigned.
        /// </summary>
        private static Guid NavLinkDBUpdate(NavigationLink navigationLink)
        {
            var sql = @"UPDATE [dbo].[com_K2_System_Workspace_SmartObject_NavigationLinkData] 
SET [SchemeID] = @SchemeID,
	[Name] = @Name,
	[Description] = @Description,
	[Tooltip] = @Tooltip,
	[StyleID] = @StyleID,
	[Sequence] = @Sequence,
	[IsVisible] = @IsVisible,
	[Icon] = @Icon,
	[IconName] = @IconName,
	[IconID] = @IconID,
	[TargetTypeID] = @TargetTypeID,
	[Path] = @Path,
	[ForceRefresh] = @ForceRefresh 
WHERE [ID] = @ID";

            return WriteNavLink(navigationLink, sql);
        }

        private static Guid NavLinkDBInsert(NavigationLink navigationLink)
        {
            var sql = @"INSERT INTO [dbo].[com_K2_System_Workspace_SmartObject_NavigationLinkData] 
	([ID],
	[SchemeID],
	[Name],
	[Description],
	[Tooltip],
	[StyleID],
	[Sequence],
	[IsVisible],
	[Icon],
	[IconName],
	[IconID],
	[TargetTypeID],
	[Path],
	[ForceRefresh])
VALUES
	(@ID,
	@SchemeID,
	@Name,
	@Description,
	@Tooltip,
	@StyleID,
	@Sequence,
	@IsVisible,
	@Icon,
	@IconName,
	@IconID,
	@TargetTypeID,
	@Path,
	@ForceRefresh)";

            // The new GUID is set on the caller's object before writing, so the inserted row and
            // the object share the ID that UpdateNavigationLink later returns.
            navigationLink.ID = Guid.NewGuid();
            return WriteNavLink(navigationLink, sql);
        }

        /// <summary>
        /// Shared by insert and update: it binds all fourteen columns whichever statement is used,
        /// runs the statement and returns the link's ID.
        /// </summary>
        private static Guid WriteNavLink(NavigationLink navigationLink, string sql)
        {
            using (var command = DatabaseContext.CreateCommand(null))
            {
                command.CommandText = sql;
                command.Parameters.Add(new DacParameter("ID", navigationLink.ID));
                command.Parameters.Add(new DacParameter("SchemeID", navigationLink.SchemeID));
                command.Parameters.Add(new DacParameter("Name", navigationLink.Name));
                command.Parameters.Add(new DacParameter("Description", navigationLink.Description));
                command.Parameters.Add(new DacParameter("Tooltip", navigationLink.Tooltip));
                command.Parameters.Add(new DacParameter("StyleID", navigationLink.StyleID));
                command.Parameters.Add(new DacParameter("Sequence", navigationLink.Sequence));
                command.Parameters.Add(new DacParameter("IsVisible", navigationLink.IsVisible));
                command.Parameters.Add(new DacParameter("Icon", navigationLink.Icon));
                command.Parameters.Add(new DacParameter("IconName", navigationLink.IconName));
                command.Parameters.Add(new DacParameter("IconID", navigationLink.IconID));
                command.Parameters.Add(new DacParameter("TargetTypeID", navigationLink.TargetTypeID));
                command.Parameters.Add(new DacParameter("Path", navigationLink.Path));
                command.Parameters.Add(new DacParameter("ForceRefresh", navigationLink.ForceRefresh));
                command.ExecuteNonQuery();
            }

            return navigationLink.ID;
        }

        /// <summary>
        /// Answers whether a non-header link named LinkName lies after the header named HeaderName
        /// and before the next header in the same scheme. Both names compare case-insensitively,
        /// and a link counts as a header when its style is named "Header".
        /// </summary>
        internal static bool ExistsInHeader(Guid SchemeID, string HeaderName, string LinkName)
        {
            // Query to check if a link is present within a header by querying the first header before it, and the one after.
            var sql = @"
                            -- Build up a selection of all links from scheme
                            ;WITH _BaseLinks AS
                            (
                                SELECT lnk.[Name],
		                                lnk.[Sequence],
		                                [Style] = stl.[Name]
                                FROM [dbo].[com_K2_System_Workspace_SmartObject_NavigationLinkData] AS lnk
                                INNER JOIN [dbo].[com_K2_System_Workspace_SmartObject_NavigationLinkStyleData] as stl
                                        ON lnk.[StyleID] = stl.[ID]
                                WHERE [SchemeID] =  @SCHEMEID
                            ),
                            -- Find queried header sequence in selection
                            _DirectHeaderSeq AS
                            (
	                            SELECT TOP 1 [Sequence]
	                            FROM _BaseLinks
	                            WHERE [Style]		= @STYLETYPE AND
		                              UPPER([Name])	= UPPER(@HEADERNAME)
                            ),
                            -- Find ensuing header record in selection
                            _EnsuingHeader AS
                            (
	                            SELECT TOP 1 [Sequence]
	                            FROM _BaseLinks
	                            WHERE [Style]		= @STYLETYPE AND
		                              [Sequence]    > (SELECT [Sequence] FROM _DirectHeaderSeq)
	                            ORDER BY [Sequence] ASC
                            ),
                            -- Find ensuing header sequence in selection, only if queried header was found
                            _EnsuingHeaderSeq AS
                            (
	                            SELECT [Sequence] = CASE
							                            WHEN (SELECT COUNT([Sequence]) FROM _EnsuingHeader) = 0
								                            THEN (SELECT MAX([Sequence]) + 1 FROM _BaseLinks)
								                            ELSE (SELECT [Sequence] FROM _EnsuingHeader)
							                            END
	                            WHERE (SELECT COUNT([Sequence]) FROM _DirectHeaderSeq) > 0
                            )
                            -- Determine if queried link falls in between queried and ensuing headers
                            SELECT [LinkFound] = CASE
						                            WHEN (
								                            (
									                            SELECT COUNT([Name]) 
									                            FROM _BaseLinks 
									                            WHERE UPPER([Name])	= UPPER(@LINKNAME) AND
										                              [Style]		<> @STYLETYPE AND
										                              [Sequence]	> (SELECT [Sequence] FROM _DirectHeaderSeq) AND 
										                              [Sequence]	< (SELECT [Sequence] FROM _EnsuingHeaderSeq)
								                                ) > 0
							                                )
                                                    THEN CONVERT(BIT, 1)
                                                    ELSE CONVERT(BIT, 0)
					                                END;";
            // The query always returns exactly one row. If the header is not found, its sequence
            // is NULL, every comparison fails and the result is false. If no later header exists,
            // the upper bound becomes one past the highest sequence, so links after the last
            // header still count. For example, with headers at 2 and 6 and a highest sequence of
            // 9, a link at 4 is found under the first header, and a link at 8 only under the
            // second.
            using (var command = DatabaseContext.CreateCommand(null))
            {
                command.CommandText = sql;
                command.Parameters.Add(new DacParameter("@SCHEMEID", SchemeID));
                command.Parameters.Add(new DacParameter("@HEADERNAME", HeaderName));
                command.Parameters.Add(new DacParameter("@LINKNAME", LinkName));
                command.Parameters.Add(new DacParameter("@STYLETYPE", "Header"));
                var reader = command.ExecuteReader();
                reader.Read();
                // Reads the single LinkFound bit from the first column of that row.
                return reader.GetBoolean(0);
            }
        }
    }
}
