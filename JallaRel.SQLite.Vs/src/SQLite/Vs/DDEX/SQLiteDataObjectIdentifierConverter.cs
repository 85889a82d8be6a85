using System;
using Microsoft.VisualStudio.Data.AdoDotNet;

namespace JallaRel.SQLite.Vs.DDEX
{
    /// <summary>
    /// Implements the SQLiteDataObjectIdentifierConverter class.
    /// </summary>
    internal class SQLiteDataObjectIdentifierConverter : AdoDotNetObjectIdentifierConverter
    {
        private Microsoft.VisualStudio.Data.DataConnection _connection;

        /// <summary>
        /// Initializes a new instance of the <see cref="SQLiteDataObjectIdentifierConverter" /> class.
        /// </summary>
        /// <param name="connection">The connection.</param>
        public SQLiteDataObjectIdentifierConverter(Microsoft.VisualStudio.Data.DataConnection connection)
            : base(connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// Converts the specified identifier into a list of its parts.
        /// </summary>
        /// <param name="typeName">The type of the identifier.</param>
        /// <param name="identifier">The identifier to convert.</param>
        /// <returns>
        /// An <see cref="T:System.Array"/> that contains the identifier parts.
        /// </returns>
        protected override string[] SplitIntoParts(string typeName, string identifier)
        {
            if (typeName == null)
            {
                throw new ArgumentNullException("typeName");
            }

            string[] parts = null;

            // The identifier type fixes how many parts the result has. A type that
            // GetIdentifierLength does not know gives -1 and is rejected.
            int length = SQLiteDataObjectIdentifierResolver.GetIdentifierLength(typeName);
            if (length == -1)
            {
                throw new NotSupportedException();
            }

            parts = new string[length];

            if (identifier != null)
            {
                int i = 0;
                int start = 0;
                int j = 0;
                char quoteChar = '\0';

                // Splits on dots that are outside double quotes. Inside quotes, a doubled quote is
                // an escaped quote and does not close the quoted run. For example, "a.b".c gives
                // the parts "a.b" (quotes kept) and c. The quotes are only removed later, by
                // UnformatPart.
                for (; j < identifier.Length; j++)
                {
                    if ((identifier[j] == '"') && (quoteChar == '\0'))
                    {
                        quoteChar = '"';
                    }
                    else if ((identifier[j] == '"') && (quoteChar == '"'))
                    {
                        if (j < (identifier.Length - 1) && identifier[j + 1] == '"')
                        {
                            // skip for escape sequence \"
                            j++;
                        }
                        else
                        {
                            quoteChar = '\0';
                        }
                    }
                    else if (((identifier[j] == '.') && (quoteChar == '\0')))
                    {
                        // More dots than the type has parts means the text cannot be an identifier
                        // of this type.
                        if (i == parts.Length)
                        {
                            throw new FormatException();
                        }

                        parts[i] = identifier.Substring(start, j - start);
                        i++;
                        start = j + 1;
                    }
                }

                // An empty or null identifier leaves every part null. Otherwise the text after the
                // last dot becomes a part, so a trailing dot gives an empty final part.
                if (identifier.Length > 0)
                {
                    if (i == parts.Length)
                    {
                        throw new FormatException();
                    }

                    parts[i] = identifier.Substring(start);
                }
            }

            // Counts the trailing parts that were never filled.
            int onlyNull = 0;
            for (int i = parts.Length - 1; i >= 0; i--)
            {
                if (null != parts[i])
                {
                    break;
                }
                onlyNull++;
            }

            string[] partsConverted = parts;
            parts = new string[partsConverted.Length];
            // Moves the filled parts to the end, so that a partial name lines up with the most
            // specific parts. The leading parts become empty strings. For example, a Column (3
            // parts) given "t.c" becomes {"", "t", "c"}.
            Array.Copy(partsConverted, 0, parts, onlyNull, parts.Length - onlyNull);
            for (int i = 0; i < parts.Length; i++)
            {
                if (null == parts[i])
                {
                    parts[i] = "";
                }
            }

            return parts;
        }

        /// <summary>
        /// Unformats a specified part of an identifier of a specified type.
        /// </summary>
        /// <param name="typeName">The type of the identifier from which the part is extracted.</param>
        /// <param name="identifierPart">The identifier part to extract.</param>
        /// <returns>An <see cref="Object"/> that represents the extracted identifier part.</returns>
        protected override object UnformatPart(string typeName, string identifierPart)
        {
            if (identifierPart == null)
            {
                return null;
            }

            // Quotes are removed only when the trimmed part starts with a double quote. In that
            // case the enclosing quotes are removed and a doubled quote inside becomes one quote,
            // as SplitIntoParts reads it.
            string identPart = identifierPart.Trim();
            if (identPart.StartsWith("\""))
            {
                return identPart.Substring(1, identPart.Length - (identPart.Length > 1 && identPart.EndsWith("\"") ? 2 : 1)).Replace("\"\"", "\"");
            }
            else
            {
                return identPart;
            }
        }

        /// <summary>
        /// Formats a part of an identifier for display.
        /// </summary>
        /// <param name="typeName">The type of the identifier part.</param>
        /// <param name="identifierPart">The identifier part to format.</param>
        /// <param name="withQuotes"><see langword="true"/> to include quote characters that delimit the identifier part; otherwise, <see langword="false"/>.</param>
        /// <returns>
        /// A <see cref="String"/> that represents the formatted identifier part.
        /// </returns>
        protected override string FormatPart(string typeName, object identifierPart, bool withQuotes)
        {
            if (identifierPart == null)
            {
                return string.Empty;
            }

            // Only string parts get quoted. Any other value is shown through ToString, even when
            // quotes are requested.
            if (withQuotes && identifierPart is string)
            {
                return SQLiteConvert.QuoteIfRequired((string)identifierPart);
            }

            return identifierPart.ToString();
        }

        private bool MustQuote(string name)
        {
            return SQLiteConvert.NeedsQuoting(name);
        }
    }
}
