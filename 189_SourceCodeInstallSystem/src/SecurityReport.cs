/*
 * Compares two lists of SecuredFolder, matching folders by path without regard to case. Paths
 * found only in left go to MissingItemsRight, and paths found only in right go to
 * MissingItemsLeft. For a matched pair, each permission whose text has no case-insensitive equal
 * on the other side is added to Differences. A folder present on only one side is listed, but its
 * permissions are not compared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SourceCode.Install.System
{
    [Serializable]
    public class SecurityReport
    {

        public SecurityReport()
        {
        }

        public SecurityReport(List<SecuredFolder> left, List<SecuredFolder> right)
        {
            MissingItemsLeft = new List<string>();
            MissingItemsRight = new List<string>();
            Differences = new List<string>();

            foreach (var leftSec in left)
            {
                // If right holds the same path twice, only the first match is compared.
                var rightSecMatch = right.FirstOrDefault(r => r.FullPath.Equals(leftSec.FullPath, StringComparison.InvariantCultureIgnoreCase));
                if (rightSecMatch == null)
                {
                    MissingItemsRight.Add(leftSec.FullPath);
                    continue;
                }
                // Suppose left has C:\App with Users Allow Read and right has it with Users Allow
                // Modify. Differences then gets "C:\App: Missing Right: Users Allow Read" from
                // this loop and "C:\App: Missing Left: Users Allow Modify" from the next.
                foreach (var leftPerm in leftSec.Permissions)
                {
                    var leftString = leftPerm.ToString();
                    var match = rightSecMatch.Permissions.Any(r => r.ToString().Equals(leftString, StringComparison.InvariantCultureIgnoreCase));
                    if (!match)
                    {
                        Differences.Add($"{leftSec.FullPath}: Missing Right: {leftString}");
                    }
                }
                foreach (var rightPerm in rightSecMatch.Permissions)
                {
                    var rightString = rightPerm.ToString();
                    var match = leftSec.Permissions.Any(l => l.ToString().Equals(rightString, StringComparison.InvariantCultureIgnoreCase));
                    if (!match)
                    {
                        // The right folder's path text is used here, which may differ in case from
                        // the left folder's path.
                        Differences.Add($"{rightSecMatch.FullPath}: Missing Left: {rightString}");
                    }
                }
            }

            foreach (var rightSec in right)
            {
                var leftSecMatch = left.FirstOrDefault(l => l.FullPath.Equals(rightSec.FullPath, StringComparison.InvariantCultureIgnoreCase));
                if (leftSecMatch == null)
                {
                    MissingItemsLeft.Add(rightSec.FullPath);
                }
            }



        }

        public List<string> MissingItemsLeft { get; set; }
        public List<string> MissingItemsRight { get; set; }

        public List<string> Differences { get; set; }
    }
}
