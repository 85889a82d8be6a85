/*
 * Groups descriptive add-in text into one value type whose fields are public, left null until set,
 * with Keywords holding several strings.
 */
using System;
using System.Windows.Forms;

namespace JallaRel.Common.Addin
{
    struct AddinInfo
    {
        public string Name;
        public string Version;
        public string Vendor;
        public string Website;
        public string Description;
        public string[] Keywords;
        public string Author;
        public string Contact;
        public string SupportEmail;
    }
}
