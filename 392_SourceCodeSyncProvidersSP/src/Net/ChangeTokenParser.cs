/*
 * Reads, checks and rebuilds SharePoint change token strings made of five semicolon-separated
 * fields: version, scope, site id, change ticks and change number. TryParse turns a string or
 * ChangeToken into an instance whose properties are set once in the constructor. IsExpired
 * compares the stored ticks with the current UTC time against a retention period in days. ToString
 * and GetChangeToken write the same five-field form back, and IsChangeTokenError matches specific
 * server exceptions.
 */
using System;
using Microsoft.SharePoint.Client;
namespace SourceCode.Sync.Providers.SP.Net
{
    internal class ChangeTokenParser
    {
        #region Constructors
        /// <summary>
        /// When no change number is given, it is set to -1.
        /// </summary>
        public ChangeTokenParser(int version, ChangeScope scope, Guid siteId, long changeTicks) : this(version, scope, siteId, changeTicks, -1)
        {
        }
        public ChangeTokenParser(int version, ChangeScope scope, Guid siteId, long changeTicks, int changeNumber)
        {
            this.Version = version;
            this.Scope = scope;
            this.SiteId = siteId;
            this.ChangeTicks = changeTicks;
            this.ChangeNumber = changeNumber;
        }

        #endregion
        #region Public Properties

        public int Version { get; }
        public ChangeScope Scope { get; }
        public Guid SiteId { get; }
        public long ChangeTicks { get; }
        public int ChangeNumber { get; }

        #endregion
        #region Public Methods

        /// <summary>
        /// Gives the whole days between ChangeTicks and the current UTC time, rounded down, so
        /// ChangeTicks is read as UTC ticks. For example, a token 36.9 days old gives 36, and a
        /// token with ticks in the future gives a negative value.
        /// </summary>
        private double CalcTotalDays()
        {
            DateTime now = DateTime.Now;
            now = now.ToUniversalTime();
            var val = Math.Floor(new TimeSpan(now.Ticks - this.ChangeTicks).TotalDays);
            return val;
        }

        /// <summary>
        /// Throws if the period is outside 1 to 18250. With a period of 30, a token 30 days 23
        /// hours old gives 30 days and is not expired, while one 31 days old is. Negative days,
        /// meaning the ticks are later than now, also count as expired.
        /// </summary>
        public bool IsExpired(int changeLogRetentionPeriod)
        {
            ValidateChangeLogRetentionPeriod(changeLogRetentionPeriod);
            var days = this.CalcTotalDays();
            if (days > changeLogRetentionPeriod)
                return true;

            if (days < 0)
                return true;

            return false;
        }

        public static bool IsExpired(ChangeToken token, int changeLogRetentionPeriod)
        {
            // A token that cannot be parsed counts as expired, just like one that is too old.
            return (!TryParse(token, out ChangeTokenParser parsed)) || parsed.IsExpired(changeLogRetentionPeriod);
        }

        public static bool TryParse(string tokenString, out ChangeTokenParser token)
        {
            // The out value stays null on every path that returns false.
            token = null;
            try
            {
                if (string.IsNullOrWhiteSpace(tokenString))
                    return false;

                var parts = tokenString.Split(';');
                // Any field count other than five returns false, and so does a bad field, because
                // the parse call throws and the catch handles it.
                if (parts.Length == 5)
                {
                    var version = int.Parse(parts[0]);
                    // The cast does not check the value, so any integer is accepted as a scope.
                    var scope = (ChangeScope)int.Parse(parts[1]);
                    var siteId = Guid.Parse(parts[2]);
                    var changeTicks = long.Parse(parts[3]);
                    var changeNumber = int.Parse(parts[4]);

                    token = new ChangeTokenParser(version, scope, siteId, changeTicks, changeNumber);
                    return true;
                }
            }
            catch
            {
                // We'll catch all errors and just return false
            }

            return false;
        }

        public static bool TryParse(ChangeToken changeToken, out ChangeTokenParser token)
        {
            // A null ChangeToken passes a null string, and that returns false.
            return TryParse(changeToken?.StringValue, out token);
        }

        public ChangeToken GetChangeToken()
        {
            // The string written here can be read back by TryParse.
            var ct = new ChangeToken
            {
                StringValue = this.ToString()
            };

            return ct;
        }

        public static void ValidateChangeLogRetentionPeriod(int changeLogRetentionPeriod)
        {
            if (changeLogRetentionPeriod < 1 || changeLogRetentionPeriod > 18250) // 18250 = 50 years * 365 days/year
                throw new ArgumentException(Properties.Resources.Error_ChangeLogRetentionPeriodRange);
        }

        #endregion
        #region Private Methods

        internal static bool IsChangeTokenError(ServerException e)
        {
            // A null exception or an empty type name never counts as a token error.
            if (e == null || string.IsNullOrWhiteSpace(e.ServerErrorTypeName))
                return false;

            // This error will be thrown any time someone tries to pass a change token that references
            // something that has already been purged from the Change Token Log.
            if (e.ServerErrorTypeName == "Microsoft.SharePoint.SPException")
            {
                if (e.ServerErrorCode == -2130575173 || e.ServerErrorCode == -2130575172)
                    return true;
            }

            // This error will be thrown any time someone tries to pass an invalid change token, such as
            // one that was created by a different site collection or farm.
            if (e.ServerErrorTypeName == "Microsoft.SharePoint.SPInvalidChangeTokenException")
            {
                if (e.ServerErrorCode == -2130575172)
                    return true;
            }

            return false;
        }

        #endregion
        #region Overrides

        public override string ToString()
        {
            // Scope is written as its integer value so that TryParse can read it back with
            // int.Parse.
            var sTok = $"{this.Version};{(int)this.Scope};{this.SiteId};{this.ChangeTicks};{this.ChangeNumber}";
            return sTok;
        }

        #endregion
    }
}
