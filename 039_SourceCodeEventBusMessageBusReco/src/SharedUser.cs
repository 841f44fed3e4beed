/*
 * Wraps a user with a resolved email and an originator flag, and implements IFormattable so a
 * format string picks what is printed. The string can pick the user ID, the user name, an "SU="
 * token, a URL query fragment, or a named entry from the user's Properties. Both token formats
 * return an empty string for the originator, so links built from them carry no shared-user
 * parameter.
 */
using System;
using SourceCode.Hosting.Server.Interfaces;

namespace SourceCode.EventBus.MessageBusRecorder
{
    internal class SharedUser : IFormattable
    {
        public IUser User { get; private set; }
        public string ResolvedEmail { get; private set; }
        public bool IsOriginator { get; private set; }

        public SharedUser(IUser user, string resolvedEmail, bool isOriginator)
        {
            User = user;
            ResolvedEmail = resolvedEmail;
            IsOriginator = isOriginator;
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            switch (format)
            {
                case null:
                case "":
                case "UserID":
                    return User.UserID;
                case "UserName":
                    return User.UserName;
                case "Token":
                    // A non-originator with UserID "u1" gives "SU=u1".
                    return IsOriginator ? "" : ("SU=" + User.UserID);
                case "UrlToken":
                    return IsOriginator ? "" : ("&SharedUser=" + Uri.EscapeDataString(User.UserID));
                default:
                    // "UrlToken su" with UserID "a b" gives "&su=a%20b". A bare "UrlToken " with
                    // nothing after it falls through to the property lookup.
                    if (format.StartsWith("UrlToken ", StringComparison.Ordinal)
                        && !format.Equals("UrlToken ", StringComparison.Ordinal))
                    {
                        return IsOriginator ? "" : ("&" + format.Substring("UrlToken ".Length) + "=" + Uri.EscapeDataString(User.UserID));
                    }

                    object value;
                    // A missing or null property gives "". IFormattable values are formatted with
                    // a null format and the caller's provider, and other values with ToString.
                    if ((!User.Properties.TryGetValue(format, out value)) || value == null)
                        return "";
                    if (value is IFormattable)
                        return ((IFormattable)value).ToString(null, formatProvider);
                    else
                        return value.ToString();
            }
        }
    }
}
