/*
 * Immutable pair of a token kind and its text, both fixed by the constructor.
 */
using System;

namespace UnityQuickSheet
{
    public class Token
    {
        public Token(TokenType type, string value)
        {
            Value = value;
            Type = type;
        }

        public string Value { get; private set; }

        public TokenType Type { get; private set; }
    }

}
