/*
 * Splits a template string into an ordered run of literal and brace-delimited placeholder tokens,
 * numbered by position. Tokenize scans the characters with a two-state loop and yields tokens
 * lazily. The copy constructor keeps a token's index and kind while swapping its text, so a
 * placeholder can be replaced in place.
 */
using System.Collections.Generic;
using System.Text;

namespace SourceCode.Runtime.Services.SmartWizards
{
    public sealed class SmartWizardToken
    {
        public int      Index         { get; private set; }

        public string   Value         { get; private set; }

        public bool     IsPlaceholder { get; private set; }

        public SmartWizardToken(int index, bool isPlaceholder, string value)
        {
            Index = index;
            IsPlaceholder = isPlaceholder;
            Value = value;
        }

        public SmartWizardToken(SmartWizardToken token, string value)
        {
            IsPlaceholder = token.IsPlaceholder;
            Index = token.Index;
            Value = value;
        }

        public static IEnumerable<SmartWizardToken> Tokenize(string value)
        {
            int i = 0;
            var sb = new StringBuilder();
            int s = 0;
            bool hasTokens = false;

            foreach (char c in value)
            {
                switch (s)
                {
                    case 0: // STRING
                        if (c == '{')
                        {
                            // The literal before each '{' is emitted even when it is empty, so
                            // "{x}" gives an empty literal at index 0.
                            yield return new SmartWizardToken(i++, false, sb.ToString());
                            sb.Clear();
                            s = 1;
                            continue;
                        }
                        sb.Append(c);
                        continue;
                    case 1: // PLACEHOLDER
                        if (c == '}')
                        {
                            hasTokens = true;
                            yield return new SmartWizardToken(i++, true, sb.ToString()); 
                            sb.Clear();
                            s = 0;
                        }
                        else
                        {
                            sb.Append(c);
                        }
                        continue;
                }
            }

            // For "a{b}c" the tokens are (0, literal, "a"), (1, placeholder, "b") and (2, literal,
            // "c"). For text with no braces, such as "abc", the whole text comes back as one token
            // with index -1, flagged as a placeholder.
            if (!hasTokens)
                yield return new SmartWizardToken(-1, true, sb.ToString()); // We have no tokens.
            else
                yield return new SmartWizardToken(i++, false, sb.ToString()); // We have tokens, append the rest.    
        }
    }
}
