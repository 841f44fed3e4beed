/*
 * Mutable holder for a translation's key, value and direction strings; the parameterless
 * constructor leaves all three null.
 */
using SourceCode.Serialization;
using System;

namespace SourceCode.Forms.Client
{
    public sealed class TranslationKey
    {
        public TranslationKey()
        {
        }

        public TranslationKey(String key, string value , String direction)
        {
            this.Key = key;
            this.Value = value;
            this.Direction = direction;
        }

        public String Key { get; set; }

        public String Value { get; set; }

        public String Direction { get; set; }
    }
}
