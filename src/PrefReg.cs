/*
 * Collects header-mapping and content-type settings from the registry when constructed, reading
 * the current-user branch and then the local-machine branch. Machine keys are read under
 * WOW6432Node unless the application key named by outlookKey reports an x64 Bitness. Each mapping
 * is a subkey whose default value lists names separated by ';'. Names found in knownFields are
 * dropped, and the rest are appended to any value already read for that subkey. Content types
 * follow the same pattern with '|' and knownContentTypes.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Text;

namespace Daltedor.Perf.Export
{
    class PrefReg
    {
        /// <summary>
        /// Names removed from every mapping value before it is stored, compared ignoring case.
        /// </summary>
        string[] knownFields = new string[] {
            "hrmV2From",
            "hrmFrom",
"hrmFromOWSTEXT",
            "EmailFrom",
            "EMailSender",
            "From",
            "Sender",
            "hrmV2To",
            "hrmTo",
            "hrmToOWSMTXT",
            "EmailTo",
            "To",
            "hrmV2Subject",
            "hrmSubject",
            "hrmSubjectOWSTEXT",
            "EmailSubject",
            "Subject",
            "hrmV2Cc",
            "hrmCc",
            "hrmCcOWSMTXT",
            "EmailCc",
            "Cc",
            "hrmV2Date",
            "hrmDate",
            "Date",
            "EmailDate",
            "hrmV2Recieved",
            "hrmReceived",
            "hrmReceivedOWSTEXT",
            "EmailReceived",
            "Received",
            "hrmV2HasAttachments",
            "hrmHasAttachments",
            "hrmHasAttachmentsOWSTEXT",
            "Attachments",
            "HasAttachments",
            "WithAttachments",
            "hrmMessageID",
            "MessageID",
            "hrmV2ConversationIndex",
            "hrmConversationIndex",
            "hrmConversationIndexOWSTEXT",
            "Conversation-Index",
            "ConversationIndex",
            "hrmV2ConversationTopic",
            "hrmConversationTopic",
            "hrmConversationTopicOWSTEXT",
            "Conversation-Topic",
            "ConversationTopic",
            "hrmCategories",
            "Categories",
        };

        string[] knownContentTypes = new string[] { "Email", "E-Mail" };
        const string outlookKey = "SOFTWARE\\Microsoft\\Office\\16.0\\Outlook";

        const string prefKey = "Daltedor\\Prefs\\MailHeaderMappingList";
        const string ctKey = "Daltedor\\Prefs\\DefaultContentType\\Email";
        /// <summary>
        /// Prefix for per-user keys, and for machine keys when the 64-bit branch is chosen;
        /// software32Key points machine lookups at the 32-bit view.
        /// </summary>
        const string softwareKey = "Software\\";
        const string software32Key = "Software\\WOW6432Node\\";

        /// <summary>
        /// Keyed by mapping subkey name with the default, case-sensitive string comparer; each
        /// value is a ';'-joined name list.
        /// </summary>
        public IDictionary<string, string> Fields { get; private set; } = new Dictionary<string, string>();
        public string ContentTypes { get; private set; }
        /// <summary>
        /// Returns true, choosing the 32-bit branch, when the key is missing or its Bitness value
        /// is absent, not a string, or anything other than x64 compared without case.
        /// </summary>
        static bool isOutlook32()
        {
            // detect 32-bit outlook - then we'll read the 32-bit registry branch
            RegistryKey outlook = Registry.LocalMachine.OpenSubKey(outlookKey);
            if(outlook == null)
            {
                return true;
            }
            object val = outlook.GetValue("Bitness");
            if(val == null || !(val is string) || string.Compare((string)val, "x64", true)!=0)
            {
                return true;
            }
            return false;
        }
        static string getSoftwareKey()
        {
            if (isOutlook32())
            {
                return software32Key;
            }
            return softwareKey;
        }
        
        /// <summary>
        /// Splits list on sep, drops entries equal to a known name ignoring case, and rejoins the
        /// rest with sep. Entries are compared as split, without trimming. Example:
        /// "From;X-Sender;to" with ';' gives "X-Sender", and a list of only known names gives an
        /// empty string.
        /// </summary>
        private string cleanKnownValues(string list, IEnumerable<string> known, char sep)
        {
            StringBuilder sb = new StringBuilder();
            foreach(string str in list.Split(sep))
            {
                bool found = false;
                foreach(string test in known)
                {
                    if(string.Compare(test, str,true)==0)
                    {
                        found = true;
                        break;
                    }
                }
                if(!found)
                {
                    if(sb.Length > 0)
                    {
                        sb.Append(sep);
                    }
                    sb.Append(str);
                }
            }
            return sb.ToString();
            
        }
        private void readMappings(RegistryKey mappings)
        {
            // Fields can only be non-empty on the second, machine-level call, so this fires when
            // both branches supply mappings.
            if(Fields.Count > 0 && mappings.GetSubKeyNames().Length > 0)
            {
                Console.WriteLine("WARNING: found global and per-user header mappings.");
            }
            foreach (string field in mappings.GetSubKeyNames())
            {
                using (RegistryKey key = mappings.OpenSubKey(field))
                {
                    // GetValue(null) reads the subkey's default value; non-string values are
                    // ignored.
                    object val = key.GetValue(null);
                    if (val is string)
                    {
                        string str = cleanKnownValues((string)val, knownFields, ';');
                        string prevStr;
                        // Example: per-user gave From="A" and machine gives "B", so Fields["From"]
                        // becomes "A;B". If cleaning leaves nothing, an earlier value stays
                        // unchanged and no empty entry is created.
                        if(Fields.TryGetValue(field, out prevStr) && !string.IsNullOrEmpty(str))
                        {
                            str = prevStr + ";" + str;
                        }
                        if (!string.IsNullOrEmpty(str))
                        {
                            Fields[field] = str;
                        }
                    }
                }
            }
        }
        private void readContentTypes(RegistryKey ct)
        {
            if(!string.IsNullOrEmpty(ContentTypes))
            {
                Console.WriteLine("WARNING: found global and per-user ContentType mappings.");
            }
            object val = ct.GetValue(null);
            if(val is string)
            {
                string str = cleanKnownValues((string)val, knownContentTypes, '|');
                // Merges like readMappings: an earlier value comes first, joined with '|', and an
                // empty cleaned value leaves ContentTypes as it was.
                if(!string.IsNullOrEmpty(ContentTypes) && !string.IsNullOrEmpty(str))
                {
                    str = ContentTypes + "|" + str;
                }
                if(!string.IsNullOrEmpty(str))
                {
                    ContentTypes = str;
                }
            }
        }
        /// <summary>
        /// Per-user keys are read first and always from the plain Software branch, then machine
        /// keys from the branch getSoftwareKey picks; this order decides which values lead in
        /// merged strings and which read triggers the warnings.
        /// </summary>
        public PrefReg()
        {
            using (RegistryKey mappings = Registry.CurrentUser.OpenSubKey(softwareKey+prefKey))
            {
                if (mappings != null)
                {
                    readMappings(mappings);
                }
            }
            using(RegistryKey mappings = Registry.LocalMachine.OpenSubKey(getSoftwareKey() + prefKey))
            {
                if(mappings != null)
                {
                    readMappings(mappings);
                }
            }
            using(RegistryKey ct = Registry.CurrentUser.OpenSubKey(softwareKey+ctKey))
            {
                if(ct != null)
                {
                    readContentTypes(ct);
                }
            }
            using(RegistryKey ct = Registry.LocalMachine.OpenSubKey(getSoftwareKey()+ctKey))
            {
                if(ct != null)
                {
                    readContentTypes(ct);
                }
            }

        }
    }
}
