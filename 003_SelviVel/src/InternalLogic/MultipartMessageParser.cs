/*
 * Cuts a multipart message at each "--" plus the boundary from its Content-Type header, then
 * splits every remaining part at its first blank line into headers and body. ContentText decodes
 * the body bytes as UTF-8 on each read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SelviVel.InternalLogic
{
    /// <summary>
    /// Splits a multipart/mixed message (headers and body) into its parts.
    /// </summary>
    internal class MultipartMessageParser
    {
        // One char per byte, so binary parts survive the split
        private static readonly Encoding _latin1 = Encoding.GetEncoding(28591);

        public MultipartMessageParser(byte[] message, string contentTypeHeader)
        {
            // Takes the boundary with or without quotes, so boundary="b1"; charset=x gives b1. A
            // missing header or parameter leaves the boundary empty.
            var boundary = Regex.Match(contentTypeHeader ?? "", "boundary=\"?([^\";]+)\"?").Groups[1].Value;
            var sections = _latin1.GetString(message).Split(new[] { "--" + boundary }, StringSplitOptions.None);

            // Skip(1) drops the preamble before the first delimiter, and the section after the
            // closing --boundary-- starts with "--", so neither one becomes a part.
            ParsedParts = sections.Skip(1).Where(s => !s.StartsWith("--")).Select(s => new Part(s)).ToList();
        }

        public List<Part> ParsedParts { get; }

        internal class Part
        {
            public Part(string section)
            {
                var headerEnd = section.IndexOf("\r\n\r\n", StringComparison.Ordinal);
                var headers = section.Substring(0, Math.Max(headerEnd, 0));
                // A part without a blank line gets empty headers and an empty body. The CRLF cut
                // below belongs to the next delimiter.
                var body = headerEnd < 0 ? "" : section.Substring(headerEnd + 4);
                if (body.EndsWith("\r\n"))
                    body = body.Substring(0, body.Length - 2);

                ContentType = Regex.Match(headers, @"Content-Type:\s*(.+)", RegexOptions.IgnoreCase).Groups[1].Value.Trim();
                Content = _latin1.GetBytes(body);
            }

            public string ContentType { get; }
            public bool IsText => ContentType.StartsWith("text") || ContentType.Contains("json");
            public byte[] Content { get; }
            public string ContentText => Encoding.UTF8.GetString(Content);
        }
    }
}
