using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.UI;
using SourceCode.Data;

namespace SourceCode.SmartObjects.Services.AppWizard
{
    /// <summary>
    /// Helpers for the wizard UI. Chiefly, they derive a short, unique uppercase abbreviation for
    /// an app name and check it against the ApplicationHeader table.
    /// </summary>
    public class UIHelperFunctions
    {
        #region Fields
        Random _rand;

        /// <summary>
        /// The command timeout for the duplicate check, in seconds.
        /// </summary>
        internal int _commandTimeout = 30; // Default to 30 seconds.

        /// <summary>
        /// Characters skipped when picking abbreviation letters. Digits and non-ASCII letters are
        /// not in this list, so they count as valid.
        /// </summary>
        readonly char[] specialChars = new char[] { '~', '`', '!', '@', '#', '$', '%', '^', '&', '*', ')', '-', '_', '=', '+', '[', ']', '{', '}', '\\', '|', ':', ';', '\'', '"', ',', '<', '>', '.', '/', '?', '£', '(' };
        #endregion


        #region Methods
        /// <summary>
        /// Builds the abbreviation from the input app display name
        /// </summary>
        /// <param name="AppDisplayName">The Application Display Name</param>
        /// <returns>Abbreviated version of the Application Display Name</returns>
        public string BuildAppAbbreviation(string AppDisplayName)
        {
            _rand = new Random();
            string output = String.Empty;
            string outputWithNumber;

            // Splits on spaces only and drops empty entries. An all-space name gives zero words,
            // and split[1] then throws.
            string[] split = AppDisplayName.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

            if (split.Length == 1)
            {
                //Handles one word Applications, example: Invoice -> "I", "IN", "INV"
                output = GetValidAbbreviationFromWord(split[0]);
            }
            else
            {
                // Takes the first valid character of each of the first two words, plus the third
                // word when present. For example, "Invoice Approval App" gives "IAA", and any
                // words after the third are ignored.
                output += GetFirstValidCharInWord(split[0]);
                output += GetFirstValidCharInWord(split[1]);

                if (split.Length > 2)
                {
                    //Handles Applications with 3 or more words, example: Invoice Approval App
                    output += GetFirstValidCharInWord(split[2]);
                }
            }

            //Set to Upper Case
            output = output.ToUpper();

            //Check for Duplicates
            var connSettings = new DacSettings();
            connSettings.ConnectionString = CreateXMLFromDatabase.BuildConnectionString();
            connSettings.CommandTimeout = _commandTimeout;
            connSettings.UseThreadUserForConnection = true;
            using (var Dac = connSettings.Create())
            {
                // The query fetches every stored abbreviation that begins with the candidate. All
                // numbered variants can then be checked in memory without another round trip.
                var check = "DECLARE @Sql NVARCHAR(MAX); SELECT [AppAbbreviation] FROM [AppWizard].[ApplicationHeader] WHERE [AppAbbreviation] LIKE + @Abbreviation + '%'; EXEC sp_executesql @Sql;";
                DataTable dtElements = Dac.ExecuteDataTable(CommandType.Text,
                                                                check,
                                                                "Abbreviation", output.Replace("'", ""));
                bool isUnique = false;
                int counter = 1;
                outputWithNumber = output;
                // Tries the base value first, then appends 1, 2 and so on until a value is not
                // taken. For example, if "INV" and "INV1" exist, the result is "INV2".
                while (!isUnique)
                {
                    if (dtElements.Select("[AppAbbreviation] = '" + outputWithNumber + "'").Count() > 0)
                    {
                        outputWithNumber = output + counter.ToString();
                        counter += 1;
                    }
                    else
                    {
                        output = outputWithNumber;
                        isUnique = true;
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Takes the word and checks each letter until it finds a valid account that isn't a special character. Max retrieved character can be 3.
        /// </summary>
        /// <param name="InitialWord">Initial String to retrieve the characters from to build the abbreviation</param>
        /// <returns>The first couple(3) valid characters from the word. Ignores Special Characters. If empty, then random letters are generated</returns>
        private string GetValidAbbreviationFromWord(string InitialWord)
        {
            int counter = 0;
            string abbreviation = string.Empty;
            // Collects up to three non-special characters in order. For example, "A-B" gives "AB".
            while (counter < InitialWord.Length && abbreviation.Length < 3)
            {
                //Check to see if it is a special character or cast as char to be able to add to string
                if (!specialChars.Contains(InitialWord[counter]))
                    abbreviation += @InitialWord[counter];
                counter += 1;
            }

            // A word made entirely of special characters gets three random letters instead.
            if (abbreviation.Length == 0)
                return string.Concat(GenerateRandomCharacter(), GenerateRandomCharacter(), GenerateRandomCharacter());

            return abbreviation;
        }

        /// <summary>
        /// Loops through the string to get the first character containing a non special character
        /// </summary>
        /// <param name="word">The string to retrieve the first non special character from</param>
        /// <returns>The first character that is not a special character. If empty, a random letter is generated</returns>
        private char GetFirstValidCharInWord(string word, int index)
        {
            char output = ' ';
            //For each character in the string until the first valid is found it will break out of the loop
            //Generates a new random letter if nothing was found
            foreach (var letter in word.Substring(index).ToCharArray())
            {
                if (!specialChars.Contains(letter))
                {
                    output = letter;
                    break;
                }
            }

            // A space is used as the "not found" marker. The words come from a split on spaces, so
            // they never contain one.
            if (output == ' ')
                return GenerateRandomCharacter();

            return output;
        }

        /// <summary>
        /// Loops through the string to get the first character containing a non special character, starting at the beginning of the string.
        /// </summary>
        /// <param name="word">The string to retrieve the first non special character from</param>
        /// <returns>The first character that is not a special character. If empty, a random letter is generated</returns>
        private char GetFirstValidCharInWord(string word)
        {

            return GetFirstValidCharInWord(word, 0);
        }

        /// <summary>
        /// Generates a random letter from the alphabet to use when the word contains all special 
        /// </summary>
        /// <returns>Random letter from the alphabet</returns>
        private char GenerateRandomCharacter()
        {
            string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
            // The upper bound of Random.Next is exclusive, so index 25 ('Z') is never chosen.
            int number = _rand.Next(0, alphabet.Length - 1);

            return alphabet[number];
        }
        #endregion
    }
}
