/*
 * Lowercases a user principal name and, when it contains #ext#, rebuilds an address from the part
 * before @ by turning its last underscore into @.
 */
using System;

namespace SourceCode.Sync.Identity
{
    public static class IdentityHelper
    {
        public static string ParseUpn(string userPrincipalName)
        {
            var upn = userPrincipalName.ToLower();

            //if external convert upn to the standard email format
            if (upn.Contains("#ext#"))
            {
                var parts = upn.Replace("#ext#", "").Replace("live.com#", "").Split('@');

                // Without an @ after the removals, the lowercased input is returned unchanged.
                if (parts.Length > 1)
                {
                    var part1 = parts.GetValue(0).ToString().Split('_');
                    if (part1.Length > 2)
                    {
                        var sb = new System.Text.StringBuilder();
                        for (int i = 0; i < part1.Length - 1; i++)
                        {
                            sb.Append(part1[i]);
                            sb.Append("_");
                        }
                        upn = sb.ToString().Substring(0, sb.Length - 1) + "@" + part1[part1.Length - 1];
                    }
                    else
                    {
                        upn = parts.GetValue(0).ToString().Replace("_", "@");
                    }
                }

            }

            return upn;
        }

    }
}
